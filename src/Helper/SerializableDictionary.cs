/*
 * Lets XmlSerializer read and write a generic dictionary through the IXmlSerializable methods.
 * WriteXml emits one <item> per entry. A key or value whose type IsTypeAnAttribute accepts becomes
 * a key or value attribute through ToString; any other is serialized by its own XmlSerializer
 * inside a <key> or <value> element. ReadXml walks the same four shapes back, so both sides must
 * agree on which types count as attributes.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace MP3D.Helper
{
	[XmlRoot("dictionary")]
	public class SerializableDictionary<TKey, TValue>
		: Dictionary<TKey, TValue>, IXmlSerializable
	{
		#region IXmlSerializable Members
		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

			// An empty wrapper such as <dictionary/> has no end tag, so after Read the method
			// returns with the dictionary unchanged.
			bool wasEmpty = reader.IsEmptyElement;
			reader.Read();

			if (wasEmpty)
				return;

			while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				TValue value = default(TValue);
				bool isKeyAnAttribute = IsTypeAnAttribute(typeof(TKey));
				bool isValueAnAttribute = IsTypeAnAttribute(typeof(TValue));

				if (isValueAnAttribute)
				{
					value = (TValue) Convert.ChangeType(reader.GetAttribute("value"), typeof (TValue));
				}

				TKey key;

				if (isKeyAnAttribute)
				{
					key = (TKey) Convert.ChangeType(reader.GetAttribute("key"), typeof (TKey));
					reader.ReadStartElement("item");
				}
				else
				{
					reader.ReadStartElement("item");
					reader.ReadStartElement("key");
					key = (TKey)keySerializer.Deserialize(reader);
					reader.ReadEndElement();

					if (!isValueAnAttribute)
					{
						reader.ReadStartElement("value");
					}
				}

				if (!isValueAnAttribute)
				{
					value = (TValue) valueSerializer.Deserialize(reader);
				}

				if (!isValueAnAttribute)
				{
					reader.ReadEndElement();
				}

				// Entries with a null key are dropped, for example a string key whose key
				// attribute is missing. For a duplicate key, the first entry read is kept.
				if (key != null && !this.ContainsKey(key))
				{
					this.Add(key, value);
				}

				// With a <key> element, this closes the <item>.
				if (!isKeyAnAttribute)
				{
					reader.ReadEndElement();
				}

				// Skips whitespace between items, so the loop test sees either the next <item> or
				// the wrapper's end tag.
				reader.MoveToContent();
			}

			reader.ReadEndElement();
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
			XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

			foreach (TKey key in Keys)
			{
				writer.WriteStartElement("item");

				// An attribute value is written first, since no attribute may follow a <key> element.
				TValue value = this[key];

				if (IsTypeAnAttribute(typeof(TValue)))
				{
					writer.WriteAttributeString("value", value.ToString());
				}

				if (IsTypeAnAttribute(typeof(TKey)))
				{
					writer.WriteAttributeString("key", key.ToString());
				}
				else
				{
					writer.WriteStartElement("key");
					keySerializer.Serialize(writer, key);
					writer.WriteEndElement();

					if (!IsTypeAnAttribute(typeof(TValue)))
					{
						writer.WriteStartElement("value");
					}
				}

				if (!IsTypeAnAttribute(typeof(TValue)))
				{
					valueSerializer.Serialize(writer, value);
				}

				// The <value> wrapper exists only when both key and value are elements. With a key
				// attribute, the value is written straight inside <item>.
				if (!IsTypeAnAttribute(typeof(TKey)) && !IsTypeAnAttribute(typeof(TValue)))
				{
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// This is also true for object and for the interfaces string implements, since string is
		/// assignable to them.
		/// </summary>
		private bool IsTypeAnAttribute(Type thetype)
		{
			return thetype.IsPrimitive || thetype.IsAssignableFrom(typeof(String));
		}
		#endregion
	}
}
