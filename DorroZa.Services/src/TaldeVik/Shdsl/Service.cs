/*
 * Converts SHDSL configuration and status between the service-layer types and the CLI command
 * DTOs, and runs the matching CLI command through the interpreter service. SetConfiguration
 * converts the service model to a DTO tree and runs SetShdslConfiguration. GetConfiguration runs
 * GetShdslStatus and converts the returned tree back. Each conversion is an overload,
 * MakeServiceDto toward service types and MakeCliDto toward CLI types, picked by the compile-time
 * parameter type. Runtime type checks then choose the subclass, so Paf-capable devices and CO
 * ports keep their extra fields in both directions. Both public methods pass
 * CancellationToken.None, so callers cannot cancel them.
 */
using System;
using System.Linq;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl;
using DorroZa.Common;
using DorroZa.Services.Cli;
using StatusDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.Status;
using PortStatusDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.PortStatus;
using DeviceConfigurationDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.DeviceConfiguration;
using PafCapableDeviceConfigurationDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.PafCapableDeviceConfiguration;
using PortConfigurationDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.PortConfiguration;
using CoPortConfigurationDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.CoPortConfiguration;
using CpePortConfigurationDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.CpePortConfiguration;
using LinkRateDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.LinkRate;
using AutoLinkRateDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.AutoLinkRate;
using TurboAutoLinkRateDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.TurboAutoLinkRate;
using ManualLinkRateDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.ManualLinkRate;
using GhsThresholdDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.GhsThreshold;
using NoiseMarginDto = DorroZa.Cli.TaldeVik.Commands.Dto.Shdsl.NoiseMargin;

namespace DorroZa.Services.TaldeVik.Shdsl
{
    public class Service : IService
    {
        private readonly IInterpreterService m_interpreterService;

        public Service(IInterpreterService interpreterService)
        {
            if (interpreterService == null)
            {
                throw new ArgumentNullException("interpreterService");
            }

            m_interpreterService = interpreterService;
        }

        /// <summary>
        /// Sets the configuration of the specified device.
        /// </summary>
        /// <param name="deviceReference">The target device.</param>
        /// <param name="deviceConfiguration">The desired configuration.</param>
        public void SetConfiguration(IDeviceReference deviceReference, DeviceConfiguration deviceConfiguration)
        {
            // The conversion sits inside the local function, so it runs only when the factory is
            // invoked, not when SetConfiguration is entered; conversion exceptions therefore
            // surface from within Execute.
            DorroZa.Cli.ICommand Command() => new SetShdslConfiguration(MakeCliDto(deviceConfiguration));
            m_interpreterService.Execute(deviceReference, System.Threading.CancellationToken.None, Command);
        }

        /// <summary>
        /// Gets the current configuration and status of the specified device.
        /// </summary>
        /// <param name="deviceReference">The target device.</param>
        /// <returns>The output of "Get Configuration" and "Get Status".</returns>
        public Status GetConfiguration(IDeviceReference deviceReference)
        {
            DorroZa.Cli.ICommand<StatusDto> Command() => new GetShdslStatus();
            // The command's generic type fixes the result type, so Execute returns the StatusDto
            // tree directly.
            StatusDto status = m_interpreterService.Execute(deviceReference, System.Threading.CancellationToken.None, Command);
            return MakeServiceDto(status);
        }

        private Status MakeServiceDto(StatusDto dto)
        {
            // A Paf-capable DTO yields a PafCapableDeviceConfiguration with Paf copied; any other
            // DTO yields a plain DeviceConfiguration. The shared fields are set afterwards on
            // whichever was built.
            var deviceConfiguration = dto.Configuration is PafCapableDeviceConfigurationDto pafCapableDeviceConfigurationDto
                ? (DeviceConfiguration)new PafCapableDeviceConfiguration()
                    {
                        Paf = pafCapableDeviceConfigurationDto.Paf
                    }
                : new DeviceConfiguration();
            deviceConfiguration.IsTurboCapable = dto.Configuration.IsTurboCapable;
            // Keys are kept as they are, and each value goes through the PortConfigurationDto
            // overload. A null PortConfigurations makes ToDictionary throw ArgumentNullException.
            deviceConfiguration.PortConfigurations = dto.Configuration.PortConfigurations.ToDictionary(kvp => kvp.Key, kvp => MakeServiceDto(kvp.Value));
            // Port statuses are converted key by key in the same way, so the result has the same
            // port names as the DTO.
            var status = new Status
            {
                Configuration = deviceConfiguration,
                PortStatuses = dto.PortStatuses.ToDictionary(kvp => kvp.Key, kvp => MakeServiceDto(kvp.Value))
            };
            return status;
        }

        private PortStatus MakeServiceDto(PortStatusDto portStatus)
        {
            var result = new PortStatus
            {
                IsLinkUp = portStatus.IsLinkUp
            };

            return result;
        }

        private PortConfiguration MakeServiceDto(PortConfigurationDto dto)
        {
            // CO ports also carry a link rate and a noise margin, each converted by its own
            // overload. Every other DTO subtype becomes a CpePortConfiguration. For example, a CO
            // DTO with a manual rate of 2048 becomes a CoPortConfiguration whose ManualLinkRate
            // has KiloBitsPerSecond 2048.
            var portConfiguration = dto is CoPortConfigurationDto co
                ? (PortConfiguration)new CoPortConfiguration()
                    {
                        LinkRate = MakeServiceDto(co.LinkRate),
                        NoiseMargin = MakeServiceDto(co.NoiseMargin)
                    }
                : new CpePortConfiguration();
            // These four fields are common to CO and CPE ports, so they are copied after the
            // subtype is chosen.
            portConfiguration.Emf = dto.Emf;
            portConfiguration.GhsThreshold = MakeServiceDto(dto.GhsThreshold);
            portConfiguration.LowJitter = dto.LowJitter;
            portConfiguration.IsEnabled = dto.IsEnabled;
            return portConfiguration;
        }

