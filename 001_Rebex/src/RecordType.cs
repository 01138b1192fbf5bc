/// <summary>
/// Record type codes 0, 2 and 3, with value 1 left unnamed.
/// </summary>
internal enum RecordType : int {
    Record0 = 0,
    Record2 = 2,
    Record3 = 3,
}
