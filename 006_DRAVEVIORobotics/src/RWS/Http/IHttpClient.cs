/*
 * Async HTTP client: each verb call returns a task of IResponse. GET, POST and PUT also have
 * overloads that take a CancellationToken. POST and PUT take an RWSRequest rather than a bare URI.
 * Other members encode name-value pairs as form data and expose cookies, user name and password.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Collections.Specialized;
using System;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RWS.Http
{
    public interface IHttpClient
    {
        Task<IResponse> DoDelete(System.Uri uri);
        Task<IResponse> DoGet(System.Uri uri);
        Task<IResponse> DoGet(System.Uri uri, CancellationToken ct);
        Task<IResponse> DoHead(System.Uri uri);
        Task<IResponse> DoOption(System.Uri uri);
        Task<IResponse> DoPost(RWSRequest request);
        Task<IResponse> DoPost(RWSRequest request, CancellationToken ct);
        Task<IResponse> DoPut(RWSRequest request);
        Task<IResponse> DoPut(RWSRequest request, CancellationToken ct);
        string ToFormData(NameValueCollection nameValuePair);
        System.Net.CookieCollection GetCookies();
        string GetUserName();
        string GetPassword();
    }
}