        private LinkRate MakeServiceDto(LinkRateDto dto)
        {
            // Turbo is tested first, then auto. Anything else is cast to the manual type, so a
            // null rate throws NullReferenceException when KiloBitsPerSecond is read, and an
            // unknown subtype throws InvalidCastException.
            if (dto is TurboAutoLinkRateDto t)
            {
                return new TurboAutoLinkRate();
            }

            if (dto is AutoLinkRateDto a)
            {
                return new AutoLinkRate();
            }

            var dtoAsManualLinkRateDto = (ManualLinkRateDto)dto;
            return new ManualLinkRate()
            {
                KiloBitsPerSecond = dtoAsManualLinkRateDto.KiloBitsPerSecond
            };
        }

        private GhsThreshold MakeServiceDto(GhsThresholdDto ghsThreshold)
        {
            // Medium shares the default branch, so any enum value not listed here maps to Medium.
            switch (ghsThreshold)
            {
                case GhsThresholdDto.Disabled:
                    return GhsThreshold.Disabled;

                case GhsThresholdDto.Low:
                    return GhsThreshold.Low;

                case GhsThresholdDto.High:
                    return GhsThreshold.High;

                case GhsThresholdDto.Medium:
                default:
                    return GhsThreshold.Medium;
            }
        }

        private NoiseMargin MakeServiceDto(NoiseMarginDto noiseMargin)
        {
            // Reliable shares the default branch, so any unlisted value maps to Reliable.
            switch (noiseMargin)
            {
                case NoiseMarginDto.Normal:
                    return NoiseMargin.Normal;

                case NoiseMarginDto.HighSpeed:
                    return NoiseMargin.HighSpeed;

                case NoiseMarginDto.Reliable:
                default:
                    return NoiseMargin.Reliable;
            }
        }

        private DeviceConfigurationDto MakeCliDto(DeviceConfiguration dto)
        {
            // Mirrors the read path: Paf is copied only when the service object is Paf-capable,
            // and otherwise a plain device DTO is built.
            var deviceConfigurationDto = dto is PafCapableDeviceConfiguration pafCapableDeviceConfiguration
                ? new PafCapableDeviceConfigurationDto()
                    {
                        Paf = pafCapableDeviceConfiguration.Paf
                    }
                : new DeviceConfigurationDto();
            deviceConfigurationDto.IsTurboCapable = dto.IsTurboCapable;
            // Each port configuration goes through the PortConfiguration overload of MakeCliDto. A
            // null dictionary throws from ToDictionary.
            deviceConfigurationDto.PortConfigurations = dto.PortConfigurations.ToDictionary(kvp => kvp.Key, kvp => MakeCliDto(kvp.Value));
            return deviceConfigurationDto;
        }

        private PortConfigurationDto MakeCliDto(PortConfiguration dto)
        {
            // A CO port gets a CO DTO with its link rate and noise margin converted. Any other
            // port becomes a CPE DTO, which drops nothing because CPE ports have no extra fields.
            var portConfigurationDto = dto is CoPortConfiguration coPortConfiguration
                ? new CoPortConfigurationDto()
                    {
                        LinkRate = MakeCliDto(coPortConfiguration.LinkRate),
                        NoiseMargin = MakeCliDto(coPortConfiguration.NoiseMargin)
                    }
                : (PortConfigurationDto)new CpePortConfigurationDto();
            portConfigurationDto.Emf = dto.Emf;
            portConfigurationDto.GhsThreshold = MakeCliDto(dto.GhsThreshold);
            portConfigurationDto.LowJitter = dto.LowJitter;
            portConfigurationDto.IsEnabled = dto.IsEnabled;
            return portConfigurationDto;
        }

        /// <summary>
        /// This uses the same order as the read path: turbo, then auto, then a cast to manual with
        /// the rate copied in kb/s. A null or unknown rate throws in the same way.
        /// </summary>
        private LinkRateDto MakeCliDto(LinkRate dto)
        {
            if (dto is TurboAutoLinkRate t)
            {
                return new TurboAutoLinkRateDto();
            }

            if (dto is AutoLinkRate a)
            {
                return new AutoLinkRateDto();
            }

            var dtoAsManualLinkRateDto = (ManualLinkRate)dto;
            return new ManualLinkRateDto()
            {
                KiloBitsPerSecond = dtoAsManualLinkRateDto.KiloBitsPerSecond
            };
        }

        /// <summary>
        /// Unlisted values fall back to Medium, matching the reverse mapping.
        /// </summary>
        private GhsThresholdDto MakeCliDto(GhsThreshold ghsThreshold)
        {
            switch (ghsThreshold)
            {
                case GhsThreshold.Disabled:
                    return GhsThresholdDto.Disabled;

                case GhsThreshold.Low:
                    return GhsThresholdDto.Low;

                case GhsThreshold.High:
                    return GhsThresholdDto.High;

                case GhsThreshold.Medium:
                default:
                    return GhsThresholdDto.Medium;
            }
        }

        /// <summary>
        /// Unlisted values fall back to Reliable, matching the reverse mapping.
        /// </summary>
        private NoiseMarginDto MakeCliDto(NoiseMargin noiseMargin)
        {
            switch (noiseMargin)
            {
                case NoiseMargin.Normal:
                    return NoiseMarginDto.Normal;

                case NoiseMargin.HighSpeed:
                    return NoiseMarginDto.HighSpeed;

                case NoiseMargin.Reliable:
                default:
                    return NoiseMarginDto.Reliable;
            }
        }
    }
}
