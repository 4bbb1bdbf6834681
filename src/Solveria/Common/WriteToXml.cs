/*
 * Wraps XmlSerializer for any type T. Two methods write an object to a file or read it back, and
 * two turn an object into a compact one-line string and back. The file writer and string writer
 * rethrow failures as a base Exception carrying only the message, while both readers let the
 * original exception through. No state is shared: each call builds its own serializer for
 * typeof(T).
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Solveria.Common.UserData;

namespace Solveria.Common
{
    public class WriteToXml
    {
        public static void SerializeElement<T>(T obj, string file)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));

                // StreamWriter creates or overwrites the file in UTF-8. Leaving the using block
                // disposes it, which flushes the XML to disk.
                using (StreamWriter streamWriter = new StreamWriter(file))
                {
                    serializer.Serialize(streamWriter, obj);
                }
            }
            catch (Exception e)
            {
                // Callers receive a base Exception holding just the message text. The original
                // type, such as UnauthorizedAccessException or the serializer's
                // InvalidOperationException, is not kept, and neither is its stack trace.
                throw new Exception(e.Message);
            }
        }

        public static T DeserializeElement<T>(string file)
        {
            try
            {
                // The existence check makes a missing path surface as FileNotFoundException naming
                // the path. If the file disappears after the check, StreamReader throws instead.
                if (File.Exists(file))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));

                    using (StreamReader streamReader = new StreamReader(file))
                    {
                        return ((T)serializer.Deserialize(streamReader));
                    }
                }
                else
                {
                    throw new FileNotFoundException(string.Format("File not found: {0}", file.ToString()));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static string SerializeToString<T>(T obj)
        {
            // A null object yields an empty string. Passing that string to DeserializeFromString
            // throws, because XmlSerializer needs a root element.
            if (obj == null) return string.Empty;

            // No indentation and empty NewLineChars keep the output on one line, and
            // OmitXmlDeclaration drops the <?xml ...?> header.
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Indent = false,
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Auto,
                NewLineChars = string.Empty,
                NewLineHandling = NewLineHandling.None,
                Encoding = Encoding.UTF8
            };

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (var stringWriter = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                    {
                        // An empty namespace mapping stops the serializer from adding xmlns:xsi
                        // and xmlns:xsd to the root. For example, a Property comes out as just
                        // <Property name="a" value="b" />.
                        XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });
                        serializer.Serialize(writer, obj, namespaces);

                        // The text is read before the XmlWriter is disposed, so this relies on
                        // Serialize having flushed the writer's buffer into stringWriter.
                        return stringWriter.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public static T DeserializeFromString<T>(string xmlString)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (TextReader reader = new StringReader(xmlString))
                {
                    // Text that is not valid XML for T throws InvalidOperationException wrapping
                    // the parse error. A null xmlString makes StringReader throw
                    // ArgumentNullException before any parsing.
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
