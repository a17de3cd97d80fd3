/*
 * Sends HTTP requests to a controller's web service and wraps each reply in an RWSResponse. The
 * constructor builds one handler that carries the user's credentials and a shared cookie
 * container, so every request after the log-on continues the same session. Each DoX method builds
 * an HttpRequestMessage, POST and PUT through ToMessage from an RWSRequest, and hands it to Send.
 * Send turns a 401 into an exception and returns every other status, errors included, as a
 * response that the caller checks and then releases with Consume.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.RWS.Http
{
    /// <summary>
    /// IHttpClient over System.Net.Http for a controller at https://ip:port. The user logs on with
    /// the user name and password (the handler answers the service's authentication challenge) and
    /// the session continues on the cookies the service sets; a refused log-on (401) throws
    /// UnauthorizedAccessException. Relative URIs are resolved against the base address.
    /// </summary>
    public class RwsHttpClient : IHttpClient
    {
        private readonly string userName;
        private readonly string password;
        /// <summary>
        /// The handler stores the service's session cookies here, and GetCookies reads them back
        /// from here.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();

        /// <summary>
        /// The underlying client; callers set its default request headers (Accept).
        /// </summary>
        public HttpClient BaseClient { get; }

        /// <param name="validateCertificate">False accepts the controller's own (self-signed)
        /// certificate.</param>
        public RwsHttpClient(string ipAddress, int port, string userName, string password, bool validateCertificate)
        {
            this.userName = userName;
            this.password = password;
            // With PreAuthenticate, once the service's challenge has been answered the handler
            // sends the credentials with later requests instead of waiting for a new 401 each
            // time.
            var handler = new HttpClientHandler
            {
                Credentials = new NetworkCredential(userName, password),
                PreAuthenticate = true,
                CookieContainer = cookies,
                UseCookies = true
            };
            if (!validateCertificate)
            {
                handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
            }
            BaseClient = new HttpClient(handler) { BaseAddress = new UriBuilder("https", ipAddress, port).Uri };
        }

        public Task<IResponse> DoDelete(Uri uri)
        {
            // DELETE, HEAD and OPTIONS take no token and cannot be cancelled.
            return Send(new HttpRequestMessage(HttpMethod.Delete, uri), CancellationToken.None);
        }

        public Task<IResponse> DoGet(Uri uri)
        {
            // Overloads without a token pass CancellationToken.None.
            return DoGet(uri, CancellationToken.None);
        }

        public Task<IResponse> DoGet(Uri uri, CancellationToken ct)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, uri), ct);
        }

        public Task<IResponse> DoHead(Uri uri)
        {
            return Send(new HttpRequestMessage(HttpMethod.Head, uri), CancellationToken.None);
        }

        public Task<IResponse> DoOption(Uri uri)
        {
            return Send(new HttpRequestMessage(HttpMethod.Options, uri), CancellationToken.None);
        }

        public Task<IResponse> DoPost(RWSRequest request)
        {
            return DoPost(request, CancellationToken.None);
        }

        public Task<IResponse> DoPost(RWSRequest request, CancellationToken ct)
        {
            return Send(ToMessage(HttpMethod.Post, request), ct);
        }

        public Task<IResponse> DoPut(RWSRequest request)
        {
            return DoPut(request, CancellationToken.None);
        }

        public Task<IResponse> DoPut(RWSRequest request, CancellationToken ct)
        {
            return Send(ToMessage(HttpMethod.Put, request), ct);
        }

        /// <summary>
        /// URL-encodes the pairs as "name=value&amp;name2=value2"; null for no pairs.
        /// </summary>
        public string ToFormData(NameValueCollection nameValuePair)
        {
            // Returns null rather than an empty string, so a caller can tell "no form data" from
            // an empty form.
            if (nameValuePair == null || nameValuePair.Count == 0)
            {
                return null;
            }
            // A key with several values yields one pair per value, and a null value yields
            // "name=". For example, key "a" with values "1" and "x y" gives "a=1&a=x%20y".
            return string.Join("&", nameValuePair.AllKeys.SelectMany(key => nameValuePair.GetValues(key)
                .Select(value => Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? ""))));
        }

        public CookieCollection GetCookies()
        {
            // Returns only the cookies whose domain and path match the base address.
            return cookies.GetCookies(BaseClient.BaseAddress);
        }

        public string GetUserName()
        {
            return userName;
        }

        public string GetPassword()
        {
            return password;
        }

        private static HttpRequestMessage ToMessage(HttpMethod method, RWSRequest request)
        {
            var message = new HttpRequestMessage(method, request.GetUri());
            object entity = request.GetEntity();
            // The parameters become the body only when no entity was set; an entity, even an empty
            // string, takes precedence. Parameters {mode=on, n=2} with no entity give the string
            // body "mode=on&n=2".
            if (entity == null && request.parameters.Count > 0)
            {
                entity = string.Join("&", request.parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            }
            if (entity is Stream stream)
            {
                message.Content = new StreamContent(stream);
            }
            else if (entity != null)
            {
                // Any other entity is sent as its ToString text. StringContent sets its own
                // text/plain Content-Type, which a Content-Type header on the request replaces
                // below.
                message.Content = new StringContent(entity.ToString());
            }
            foreach (KeyValuePair<string, string> header in request.GetHeaders())
            {
                // Content-* headers belong on the content. When there is no body they fall through
                // to the request headers.
                if (message.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                {
                    // Removing first drops the default that StringContent set; otherwise the
                    // request's value would be added beside it instead of replacing it.
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                else
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private async Task<IResponse> Send(HttpRequestMessage message, CancellationToken ct)
        {
            // ConfigureAwait(false) keeps the continuation off the caller's context, so callers
            // that block on .Result, as the examples do, do not deadlock on a single-threaded
            // context.
            HttpResponseMessage response = await BaseClient.SendAsync(message, ct).ConfigureAwait(false);
            // Only 401 throws. Other 4xx and 5xx replies come back as responses for the caller to
            // test with IsOk or IsError.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException("The controller refused the log-on of " + userName + ".");
            }
            return new RWSResponse(response);
        }
    }
}
