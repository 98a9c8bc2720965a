/*
 * Turns objects into XML strings and back with an XmlSerializer built on each call, for the
 * object's runtime type or for T.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace JALREREN.XmlSerializator
{
	public static class XmlSerializator
	{
		/// <summary>
		/// Serializes the object to an XML string declared as utf-8.
		/// </summary>
		public static string Serialize(object value)
		{
			XmlSerializer serializer = new XmlSerializer(value.GetType());
			using (MemoryStream stream = new MemoryStream())
			{
				using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
				{
					serializer.Serialize(writer, value);
				}
				// The writer is disposed first so its buffer is flushed; with no BOM the string
				// holds no leading marker.
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public static T Deserialize<T>(string xml)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using (StringReader reader = new StringReader(xml))
			{
				return (T)serializer.Deserialize(reader);
			}
		}
	}
}
