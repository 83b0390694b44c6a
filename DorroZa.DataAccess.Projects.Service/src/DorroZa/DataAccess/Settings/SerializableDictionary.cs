/*
 * Lets a generic dictionary round-trip through XmlSerializer. Each entry becomes an Item element
 * that wraps a Key and a Value element, and separate XmlSerializer instances for TKey and TValue
 * write their contents. ReadXml consumes the enclosing element itself, while WriteXml writes only
 * the items inside it.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Settings
{
	/// <summary>
	/// A dictionary XmlSerializer can write and read: each entry is an item element holding a key
	/// and a value element.
	/// </summary>
	[XmlRoot("Dictionary")]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
	{
		public SerializableDictionary()
		{ }

		public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
		{ }

		/// <summary>
		/// Returning null is the usual answer for IXmlSerializable, so no schema is described.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			var keySerializer = new XmlSerializer(typeof(TKey));
			var valueSerializer = new XmlSerializer(typeof(TValue));

			// The empty flag must be read before ReadStartElement moves past the element. For an
			// empty element there is no end tag to consume, so the method returns with nothing
			// added.
			var isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty) return;

			reader.MoveToContent();
			// Each pass consumes one whole Item. MoveToContent skips whitespace, so the loop stops
			// when the wrapper's end tag becomes the current node.
			while (reader.NodeType == XmlNodeType.Element)
			{
				reader.ReadStartElement("Item");
				reader.ReadStartElement("Key");
				var key = (TKey)keySerializer.Deserialize(reader);
				reader.ReadEndElement();
				reader.ReadStartElement("Value");
				var value = (TValue)valueSerializer.Deserialize(reader);
				reader.ReadEndElement();
				reader.ReadEndElement();
				// The indexer lets a repeated key keep the last value read instead of throwing.
				this[key] = value;
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			var keySerializer = new XmlSerializer(typeof(TKey));
			var valueSerializer = new XmlSerializer(typeof(TValue));

			// The caller writes the wrapping element, so only the Item elements are emitted here.
			foreach (var kvp in this)
			{
				writer.WriteStartElement("Item");
				writer.WriteStartElement("Key");
				keySerializer.Serialize(writer, kvp.Key);
				writer.WriteEndElement();
				writer.WriteStartElement("Value");
				valueSerializer.Serialize(writer, kvp.Value);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}
	}
}
