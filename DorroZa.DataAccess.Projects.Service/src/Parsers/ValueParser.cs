/*
 * Converts text to and from a fixed set of value types through one table keyed by exact type,
 * where each entry pairs a parse function with a serialize function. Parse looks the table up by
 * the requested target type, and Serialize looks it up by the value's runtime type. Both pass the
 * invariant culture to the chosen function, so the same text round-trips whatever the machine's
 * culture is. A type without an entry causes an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers
{
	public static class ValueParser
	{
		/// <summary>
		/// Keys are matched exactly, so int? or a subclass of IPAddress has no entry. The bool,
		/// MacAddress and IPAddress entries ignore the culture argument, and the numeric
		/// serializers always use the invariant culture. The string entry returns the text
		/// unchanged.
		/// </summary>
		private static readonly IDictionary<Type, Funcs> s_parsers = new Dictionary<Type, Funcs>
		{
			{ typeof(bool), new Funcs
				{
					Parser = (text, culture) => Boolean.Parse(text),
					Serializer = (value, culture) => value.ToString()
				} 
			},
			{ typeof(byte), new Funcs
				{
					Parser = (text, culture) => Byte.Parse(text, culture),
					Serializer = (value, culture) => ((byte)value).ToString(CultureInfo.InvariantCulture)
				} 
			},
			{ typeof(sbyte), new Funcs
				{
					Parser = (text, culture) => SByte.Parse(text, culture),
					Serializer = (value, culture) => ((sbyte)value).ToString(CultureInfo.InvariantCulture)
				} 
			},
			{ typeof(short), new Funcs
				{
					Parser = (text, culture) => Int16.Parse(text, culture),
					Serializer = (value, culture) => ((short)value).ToString(CultureInfo.InvariantCulture)
				} 
			},
			{ typeof(ushort), new Funcs
				{
					Parser = (text, culture) => UInt16.Parse(text, culture),
					Serializer = (value, culture) => ((ushort)value).ToString(CultureInfo.InvariantCulture)
				} 
			},
			{ typeof(int), new Funcs
				{
					Parser = (text, culture) => Int32.Parse(text, culture),
					Serializer = (value, culture) => ((int)value).ToString(CultureInfo.InvariantCulture)
				}
			},
			{ typeof(uint), new Funcs
				{
					Parser = (text, culture) => UInt32.Parse(text, culture),
					Serializer = (value, culture) => ((uint)value).ToString(CultureInfo.InvariantCulture)
				}
			},
			{ typeof(long), new Funcs
				{
					Parser = (text, culture) => Int64.Parse(text, culture),
					Serializer = (value, culture) => ((long)value).ToString(CultureInfo.InvariantCulture)
				}
			},
			{ typeof(ulong), new Funcs
				{
					Parser = (text, culture) => UInt64.Parse(text, culture),
					Serializer = (value, culture) => ((ulong)value).ToString(CultureInfo.InvariantCulture)
				} 
			},
			{ typeof(string), new Funcs
				{
					Parser = (text, culture) => text,
					Serializer = (value, culture) => (string) value
				} 
			},
			{ typeof(decimal), new Funcs
				{
					Parser = (text, culture) => decimal.Parse(text, culture),
					Serializer = (value, culture) => ((decimal)value).ToString(CultureInfo.InvariantCulture)
				} 
			},
			{ typeof(MacAddress), new Funcs
				{
					Parser = (text, culture) => new MacAddress(text),
					Serializer = (value, culture) => value.ToString()
				}
			},
			{ typeof(IPAddress), new Funcs
				{
					Parser = (text, culture) => IPAddress.Parse(text),
					Serializer = (value, culture) => value.ToString()
				}
			}
		};

		public static object Parse(string input, Type targetType)
		{
			Funcs funcs;
			// For example, Parse("42", typeof(int)) finds the Int32 entry and returns a boxed 42,
			// while typeof(long?) finds nothing and throws.
			if (!s_parsers.TryGetValue(targetType, out funcs))
			{
				throw new ArgumentException($"Value parser not implemented for type {targetType.FullName}", nameof(targetType));
			}

			// Text that the chosen function rejects, such as "300" for byte, surfaces as that
			// library parser's own exception rather than as an ArgumentException.
			return funcs.Parser(input, CultureInfo.InvariantCulture);
		}

		public static string Serialize(object value)
		{
			Funcs funcs;
			// A null value fails at GetType before the table is consulted.
			if (!s_parsers.TryGetValue(value.GetType(), out funcs))
			{
				throw new ArgumentException($"Value parser not implemented for values of type {value.GetType().FullName}", nameof(value));
			}

			return funcs.Serializer(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Holds the parse and serialize pair for one type, and both lambdas receive the culture
		/// chosen by the caller.
		/// </summary>
		private class Funcs
		{
			public Func<string, CultureInfo, object> Parser { get; set; }

			public Func<object, CultureInfo, string> Serializer { get; set; }
		}
	}
}
