/*
 * Carries an available amount, a capacity and a RecordType state to event handlers; all three are
 * set once by the constructor and are read-only afterwards.
 */
using System;

internal class PipeStatusEventArgs : EventArgs
{
  private long available;
  private long capacity;
  private RecordType state;

  public PipeStatusEventArgs(long available, long capacity, RecordType state)
  {
    Available = available;
    Capacity = capacity;
    State = state;
  }

  public long Available
  {
    get { return available; }
    private set { available = value; }
  }

  public long Capacity
  {
    get { return capacity; }
    private set { capacity = value; }
  }

  public RecordType State
  {
    get { return state; }
    private set { state = value; }
  }
}
