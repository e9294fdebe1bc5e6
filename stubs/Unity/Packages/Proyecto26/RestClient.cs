// Stand-in for Proyecto26.RestClient (RestClient for Unity package): real HTTP through one shared HttpClient;
// the promise settles on the main thread (StandIn.Engine.Post), so in a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RSG;
using StandIn;
using UnityEngine;

namespace Proyecto26
{
    /// <summary>Sends requests and hands back promises of their replies.</summary>
    public static class RestClient
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>Headers sent with every request (a live dictionary).</summary>
        public static Dictionary<string, string> DefaultRequestHeaders { get; set; } = new Dictionary<string, string>();

        /// <summary>Query parameters sent with every request, before the request's own.</summary>
        public static Dictionary<string, string> DefaultRequestParams { get; set; } = new Dictionary<string, string>();

        public static void ClearDefaultParams()
        {
            DefaultRequestParams.Clear();
        }

        public static IPromise<ResponseHelper> Get(string url)
        {
            return Send(HttpMethod.Get, new RequestHelper { Uri = url });
        }

        public static IPromise<ResponseHelper> Get(RequestHelper options)
        {
            return Send(HttpMethod.Get, options);
        }

        public static IPromise<ResponseHelper> Post(RequestHelper options)
        {
            return Send(HttpMethod.Post, options);
        }

        private static IPromise<ResponseHelper> Send(HttpMethod method, RequestHelper options)
        {
            var promise = new Promise<ResponseHelper>();

            var parameters = new Dictionary<string, string>(DefaultRequestParams);
            if (options.Params != null)
            {
                foreach (KeyValuePair<string, string> param in options.Params) parameters[param.Key] = param.Value;
            }
            string url = options.Uri;
            if (parameters.Count > 0)
            {
                url += (url.Contains('?') ? "&" : "?")
                    + string.Join("&", parameters.Select(p => Escape(p.Key) + "=" + Escape(p.Value)));
            }

            var request = new HttpRequestMessage(method, url);
            foreach (KeyValuePair<string, string> header in DefaultRequestHeaders)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            string body = null;
            if (options.Body != null)
            {
                // The body is serialised here with Newtonsoft.Json, which also writes public
                // properties, unlike the package, which uses Unity's JsonUtility and writes only
                // fields Unity can serialise.
                body = JsonConvert.SerializeObject(options.Body);
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            else if (method == HttpMethod.Post)
            {
                request.Content = new ByteArrayContent(Array.Empty<byte>());
            }

            if (options.EnableDebug)
            {
                Debug.Log("RestClient " + method + " " + url + (body != null ? " " + body : ""));
            }

            _ = Task.Run(() => Deliver(request, promise));
            return promise;
        }

        /// <summary>Sends the request off the main thread and settles the promise on it.</summary>
        private static async Task Deliver(HttpRequestMessage request, Promise<ResponseHelper> promise)
        {
            try
            {
                using HttpResponseMessage response = await client.SendAsync(request);
                string text = await response.Content.ReadAsStringAsync();
                long status = (long)response.StatusCode;
                if (status >= 400)
                {
                    string message = "HTTP/" + response.Version + " " + status + " " + response.ReasonPhrase;
                    Engine.Post(() => promise.Reject(new RequestException(message, true, false, status, text)));
                }
                else
                {
                    Engine.Post(() => promise.Resolve(new ResponseHelper(status, text)));
                }
            }
            catch (Exception error)
            {
                Engine.Post(() => promise.Reject(new RequestException(error.Message, false, true, 0, "")));
            }
        }

        /// <summary>Form-style escaping: UTF-8 percent escapes, '+' for a space.</summary>
        private static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? "").Replace("%20", "+");
        }
    }
}
