// Stand-in for the in-house chassis: a small REST client over HttpClient
// (BaseAddress + EndPoint, query parameters, Timeout in seconds).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Rest
{
    public interface IRestClientConfiguration
    {
        string BaseAddress { get; set; }

        int Timeout { get; set; }
    }

    public interface IRestClient
    {
        RestRequest CreateRequest();

        RestResponse SendRequest(RestRequest request);
    }

    public class RestParameter
    {
        public RestParameter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        internal string Name { get; }

        internal string Value { get; }
    }

    public class RestRequest
    {
        internal RestRequest()
        {
        }

        public string EndPoint { get; set; }

        public HttpMethod Method { get; set; } = HttpMethod.Get;

        internal List<string> Accept { get; } = new List<string>();

        internal List<RestParameter> Parameters { get; } = new List<RestParameter>();

        internal HttpContent Content { get; private set; }

        public void AddHeaderAccept(string mediaType)
        {
            this.Accept.Add(mediaType);
        }

        public void AddParameter(RestParameter parameter)
        {
            this.Parameters.Add(parameter);
        }

        public void AddStringContent(string content, string mediaType)
        {
            this.Content = new StringContent(content ?? string.Empty, Encoding.UTF8, mediaType);
        }
    }

    public class RestResponse
    {
        internal RestResponse(HttpStatusCode statusCode, string content)
        {
            this.StatusCode = statusCode;
            this.Content = content;
        }

        public HttpStatusCode StatusCode { get; }

        public string Content { get; }
    }

    internal sealed class RestClient : IRestClient
    {
        private static readonly HttpClient http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        private readonly IRestClientConfiguration configuration;

        public RestClient(IRestClientConfiguration config)
        {
            this.configuration = config ?? throw new ArgumentNullException(nameof(config));
        }

        public RestRequest CreateRequest()
        {
            return new RestRequest();
        }

        public RestResponse SendRequest(RestRequest request)
        {
            var url = (this.configuration.BaseAddress ?? string.Empty).TrimEnd('/');
            if (!string.IsNullOrEmpty(request.EndPoint))
            {
                url = url.Length == 0 ? request.EndPoint : url + "/" + request.EndPoint.TrimStart('/');
            }

            if (request.Parameters.Count > 0)
            {
                url += (url.Contains('?') ? "&" : "?") + string.Join("&", request.Parameters.Select(
                    p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            }

            using (var message = new HttpRequestMessage(request.Method, url) { Content = request.Content })
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(this.configuration.Timeout > 0 ? this.configuration.Timeout : 100)))
            {
                foreach (var accept in request.Accept)
                {
                    message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(accept));
                }

                using (var response = http.Send(message, timeout.Token))
                using (var reader = new StreamReader(response.Content.ReadAsStream(timeout.Token)))
                {
                    return new RestResponse(response.StatusCode, reader.ReadToEnd());
                }
            }
        }
    }
}
