// Stand-in for Proyecto26.ResponseHelper (RestClient for Unity package): the status and text of a reply.
namespace Proyecto26
{
    /// <summary>A successful reply.</summary>
    public class ResponseHelper
    {
        public ResponseHelper(long statusCode, string text)
        {
            StatusCode = statusCode;
            Text = text;
        }

        public long StatusCode { get; }

        /// <summary>The body as text.</summary>
        public string Text { get; }
    }
}
