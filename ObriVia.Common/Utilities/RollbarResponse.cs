/*
 * Pairs a result code with the response text or error stack trace.
 */
namespace ObriVia.Common.Utilities
{
    public class RollbarResponse
    {
        public RollbarResponseCode StatusCode { get; set; }
        public string Message { get; set; }
    }
}
