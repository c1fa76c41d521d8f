using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Server.Interfaces;

namespace SharedCore.Server
{
    /// <summary>
    /// Sends JSON requests over HTTP. The server's answer comes back as it is, whatever its status
    /// code, so callers can tell 200, 400, 401, 404, 409, 5xx apart. Only when no answer comes is
    /// there an exception: CONNECTION_ERROR when the server cannot be reached, OPERATION_TIMED_OUT
    /// when it does not answer in time.
    /// </summary>
    public class RestClient
    {
        private const string DEBUG_TAG = nameof(RestClient);
        private const string JSON_CONTENT_TYPE = "application/json";

        private static readonly HttpClient sharedHttpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly HttpClient httpClient;

        /// <param name="acceptAnyServerCertificate">When true, server certificates are not
        /// checked (for test servers with their own certificates); the app passes false.</param>
        public RestClient(bool acceptAnyServerCertificate)
        {
            if (acceptAnyServerCertificate)
            {
                HttpClientHandler handler = new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
                };
                httpClient = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
            }
            else
            {
                httpClient = sharedHttpClient;
            }
        }

        /// <summary>
        /// Applied to every request before it is sent.
        /// </summary>
        public IRestClientAuthenticator Authenticator { get; set; }

        /// <summary>
        /// Sends the request and returns the server's answer. The query (starting with "?", or
        /// a path part) is appended to the url as it is; a non-empty body is sent as JSON. With
        /// logContent the body is written to the log (masked); login calls pass false so no
        /// password reaches the log.
        /// </summary>
        public async Task<HttpResponseMessage> DoRequest(string url, HttpMethod method, string body, string query, List<KeyValuePair<string, string>> headers, bool logContent = true, int timeoutSeconds = 60)
        {
            string requestUrl = url + (query ?? string.Empty);
            HttpRequestMessage request = new HttpRequestMessage(method, requestUrl);

            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (header.Value == null)
                    {
                        continue;
                    }
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            if (!string.IsNullOrEmpty(body))
            {
                request.Content = new StringContent(body, Encoding.UTF8, JSON_CONTENT_TYPE);
            }

            if (Authenticator != null)
            {
                await Authenticator.Apply(method, request);
            }

            Logger.Debug(DEBUG_TAG, $"{method} {requestUrl}" + (logContent && !string.IsNullOrEmpty(body) ? $" body: {body.MaskWithStars()}" : string.Empty));

            using (CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds > 0 ? timeoutSeconds : 60)))
            {
                try
                {
                    HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, timeout.Token);
                    Logger.Debug(DEBUG_TAG, $"{method} {requestUrl} answered {(int)response.StatusCode} {response.StatusCode}");
                    return response;
                }
                catch (OperationCanceledException e) when (timeout.IsCancellationRequested)
                {
                    Logger.Warn(DEBUG_TAG, $"{method} {requestUrl} timed out after {timeoutSeconds} s");
                    throw new SharedCoreException(SharedCoreErrorCode.OPERATION_TIMED_OUT, $"No answer from {new Uri(requestUrl).Host} within {timeoutSeconds} s", e);
                }
                catch (HttpRequestException e)
                {
                    Logger.Warn(DEBUG_TAG, $"{method} {requestUrl} failed: {e.Message}");
                    throw new SharedCoreException(SharedCoreErrorCode.CONNECTION_ERROR, $"Unable to reach the server: {e.Message}", e);
                }
            }
        }
    }
}
