/*
 * Writes LLDP port ids to XML and reads alarm fields back from XElements. Every parser except
 * ParseNullableUint wraps a parse failure in an IOException naming the element, so callers handle
 * one exception type. ParseNullableUint returns null on any failure. ParseEnumValue and
 * ParseStringValue also turn a null element into that IOException, because they read its name with
 * a null check.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml.Linq;
using DorroZa.Common;

namespace DorroZa.ApplicationServices.Alarms
{
   public static class XmlUtils
   {
      /// <summary>
      /// This produces a name element holding Type, written as the enum name, and Value children.
      /// ParseLldpPortId reads back the same shape.
      /// </summary>
      public static XElement ToXElement(string name, LldpPortId portId)
      {
         var element = new XElement(name);
         element.Add(new XElement("Type", portId.Type.ToString()));
         element.Add(new XElement("Value", portId.Value));
         return element;
      }

      public static LldpPortId ParseLldpPortId(XElement element)
      {
         return new LldpPortId(
             ParseEnumValue<LldpPortIdType>(element.Element("Type")),
             ParseStringValue(element.Element("Value")));
      }

      public static T ParseEnumValue<T>(XElement element) where T : struct
      {
         try
         {
            // Matching ignores case. Enum.Parse also accepts numeric text.
            return (T)Enum.Parse(typeof(T), element.Value, true);
         }
         catch (Exception ex)
         {
            throw new IOException(string.Format("Invalid value in {0}", element?.Name), ex);
         }
      }

      public static TimeSpan ParseTimeSpan(XElement element)
      {
         try
         {
            // Parsing uses the invariant culture. For example, "01:30:00" gives one hour thirty
            // minutes.
            return TimeSpan.Parse(element.Value, CultureInfo.InvariantCulture);
         }
         catch (Exception ex)
         {
            throw new IOException(string.Format("Invalid value in {0}", element.Name), ex);
         }
      }

      public static bool ParseBoolValue(XElement element)
      {
         try
         {
            // bool.Parse accepts only "true" or "false" in any case, with surrounding whitespace.
            // A value such as "1" fails.
            return bool.Parse(element.Value);
         }
         catch (Exception ex)
         {
            throw new IOException(string.Format("Invalid value in {0}", element.Name), ex);
         }
      }

      public static string ParseStringValue(XElement element)
      {
         try
         {
            return element.Value;
         }
         catch (Exception ex)
         {
            throw new IOException(string.Format("Invalid value in {0}", element?.Name), ex);
         }
      }

      public static DateTime ParseDateTimeUtc(XElement element)
      {
         try
         {
            // Only the universal sortable "u" pattern, which ends in Z, is accepted. Any other
            // layout fails.
            return DateTime.ParseExact(element.Value, "u", CultureInfo.InvariantCulture);
         }
         catch (Exception ex)
         {
            throw new IOException(string.Format("Invalid value in {0}", element.Name), ex);
         }
      }

      public static IPAddress ParseIPAddress(XElement element)
      {
         try
         {
            return IPAddress.Parse(element.Value);
         }
         catch (Exception ex)
         {
            throw new IOException(string.Format("Invalid value in {0}", element.Name), ex);
         }
      }

      public static uint? ParseNullableUint(XElement element)
      {
         try
         {
            // Any failure gives null. For example, "-1", an empty value and "4294967296", which
            // overflows uint, all return null, as does a missing element.
            return uint.Parse(element.Value);
         }
         catch (Exception)
         {
            return null;
         }
      }
   }
}
