/*
 * HTTP client with blocking and cancellable asynchronous forms of three requests: GET, POST of
 * arbitrary HttpContent, and POST of form fields given as name-value pairs. Request URIs are
 * passed as strings. IsAuthenticated reports the client's authentication state.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DorroZa.Common
{
	public interface IDorroZaHttpClient
	{
		HttpResponseMessage Post(string requestUri, HttpContent content);
		HttpResponseMessage Get(string requestUri);
		HttpResponseMessage PostForm(string requestUri, IDictionary<string, string> formParameters);

		Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken);
		Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken);
		Task<HttpResponseMessage> PostFormAsync(string requestUri, IDictionary<string, string> formParameters, CancellationToken cancellationToken);

		bool IsAuthenticated { get; }
	}
}
