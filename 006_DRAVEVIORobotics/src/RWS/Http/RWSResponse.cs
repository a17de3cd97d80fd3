using DRAVEVIO.Robotics.RWS.Xhtml;
using DRAVEVIO.Robotics.RWS.Xhtml.Parser;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RWS.Http
{
    /// <summary>
    /// The IResponse of RwsHttpClient, over an HttpResponseMessage whose body is buffered.
    /// </summary>
    public class RWSResponse : IResponse
    {
        private readonly HttpResponseMessage response;

        public RWSResponse(HttpResponseMessage response)
        {
            this.response = response;
        }

        public HttpStatusCode GetStatus()
        {
            return response.StatusCode;
        }

        public Task<Stream> GetStream()
        {
            return response.Content.ReadAsStreamAsync();
        }

        public Task<string> GetString()
        {
            return response.Content.ReadAsStringAsync();
        }

        public Task<byte[]> GetBytes()
        {
            return response.Content.ReadAsByteArrayAsync();
        }

        /// <summary>
        /// True for any 2xx status.
        /// </summary>
        public Boolean IsOk()
        {
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// True for a 4xx or 5xx status.
        /// </summary>
        public Boolean IsError()
        {
            return (int)response.StatusCode >= 400;
        }

        /// <summary>
        /// The first value of a response or content header, or null.
        /// </summary>
        public string GetHeader(string headerName)
        {
            if (response.Headers.TryGetValues(headerName, out var values) || response.Content.Headers.TryGetValues(headerName, out values))
            {
                return values.FirstOrDefault();
            }
            return null;
        }

        public HttpResponseHeaders GetHeaders()
        {
            return response.Headers;
        }

        public async Task<AppState> ToAppState()
        {
            return XHTMLAppStateParser.ToAppState(await GetString());
        }

        public void Consume()
        {
            response.Dispose();
        }
    }
}
