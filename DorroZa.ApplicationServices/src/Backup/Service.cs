/*
 * Starts one backup command per device through the command runner and passes the device itself as
 * the runner context. It reports a start message with the device count first, then a null progress
 * event once every device task has settled. The returned task carries any fault or cancellation
 * from those device tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Backup
{
	/// <summary>
	/// Runs backups on all devices in parallel and shows progress while they run.
	/// </summary>
	public class Service : IService
	{
		private readonly ICommandRunnerService m_commandRunnerService;
	    private readonly IBackupCommandFactory m_backupCommandFactory;
		private readonly IStatusReporter m_statusReporter;


	    public Service(ICommandRunnerService commandRunnerService, IBackupCommandFactory backupCommandFactory,
            IStatusReporter statusReporter)
        {
            if (commandRunnerService == null)
                throw new ArgumentNullException(nameof(commandRunnerService));

            if (backupCommandFactory == null) throw new ArgumentNullException(nameof(backupCommandFactory));
            
            if(statusReporter == null) throw new ArgumentNullException(nameof(statusReporter));

			m_commandRunnerService = commandRunnerService;
			m_backupCommandFactory = backupCommandFactory;
			m_statusReporter = statusReporter;
		}

		public Task Backup(IEnumerable<IDeviceNode> devicesEnum, CancellationToken cancellationToken)
		{
			// Materialised once so the count and the commands see the same devices.
			var devices = devicesEnum.ToArray();
			m_statusReporter.ReportProgress(new StatusProgressEvent($"Backing up {devices.Length} devices..."));
			// The continuation runs whether the devices succeed, fail or are cancelled, so
			// progress is always cleared. Returning t and unwrapping gives the caller the WhenAll
			// outcome itself rather than the continuation's own success. With no devices, WhenAll
			// completes at once.
			return Task.WhenAll(devices.Select(d => m_commandRunnerService.RunCommand(d, m_backupCommandFactory.Create(d, cancellationToken))))
				.ContinueWith(t => { m_statusReporter.ReportProgress(null); return t; }).Unwrap();
		}


	}
}
