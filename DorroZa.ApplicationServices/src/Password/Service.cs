/*
 * Sets admin passwords on several devices at once. Each DevicePassword becomes a
 * set-admin-password command that the command runner executes. A continuation on the UI task
 * scheduler stores the new password on the device once its command completes. The combined task
 * yields true when no command faulted.
 */
namespace DorroZa.ApplicationServices.Password
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Common;
	using Commands;
	using Models.PhysicalNetwork;

	public class DevicePassword
	{
		/// <summary>
		/// Both arguments are required, but an empty password string passes these checks.
		/// </summary>
		public DevicePassword(IVendorDeviceNode device, string password)
		{
			if (device == null)
				throw new ArgumentNullException(nameof(device));
			if (password == null)
				throw new ArgumentNullException(nameof(password));
			
			Password = password;
			Device = device;
		}

		public IVendorDeviceNode Device { get; }
		public string Password { get; }
	}

	public class Service : IService
	{
		private readonly ICommandRunnerService m_commandRunnerService;
		private readonly ISetAdminPasswordCommandFactory m_setAdminPasswordCommandFactory;
		private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

		public Service(ICommandRunnerService commandRunnerService, ISetAdminPasswordCommandFactory setAdminPasswordCommandFactory, IUIThreadSynchronizer uiThreadSynchronizer)
		{
			if (commandRunnerService == null)
				throw new ArgumentNullException(nameof(commandRunnerService));
			if (setAdminPasswordCommandFactory == null)
				throw new ArgumentNullException(nameof(setAdminPasswordCommandFactory));
			if (uiThreadSynchronizer == null)
				throw new ArgumentNullException(nameof(uiThreadSynchronizer));

			m_commandRunnerService = commandRunnerService;
			m_setAdminPasswordCommandFactory = setAdminPasswordCommandFactory;
			m_uiThreadSynchronizer = uiThreadSynchronizer;
		}

		public Task<bool> SetPasswords(IEnumerable<DevicePassword> devicePasswords)
		{
			// Every continuation below shares this counter, and it is read only after Task.WhenAll
			// has seen them all finish.
			var errorCount = 0;
			return
				Task.WhenAll(
					devicePasswords.Select(
						d => m_commandRunnerService.RunCommand(d.Device, m_setAdminPasswordCommandFactory.Create(d.Device, d.Password)).ContinueWith(t =>
						{
							// A canceled command neither updates the stored password nor counts as
							// an error, so the result can still be true. With no devices at all,
							// the result is also true.
							if (t.Status == TaskStatus.RanToCompletion)
								d.Device.AdminPassword = d.Password;

							if (t.Exception != null)
								errorCount++;
						}, m_uiThreadSynchronizer.UITaskScheduler))).ContinueWith(t => errorCount == 0);
		}
	}
}
