/*
 * Reads and writes catalogue objects with XmlSerializer, then loads each product's user data from
 * the same file with a separate XMLParser. Sandwich files also receive user data for each layer
 * material, looked up by the layer's index.
 */
using System.IO;
using System.Xml.Serialization;
using Solveria.Common.Objects;
using MelroBex;

namespace Solveria.Common
{
    public class XmlParser
    {
        public static void SerializeElement<T>(T obj, string file)
        {
            try
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(T));

                using (StreamWriter myWriter = new StreamWriter(file))
                {
                    mySerializer.Serialize(myWriter, obj);
                }
            }
            catch (System.Exception ex)
            {
                // Any failure is rethrown as a plain Exception that carries only the original
                // message.
                throw new System.Exception(ex.Message);
            }
        }

        /// <summary>
        /// Throws FileNotFoundException with a localized message when the file is missing.
        /// </summary>
        public static T DeserializeElement<T>(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    XmlSerializer mySerializer = new XmlSerializer(typeof(T));

                    using (System.IO.StreamReader myReader = new System.IO.StreamReader(file))
                    {
                        var obj = (T)mySerializer.Deserialize(myReader);
                        // Sandwich is tested first because it is also a BaseProduct and needs the
                        // overload that fills its layers.
                        if (obj is Sandwich)
                        {
                            DeserializeUserData(obj as Sandwich, file);
                        }
                        else if (obj is BaseProduct)
                        {
                            DeserializeUserData(obj as BaseProduct, file);
                        }
                        return obj;
                    }
                }
                else
                    throw new System.IO.FileNotFoundException(LocalizedStrings.Get("ErrFileNotFound", file.ToString()));
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        public static void DeserializeUserData(BaseProduct material, string file)
        {
            var parser = new XMLParser();
            // Any nonzero result from Parse is treated as a failure.
            if (parser.Parse(file) != 0)
            {
                throw new System.Exception("Failed to parse user data from file");
            }
            material.UserData = parser.GetUserData("");
        }

        public static void DeserializeUserData(Sandwich sandwich, string file)
        {
            var parser = new XMLParser();
            if (parser.Parse(file) != 0)
            {
                throw new System.Exception("Failed to parse user data from file");
            }
            sandwich.UserData = parser.GetUserData("");
            // Layer i's material reads the path Layers/Layer[i]/Material, so layer 0 uses
            // Layers/Layer[0]/Material. Layers must be non-null, and each layer needs a Material.
            for (int i = 0;i<sandwich.Layers.Count; ++i)
            {
                sandwich.Layers[i].Material.UserData = parser.GetUserData("Layers/Layer["+i.ToString()+"]/Material");
            }
        }
    }




}
