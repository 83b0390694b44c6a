/*
 * Encrypts a project template with AES under a key derived from a password, and decrypts it back.
 * Encrypt serializes the template to XML text, then derives key and IV with Rfc2898DeriveBytes
 * from the password and a fresh random salt, and returns salt and ciphertext as base64. Decrypt
 * rebuilds the same key and IV from the stored salt and reverses the steps. Key and IV must be
 * drawn in the same order on both sides, because each GetBytes call continues the same derived
 * byte stream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DorroZa.Common;
using DorroZa.DataAccess.ProjectTemplates.Dto;

namespace DorroZa.DataAccess.ProjectTemplates
{
	public class PasswordProtectionService : IPasswordProtectionService
	{
		public PasswordProtectionService(IXmlSerializationService xmlSerializationService)
		{
			if (xmlSerializationService == null) throw new ArgumentNullException("xmlSerializationService");
			m_xmlSerializationService = xmlSerializationService;
		}

		public ProjectTemplate Decrypt(EncryptedProjectTemplate encryptedProjectTemplate, string password)
		{
			// Salt is the base64 text written by Encrypt. A malformed value throws FormatException
			// here, outside the try below, so it is not turned into InvalidPasswordException.
			var rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, Convert.FromBase64String(encryptedProjectTemplate.Salt));

			var aesCryptoServiceProvider = new AesCryptoServiceProvider();
			// With the provider's default 256-bit key and 128-bit block, this draws 32 key bytes,
			// and the next line takes the following 16 bytes as the IV.
			aesCryptoServiceProvider.Key = rfc2898DeriveBytes.GetBytes(aesCryptoServiceProvider.KeySize / 8);
			aesCryptoServiceProvider.IV = rfc2898DeriveBytes.GetBytes(aesCryptoServiceProvider.BlockSize / 8);

			using (var iCryptoTransform = aesCryptoServiceProvider.CreateDecryptor(aesCryptoServiceProvider.Key, aesCryptoServiceProvider.IV))
			{
				using (var memoryStream = new MemoryStream(Convert.FromBase64String(encryptedProjectTemplate.CipherText)))
				{
					using (var cryptoStream = new CryptoStream(memoryStream, iCryptoTransform, CryptoStreamMode.Read))
					{
						using (var streamReader = new StreamReader(cryptoStream, Encoding.UTF8))
						{
							try
							{
								// A wrong password usually fails here with a padding error, or
								// yields text that does not deserialize. Either way, the exception
								// is rethrown as InvalidPasswordException.
								var clearText = streamReader.ReadToEnd();
								return Deserialize(clearText);
							}
							catch (Exception ex)
							{
								throw new InvalidPasswordException(ex);
							}
						}
					}
				}
			}

		}


		public EncryptedProjectTemplate Encrypt(ProjectTemplate projectTemplate, string password)
		{
			// This overload generates a random 32-byte salt. The salt is stored next to the
			// ciphertext so that Decrypt can derive the same key again.
			var rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, 32);

			var aesCryptoServiceProvider = new AesCryptoServiceProvider();
			aesCryptoServiceProvider.Key = rfc2898DeriveBytes.GetBytes(aesCryptoServiceProvider.KeySize / 8);
			aesCryptoServiceProvider.IV = rfc2898DeriveBytes.GetBytes(aesCryptoServiceProvider.BlockSize / 8);

			var clearText = Serialize(projectTemplate);

			using (var iCryptoTransform = aesCryptoServiceProvider.CreateEncryptor(aesCryptoServiceProvider.Key, aesCryptoServiceProvider.IV))
			{
				using (var memoryStream = new MemoryStream())
				{
					using (var cryptoStream = new CryptoStream(memoryStream, iCryptoTransform, CryptoStreamMode.Write))
					{
						using (var streamWriter = new StreamWriter(cryptoStream, Encoding.UTF8))
						{
							streamWriter.Write(clearText);
							// Flush pushes the writer's buffered text into the crypto stream, and
							// FlushFinalBlock writes the padded last block. Only then does
							// memoryStream hold the complete ciphertext, which is read back from
							// position 0.
							streamWriter.Flush();
							cryptoStream.FlushFinalBlock();
							memoryStream.Seek(0, SeekOrigin.Begin);
							var cipherText = new byte[memoryStream.Length];
							memoryStream.Read(cipherText, 0, (int) memoryStream.Length);
							return new EncryptedProjectTemplate
							{
								Salt = Convert.ToBase64String(rfc2898DeriveBytes.Salt, Base64FormattingOptions.None),
								CipherText = Convert.ToBase64String(cipherText, Base64FormattingOptions.InsertLineBreaks)
							};
						}
					}
				}
			}
		}


		private string Serialize(ProjectTemplate projectTemplate)
		{
			var xmlSerializer = m_xmlSerializationService.CreateSerializer(typeof(ProjectTemplate), Static.SerializableTypes);

			var stringBuilder = new StringBuilder();
			using (var stringWriter = new StringWriter(stringBuilder))
			{
				xmlSerializer.Serialize(stringWriter, projectTemplate);
			}

			return stringBuilder.ToString();
		}


		private ProjectTemplate Deserialize(string clearText)
		{
			var xmlSerializer = m_xmlSerializationService.CreateSerializer(typeof(ProjectTemplate), Static.SerializableTypes);

			using (var stringReader = new StringReader(clearText))
			{
				return xmlSerializer.Deserialize<ProjectTemplate>(stringReader);	
			}
		}


		private readonly IXmlSerializationService m_xmlSerializationService;
	}
}
