/*
 * Declares creating authenticated HTTP sessions, with or without an explicit timeout.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Services
{
    public interface IDorroZaHttpSessionFactory
    {
        IDorroZaHttpClient CreateAuthSession(Uri baseUri, string username, string password, TimeSpan timeout);
        IDorroZaHttpClient CreateAuthSession(Uri baseUri, string username, string password);
    }
}
