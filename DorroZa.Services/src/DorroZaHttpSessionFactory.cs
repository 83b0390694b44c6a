/*
 * Creates HTTP clients that are already logged in to a device's web interface. Each
 * CreateAuthSession overload gets a fresh client from the injected client factory, with or without
 * a timeout, and hands it to Login. Login posts the login form and returns that same client only
 * when the server answered with a success status and the client reports itself authenticated. The
 * returned client belongs to the caller, who must dispose it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using DorroZa.Common;

namespace DorroZa.Services
{
    /// <summary>
    /// Factory for authenticated HTTP sessions.
    /// </summary>
    public class DorroZaHttpSessionFactory : IDorroZaHttpSessionFactory
    {
        private readonly IDorroZaHttpClientFactory m_httpClientFactory;

        public DorroZaHttpSessionFactory(IDorroZaHttpClientFactory httpClientFactory)
        {
            if (httpClientFactory == null) { throw new ArgumentNullException(nameof(httpClientFactory)); }
            m_httpClientFactory = httpClientFactory;
        }


        /// <summary>
        /// The timeout goes to the client factory together with the base URI, and the login form is
        /// then posted through the client it returns.
        /// </summary>
        public IDorroZaHttpClient CreateAuthSession(Uri baseUri, string username, string password, 
            TimeSpan timeout)
        {
            return Login(username, password, m_httpClientFactory.CreateClient(baseUri, timeout));
        }

        public IDorroZaHttpClient CreateAuthSession(Uri baseUri, string username, string password)
        {
            return Login(username, password, m_httpClientFactory.CreateClient(baseUri));
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The client is disposed of by the caller")]
        private static IDorroZaHttpClient Login(string username, string password, IDorroZaHttpClient client)
        {
            var response = client.PostForm("/", new Dictionary<string, string>
            {
                ["action"] = "login",
                ["restore_action"] = "home",
                ["autorefresh"] = "0",
                ["command"] = "auth",
                ["uname"] = username,
                ["pass"] = password
            });
            // Two checks are needed because they catch different failures: a non-success status
            // throws HttpRequestException with the status code, while a successful reply to
            // rejected credentials is only caught by IsAuthenticated below.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"Failed to log in, HTTP status code = {response.StatusCode}");
            }

            if (!client.IsAuthenticated)
            {
                // Unable to log in, invalid credentials.
                throw new HttpRequestException("Invalid login.");
            }
            return client;
        }
    }
}
