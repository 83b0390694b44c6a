/*
 * Builds one HTTP session object per CreateClient call for a device's web interface and sends GET,
 * raw POST and form POST requests through it. Each DorroZaHttpClient owns a CookieContainer wired
 * into its handler, so cookies the device sets on one response are sent on later requests, and
 * IsAuthenticated reads that same container. Relative request URIs resolve against the base URI
 * given at creation. The synchronous methods block on their async counterparts, and Dispose
 * releases the underlying HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;

namespace DorroZa.Services
{
    /// <summary>
    /// Makes HTTP clients for device web interfaces; each client keeps its own cookies, so a login
    /// made through it holds for its later requests.
    /// </summary>
    public class DorroZaHttpClientFactory : IDorroZaHttpClientFactory
    {
        public IDorroZaHttpClient CreateClient(Uri baseUri, TimeSpan timeout)
        {
            return new DorroZaHttpClient(baseUri, timeout);
        }

        /// <summary>
        /// Passing null keeps HttpClient's own default timeout, because the constructor only
        /// overrides it when a value is given.
        /// </summary>
        public IDorroZaHttpClient CreateClient(Uri baseUri)
        {
            return new DorroZaHttpClient(baseUri, null);
        }
    }

    /// <summary>
    /// A device web session over HttpClient. Devices present self-signed certificates, so the
    /// server certificate is not checked against a root. The session counts as authenticated once
    /// the device has set a session cookie.
    /// </summary>
    internal class DorroZaHttpClient : IDorroZaHttpClient, IDisposable
    {
        private readonly Uri m_baseUri;
        /// <summary>
        /// Shared by the handler and IsAuthenticated; one per instance, so two clients never share
        /// cookies.
        /// </summary>
        private readonly CookieContainer m_cookies = new CookieContainer();
        private readonly HttpClient m_client;

        public DorroZaHttpClient(Uri baseUri, TimeSpan? timeout)
        {
            if (baseUri == null) { throw new ArgumentNullException(nameof(baseUri)); }

            m_baseUri = baseUri;
            var handler = new HttpClientHandler
            {
                CookieContainer = m_cookies,
                ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true
            };
            m_client = new HttpClient(handler) { BaseAddress = baseUri };
            if (timeout.HasValue)
            {
                m_client.Timeout = timeout.Value;
            }
        }

        /// <summary>
        /// True when any cookie at all is stored for the base URI, not a particular one, so a
        /// cookie set before login would already count.
        /// </summary>
        public bool IsAuthenticated => m_cookies.GetCookies(m_baseUri).Count > 0;

        public HttpResponseMessage Post(string requestUri, HttpContent content)
        {
            // Blocks the caller until the response arrives and cannot be cancelled, since
            // CancellationToken.None is passed.
            return PostAsync(requestUri, content, CancellationToken.None).GetAwaiter().GetResult();
        }

        public HttpResponseMessage Get(string requestUri)
        {
            return GetAsync(requestUri, CancellationToken.None).GetAwaiter().GetResult();
        }

        public HttpResponseMessage PostForm(string requestUri, IDictionary<string, string> formParameters)
        {
            return PostFormAsync(requestUri, formParameters, CancellationToken.None).GetAwaiter().GetResult();
        }

        public Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken)
        {
            return m_client.PostAsync(requestUri, content, cancellationToken);
        }

        public Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken)
        {
            return m_client.GetAsync(requestUri, cancellationToken);
        }

        public Task<HttpResponseMessage> PostFormAsync(string requestUri, IDictionary<string, string> formParameters, CancellationToken cancellationToken)
        {
            // The dictionary is sent as application/x-www-form-urlencoded, e.g. {"a":"1","b":"x
            // y"} becomes a=1&b=x+y.
            return m_client.PostAsync(requestUri, new FormUrlEncodedContent(formParameters), cancellationToken);
        }

        public void Dispose()
        {
            m_client.Dispose();
        }
    }
}
