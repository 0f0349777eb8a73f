/*
 * Converts objects to and from XML text and byte arrays. The XML helpers catch every exception and
 * return default(T) or an empty string, while the binary helpers let exceptions reach the caller.
 * Binary deserialization sends each type lookup through BindToType, which resolves type names
 * against the executing assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;

namespace Emby.LiveTV.TunerHosts.Norrinix
{
    public sealed class IpcSerializers : SerializationBinder
    {
        #region DeserializeXml

        /// <summary>
        /// Null or empty input and any parse failure both return default(T), such as null for a
        /// class, so a caller cannot tell a failure from empty input; extraTypes lets the
        /// serializer accept derived types.
        /// </summary>
        public static T DeserializeXml<T>(string xml, params Type[] extraTypes)
        {
            try
            {
                if (!string.IsNullOrEmpty(xml))
                    using (var reader = new StringReader(xml))
                    using (var xmlReader = XmlReader.Create(reader))
                    {
                        var serializer = new XmlSerializer(typeof(T), extraTypes);
                        return (T)serializer.Deserialize(xmlReader);
                    }
                return default(T);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        #endregion

        #region SerializeXml

        public static string SerializeXml<T>(T data, params Type[] extraTypes)
        {
            try
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the default xsi and xsd
                // namespace declarations off the root element.
                ns.Add("", "");
                using (StringWriter sw = new StringWriter())
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T), extraTypes);
                    serializer.Serialize(sw, data, ns);
                    return sw.ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static byte[] SerializeObject(object item)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, item);
                return ms.ToArray();
            }
        }

        public static object DeserializeObject(byte[] bObject)
        {
            BinaryFormatter bf = new BinaryFormatter();
            // With this class as the binder, BinaryFormatter asks BindToType for every type named
            // in the stream.
            bf.Binder = new IpcSerializers();
            using (MemoryStream ms = new MemoryStream(bObject))
            {
                return bf.Deserialize(ms);
            }
        }

        #endregion

        /// <summary>
        /// The assembly name from the stream is ignored: typeName is paired with this assembly's
        /// full name, so a type written from any assembly binds to the same-named type here, and
        /// Type.GetType returns null when there is none.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Get the current Assembly Name
            string sExecutingAssemblyName = Assembly.GetExecutingAssembly().FullName;
            // Get the type
            return Type.GetType(string.Format("{0}, {1}", typeName, sExecutingAssemblyName));
        }

    }
}
