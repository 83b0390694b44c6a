/*
 * Fakes an authenticated HTTP session by matching form fields to canned handlers instead of
 * sending requests. Every entry point parses the URI query into a dictionary and asks a
 * GetSimulatorFunction overload for a handler, answering 400 Bad Request when none matches. Raw
 * HttpContent posts are first flattened into a form dictionary and then go down the PostForm path.
 * The async members only run the synchronous ones on the thread pool, and no state is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using DorroZa.Common;

namespace DorroZa.Simulator.SimulatedServices
{
	internal class SimulatedDorroZaHttpClient : IDorroZaHttpClient
	{
		#region URI and parameter helpers

		private IEnumerable<string> SplitParamPairs(string queryMinusQuestionMark)
		{
			return queryMinusQuestionMark.Split('&');
		}

		private KeyValuePair<string, string> SplitParamPair(string paramPair)
		{
			// Splits on every '=', so "a=b=c" keeps only "b" as the value, and "flag" with no '='
			// maps to an empty value; nothing is URL-decoded.
			var tokens = paramPair.Split('=');
			return new KeyValuePair<string, string>(tokens[0], (tokens.Length > 1 ? tokens[1] : ""));
		}

		public IDictionary<string, string> ParseQuery(Uri uri)
		{
			// The extra SelectMany split on '&' changes nothing, as the pairs are already split; a
			// key repeated in the query makes ToDictionary throw, e.g. "?a=1&a=2".
			return uri.Query.TrimStart('?')
				.Split('&')
				.SelectMany(SplitParamPairs)
				.Select(SplitParamPair)
				.ToDictionary(kv => kv.Key, kv => kv.Value);
		}

		#endregion

		#region GET processing

		public HttpResponseMessage Get(string requestUri)
		{
			var uri = new Uri(requestUri);
			var queryParameters = ParseQuery(uri);
			// The query-only overload returns no handler, so every GET ends in 400 Bad Request.
			var simulatorFunction = GetSimulatorFunction(queryParameters);

			return (simulatorFunction == null)
				? new HttpResponseMessage(HttpStatusCode.BadRequest)
				: simulatorFunction(queryParameters);
		}

		#endregion

		#region IDorroZaHttpClient Members

		public Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken)
		{
			// The token only stops the work if it is cancelled before the task starts; Get itself
			// never checks it.
			return Task.Run(() => Get(requestUri), cancellationToken);
		}

		public HttpResponseMessage PostForm(string requestUri, IDictionary<string, string> formParameters)
		{
			var uri = new Uri(requestUri);
			var queryParameters = ParseQuery(uri);
			// Routing uses the form fields alone; the parsed query is only passed on to the
			// handler.
			var simulatorFunction = GetSimulatorFunction(queryParameters, formParameters);

			return (simulatorFunction == null)
				? new HttpResponseMessage(HttpStatusCode.BadRequest)
				: simulatorFunction(queryParameters, formParameters);
		}

		public Task<HttpResponseMessage> PostFormAsync(string requestUri, IDictionary<string, string> formParameters, CancellationToken cancellationToken)
		{
			return Task.Run(() => PostForm(requestUri, formParameters), cancellationToken);
		}

		public HttpResponseMessage Post(string requestUri, HttpContent content)
		{
			// Content of any type other than the two handled yields an empty dictionary, which
			// then gets 400.
			var formParameters = GetFormParameters(content);
			return PostForm(requestUri, formParameters);
		}

		public Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken)
		{
			return Task.Run(() => Post(requestUri, content), cancellationToken);
		}

		#endregion

		public bool IsAuthenticated { get { return true; } }

		#region Simulation functions

		private Func<IDictionary<string, string>, HttpResponseMessage> GetSimulatorFunction(
			IDictionary<string, string> queryParameters)
		{
			return null;
		}

		private Func<IDictionary<string, string>, IDictionary<string, string>, HttpResponseMessage> GetSimulatorFunction(
			IDictionary<string, string> queryParameters, IDictionary<string, string> formParameters)
		{
			string action = null;
			// A handler is chosen only when action is "backup" and command is "backup" or
			// "restore"; e.g. action=backup with command=list returns null and so 400.
			if (formParameters.TryGetValue("action", out action) && action == "backup")
			{
				string command = null;
				if (formParameters.TryGetValue("command", out command))
				{
					if (command == "backup") return SimulateBackupConfig;
					else if (command == "restore") return SimulateRestoreConfig;
				}
			}

			return null;
		}

		// Extracts POST parameters from HttpContent objects.
		// Only supports application/x-www-form-urlencoded and multipart/form-data encoding.
		// Prefered method is to avoid HttpContent parsing and use PostForm(string, IDictionary<string, string>) instead.
		private IDictionary<string, string> GetFormParameters(HttpContent content)
		{
			var formParameters = new Dictionary<string, string>();

			if (content is FormUrlEncodedContent)
			{
				// .Result blocks the calling thread until the body is read; ParseQueryString joins
				// repeated names into one comma-separated value, so Add sees each name once.
				var nameValues = HttpUtility.ParseQueryString(((FormUrlEncodedContent)content).ReadAsStringAsync().Result);
				foreach (var name in nameValues.Keys)
				{
					formParameters.Add((string)name, nameValues[(string)name]);
				}
			}
			else if (content is MultipartContent)
			{
				var formDataParts = ((MultipartContent)content).Where(IsFormDataPart);
				foreach (var formDataPart in formDataParts)
				{
					// Parts without a form-data disposition are skipped by the filter; two parts
					// with the same name make Add throw.
					formParameters.Add(formDataPart.Headers.ContentDisposition.Name, formDataPart.ReadAsStringAsync().Result);
				}
			}

			return formParameters;
		}

		private static bool IsFormDataPart(HttpContent content)
		{
			return content.Headers.ContentDisposition != null
				&& content.Headers.ContentDisposition.DispositionType == "form-data";
		}

		HttpResponseMessage SimulateBackupConfig(IDictionary<string, string> queryParameters, IDictionary<string, string> formParameters)
		{
			// The fixed body lets callers that save a backup get non-empty text without any
			// device.
			var response = new HttpResponseMessage(HttpStatusCode.OK)
			{
				Content = new StringContent("# This is fake configuration file.", Encoding.UTF8, "application/text")
			};
			return response;
		}

		HttpResponseMessage SimulateRestoreConfig(IDictionary<string, string> queryParameters, IDictionary<string, string> formParameters)
		{
			// Both dictionaries are ignored; any restore request succeeds with an empty 200 OK.
			return new HttpResponseMessage(HttpStatusCode.OK);
		}

		#endregion

	}
}
