/*
 * Reads and writes a device's CPU limit settings by running get and set commands through the
 * interpreter service, converting between these service types and the CLI command DTOs. The
 * WrapDto overloads convert from DTO to service type and the UnwrapDto overloads convert back.
 * Enums on both sides are matched by member name through ToString and Enum.Parse, so each member
 * name must exist in both enums or Enum.Parse throws. Every call passes CancellationToken.None, so
 * these calls cannot be cancelled.
 */
using System;
using System.Threading;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto.CPU;
using DorroZa.Cli.TaldeVik.Commands.Dto.Eth;
using DorroZa.Services.Cli;

namespace DorroZa.Services.TaldeVik.CPU
{
	public class CpuLimitService : ICpuLimitService
	{
		private readonly IInterpreterService m_interpreterService;

		public CpuLimitService(IInterpreterService interpreterService)
		{
			if (interpreterService == null) throw new ArgumentNullException(nameof(interpreterService));
			m_interpreterService = interpreterService;
		}

		public void SetConfiguration(IDeviceReference deviceReference, Configuration configuration)
		{
			m_interpreterService.Execute(deviceReference, CancellationToken.None, () => new SetCpuLimitConfiguration(UnwrapDto(configuration)));
		}

		public Configuration GetConfiguration(IDeviceReference deviceReference)
		{
			return WrapDto(m_interpreterService.Execute(deviceReference, CancellationToken.None, () => new GetCpuLimitConfiguration()));
		}

		/// <summary>
		/// Reads data's members without a null check, so data must be non-null, unlike the
		/// speed-limit overload below.
		/// </summary>
		private Configuration WrapDto(CpuLimitConfiguration data)
		{
			return new Configuration
			{
				CpuLimitMode = WrapDto(data.CpuLimitMode),
				CpuSpeedLimit = WrapDto(data.CpuSpeedLimit)
			};
		}

		private CpuSpeedLimit WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.CPU.CpuSpeedLimit dto)
		{
			// A missing speed limit stays null instead of throwing.
			if (dto == null) return null;
			return new CpuSpeedLimit
			{
				Speed = dto.Speed,
				Unit = WrapDto(dto.Unit)
			};
		}

		private CpuLimitMode WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.CPU.CpuLimitMode dto)
		{
			// Mapping goes by name, not numeric value: a DTO mode named X becomes the service mode
			// named X even if the two enums number their members differently.
			return (CpuLimitMode)Enum.Parse(typeof(CpuLimitMode), dto.ToString());
		}

		private CpuSpeedLimitUnit WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.CPU.CpuSpeedLimitUnit dto)
		{
			return (CpuSpeedLimitUnit)Enum.Parse(typeof(CpuSpeedLimitUnit), dto.ToString());
		}

		/// <summary>
		/// Reads dto's members directly, so the configuration passed to SetConfiguration must be
		/// non-null.
		/// </summary>
		private CpuLimitConfiguration UnwrapDto(Configuration dto)
		{
			return new CpuLimitConfiguration
			{
				CpuLimitMode = UnwrapDto(dto.CpuLimitMode),
				CpuSpeedLimit = UnwrapDto(dto.CpuSpeedLimit)
			};
		}

		private DorroZa.Cli.TaldeVik.Commands.Dto.CPU.CpuSpeedLimit UnwrapDto(CpuSpeedLimit dto)
		{
			if (dto == null) return null;

			return new DorroZa.Cli.TaldeVik.Commands.Dto.CPU.CpuSpeedLimit
			{
				Speed = dto.Speed,
				Unit = UnwrapDto(dto.Unit)
			};
		}

		private DorroZa.Cli.TaldeVik.Commands.Dto.CPU.CpuLimitMode UnwrapDto(CpuLimitMode dto)
		{
			// The same by-name mapping as WrapDto, in the other direction.
			return (DorroZa.Cli.TaldeVik.Commands.Dto.CPU.CpuLimitMode) Enum.Parse(typeof (DorroZa.Cli.TaldeVik.Commands.Dto.CPU.CpuLimitMode), dto.ToString());
		}

		private DorroZa.Cli.TaldeVik.Commands.Dto.CPU.CpuSpeedLimitUnit UnwrapDto(CpuSpeedLimitUnit dto)
		{
			return (DorroZa.Cli.TaldeVik.Commands.Dto.CPU.CpuSpeedLimitUnit)Enum.Parse(typeof (DorroZa.Cli.TaldeVik.Commands.Dto.CPU.CpuSpeedLimitUnit), dto.ToString());
		}
	}

	public class CpuSpeedLimit
	{
		public CpuSpeedLimitUnit Unit { get; set; }
		public uint Speed { get; set; }

		/// <summary>
		/// Formats Speed with a suffix for its unit, for example Speed 5 with KiloFramesPerSecond
		/// gives "5k fps". Any unit not listed, including any later member, falls to the default
		/// and prints with an "M" suffix.
		/// </summary>
		public override string ToString()
		{
			switch (Unit)
			{
				case CpuSpeedLimitUnit.FramesPerSecond:
					return $"{Speed} fps";

				case CpuSpeedLimitUnit.KiloFramesPerSecond:
					return $"{Speed}k fps";

				case CpuSpeedLimitUnit.KiloBitsPerSecond:
					return $"{Speed}k";

				default:
					return $"{Speed}M";
			}
		}
	}
}
