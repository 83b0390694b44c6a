/*
 * Enables and configures spanning tree, or disables it, starting at root and committing running
 * config to startup afterwards. Enabling enters "/config/spanning-tree", checks the entry output
 * and applies the global settings. It then visits each port's sub-context, returning to
 * spanning-tree after each port. Disabling runs DisableStp from "/config". On failure, either path
 * aborts every open context back to "/" and rethrows, so nothing is committed.
 */
using System;

using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Internal;
using DorroZa.Cli.TaldeVik.Commands.Internal.Stp;
using System.Collections.Generic;

namespace DorroZa.Cli.TaldeVik.Commands
{
	/// <summary>Configure STP on a TaldeVik device.</summary>
	public class SetStpConfiguration : Command
	{
		#region Construction

		/// <summary>Constructor.</summary>
		/// <param name="stpConfiguration">STP configuration to set on the device.</param>
		public SetStpConfiguration(StpConfiguration stpConfiguration)
		{
			if (stpConfiguration == null)
				throw new ArgumentNullException(nameof(stpConfiguration));
			ConfigurationValues = stpConfiguration;
		}

		#endregion

		#region Properties		
		
		/// <summary>STP configuration values.</summary>
		public StpConfiguration ConfigurationValues { get; }

		#endregion

		#region Public methods

		/// <summary>
		/// Override of the command's business logic entry poit.
		/// </summary>
		public override void Execute()
		{
			ContextMustBe("/");
			// The constructor rejects null, so in practice only Enabled being false selects
			// deletion.
			if(ConfigurationValues == null || !ConfigurationValues.Enabled)
				DeleteStpSettings();
			else
				SetStpSettings();
			Exec(new CopyRunningToStart());
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Set per port STP settings.
		/// </summary>
		private void SetStpPortSettings()
		{
			foreach (StpPortConfiguration stpPortConfiguration in ConfigurationValues.Ports)
			{
				CheckCancellation();
				// The context name uses the lowercased qualified port name, while the expected
				// path uses PortToContextString, so the two forms may differ.
				var contextName = $"stp-port {stpPortConfiguration.PortName.QualifiedName.ToLower()}";
				var contextPath = $"/config/spanning-tree/stp-port-{stpPortConfiguration.PortName.PortToContextString()}";
				GoToContext(contextName, contextPath, false);
				ContextMustBe(contextPath);
				Exec(new SetStpPort(stpPortConfiguration));
				// The target path is passed explicitly, and the next check confirms the session is
				// back in spanning-tree before the next port.
				EndContext("/config/spanning-tree");
				ContextMustBe("/config/spanning-tree");
			}
		}

		/// <summary>
		/// Set a STP settings.
		/// </summary>
		private void SetStpSettings()
		{
			try
			{
				VerifyGotoStpContext(GoToContextWithOutput("/config/spanning-tree"));
				ContextMustBe("/config/spanning-tree");
				Exec(new SetStp(ConfigurationValues));
				SetStpPortSettings();
				EndContext();
				ContextMustBe("/config");
				EndContext();
				ContextMustBe("/");
			}
			catch
			{
				while (Session.CurrentContext.Path != "/")
					AbortContext();
				throw;
			}
		}

		/// <summary>
		/// Deletes STP settings.
		/// </summary>
		private void DeleteStpSettings()
		{
			GoToContext("/config");
			ContextMustBe("/config");
			try
			{
				Exec(new DisableStp());
				EndContext();
				ContextMustBe("/");
			}
			catch
			{
				while (Session.CurrentContext.Path != "/")
					AbortContext();
				throw;
			}
		}

		private void VerifyGotoStpContext(IList<string> gotoStpContextOutput)
		{
			// Accepts empty output or the default-activation notice as the first line, ignoring
			// case; any other output throws.
			if (gotoStpContextOutput.Count != 0 && !string.Equals(gotoStpContextOutput[0], "Activating spanning-tree with default settings, type 'abort' to cancel.", StringComparison.OrdinalIgnoreCase))
				throw new CommandErrorException(gotoStpContextOutput);
		}

		#endregion
	}
}
