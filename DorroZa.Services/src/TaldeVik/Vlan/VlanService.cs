/*
 * Reads and writes a device's VLAN configuration by running the GetVlanConfigurations and
 * SetVlanConfigurations CLI commands through the interpreter service. The private WrapDto
 * overloads turn model objects into CLI DTOs and the UnwrapDto overloads turn them back, field by
 * field. They recurse from a configuration to its port lists and interface, and from an aggregate
 * port to its members. Interfaces and ports are dispatched by runtime type, so a 4.x or 5.x
 * interface and an aggregate port keep their subclass across the conversion. The only state is the
 * interpreter service, so calls do not affect each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;
using DorroZa.Services.Cli;
using VendorBranding;

namespace DorroZa.Services.TaldeVik.Vlan
{
    public class VlanService : IVlanService
    {
        /// <summary>
        /// Runs both CLI commands of this class; set once in the constructor.
        /// </summary>
        private readonly IInterpreterService m_interpreterService;

        public VlanService(IInterpreterService interpreterService)
        {
            if (interpreterService == null)
            {
                throw new ArgumentNullException("interpreterService");
            }

            m_interpreterService = interpreterService;
        }

        public DeviceConfiguration GetConfiguration(IDeviceReference deviceReference)
        {
            // Delegates with CancellationToken.None, so this read cannot be cancelled.
            return GetConfiguration(deviceReference, CancellationToken.None);
        }

        public DeviceConfiguration GetConfiguration(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            var dto = m_interpreterService.Execute(deviceReference, cancellationToken,
                () => new GetVlanConfigurations());

            // AllPorts and each configuration's port lists are unwrapped separately, so one
            // physical port becomes several distinct Port objects; match ports by name or ID, not
            // by reference. A null list in the DTO makes Select throw ArgumentNullException.
            var result = new DeviceConfiguration
            {
                AllPorts = dto.AllPorts.Select(UnwrapDto).ToList(),
                Configurations = dto.Configurations.Select(UnwrapDto).ToList()
            };
            return result;
        }

        public SetVlanConfigurationsResults SetConfiguration(IDeviceReference deviceReference, IList<Configuration> deviceVlanConfigurations)
        {
            // Always passes CancellationToken.None. Select is lazy, so each configuration is
            // wrapped only when the command enumerates the sequence, and again on each further
            // enumeration; edits to the input list made before then are seen.
            return m_interpreterService.Execute(deviceReference, CancellationToken.None,
                () => new SetVlanConfigurations(deviceVlanConfigurations.Select(WrapDto)));
        }

        #region Wrap & Unwrap

        /// <summary>
        /// Copies the scalar fields and builds new lists for the three port groups, wrapping each
        /// port and the interface by runtime type; a null port list throws ArgumentNullException
        /// from Select.
        /// </summary>
        private DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.Configuration WrapDto(Configuration config)
        {
            var result = new DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.Configuration
            {
                Vid = config.Vid,
                Name = config.Name,
                TaggedPorts = config.TaggedPorts.Select(WrapDto).ToList(),
                UntaggedPorts = config.UntaggedPorts.Select(WrapDto).ToList(),
                UnconfiguredPorts = config.UnconfiguredPorts.Select(WrapDto).ToList(),
                Interface = WrapDto(config.Interface),
                IgmpSnoopingEnabled = config.IgmpSnoopingEnabled,
                Priority = WrapDto(config.Priority)
            };

            return result;
        }

        /// <summary>
        /// Inverse of the configuration WrapDto: the same fields, new lists, and ports and
        /// interface rebuilt as model objects of the matching subclass.
        /// </summary>
        private Configuration UnwrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.Configuration dto)
        {
            var result = new Configuration
            {
                Vid = dto.Vid,
                Name = dto.Name,
                TaggedPorts = dto.TaggedPorts.Select(UnwrapDto).ToList(),
                UntaggedPorts = dto.UntaggedPorts.Select(UnwrapDto).ToList(),
                UnconfiguredPorts = dto.UnconfiguredPorts.Select(UnwrapDto).ToList(),
                Interface = UnwrapDto(dto.Interface),
                IgmpSnoopingEnabled = dto.IgmpSnoopingEnabled,
                Priority = UnwrapDto(dto.Priority)
            };

            return result;
        }

        /// <summary>
        /// Any interface that is not TaldeVik4XInterface is cast to TaldeVik5XInterface, so another
        /// subclass throws InvalidCastException. A null interface takes the 5.x branch and then
        /// throws NullReferenceException on property access.
        /// </summary>
        private DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.Interface WrapDto(Interface @interface)
        {
            if (@interface is TaldeVik4XInterface)
            {
                // The cast changes the static type so overload resolution picks the 4.x overload;
                // without it the call would resolve to this method again and recurse without end.
                return WrapDto((TaldeVik4XInterface)@interface);
            }
            else
            {
                return WrapDto((TaldeVik5XInterface)@interface);
            }
        }

        /// <summary>
        /// Mirrors the interface WrapDto: any DTO that is not the 4.x type is cast to the 5.x type,
        /// so another DTO subclass throws InvalidCastException. A null DTO passes the cast and then
        /// throws NullReferenceException when its properties are read.
        /// </summary>
        private Interface UnwrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.Interface dto)
        {
            if (dto is DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.TaldeVik4XInterface)
            {
                return UnwrapDto((DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.TaldeVik4XInterface)dto);
            }
            else
            {
                return UnwrapDto((DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.TaldeVik5XInterface)dto);
            }
        }

        /// <summary>
        /// Copies the enabled, SSH, HTTP, HTTPS and SNMP flags, Distance, and the 4.x address and
        /// IP flags; the CidrAddress values are assigned directly.
        /// </summary>
        private DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.TaldeVik4XInterface WrapDto(TaldeVik4XInterface @interface)
        {
            return new DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.TaldeVik4XInterface
            {
                IsEnabled = @interface.IsEnabled,
                IsIpAddressEnabled = @interface.IsIpAddressEnabled,
                PrimaryAddress = @interface.PrimaryAddress,
                SecondaryAddress = @interface.SecondaryAddress,
                IsSshEnabled = @interface.IsSshEnabled,
                IsHttpEnabled = @interface.IsHttpEnabled,
                IsHttpsEnabled = @interface.IsHttpsEnabled,
                IsIpConfigEnabled = @interface.IsIpConfigEnabled,
                IsSnmpEnabled = @interface.IsSnmpEnabled,
                Distance = @interface.Distance,
            };
        }

        /// <summary>
        /// The Addresses array reference is handed over as is, so model and DTO share one array;
        /// replacing an element through either is visible in the other.
        /// </summary>
        private DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.TaldeVik5XInterface WrapDto(TaldeVik5XInterface @interface)
        {
            return new DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.TaldeVik5XInterface
            {
                IsEnabled = @interface.IsEnabled,
                IsSshEnabled = @interface.IsSshEnabled,
                IsHttpEnabled = @interface.IsHttpEnabled,
                IsHttpsEnabled = @interface.IsHttpsEnabled,
                IsSnmpEnabled = @interface.IsSnmpEnabled,
                Distance = @interface.Distance,
                Addresses = @interface.Addresses,
                IsLinkLocalAddressEnabled = @interface.IsLinkLocalAddressEnabled,
                IsDhcpEnabled = @interface.IsDhcpEnabled,
            };
        }

        /// <summary>
        /// Object initializers run after the constructor, so Interface's defaults of Distance 16
        /// and IsEnabled true are overwritten by the DTO's values.
        /// </summary>
        private TaldeVik4XInterface UnwrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.TaldeVik4XInterface dto)
        {
            return new TaldeVik4XInterface
            {
                IsEnabled = dto.IsEnabled,
                IsIpAddressEnabled = dto.IsIpAddressEnabled,
                PrimaryAddress = dto.PrimaryAddress,
                SecondaryAddress = dto.SecondaryAddress,
                IsSshEnabled = dto.IsSshEnabled,
                IsHttpEnabled = dto.IsHttpEnabled,
                IsHttpsEnabled = dto.IsHttpsEnabled,
                IsIpConfigEnabled = dto.IsIpConfigEnabled,
                IsSnmpEnabled = dto.IsSnmpEnabled,
                Distance = dto.Distance
            };
        }

        /// <summary>
        /// Likewise the empty Addresses array set by the constructor is replaced by the DTO's array
        /// reference, null included.
        /// </summary>
        private TaldeVik5XInterface UnwrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.TaldeVik5XInterface dto)
        {
            return new TaldeVik5XInterface
            {
                IsEnabled = dto.IsEnabled,
                IsSshEnabled = dto.IsSshEnabled,
                IsHttpEnabled = dto.IsHttpEnabled,
                IsHttpsEnabled = dto.IsHttpsEnabled,
                IsSnmpEnabled = dto.IsSnmpEnabled,
                Distance = dto.Distance,
                IsLinkLocalAddressEnabled = dto.IsLinkLocalAddressEnabled,
                IsDhcpEnabled = dto.IsDhcpEnabled,
                Addresses = dto.Addresses
            };
        }

        private DorroZa.Cli.TaldeVik.Commands.Dto.Port WrapDto(Port port)
        {
            // Reads Frnt and Rstp with no null check. IsEitherPort has no setter and is derived
            // from IsMPort and IsNPort, so only those two are copied.
            if (port is AggregatePort)
            {
                // ComponentPorts are wrapped with this same method, so nested aggregates are
                // followed to any depth; a null member list throws ArgumentNullException.
                return new DorroZa.Cli.TaldeVik.Commands.Dto.AggregatePort
                {
                    Name = port.PortName,
                    LldpPortId = port.PortId,
                    Frnt = new DorroZa.Cli.TaldeVik.Commands.Dto.Port.FrntAttributes
                    {
                        IsNPort = port.Frnt.IsNPort,
                        IsMPort = port.Frnt.IsMPort
                    },
                    Rstp = new DorroZa.Cli.TaldeVik.Commands.Dto.Port.RstpAttributes
                    {
                        IsEnabled = port.Rstp.IsEnabled,
                        IsAdminEdge = port.Rstp.IsAdminEdge
                    },
                    ComponentPorts = ((AggregatePort)port).ComponentPorts.Select(WrapDto).ToList(),
                };
            }
            else
            {
                // A plain port gets the same name, ID, Frnt and Rstp fields, without a member
                // list.
                return new DorroZa.Cli.TaldeVik.Commands.Dto.Port
                {
                    Name = port.PortName,
                    LldpPortId = port.PortId,
                    Frnt = new DorroZa.Cli.TaldeVik.Commands.Dto.Port.FrntAttributes
                    {
                        IsNPort = port.Frnt.IsNPort,
                        IsMPort = port.Frnt.IsMPort
                    },
                    Rstp = new DorroZa.Cli.TaldeVik.Commands.Dto.Port.RstpAttributes
                    {
                        IsEnabled = port.Rstp.IsEnabled,
                        IsAdminEdge = port.Rstp.IsAdminEdge
                    }
                };
            }

        }

        /// <summary>
        /// Inverse of the port WrapDto: an aggregate DTO becomes an AggregatePort whose members are
        /// unwrapped recursively, and any other DTO becomes a plain Port. The initializer replaces
        /// the attribute objects made by Port's constructor with new ones filled from the DTO.
        /// </summary>
        private Port UnwrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Port dto)
        {
            if (dto is DorroZa.Cli.TaldeVik.Commands.Dto.AggregatePort)
            {
                return new AggregatePort
                {
                    PortName = dto.Name,
                    PortId = dto.LldpPortId,
                    Frnt = new Port.FrntAttributes
                    {
                        IsMPort = dto.Frnt.IsMPort,
                        IsNPort = dto.Frnt.IsNPort
                    },
                    Rstp = new Port.RstpAttributes
                    {
                        IsEnabled = dto.Rstp.IsEnabled,
                        IsAdminEdge = dto.Rstp.IsAdminEdge
                    },
                    ComponentPorts = ((DorroZa.Cli.TaldeVik.Commands.Dto.AggregatePort)dto).ComponentPorts.Select(UnwrapDto).ToList()
                };
            }
            else
            {
                return new Port
                {
                    PortName = dto.Name,
                    PortId = dto.LldpPortId,
                    Frnt = new Port.FrntAttributes
                    {
                        IsMPort = dto.Frnt.IsMPort,
                        IsNPort = dto.Frnt.IsNPort
                    },
                    Rstp = new Port.RstpAttributes
                    {
                        IsEnabled = dto.Rstp.IsEnabled,
                        IsAdminEdge = dto.Rstp.IsAdminEdge
                    }
                };
            }


        }

        /// <summary>
        /// Enum casts do not check their value, so any Int32 passes through; for example 99 becomes
        /// (VlanPriority)99 even if no member has that value.
        /// </summary>
        private VlanPriority UnwrapDto(Int32 priority)
        {
            return (VlanPriority)priority;
        }

        /// <summary>
        /// Casts the enum back to its number, the inverse of UnwrapDto(Int32).
        /// </summary>
        private Int32 WrapDto(VlanPriority priority)
        {
            return (Int32)priority;
        }


        #endregion
    }
}
