/*
 * Hands out a new simulated HTTP client for each session request, ignoring the URI, credentials
 * and timeout, so no login or network call takes place.
 */
using System;
using DorroZa.Common;
using DorroZa.Services;

namespace DorroZa.Simulator.SimulatedServices
{
	public class SimulatedDorroZaHttpSessionFactory : IDorroZaHttpSessionFactory
	{
		#region IDorroZaHttpSessionFactory Members

		public IDorroZaHttpClient CreateAuthSession(Uri baseUri, string username, string password, TimeSpan timeout)
		{
			return new SimulatedDorroZaHttpClient();
		}

		public IDorroZaHttpClient CreateAuthSession(Uri baseUri, string username, string password)
		{
			return new SimulatedDorroZaHttpClient();
		}

		#endregion
	}
}
