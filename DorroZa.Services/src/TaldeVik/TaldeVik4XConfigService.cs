using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VendorBranding;

namespace DorroZa.Services.TaldeVik
{
	/// <summary>
	/// Service for TaldeVik 4.x devices that backs up and restores the running configuration through
	/// the device's HTTPS web form, logging in with the model's admin username.
	/// </summary>
	public class TaldeVik4XConfigService : ITaldeVik4XConfigService, DorroZa.Services.Config.IService
	{
		private readonly IDorroZaHttpSessionFactory m_httpSessionFactory;
		private readonly IVendor m_vendor;

		public TaldeVik4XConfigService(IDorroZaHttpSessionFactory httpSessionFactory, IVendor vendor)
		{
			if(httpSessionFactory == null)
			{
				throw new ArgumentNullException("httpSessionFactory");
			}

			if(vendor == null)
			{
				throw new ArgumentNullException("vendor");
			}

			m_httpSessionFactory = httpSessionFactory;
			m_vendor = vendor;
		}

		public async Task<byte[]> GetRunningConfigurationAsync(IDeviceReference deviceReference, CancellationToken cancellationToken)
		{
			var uri = new Uri(String.Format("https://{0}", deviceReference.IpAddress));

			var response = await m_httpSessionFactory
				.CreateAuthSession(uri, m_vendor.Devices.AdminUsername(deviceReference.Model), deviceReference.AdminPassword)
				.PostFormAsync("/", new Dictionary<string, string> {
					{ "action", "backup" },
					{ "command", "backup" }
				}, cancellationToken);

			if(!response.IsSuccessStatusCode)
			{
				throw new IOException(String.Format("HTTP response {0} during configuration backup, uri = {1}.", response.StatusCode, uri));
			}

			var configContents = response.Content.ReadAsStringAsync();
			// Wait with the token throws OperationCanceledException if cancellation is requested
			// before the body has been read; after it returns, Result does not block.
			configContents.Wait(cancellationToken);

			// All four words must appear and Contains is case-sensitive; for example a body with
			// username, admin and system but no hostname throws.
			if (new[] { "username", "admin", "system", "hostname" }.Any(s => !configContents.Result.Contains(s)))
			{
				throw new ApplicationException(String.Format("Invalid configuration file from {0}", deviceReference.IpAddress));
			}

			// The body was decoded to a string by ReadAsStringAsync, so the returned bytes are a
			// UTF-8 re-encoding of that text, whatever encoding the device sent.
			return Encoding.UTF8.GetBytes(configContents.Result);
		}

		public async Task SetRunningConfigurationAsync(IDeviceReference deviceReference, byte[] configurationFileContents, CancellationToken canncellationToken)
		{
			var uri = new Uri(String.Format("https://{0}", deviceReference.IpAddress));

			var response = await m_httpSessionFactory
				.CreateAuthSession(uri, m_vendor.Devices.AdminUsername(deviceReference.Model), deviceReference.AdminPassword)
				.PostAsync("/", BuildRestoreFormContent(configurationFileContents), canncellationToken);

			if (!response.IsSuccessStatusCode)
			{
				throw new IOException(String.Format("HTTP response {0} during configuration restore, uri = {1}", response.StatusCode, uri));
			}
		}

		private MultipartFormDataContent BuildRestoreFormContent(byte[] configurationFileContents)
		{
			var parameters = new Dictionary<string, string>();
			// Restore sends the same action value as backup; only the command field differs.
			parameters.Add("action", "backup");
			parameters.Add("command", "restore");

			var formContent = new MultipartFormDataContent();
			foreach (var formField in parameters)
			{
				formContent.Add(new StringContent(formField.Value), formField.Key);
			}
			// The file part comes after the two text fields, with field name restore_file and file
			// name restore.cfg.
			formContent.Add(new ByteArrayContent(configurationFileContents), "restore_file", "restore.cfg");

			return formContent;
		}
	}
}
