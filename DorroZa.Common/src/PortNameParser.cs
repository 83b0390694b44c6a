/*
 * Turns comma-separated port lists into port-name objects using one of three grammars, chosen by
 * testing the OS version with Fullfills against 5.1.0 first, then 5.0.0, and otherwise the 4.x
 * grammar. The single-element parsers map one element to an all-ports, CPU, single-port or range
 * object and throw FormatException on bad text. The list parsers wrap them lazily, and the 4.x and
 * 5.0 ones carry a port type forward to later untyped elements. The IsValid methods drain a list
 * parser. ResolvePortNames and FlattenPortRanges expand ranges and all-port names against a
 * caller's set of known ports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorroZa.Common {
	public static class PortNameParser {
		/// <summary>
		/// 4.x element: an optional type word and whitespace, an optional one-letter prefix, an
		/// optional "slot/" part and a number, then an optional "-" end of the same shape. "eth
		/// 1/2-1/4" gives type eth, start slot 1 and number 2, and end slot 1 and number 4; "a1-a3"
		/// gives prefix a on both ends.
		/// </summary>
		private static readonly Regex s_4xPortElement = new Regex(@"^((?<type>[a-z]+)\s+)?(?<portStartPrefix>[a-z])?((?<portStartGroup>[0-9]+)\/)?(?<portStart>[0-9]+)(-(?<portEndPrefix>[a-z])?((?<portEndGroup>[0-9]+)\/)?(?<portEnd>[0-9]+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
		/// <summary>
		/// 5.0 element: an optional type word, at most one whitespace, an optional "slot_" part and
		/// a number, then an optional "-" end. "eth 1_3-1_5" gives slots 1 and numbers 3 to 5; "7"
		/// matches with no type.
		/// </summary>
		private static readonly Regex s_50PortElement = new Regex(@"^(?<type>[a-z]+)?\s?((?<portStartGroup>[0-9]+)_)?(?<portStart>[0-9]+)(-((?<portEndGroup>[0-9]+)_)?(?<portEnd>[0-9]+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
		/// <summary>
		/// 5.x element: the type eth, dsl or agg is required and is glued to an optional "slot-"
		/// part and a number. A range repeats the whole form after "..", as in "eth1-2..eth1-4"
		/// (slot 1, numbers 2 to 4).
		/// </summary>
		private static readonly Regex s_5xPortElement = new Regex(@"^(?<startType>eth|dsl|agg)((?<startSlot>\d+)-)?(?<startNumber>\d+)(\.\.(?<endType>eth|dsl|agg)((?<endSlot>\d+)-)?(?<endNumber>\d+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

		/// <summary>
		/// Thresholds for Fullfills. Every dispatcher tests the 5.1.0 one first, so a version
		/// passing both takes the 5.x grammar.
		/// </summary>
		private static readonly Version s_50Version = Version.Parse("5.0.0");
		private static readonly Version s_5xVersion = Version.Parse("5.1.0");

		/// <summary>
		/// defaultPortType is used only on the 4.x path, to type an element written without a type
		/// word.
		/// </summary>
		public static SingleTaldeVikPortName ParseSingleTaldeVikPort(string portElement, PortType defaultPortType, Version osVersion) {
			if (osVersion.Fullfills(s_5xVersion)) {
				return ParseSingleTaldeVik5xPort(portElement);
			} else if (osVersion.Fullfills(s_50Version)) {
				return ParseSingleTaldeVik50Port(portElement);
			} else {
				return ParseSingleTaldeVik4xPort(portElement, defaultPortType);
			}
		}

		/// <summary>
		/// Any result other than a single typed port, such as a range, ALL or CPU, becomes a
		/// FormatException.
		/// </summary>
		public static SingleTaldeVik5xPortName ParseSingleTaldeVik5xPort(string portElement) {
			var port = Parse5xPortName(portElement);
			if (!(port is SingleTaldeVik5xPortName)) {
				throw new FormatException(string.Format("Expected a typed single port name. This is not: {0}", portElement));
			}
			return (SingleTaldeVik5xPortName)port;
		}

		/// <summary>
		/// The 5.0 grammar yields the same single-port class as 5.x. An element without a type word
		/// throws here, because the one-argument Parse50PortName passes no fallback type.
		/// </summary>
		public static SingleTaldeVik5xPortName ParseSingleTaldeVik50Port(string portElement) {
			var port = Parse50PortName(portElement);
			if (!(port is SingleTaldeVik5xPortName)) {
				throw new FormatException(string.Format("Expected a typed single port name. This is not: {0}", portElement));
			}
			return (SingleTaldeVik5xPortName)port;
		}

		/// <summary>
		/// An untyped single port such as "3" is typed with defaultPortType; ranges, ALL and CPU
		/// throw FormatException.
		/// </summary>
		public static SingleTaldeVik4xPortName ParseSingleTaldeVik4xPort(string portElement, PortType defaultPortType) {
			var port = Parse4xPortName(portElement);
			if (port is UntypedSinglePortName) {
				return ((UntypedSinglePortName)port).ToTypedSinglePortName(defaultPortType);
			}
			if (!(port is SingleTaldeVik4xPortName)) {
				throw new FormatException(string.Format("Expected either a typed or an untyped single port name. This is neither: {0}", portElement));
			}
			return (SingleTaldeVik4xPortName)port;
		}
		
		public static BasePortName Parse4xPortName(string portElement) {
			// The ALL and CPU keywords are matched case-insensitively before the pattern, which
			// has no digits to match in them.
			if (portElement.Equals("ALL", StringComparison.OrdinalIgnoreCase)) {
				return new AllPortsName();
			}
			if (portElement.Equals("CPU", StringComparison.OrdinalIgnoreCase)) {
				return new CpuPortName();
			}

			var match = s_4xPortElement.Match(portElement);
			if (!match.Success){
				throw new FormatException(string.Format("Invalid port reference: {0}", portElement));
			}

			// Groups that took no part in the match become null rather than empty strings, so
			// later checks test presence against null.
			var type = match.Groups["type"].Success ? match.Groups["type"].Value : null;
			var portStartPrefix = match.Groups["portStartPrefix"].Success ? match.Groups["portStartPrefix"].Value : null;
			// The pattern lets only digits through, so uint.Parse can fail only on a value above
			// the uint range, and then raises OverflowException rather than FormatException.
			var portStartGroup = match.Groups["portStartGroup"].Success ? (uint?)uint.Parse(match.Groups["portStartGroup"].Value) : null;
			var portEndPrefix = match.Groups["portEndPrefix"].Success ? match.Groups["portEndPrefix"].Value : null;
			var portEndGroup = match.Groups["portEndGroup"].Success ? (uint?)uint.Parse(match.Groups["portEndGroup"].Value) : null;

			// A prefix of a or A marks an aggregate. Any type word is then ignored and the result
			// is typed Aggregate.
			if (IsAggregatePrefix(portStartPrefix) || IsAggregatePrefix(portEndPrefix)) {
				// Both ends of a range must carry the aggregate prefix. For "a1-3" the start is
				// aggregate and the end has no prefix, so it throws.
				if (match.Groups["portEnd"].Success && IsAggregatePrefix(portStartPrefix) != IsAggregatePrefix(portEndPrefix)) {
					throw new FormatException(string.Format("Invalid aggregate port range: {0}", portElement));
				}
				if (portStartGroup != null || portEndGroup != null) {
					throw new FormatException(string.Format("Aggregate ports do not have slots: {0}", portElement));
				}
				if (match.Groups["portEnd"].Success) {
					return new TaldeVik4xPortNameRange(PortType.Aggregate, uint.Parse(match.Groups["portStart"].Value), uint.Parse(match.Groups["portEnd"].Value));
				} else {
					return new SingleTaldeVik4xPortName(PortType.Aggregate, uint.Parse(match.Groups["portStart"].Value));
				}
			}
			// A plain range needs the same prefix on both ends, compared case-sensitively, and a
			// slot on both ends or on neither; "1/2-4" throws.
			if (match.Groups["portEnd"].Success) {
				if (portStartPrefix != portEndPrefix) {
					throw new FormatException(string.Format("Invalid port reference: {0}", portElement));
				}
				if (!SameNullity(portStartGroup, portEndGroup)) {
					throw new FormatException(string.Format("Invalid port reference: {0}", portElement));
				}

				// Without a type word the range stays untyped, to be typed by the list parser or
				// looked up against known ports later.
				if (type == null) {
					return new UntypedPortNameRange(portStartPrefix, uint.Parse(match.Groups["portStart"].Value), uint.Parse(match.Groups["portEnd"].Value), portStartGroup, portEndGroup);
				} else {
					return new TaldeVik4xPortNameRange(ParsePortType(type), portStartPrefix, uint.Parse(match.Groups["portStart"].Value), uint.Parse(match.Groups["portEnd"].Value), portStartGroup, portEndGroup);
				}
			}
			if (type == null) {
				return new UntypedSinglePortName(portStartPrefix, portStartGroup, uint.Parse(match.Groups["portStart"].Value));
			}
			return new SingleTaldeVik4xPortName(ParsePortType(type), portStartPrefix, portStartGroup, uint.Parse(match.Groups["portStart"].Value));
		}

		/// <summary>
		/// Unlike 4.x, this grammar also accepts "eth ALL" for all Ethernet ports and always
		/// requires a type, so it never returns an untyped name.
		/// </summary>
		public static BasePortName Parse5xPortName(string portElement) {
			if (portElement.Equals("ALL", StringComparison.OrdinalIgnoreCase)) {
				return new AllPortsName();
			}
			if (portElement.Equals("eth ALL", StringComparison.OrdinalIgnoreCase)) {
				return new AllTypedPortsName(PortType.Ethernet);
			}
			if (portElement.Equals("CPU", StringComparison.OrdinalIgnoreCase)) {
				return new CpuPortName();
			}

			var match = s_5xPortElement.Match(portElement);
			if (!match.Success) {
				throw new FormatException(string.Format("Invalid port reference: {0}", portElement));
			}

			// Types are lowercased before they are compared, so "ETH1..eth3" passes. The start
			// type is never null because the pattern requires it.
			var startType = match.Groups["startType"].Value.ToLower();
			var endType = match.Groups["endType"].Success ? match.Groups["endType"].Value.ToLower() : null;
			if (endType != null && startType != endType) {
				throw new FormatException(string.Format("Invalid port reference: {0}", portElement));
			}

			var startSlotGroup = match.Groups["startSlot"].Success ? (uint?)uint.Parse(match.Groups["startSlot"].Value) : null;
			var endSlotGroup = match.Groups["endSlot"].Success ? (uint?)uint.Parse(match.Groups["endSlot"].Value) : null;

			// Aggregates must have no slot; "agg2..agg4" gives an aggregate range from 2 to 4.
			// This branch must come before ParsePortType, which rejects agg.
			if (startType == "agg") {
				if (startSlotGroup != null || endSlotGroup != null) {
					throw new FormatException(string.Format("Aggregate ports do not have slots: {0}", portElement));
				}
				if (match.Groups["endNumber"].Success) {
					return new TaldeVik5xPortNameRange(PortType.Aggregate, uint.Parse(match.Groups["startNumber"].Value), uint.Parse(match.Groups["endNumber"].Value));
				} else {
					return new SingleTaldeVik5xPortName(PortType.Aggregate, uint.Parse(match.Groups["startNumber"].Value));
				}
			}
			if (match.Groups["endNumber"].Success) {
				// A range needs a slot on both ends or on neither: "eth1-2..eth4" throws.
				if (!SameNullity(startSlotGroup, endSlotGroup)) {
					throw new FormatException(string.Format("Invalid port reference: {0}", portElement));
				}
				return new TaldeVik5xPortNameRange(ParsePortType(startType), uint.Parse(match.Groups["startNumber"].Value), uint.Parse(match.Groups["endNumber"].Value), startSlotGroup, endSlotGroup);
			}
			return new SingleTaldeVik5xPortName(ParsePortType(startType), startSlotGroup, uint.Parse(match.Groups["startNumber"].Value));
		}
		
		/// <summary>
		/// Passing no fallback means that any element without a type word, other than the keywords,
		/// throws FormatException.
		/// </summary>
		public static BasePortName Parse50PortName(string portElement) {
			return Parse50PortName(portElement, null);
		}
		
		/// <summary>
		/// portElementTypeFallback types an element that has no type word of its own. The 5.0 list
		/// parser passes the previous element's type here.
		/// </summary>
		private static BasePortName Parse50PortName(string portElement, PortType? portElementTypeFallback) {
			if (portElement.Equals("ALL", StringComparison.OrdinalIgnoreCase)) {
				return new AllPortsName();
			}
			if (portElement.Equals("eth ALL", StringComparison.OrdinalIgnoreCase)) {
				return new AllTypedPortsName(PortType.Ethernet);
			}
			if (portElement.Equals("CPU", StringComparison.OrdinalIgnoreCase)) {
				return new CpuPortName();
			}

			var match = s_50PortElement.Match(portElement);
			if (!match.Success){
				throw new FormatException(string.Format("Invalid port reference: {0}", portElement));
			}

			var type = match.Groups["type"].Success ? match.Groups["type"].Value : null;
			var portStartGroup = match.Groups["portStartGroup"].Success ? (uint?)uint.Parse(match.Groups["portStartGroup"].Value) : null;
			var portEndGroup = match.Groups["portEndGroup"].Success ? (uint?)uint.Parse(match.Groups["portEndGroup"].Value) : null;

			// The type check is case-insensitive. Agg elements may not have slots and never use
			// the fallback.
			if (type?.ToLower() == "agg") {
				if (portStartGroup != null || portEndGroup != null) {
					throw new FormatException(string.Format("Aggregate ports do not have slots: {0}", portElement));
				}
				if (match.Groups["portEnd"].Success) {
					return new TaldeVik50PortNameRange(PortType.Aggregate, uint.Parse(match.Groups["portStart"].Value), uint.Parse(match.Groups["portEnd"].Value));
				} else {
					return new SingleTaldeVik5xPortName(PortType.Aggregate, uint.Parse(match.Groups["portStart"].Value));
				}
			}

			// This check comes after the agg branch, so it rejects only untyped non-aggregate
			// elements when there is no fallback, such as "7" at the start of a list.
			if (type == null && portElementTypeFallback == null) {
				throw new FormatException(string.Format("Invalid port reference: {0} (no port type information provided by caller)", portElement));
			}

			if (match.Groups["portEnd"].Success) {
				if (!SameNullity(portStartGroup, portEndGroup)) {
					throw new FormatException(string.Format("Invalid port reference: {0}", portElement));
				}
				// A missing type word takes the fallback: with fallback Ethernet, "2_1-2_4"
				// becomes an Ethernet range on slot 2, numbers 1 to 4.
				return new TaldeVik50PortNameRange(type == null ? portElementTypeFallback.Value : ParsePortType(type), uint.Parse(match.Groups["portStart"].Value), uint.Parse(match.Groups["portEnd"].Value), portStartGroup, portEndGroup);
			}
			return new SingleTaldeVik5xPortName(type == null ? portElementTypeFallback.Value : ParsePortType(type), portStartGroup, uint.Parse(match.Groups["portStart"].Value));
		}

		/// <summary>
		/// Null-safe; only a one-letter prefix of a or A counts.
		/// </summary>
		private static bool IsAggregatePrefix(string prefix) {
			return prefix != null && prefix.ToUpper() == "A";
		}
		
		public static bool IsValidPortList(string portList, Version osVersion) {
			if (osVersion.Fullfills(s_5xVersion)) {
				return IsValid5xPortList(portList);
			} else if (osVersion.Fullfills(s_50Version)) {
				return IsValid50PortList(portList);
			} else {
				return IsValid4xPortList(portList);
			}
		}
		
		/// <summary>
		/// The list parsers are lazy iterators, so ToArray is what forces every element to be
		/// parsed; without it nothing would run and the result would always be true. Only
		/// FormatException is turned into false, and other exceptions propagate.
		/// </summary>
		public static bool IsValid4xPortList(string portList) {
			try {
				ParseTaldeVik4xPorts(portList).ToArray();
				return true;
			} catch (FormatException) {
				return false;
			}
		}
		
		public static bool IsValid5xPortList(string portList) {
			try {
				ParseTaldeVik5xPorts(portList).ToArray();
				return true;
			} catch (FormatException) {
				return false;
			}
		}
		
		public static bool IsValid50PortList(string portList) {
			try {
				ParseTaldeVik50Ports(portList).ToArray();
				return true;
			} catch (FormatException) {
				return false;
			}
		}
		
		/// <summary>
		/// Returns a lazy sequence, so a bad element throws only when enumeration reaches it, not
		/// when this method is called.
		/// </summary>
		public static IEnumerable<BasePortName> ParseTaldeVikPorts(string portList, Version osVersion) {
			if (osVersion.Fullfills(s_5xVersion)) {
				return ParseTaldeVik5xPorts(portList);
			} else if (osVersion.Fullfills(s_50Version)) {
				return ParseTaldeVik50Ports(portList);
			} else {
				return ParseTaldeVik4xPorts(portList);
			}
		}
		
		public static IEnumerable<BasePortName> ParseTaldeVik4xPorts(string portList) {
			// A null, empty or whitespace-only list yields nothing instead of throwing.
			if (string.IsNullOrWhiteSpace(portList)) {
				yield break;
			}
			PortType? lastPortType = null;
			// Elements are split on commas and trimmed, so an empty element, such as the middle of
			// "1,,2", fails the pattern and throws.
			foreach (var portElement in portList.Trim().Split(',').Select(group => group.Trim())) {
				var portName = Parse4xPortName(portElement);
				var typedPort = portName as TypedPortName;
				// A typed non-aggregate element sets the type given to the untyped elements that
				// follow, and aggregates leave it unchanged. For "eth 1, 2, a3, 4", both 2 and 4
				// become Ethernet; untyped elements before any typed one stay untyped.
				if (typedPort != null && typedPort.Type != PortType.Aggregate) {
					lastPortType = typedPort.Type;
				} else if (portName is UntypedPortName && lastPortType != null) {
					if (portName is UntypedSinglePortName) {
						portName = ((UntypedSinglePortName)portName).ToTypedSinglePortName(lastPortType.Value);
					} else {
						portName = ((UntypedPortNameRange)portName).ToTypedRange(lastPortType.Value);
					}
				}
				yield return portName;
			}
		}
		
		public static IEnumerable<BasePortName> ParseTaldeVik50Ports(string portList) {
			if (string.IsNullOrWhiteSpace(portList)) {
				yield break;
			}
			PortType? lastPortType = null;
			foreach (var portElement in portList.Trim().Split(',').Select(group => group.Trim())) {
				// The previous element's type is the fallback: in "eth 1_2, 3" the 3 becomes
				// Ethernet, while a "3" first in the list throws.
				var portName = Parse50PortName(portElement, lastPortType);
				yield return portName;
				// Unlike the 4.x parser, this one carries aggregate types forward too. A result
				// that is not a TypedPortName clears the fallback to null.
				lastPortType = (portName as TypedPortName)?.Type;
			}
		}
		
		public static IEnumerable<BasePortName> ParseTaldeVik5xPorts(string portList) {
			if (string.IsNullOrWhiteSpace(portList)) {
				yield break;
			}
			// Every 5.x element names its own type, so nothing is carried between elements.
			foreach (var portElement in portList.Trim().Split(',').Select(group => group.Trim())) {
				var portName = Parse5xPortName(portElement);
				yield return portName;
			}
		}
		
		/// <summary>
		/// True when both values are null or both are non-null. It is used to require slots on both
		/// range ends or on neither.
		/// </summary>
		private static bool SameNullity(object value1, object value2) {
			return (value1 == null && value2 == null) || (value1 != null && value2 != null);
		}

		/// <summary>
		/// Only eth and dsl are recognised, in any letter case, so callers must handle agg before
		/// they get here.
		/// </summary>
		private static PortType ParsePortType(string typeName) {
			switch (typeName.ToLower()) {
			case "eth":
				return PortType.Ethernet;
			case "dsl":
				return PortType.Dsl;
			default:
				throw new FormatException(string.Format("Unknown port type: {0}", typeName));
			}
		}

		/// <summary>
		/// Resolves parsed names to single ports. Typed single names pass through unchanged,
		/// without any check that they exist in allPorts. Untyped names and all-port names are
		/// looked up among the known non-aggregate ports. Names matching none of the checks below
		/// yield nothing.
		/// </summary>
		public static IEnumerable<SingleTaldeVikPortName> ResolvePortNames(IEnumerable<BasePortName> baseNames, ISet<SingleTaldeVikPortName> allPorts) {
			// Aggregates are dropped so that ALL, typed-all and untyped lookups never return an
			// aggregate port.
			var allPortsExceptAggregates = new HashSet<SingleTaldeVikPortName>(allPorts.Where(p => p.Type != PortType.Aggregate));
			foreach (var basePortName in baseNames) {
				var portRangeName = basePortName as TaldeVikPortNameRange;
				if (portRangeName != null) {
					// A typed range is expanded into newly built port objects; the known set only
					// supplies the bounds of whole slots inside a slotted range.
					foreach (var port in FlattenPortRanges(portRangeName, allPortsExceptAggregates)) {
						yield return port;
					}
					continue;
				}
				var singlePortName = basePortName as SingleTaldeVikPortName;
				if (singlePortName != null) {
					yield return singlePortName;
					continue;
				}
				if (basePortName is UntypedSinglePortName) {
					var untypedPortName = (UntypedSinglePortName)basePortName;
					// Single throws InvalidOperationException when no known port, or more than
					// one, matches the prefix, slot and number, for example when an Ethernet port
					// and a DSL port share them.
					yield return allPortsExceptAggregates.Single(k => k.Number == untypedPortName.Number && k.Slot == untypedPortName.Slot && string.Equals(k.PortNumberPrefix, untypedPortName.PortNumberPrefix));
					continue;
				}
				if (basePortName is UntypedPortNameRange) {
					var untypedPortName = (UntypedPortNameRange)basePortName;
					// The range is expanded against all known ports, aggregates included. Each
					// result must then equal exactly one non-aggregate port, or Single throws.
					foreach (var port in FlattenPortRanges(untypedPortName, allPorts))
						yield return allPortsExceptAggregates.Single(k => object.Equals(k, port));
					continue;
				}
				if (basePortName is AllPortsName) {
					foreach (var port in allPortsExceptAggregates) {
						yield return port;
					}
					continue;
				}
				if (basePortName is AllTypedPortsName) {
					// Only non-aggregate ports of the named type are returned.
					foreach (var port in allPortsExceptAggregates.Where(p => p.Type == ((AllTypedPortsName)basePortName).Type)) {
						yield return port;
					}
					continue;
				}
			}
		}

		/// <summary>
		/// Expands an untyped range by looking up each port in allPorts. With slots, it walks every
		/// slot from StartSlot to EndSlot: the first slot starts at StartNumber, the last ends at
		/// EndNumber, and slots in between span the lowest to highest known number with the same
		/// prefix. If slots 1 to 3 each hold ports 1 to 8, "1/5-3/2" gives 1/5 to 1/8, 2/1 to 2/8
		/// and 3/1 to 3/2.
		/// </summary>
		public static IEnumerable<SingleTaldeVikPortName> FlattenPortRanges(UntypedPortNameRange portRangeName, ISet<SingleTaldeVikPortName> allPorts) {
			// EndSlot is read whenever StartSlot is set; the parsers' nullity check keeps both set
			// or both null.
			if (portRangeName.StartSlot != null) {
				for (uint groupNumber = portRangeName.StartSlot.Value; groupNumber <= portRangeName.EndSlot.Value; groupNumber++) {
					// Min and Max throw InvalidOperationException for a slot with no known ports
					// of that prefix. A start slot above the end slot yields nothing.
					var firstPortNumberInGroup =
						groupNumber == portRangeName.StartSlot.Value
						? portRangeName.StartNumber
						: allPorts
							.Where(p =>
								string.Equals(p.PortNumberPrefix, portRangeName.PortNumberPrefix) &&
								p.Slot.HasValue &&
								p.Slot.Value == groupNumber
							)
							.Select(p => p.Number)
							.Min();
					var lastPortNumberInGroup =
						groupNumber == portRangeName.EndSlot.Value
						? portRangeName.EndNumber
						: allPorts
							.Where(p =>
								string.Equals(p.PortNumberPrefix, portRangeName.PortNumberPrefix) &&
								p.Slot.HasValue &&
								p.Slot.Value == groupNumber
							)
							.Select(p => p.Number)
							.Max();
					for (var portNumber = firstPortNumberInGroup; portNumber <= lastPortNumberInGroup; portNumber++) {
						// GetPort must find exactly one known port, so a number missing inside the
						// range raises an exception.
						yield return GetPort(allPorts, portRangeName.PortNumberPrefix, groupNumber, portNumber);
					}
				}
			} else {
				for (var portNumber = portRangeName.StartNumber; portNumber <= portRangeName.EndNumber; portNumber++) {
					yield return GetPort(allPorts, portRangeName.PortNumberPrefix, null, portNumber);
				}
			}
		}

		/// <summary>
		/// Expands a typed range slot by slot in the same way, but builds each port object from the
		/// range instead of looking it up, so ports inside the given bounds need not be in
		/// allPorts.
		/// </summary>
		public static IEnumerable<SingleTaldeVikPortName> FlattenPortRanges(TaldeVikPortNameRange portRangeName, ISet<SingleTaldeVikPortName> allPorts) {
			if (portRangeName.StartSlot != null) {
				for (uint groupNumber = portRangeName.StartSlot.Value; groupNumber <= portRangeName.EndSlot.Value; groupNumber++) {
					var firstPortNumberInGroup =
						groupNumber == portRangeName.StartSlot.Value
						? portRangeName.StartNumber
						: allPorts
							.Where(p =>
								string.Equals(p.PortNumberPrefix, portRangeName.PortNumberPrefix) &&
								p.Slot.HasValue &&
								p.Slot.Value == groupNumber
							)
							.Select(p => p.Number)
							.Min();
					var lastPortNumberInGroup =
						groupNumber == portRangeName.EndSlot.Value
						? portRangeName.EndNumber
						: allPorts
							.Where(p =>
								string.Equals(p.PortNumberPrefix, portRangeName.PortNumberPrefix) &&
								p.Slot.HasValue &&
								p.Slot.Value == groupNumber
							)
							.Select(p => p.Number)
							.Max();
					for (var portNumber = firstPortNumberInGroup; portNumber <= lastPortNumberInGroup; portNumber++) {
						// 4.x ranges produce 4.x ports that keep the prefix; any other range
						// produces 5.x-style ports, which have no prefix.
						if (portRangeName is TaldeVik4xPortNameRange) {
							yield return new SingleTaldeVik4xPortName(portRangeName.Type, portRangeName.PortNumberPrefix, groupNumber, portNumber);
						} else {
							yield return new SingleTaldeVik5xPortName(portRangeName.Type, groupNumber, portNumber);
						}
					}
				}
			} else {
				for (var portNumber = portRangeName.StartNumber; portNumber <= portRangeName.EndNumber; portNumber++) {
					if (portRangeName is TaldeVik4xPortNameRange) {
						yield return new SingleTaldeVik4xPortName(portRangeName.Type, portRangeName.PortNumberPrefix, null, portNumber);
					} else {
						yield return new SingleTaldeVik5xPortName(portRangeName.Type, null, portNumber);
					}
				}
			}
		}

		/// <summary>
		/// Matches prefix, slot and number exactly, comparing the prefix case-sensitively. Single
		/// throws if zero ports or several ports match.
		/// </summary>
		private static SingleTaldeVikPortName GetPort(ISet<SingleTaldeVikPortName> allPorts, string portNumberPrefix, uint? slot, uint portNumber) {
			return allPorts.Single(p =>
				p.PortNumberPrefix == portNumberPrefix &&
				p.Slot == slot &&
				p.Number == portNumber
			);
		}

		/// <summary>
		/// Expands every name into single ports and then passes the result through
		/// ResolvePortNames. Because ALL is expanded here against the full set, aggregates are
		/// included, unlike when ResolvePortNames handles ALL itself.
		/// </summary>
		public static IEnumerable<SingleTaldeVikPortName> FlattenPortRanges(IEnumerable<BasePortName> portNames, ISet<SingleTaldeVikPortName> allPorts) {
			return ResolvePortNames(FlattenPortRangesAux(portNames, allPorts), allPorts);
		}

		/// <summary>
		/// Any name kind not listed here throws ArgumentException naming its runtime type.
		/// </summary>
		private static IEnumerable<BasePortName> FlattenPortRangesAux(IEnumerable<BasePortName> portNames, ISet<SingleTaldeVikPortName> allPorts) {
			foreach (var portName in portNames) {
				if (portName is TypedSinglePortName) {
					yield return (TypedSinglePortName)portName;
				} else if (portName is TaldeVikPortNameRange) {
					foreach (var typedPortName in FlattenPortRanges((TaldeVikPortNameRange)portName, allPorts)) {
						yield return typedPortName;
					}
				} else if (portName is UntypedPortNameRange) {
					foreach (var untypedPortName in FlattenPortRanges((UntypedPortNameRange)portName, allPorts)) {
						yield return untypedPortName;
					}
				} else if (portName is AllPortsName) {
					foreach (var port in allPorts) {
						yield return port;
					}
				} else if (portName is AllTypedPortsName) {
					foreach (var port in allPorts.Where(p => p.Type == ((AllTypedPortsName)portName).Type)) {
						yield return port;
					}
				} else {
					throw new ArgumentException(string.Format("Can't handle port name of type {0}", portName.GetType().Name), "portNames");
				}
			}
		}
	}
}
