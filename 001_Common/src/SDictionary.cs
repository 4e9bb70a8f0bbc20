using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// XML form: one &lt;item&gt; per entry holding a &lt;key&gt; and a &lt;value&gt;, each written by the
/// XmlSerializer of its type.
/// </summary>
public partial class SDictionary<TKey, TValue>
{
	static readonly XmlSerializer key_serializer = new XmlSerializer(typeof(TKey));
	static readonly XmlSerializer value_serializer = new XmlSerializer(typeof(TValue));

	public XmlSchema GetSchema()
	{
		return null;
	}

	/// <summary>
	/// Adds the entries to those already present; a key already present is overwritten.
	/// </summary>
	public void ReadXml(XmlReader reader)
	{
		bool empty = reader.IsEmptyElement;
		reader.ReadStartElement();
		if (empty) return;
		reader.MoveToContent();
		while (reader.NodeType == XmlNodeType.Element)
		{
			reader.ReadStartElement("item");
			reader.ReadStartElement("key");
			var key = (TKey)key_serializer.Deserialize(reader);
			reader.ReadEndElement();
			reader.ReadStartElement("value");
			var value = (TValue)value_serializer.Deserialize(reader);
			reader.ReadEndElement();
			reader.ReadEndElement();
			this[key] = value;
			reader.MoveToContent();
		}
		reader.ReadEndElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		foreach (var pair in this)
		{
			writer.WriteStartElement("item");
			writer.WriteStartElement("key");
			key_serializer.Serialize(writer, pair.Key);
			writer.WriteEndElement();
			writer.WriteStartElement("value");
			value_serializer.Serialize(writer, pair.Value);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
