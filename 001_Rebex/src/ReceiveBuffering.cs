using System;
using System.Linq;
using System.Threading.Tasks;

internal static class ReceiveBuffering {
  /// <summary>
  /// Minimal length of the buffer for reading the data.
  /// </summary>
  private const int MinReadLength = 5;
  
  /// <summary>
  /// Maximum length of the buffer for reading the data.
  /// </summary>
   public const int MaxReadLength = 16640;
   
   public static Func<SegmentBuffer, ReceiveRequest, ISessionContext,
                      Task<ChannelResult<ReceiveRequest, Tls13Result<ByteSegment<byte>>>>> 
      CreateReceiveHandler(IAsyncReader receiveChannel) {
   if (receiveChannel == null) { throw new ArgumentNullException("receiveChannel"); }
   
      return async (dataRequest, receiveRequest, context) => {
         int remaining = Math.Min(MaxReadLength, dataRequest.ResolveLimit(MinReadLength));
         ByteSegment<byte> buffer = GetReadBuffer(dataRequest, receiveRequest, remaining);
         
         int totalRead = 0;
         ByteSegment<byte> segment = buffer.Slice(0, remaining);
         while (remaining > 0){
         int count = await TaskExtensions2.ConfigureAwait2(ChannelExtensions.ReadSegmentWithTimeSpanAndToken(receiveChannel, (ArraySegment<byte>)segment, dataRequest.Delay, dataRequest.CancelToken), false);
            
            totalRead += count;
            remaining -= count;
            
            if (count == 0) {
               // no more data is available
               if(totalRead == 0) {
                  Tls13Error error = new Tls13Error(MaybeFactory.None<TlsAlert>(), (Maybe<Exception>)new ChannelClosedException(), true);
                  return ResultBuilder.FromSingle<Tls13Result<ByteSegment<byte>>, ReceiveRequest>(default(ReceiveRequest), ObservableExtensions.CastToDeferred<ByteSegment<byte>>(error));
               }
            	break;
            }
            
            segment = segment.Slice(count);
         }
         
         dataRequest.Limit = 0;
         
         Tls13Result<ByteSegment<byte>> data = ObservableExtensions.ToDeferred<ByteSegment<byte>>(buffer.Slice(0, totalRead));
         buffer = buffer.Slice(totalRead);

         ReceiveRequest next = new ReceiveRequest(dataRequest, buffer);
         return ResultBuilder.FromSingle<Tls13Result<ByteSegment<byte>>, ReceiveRequest>(next, data);
      };
   }
   
   private static ByteSegment<byte> GetReadBuffer(SegmentBuffer dataRequest, ReceiveRequest request, int length) {
   if (!request.IsInitialized || !request.MatchesRequest(dataRequest) || request.Buffer.Count < length) {
         return (ByteSegment<byte>)BufferPool<byte>.Shared.Rent(MaxReadLength);
      }

      return request.Buffer;
   }

   /// <summary>
   /// The state <see cref="ReceiveRequest"/> for a single TLS negotiation session.
   /// </summary>
   internal struct ReceiveRequest {
   private SegmentBuffer dataRequest;
   private ByteSegment<byte> buffer;
   private bool isInitialized;

     /// <summary>
     /// Initializes a new <see cref="ReceiveRequest"/> struct from the given request and buffer.
     /// </summary>
     public ReceiveRequest(SegmentBuffer dataRequest, ByteSegment<byte> buffer) : this() {
       if (dataRequest == null) { throw new ArgumentNullException("dataRequest");}
       
       DataRequest = dataRequest;
       Buffer = buffer;
       IsInitialized = true;
     }

   /// <summary>
   /// Gets the request <see cref="SegmentBuffer"/> value.
   /// </summary>
   public SegmentBuffer DataRequest {
     get { return dataRequest; }
     private set { dataRequest = value; }
   }

   /// <summary>
   /// Gets the remaining buffer.
   /// </summary>
   public ByteSegment<byte> Buffer {
     get { return buffer; }
     private set { buffer = value; }
   }

   /// <summary>
   /// Gets a value indicating whether the <see cref="ReceiveRequest"/> struct has been initialized.
   /// </summary>
   public bool IsInitialized {
     get { return isInitialized; }
     private set { isInitialized = value; }
   }
     /// <summary>
     /// Matches the given request.
     /// </summary>
     /// <param name="request">The request.</param>
     /// <returns></returns>
     public bool MatchesRequest(SegmentBuffer request) => Object.Equals(DataRequest, request);
      
   }
   
   
   
}
