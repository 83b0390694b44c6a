/*
 * Reads and writes project template files. Save wraps a template in a version 1.0
 * ProjectContainer, encrypting it through the password service when a password is given, and
 * serializes it as UTF-8 XML. Load reverses this, rejecting any other version and any password
 * that does not match whether the file is encrypted. A null, empty or whitespace password means no
 * encryption in both directions.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using DorroZa.Common;
using DorroZa.DataAccess.ProjectTemplates.Dto;

namespace DorroZa.DataAccess.ProjectTemplates
{
	public class IoService : IIoService
	{
		public IoService(IPasswordProtectionService passwordProtectionService, IFileSystemService fileSystemService, IXmlSerializationService xmlSerializationService)
		{
			if (passwordProtectionService == null) throw new ArgumentNullException("passwordProtectionService");
			if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");
			if (xmlSerializationService == null) throw new ArgumentNullException("xmlSerializationService");

			m_passwordProtectionService = passwordProtectionService;
			m_fileSystemService = fileSystemService;
			m_xmlSerializationService = xmlSerializationService;
		}

		public void Save(string path, ProjectTemplate template, string password)
		{
			password = NormalizePassword(password);

			var projectContainer = new ProjectContainer {Version = s_thisVersion};
			if (password != null)
				projectContainer.EncryptedProjectTemplate = m_passwordProtectionService.Encrypt(template, password);
			else
				projectContainer.ProjectTemplate = template;

			using (var tw = m_fileSystemService.NewStreamWriter(path, false, Encoding.UTF8))
			{
				var xmlSerializer = m_xmlSerializationService.CreateSerializer(typeof(ProjectContainer), Static.SerializableTypes);
				xmlSerializer.Serialize(tw, projectContainer);
			}
		}

		/// <summary>
		/// Blank passwords become null, so "" and "   " are handled exactly like no password on
		/// both save and load.
		/// </summary>
		private string NormalizePassword(string password)
		{
			return string.IsNullOrWhiteSpace(password) ? null : password;
		}

		public ProjectTemplate Load(string path, string password)
		{
			password = NormalizePassword(password);

			using (var sr = m_fileSystemService.NewStreamReader(path, Encoding.UTF8))
			{
				var xmlSerializer = m_xmlSerializationService.CreateSerializer(typeof(ProjectContainer), Static.SerializableTypes);
				var projectContainer = xmlSerializer.Deserialize<ProjectContainer>(sr);

				// The != operator on Version compares component values. A stored "1.0" passes,
				// while "1.0.0" (its build is 0, not undefined) or a missing attribute (null)
				// throws.
				if (projectContainer.Version != s_thisVersion)
					throw new ArgumentException("Unknown version in project template", "path");

				// An encrypted file opened without a password, or a plain file opened with one,
				// raises InvalidPasswordException before any decryption is attempted.
				if (projectContainer.EncryptedProjectTemplate != null && password == null || projectContainer.EncryptedProjectTemplate == null && password != null)
					throw new InvalidPasswordException();

				try
				{
					return projectContainer.EncryptedProjectTemplate != null
						? m_passwordProtectionService.Decrypt(projectContainer.EncryptedProjectTemplate, password)
						: projectContainer.ProjectTemplate;
				}
				catch (CryptographicException ex)
				{
					// Decryption failures that surface as CryptographicException are reported as a
					// wrong password as well.
					throw new InvalidPasswordException(ex);
				}
			}
		}

		/// <summary>
		/// Written into every saved file and required to match exactly on load.
		/// </summary>
		private static readonly System.Version s_thisVersion = new System.Version(1, 0);

		private readonly IPasswordProtectionService m_passwordProtectionService;
		private readonly IFileSystemService m_fileSystemService;
		private readonly IXmlSerializationService m_xmlSerializationService;
	}
}
