/*
 * Adapts XmlSerializer to the JsonFx IDataReader interface. Deserialize wraps the input in an
 * XmlReader using the stored settings, moves to the first content node and deserializes it into
 * the requested type. CreateSettings supplies a ready-made set of reader settings.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace JsonFx.Xml
{
	public class XmlDataReader : JsonFx.Json.IDataReader
	{
		#region Constants
		public const string XmlMimeType = "application/xml";
		#endregion Constants

		#region Fields
		private readonly XmlReaderSettings Settings;
		private readonly XmlSerializerNamespaces Namespaces;
		#endregion Fields

		#region Init
		public XmlDataReader(XmlReaderSettings settings, XmlSerializerNamespaces namespaces)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}
			this.Settings = settings;
			// A null argument is replaced by a single mapping from the empty prefix to the empty
			// namespace.
			if (namespaces == null)
			{
				namespaces = new XmlSerializerNamespaces();
				namespaces.Add(String.Empty, String.Empty);
			}
			this.Namespaces = namespaces;
		}
		#endregion Init

		#region IDataReader Members
		public String ContentType
		{
			get { return XmlMimeType; }
		}

		public object Deserialize(TextReader input, Type type)
		{
			XmlReader reader = XmlReader.Create(input, this.Settings);
			// This skips the declaration, whitespace and comments so the serializer starts at the
			// root element.
			reader.MoveToContent();
			// A new serializer is built for each call, for whatever type the caller asks for.
			XmlSerializer serializer = new XmlSerializer(type);
			return serializer.Deserialize(reader);
		}
		#endregion IDataReader Members

		public static XmlReaderSettings CreateSettings()
		{
			return new XmlReaderSettings()
			{
				CloseInput = false,
				ConformanceLevel = ConformanceLevel.Document,
				IgnoreComments = true,
				IgnoreWhitespace = true,
				IgnoreProcessingInstructions = true
			};
		}
	}
}
