/*
 * Reads a device's system information by running the GetSystemInfo CLI command through the
 * interpreter service. It then copies the architecture, platform and product strings from the
 * command's DTO into this namespace's SystemInfo type.
 */
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Services.Cli;
using System;
using System.Threading;
using DorroZa.Cli.TaldeVik.Commands.Dto;

namespace DorroZa.Services.TaldeVik.Sys
{
	public class SysService : ISysService
	{
		private readonly IInterpreterService m_interpreterService;

		public SysService(IInterpreterService interpreterService)
		{
			if(interpreterService == null)
			{
				throw new ArgumentNullException("interpreterService");
			}

			m_interpreterService = interpreterService;
		}

		public SystemInfo GetSystemInfo(IDeviceReference deviceReference, CancellationToken cancellationToken)
		{
			return WrapDto(m_interpreterService.Execute(deviceReference, cancellationToken, () => new GetSystemInfo()));
		}

		/// <summary>
		/// Copies field by field, so GetSystemInfo returns the service-layer type rather than the
		/// CLI DTO.
		/// </summary>
		private SystemInfo WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.SystemInfo systemInfo)
		{
			return new SystemInfo
			{
				Architecture = systemInfo.Architecture,
				Platform = systemInfo.Platform,
				Product = systemInfo.Product
			};
		}
	}
}
