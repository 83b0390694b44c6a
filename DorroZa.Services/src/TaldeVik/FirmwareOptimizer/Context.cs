/*
 * Caches firmware files for a single use, keyed by architecture, platform and product. Callers add
 * entries to Cache. Dispose then returns the temp files of the entries marked optimized to the
 * temp file service and leaves the other entries' files untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.FirmwareOptimizer
{
	public class Context : IDisposable
	{
		private readonly ITempFileSystemService m_tempFileSystemService;

		public Context(ITempFileSystemService tempFileSystemService)
		{
			if (tempFileSystemService == null) throw new ArgumentNullException(nameof(tempFileSystemService));
			m_tempFileSystemService = tempFileSystemService;
			Cache = new Dictionary<FirmwareKey, FirmwareInformation>();
		}

		public void Dispose()
		{
			// Dispose does not clear Cache, so calling it a second time passes the same paths to
			// FreeTempFile again.
			foreach (var kvp in Cache.Where(kvp => kvp.Value.IsOptimized))
			{
				m_tempFileSystemService.FreeTempFile(kvp.Value.FirmwareFile.Path);
			}
		}

		public IDictionary<FirmwareKey, FirmwareInformation> Cache { get; }
	}

	public class FirmwareInformation
	{
		public FirmwareInformation(FirmwareFile firmwareFile, bool isOptimized)
		{
			if (firmwareFile == null) throw new ArgumentNullException(nameof(firmwareFile));

			FirmwareFile = firmwareFile;
			IsOptimized = isOptimized;
		}

		public FirmwareFile FirmwareFile { get; }

		public bool IsOptimized { get; }
	}

	/// <summary>
	/// Value key over three strings, compared with ==, so comparison is ordinal and null parts are
	/// allowed and equal to each other.
	/// </summary>
	public class FirmwareKey
	{
		public FirmwareKey(string architecture, string platform, string product)
		{
			Architecture = architecture;
			Platform = platform;
			Product = product;
		}

		public string Architecture { get; }

		public string Platform { get; }

		public string Product { get; }

		public override bool Equals(object obj)
		{
			// Requires the exact FirmwareKey type, so instances of a derived type never equal a
			// FirmwareKey.
			if (obj == null || obj.GetType() != typeof(FirmwareKey)) return false;
			return Equals((FirmwareKey) obj);
		}

		private bool Equals(FirmwareKey other)
		{
			return Architecture == other.Architecture 
				&& Platform == other.Platform 
				&& Product == other.Product;
		}

		public override int GetHashCode()
		{
			unchecked     // Overflow is fine, just wrap
			{
				// Null parts hash as 0. Each step multiplies the running hash by 397 before XORing
				// in the next part, so swapping Platform and Product usually changes the hash.
				var hashCode = Architecture?.GetHashCode() ?? 0;
				hashCode = (hashCode * 397) ^ (Platform?.GetHashCode() ?? 0);
				hashCode = (hashCode * 397) ^ (Product?.GetHashCode() ?? 0);
				return hashCode;
			}
		}
	}
}
