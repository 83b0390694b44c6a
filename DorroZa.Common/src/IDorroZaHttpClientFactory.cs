/*
 * Creates HTTP clients for a base URI, with an optional timeout.
 */
using System;

namespace DorroZa.Common
{
	public interface IDorroZaHttpClientFactory
	{
		IDorroZaHttpClient CreateClient(Uri baseUri, TimeSpan timeout);
		IDorroZaHttpClient CreateClient(Uri baseUri);
	}
}
