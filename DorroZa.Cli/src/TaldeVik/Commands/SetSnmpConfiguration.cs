/*
 * Applies or removes the SNMP configuration, starting at root and committing running config to
 * startup afterwards. A null configuration disables SNMP from "/config". Otherwise it enters
 * "/config/snmp", which accepts only empty output or the default-activation notice, and applies
 * the values. On failure, either path aborts open contexts back to "/" and rethrows, so the commit
 * is skipped.
 */
using System;

using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Internal;
using DorroZa.Cli.TaldeVik.Commands.Internal.Snmp;
using System.Collections.Generic;

namespace DorroZa.Cli.TaldeVik.Commands
{
	/// <summary>Configure SNMP on a TaldeVik device.</summary>
	public class SetSnmpConfiguration : Command
	{
		#region Construction

		/// <summary>Constructor.</summary>
		/// <param name="snmpConfiguration">SNMP configuration to set on the device.</param>
		public SetSnmpConfiguration(SnmpConfiguration snmpConfiguration)
		{
			ConfigurationValues = snmpConfiguration;
		}

		#endregion

		#region Properties		
		
		/// <summary>SNMP configuration values.</summary>
		public SnmpConfiguration ConfigurationValues { get; }

		#endregion

		#region Public methods

		/// <summary>
		/// Override of the command's business logic entry poit.
		/// </summary>
		public override void Execute()
		{
			ContextMustBe("/");
			// The constructor does not reject null; null here selects deletion of the SNMP
			// settings.
			if(ConfigurationValues == null)
				DeleteSnmpSettings();
			else
				SetSnmpSettings();
			Exec(new CopyRunningToStart());
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Set SNMP settings.
		/// </summary>
		private void SetSnmpSettings()
		{
			try
			{
				VerifyGotoSnmpContext(GoToContextWithOutput("/config/snmp"));
				ContextMustBe("/config/snmp");
				Exec(new SetSnmp(ConfigurationValues));
				EndContext();
				ContextMustBe("/config");
				EndContext();
				ContextMustBe("/");
			}
			catch
			{
				// Checked innermost first so both levels can be unwound before the rethrow.
				if (Session.CurrentContext.Path == "/config/snmp")
					AbortContext();
				if (Session.CurrentContext.Path == "/config")
					AbortContext();
				throw;
			}
		}

		/// <summary>
		/// Deletes SNMP settings.
		/// </summary>
		private void DeleteSnmpSettings()
		{
			GoToContext("/config");
			ContextMustBe("/config");
			try
			{
				Exec(new DisableSnmp());
				EndContext();
				ContextMustBe("/");
			}
			catch
			{
				AbortContext();
				ContextMustBe("/");
				throw;
			}
		}

		private void VerifyGotoSnmpContext(IList<string> gotoSnmpContextOutput)
		{
			// Empty output, or a first line equal to the activation notice (ignoring case), is
			// accepted; anything else throws with the output.
			if (gotoSnmpContextOutput.Count != 0 && !string.Equals(gotoSnmpContextOutput[0], "Activating SNMP with default settings, type 'abort' to cancel.", StringComparison.OrdinalIgnoreCase))
				throw new CommandErrorException(gotoSnmpContextOutput);
		}

		#endregion
	}
}
