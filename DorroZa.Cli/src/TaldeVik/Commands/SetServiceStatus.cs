/*
 * Sets which management services run on which VLAN interfaces. It enters "/config" from root if
 * needed and saves running config to startup only when it started at root. Devices meeting version
 * 5 get one listen list per service across all VLANs. Older devices get a per-VLAN "management"
 * list, merged with what "show" reports as running. The finally block aborts contexts until the
 * session is back at its starting path, so a caller already in "/config" keeps that context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Internal;

namespace DorroZa.Cli.TaldeVik.Commands
{
	/// <summary>Configure all service statuses of all VLANs on the TaldeVik device.</summary>
	public class SetServiceStatus : Command
	{
		#region Construction

		/// <summary>Create an instance of the command.</summary>
		/// <param name="serviceStatuses">Service statuses</param>
		public SetServiceStatus(IDictionary<uint, IEnumerable<ServiceStatus>> serviceStatuses)
		{
			if (serviceStatuses == null)
				throw new ArgumentNullException(nameof(serviceStatuses));

			ServiceStatuses = serviceStatuses;
		}

		#endregion

		#region Public overrides

		/// <summary>Executes the command on a TaldeVik device.</summary>
		public override void Execute()
		{
			// The starting path decides whether "/config" is entered and left here and whether the
			// result is committed; a caller starting in "/config" must commit itself.
			var initialContextLevel = Session.CurrentContext.Path;

			if (initialContextLevel == "/")
				GoToContext("/config");

			ContextMustBe("/config");
			try
			{
				if (OsVersion.Fullfills(DorroZa.Common.Version.Version5))
					Execute5X();
				else
					Execute4X();

				if(initialContextLevel == "/")
				{
					EndContext();
					Exec(new CopyRunningToStart());
				}
			}
			finally
			{
				while (Session.CurrentContext.Path != initialContextLevel)
					AbortContext();
			}
		}

		private void Execute5X()
		{
			// Every service starts with an empty VLAN set, so a service missing from the input is
			// turned off rather than left unchanged.
			var serviceListenerMap = new Dictionary<Service, ISet<uint>>
			{
				{ Service.Http, new HashSet<uint>() },
				{ Service.Https, new HashSet<uint>() },
				{ Service.Ssh, new HashSet<uint>() },
				{ Service.Telnet, new HashSet<uint>() },
				{ Service.Snmp, new HashSet<uint>() },
			};

			// Turns VLAN→services into service→VLANs, keeping only Running entries; each Service
			// must be one of the five map keys. E.g. {10: [Http Running, Ssh NotRunning], 20:
			// [Http Running]} gives Http→{10,20} and leaves the other sets empty.
			foreach(var vlanId in ServiceStatuses.Keys)
				foreach(var serviceStatus in ServiceStatuses[vlanId])
					if (serviceStatus.Mode != ServiceMode.Running)
						continue;
					else
						serviceListenerMap[serviceStatus.Service].Add(vlanId);

			foreach(var service in serviceListenerMap.Keys)
				if (serviceListenerMap[service].Any())
					ListenOnInterfaces(service, serviceListenerMap[service]);
				else
					TurnOffService(service);
		}

		private void ListenOnInterfaces(Service service, ISet<uint> vlanIds)
		{
			// HTTP and HTTPS go through the "web" command; other services use the lowercased enum
			// name, e.g. Ssh with {10,20} gives "ssh listen vlan10 vlan20".
			var qualifiedInterfaces = string.Join(" ", vlanIds.Select(id => $"vlan{id}"));
			if (service == Service.Http)
				Exec($"web listen {qualifiedInterfaces}");
			else if (service == Service.Https)
				Exec($"web ssl-listen {qualifiedInterfaces}");
			else
				Exec($"{service.ToString().ToLower()} listen {qualifiedInterfaces}");
		}

		private void TurnOffService(Service service)
		{
			// HTTP and HTTPS are not switched off but restricted to listen on "lo" only; other
			// services get "no <name>".
			if (service == Service.Http)
				Exec("web listen lo");
			else if (service == Service.Https)
				Exec("web ssl-listen lo");
			else
				Exec($"no {service.ToString().ToLower()}");
		}

		/// <summary>
		/// Enters one "if vlanN" context per key and ends it back to "/config" before the next. An
		/// empty computed service set sends "no management".
		/// </summary>
		private void Execute4X()
		{
			foreach (var id in ServiceStatuses.Keys)
			{
				ContextMustBe("/config");
				var iface = $"vlan{id}";
				var contextPath = $"/config/iface-{iface}";
				GoToContext($"if {iface}", contextPath);
				var servicesToEnable = FigureOutServicesToEnable(ServiceStatuses[id]).ToArray();
				var cmd = servicesToEnable.Any() ? $"management {string.Join(" ", servicesToEnable)}" : "no management";
				Exec(cmd);
				EndContext();
			}
		}

		#endregion

		#region Private methods

		/// <summary>Figure out which services to keep running.</summary>
		private IEnumerable<string> FigureOutServicesToEnable(IEnumerable<ServiceStatus> serviceStatusesToConfigure)
		{
			// Starts from the services that "show" reports in the current interface context and
			// applies only the given changes; services not mentioned keep their state. Exactly one
			// "Management:" line must appear, or Single throws. E.g. running "http ssh", with
			// Telnet Running and Ssh NotRunning, gives {http, telnet}.
			var runningServices = new HashSet<string>(GetCurrentlyRunningServices());
			foreach (var serviceStatus in serviceStatusesToConfigure)
				if (serviceStatus.Mode == ServiceMode.NotRunning)
					runningServices.Remove(serviceStatus.Service.ToString().ToLower());
				else
					runningServices.Add(serviceStatus.Service.ToString().ToLower());
			return runningServices;
		}

		/// <summary>Get the services that are reported to be running by the device.</summary>
		private IEnumerable<string> GetCurrentlyRunningServices()
			=> GetServiceNames(Exec("show").Single(IsManagementLine));

		/// <summary>Check that the output is a management line.</summary>
		private bool IsManagementLine(string line)
			=> s_rxManagementLine.IsMatch(line);

		/// <summary>Get the service names from the output line.</summary>
		private IEnumerable<string> GetServiceNames(string line)
			=> s_rxManagementLine.Match(line).Groups["slist"].Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

		#endregion

		#region Properties

		/// <summary>Service statuses to configure.</summary>
		public IDictionary<uint, IEnumerable<ServiceStatus>> ServiceStatuses { get; }

		#endregion

		#region Private fields

		/// <summary>Meant to match the management line of the `show' command.</summary>
		private static readonly Regex s_rxManagementLine = new Regex(@"^Management\s*\:\s*(?<slist>.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		#endregion
	}
}
