// Stand-in for Proyecto26.RequestHelper (RestClient for Unity package): the request options the game sets.
using System.Collections.Generic;

namespace Proyecto26
{
    /// <summary>Options of one request.</summary>
    public class RequestHelper
    {
        public string Uri { get; set; }

        /// <summary>Sent in the query string, for GET and POST alike.</summary>
        public Dictionary<string, string> Params { get; set; } = new Dictionary<string, string>();

        /// <summary>When set, sent as the JSON body.</summary>
        public object Body { get; set; }

        /// <summary>Logs the request with Debug.Log.</summary>
        public bool EnableDebug { get; set; }
    }
}
