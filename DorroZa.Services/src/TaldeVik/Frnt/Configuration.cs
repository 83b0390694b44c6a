/*
 * Defines the FRNT mode, port pair and uplink coupling with value equality, and a service that
 * sets, persists and reads that configuration on a device through the interpreter, mapping to and
 * from the CLI DTOs. Equality on a configuration treats a single set port as equal whichever slot,
 * M or N, holds it. Couplings compare their uplinks position by position after sorting by port
 * name. Uplinks sort by port qualified name, ignoring case and priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.Frnt
{
	public class Configuration
	{
		public FrntMode Mode { get; set; }

		public SingleTaldeVikPortName PortMName { get; set; }

		public SingleTaldeVikPortName PortNName { get; set; }

		/// <summary>
		/// Counts the non-null port names, from 0 to 2.
		/// </summary>
		public int NumPortsSet => (PortMName == null ? 0 : 1) + (PortNName == null ? 0 : 1);

		public Coupling Coupling { get; set; }

		#region Conditional equality members

		protected bool Equals(Configuration other)
		{
			return Mode == other.Mode && PortsEquals(other) && Equals(Coupling, other.Coupling);
		}

		/// <summary>
		/// With one port set, the slot doesn't matter: PortM = X, PortN = null equals PortM = null,
		/// PortN = X. With two set, each slot must match its counterpart, so swapping M and N makes
		/// configurations unequal.
		/// </summary>
		private bool PortsEquals(Configuration other)
		{
			if (NumPortsSet != other.NumPortsSet) return false;
			if (NumPortsSet == 0 && other.NumPortsSet == 0) return true;
			if (NumPortsSet == 1)
			{
				var left = PortMName ?? PortNName;
				var right = other.PortMName ?? other.PortNName;
				return Equals(left, right);
			}
			return Equals(PortMName, other.PortMName) && Equals(PortNName, other.PortNName);
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj.GetType() == GetType() && Equals((Configuration) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Combines the mode as an int, the port hash and the coupling hash; a null
				// coupling adds 0.
				return (((int)Mode * 397) ^ (HashPorts())) * 397 ^ (Coupling?.GetHashCode() ?? 0);
			}
		}

		private int HashPorts()
		{
			if (NumPortsSet == 0) return 0;
			// Hashes a single port regardless of its slot, so configurations that PortsEquals
			// judges equal also hash alike.
			if (NumPortsSet == 1) return (PortMName ?? PortNName).GetHashCode();
			return PortMName.GetHashCode() * 397 ^ PortNName.GetHashCode();
		}

		#endregion
	}

	public class Coupling
	{
		public Coupling()
		{
			// The default SortedSet orders by Uplink.CompareTo, so uplinks are kept in
			// case-insensitive port-name order, and two uplinks whose names differ only by case,
			// or differ only by priority, count as one entry.
			Uplinks = new SortedSet<Uplink>();
		}

		public ISet<Uplink> Uplinks { get; set; }

		#region Conditional equality members

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((Coupling) obj);
		}

		protected bool Equals(Coupling other)
		{
			// Zip pairs the two sets in enumeration order. For two SortedSets that is port-name
			// order, so insertion order doesn't affect the result. Each pair must match both port
			// and priority.
			if (Uplinks.Count != other.Uplinks.Count) return false;

			// Return true if all corresponding uplinks are equal
			return Uplinks.Zip(other.Uplinks, (left, right) => new { Left = left, Right = right}).All(pair => Equals(pair.Left, pair.Right));
		}

		public override int GetHashCode()
		{
			// Folds the uplink hashes in enumeration order; an empty set hashes to 0.
			return Uplinks.Aggregate(0, (current, uplink) => (current * 397) ^ (uplink.GetHashCode()));
		}

		#endregion
	}

	public class FrntService : DorroZa.Services.TaldeVik.Frnt.IFrntService
	{
		private readonly Cli.IInterpreterService m_interpreterService;

		public FrntService(Cli.IInterpreterService interpreterService)
		{
			if (interpreterService == null) throw new ArgumentNullException(nameof(interpreterService));
			m_interpreterService = interpreterService;
		}

		public void SetConfiguration(IDeviceReference deviceReference, Configuration configuration)
		{
			// UnwrapDto maps a null configuration to a null DTO, so null is passed through to the
			// command rather than rejected here.
			m_interpreterService.Execute(deviceReference, CancellationToken.None, () => new DorroZa.Cli.TaldeVik.Commands.SetFrntConfiguration(UnwrapDto(configuration)));
		}

		public void PersistConfiguration(IDeviceReference deviceReference)
		{
			m_interpreterService.Execute(deviceReference, CancellationToken.None, () => new DorroZa.Cli.TaldeVik.Commands.CopyRunningToStart());
		}

		public Status GetStatus(IDeviceReference deviceReference)
		{
			return WrapDto(m_interpreterService.Execute(deviceReference, CancellationToken.None, () => new DorroZa.Cli.TaldeVik.Commands.GetFrntStatus()));
		}

		public Configuration WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.FrntConfiguration data)
		{
			// If data is null, just return null too
			if (data == null)
			{
				return null;
			}

			return new Configuration
			{
				Mode = data.Mode,
				PortMName = data.PortMName,
				PortNName = data.PortNName,
				Coupling = WrapDto(data.Coupling)
			};
		}

		/// <summary>
		/// Reads data.Configuration and data.AvailablePorts without a null check, so a status DTO
		/// is required. The nested configuration may still be null.
		/// </summary>
		public Status WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.FrntStatus data)
		{
			return new Status
			{
				Configuration = WrapDto(data.Configuration),
				AvailablePorts = data.AvailablePorts.Select(WrapDto).ToList()
			};
		}

		/// <summary>
		/// An aggregate DTO becomes an AggregatePort carrying IsStatic, and its component ports are
		/// converted recursively through this same method. Any other port becomes a plain Port with
		/// only its name and dual-homing flag.
		/// </summary>
		private Port WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Port port)
		{
			var aggregatePort = port as DorroZa.Cli.TaldeVik.Commands.Dto.AggregatePort;

			if (aggregatePort == null)
			{
				return new Port
				{
					Name = port.Name,
					IsDualHomingPort = port.IsDualHomingPort
				};
			}

			return new AggregatePort
			{
				Name = port.Name,
				IsStatic = aggregatePort.IsStatic,
				ComponentPorts = aggregatePort.ComponentPorts.Select(WrapDto).ToList(),
				IsDualHomingPort = port.IsDualHomingPort
			};
		}

		private Coupling WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Coupling data)
		{
			// If data is null, just return null too
			if (data == null)
			{
				return null;
			}

			return new Coupling
			{
				Uplinks = new SortedSet<Uplink>(data.Uplinks.Select(uplink => new Uplink
				{
					PortName = uplink.PortName,
					Priority = uplink.Priority
				}))
			};
		}

		public DorroZa.Cli.TaldeVik.Commands.Dto.FrntConfiguration UnwrapDto(Configuration dto)
		{
			return dto == null 
				? null 
				: new DorroZa.Cli.TaldeVik.Commands.Dto.FrntConfiguration
				{
					Mode = dto.Mode,
					PortMName = dto.PortMName,
					PortNName = dto.PortNName,
					Coupling = UnwrapDto(dto.Coupling)
				};
		}

		public DorroZa.Cli.TaldeVik.Commands.Dto.Coupling UnwrapDto(Coupling dto)
		{
			return dto == null
				? null
				: new DorroZa.Cli.TaldeVik.Commands.Dto.Coupling
				{
					Uplinks = dto.Uplinks.Select(uplink => new DorroZa.Cli.TaldeVik.Commands.Dto.Uplink
					{
						PortName = uplink.PortName,
						Priority = uplink.Priority
					}).ToList()
				};
		}
	}

	public class Uplink : IComparable<Uplink>
	{
		public SingleTaldeVikPortName PortName { get; set; }

		public int Priority { get; set; }

		#region Equality members

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((Uplink) obj);
		}

		protected bool Equals(Uplink other)
		{
			return Equals(PortName, other.PortName) && Priority == other.Priority;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// A null PortName hashes as 0, and the priority is XORed in.
				return ((PortName?.GetHashCode() ?? 0) * 397) ^ Priority;
			}
		}

		/// <summary>
		/// Orders by port qualified name alone, ignoring case and Priority, while Equals also
		/// compares Priority. PortName must be non-null on both sides, since QualifiedName is read
		/// without a check.
		/// </summary>
		public int CompareTo(Uplink other)
		{
			return string.Compare(PortName.QualifiedName, other.PortName.QualifiedName, StringComparison.OrdinalIgnoreCase);
		}

		#endregion
	}
}
