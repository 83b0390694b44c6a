/*
 * Extension methods that read typed values from XML attributes and child elements, converting the
 * text through ValueParser. The required variants throw FileLoadException and name the element by
 * the path GetElementPath builds. The optional and default variants return null or the given
 * default when the attribute or element is absent. Text that is present but can't be parsed still
 * throws from ValueParser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DorroZa.DataAccess.Projects.Service.Parsers
{
	public static class XmlExtensions
	{
		public static T GetAttributeValue<T>(this XElement element, string attributeName)
		{
			var attribute = element.Attribute(attributeName);
			if (attribute == null)
			{
				throw new FileLoadException($"Missing attribute '{attributeName}' in element '{element.GetElementPath()}'");
			}

			// The result is unboxed to T, so T must be a type with its own entry in ValueParser's
			// table, otherwise an ArgumentException is thrown.
			return (T) ValueParser.Parse(attribute.Value, typeof(T));
		}

		public static T GetAttributeValue<T>(this XElement element, string attributeName, T defaultValue)
		{
			var attribute = element.Attribute(attributeName);
			return attribute != null ? (T) ValueParser.Parse(attribute.Value, typeof(T)) : defaultValue;

		}

		public static T GetOptionalAttributeValue<T>(this XElement element, string attributeName) where T : class
		{
			var attribute = element.Attribute(attributeName);
			return attribute != null ? (T) ValueParser.Parse(attribute.Value, typeof(T)) : null;
		}

		public static T GetOptionalAttributeValue<T>(this XElement element, string attributeName, T defaultValue) where T: struct
		{
			var attribute = element.Attribute(attributeName);
			return attribute != null ? (T)ValueParser.Parse(attribute.Value, typeof(T)) : defaultValue;
		}

		public static T? GetNullableAttributeValue<T>(this XElement element, string attributeName) where T : struct
		{
			var attribute = element.Attribute(attributeName);
			// The parser is asked for T rather than T?, because only the non-nullable type has an
			// entry in the table.
			return attribute != null ? (T?) ValueParser.Parse(attribute.Value, typeof(T)) : null;
		}

		public static T GetOptionalElementValue<T>(this XElement element, string subElementName, T defaultValue) where T : struct
		{
			var subElement = element.Element(subElementName);
			// XElement.Value joins the text of all descendants, so a child element with nested
			// markup is parsed as its combined text.
			return subElement != null ? (T)ValueParser.Parse(subElement.Value, typeof(T)) : defaultValue;
		}

		public static T GetOptionalElementValue<T>(this XElement element, string subElementName) where T: class
		{
			var subElement = element.Element(subElementName);
			return subElement != null ? (T)ValueParser.Parse(subElement.Value, typeof(T)) : null;
		}

		public static T GetElementValue<T>(this XElement element, string subElementName)
		{
			var subElement = element.Element(subElementName);
			if (subElement == null)
			{
				throw new FileLoadException($"Missing subelement '{subElementName}' in element '{element.GetElementPath()}'");
			}

			return (T) ValueParser.Parse(subElement.Value, typeof(T));
		} 

		public static T GetElementValue<T>(this XElement element, string subElementName, T defaultValue)
		{
			var subElement = element.Element(subElementName);
			return subElement != null ? (T)ValueParser.Parse(subElement.Value, typeof(T)) : defaultValue;
		}

		public static string GetElementPath(this XElement element)
		{
			var elementRefs = new List<ElementRef>();
			GetElementPath(elementRefs, element);
			// For example, the second of two node elements under a project root yields
			// "/project/node[1]", since positions are zero-based and the root never gets one.
			return "/" + string.Join("/", elementRefs.Select(er => er.ToString()));
		}

		private static void GetElementPath(List<ElementRef> elementRefs, XElement element)
		{
			if (element != null)
			{
				// The recursion runs ahead of the Add, so ancestors are appended first and the
				// list runs from the root down.
				GetElementPath(elementRefs, element.Parent);
				elementRefs.Add(new ElementRef(element.Name.LocalName, GetSiblingPosition(element)));
			}
		}

		private static int? GetSiblingPosition(XElement sibling)
		{
			var parent = sibling.Parent; // can only be null with an XDocument
			if (parent == null)
			{
				return null;
			}

			// if there's only one element, it is not needed to give a position, else
			// the array index is used as a position value
			XElement[] siblings = parent.Elements(sibling.Name).ToArray();
			if (siblings.Length == 1)
			{
				return null;
			}

			// Compares by reference against siblings with the same name only, so elements with
			// other names don't shift the index.
			for (int i = 0; i < siblings.Length; i++)
			{
				if (sibling == siblings[i])
				{
					return i;
				}
			}

			return null;
		}

		private struct ElementRef
		{
			private readonly string m_name;
			private readonly int? m_pos;

			public ElementRef(string name, int? pos)
			{
				m_name = name;
				m_pos = pos;
			}

			public override string ToString()
			{
				// A null position means the element is the only one of its name, or is the root,
				// and the name is printed without brackets.
				return m_pos != null ? $"{m_name}[{m_pos.Value}]" : m_name;
			}
		}
	}
}
