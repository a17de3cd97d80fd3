/*
 * Response with a status code and headers read synchronously, and a body read asynchronously as a
 * stream, string or bytes. It also offers IsOk, IsError, ToAppState and Consume.
 */
using DRAVEVIO.Robotics.RWS.Xhtml;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RWS.Http
{
    public interface IResponse
    {
        HttpStatusCode GetStatus();
        Task<System.IO.Stream> GetStream();
        Task<string> GetString();
        Task<byte[]> GetBytes();
        Boolean IsOk();
        Boolean IsError();
        string GetHeader(string headerName);
        HttpResponseHeaders GetHeaders();
        Task<AppState> ToAppState();
        void Consume();
    }
}
