using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace EldeTro{
    public class EzSerializer<T>{

        public object Deserialize(string Xml){
            var XmlSerializer = new XmlSerializer(typeof(T));
            var strReader = new StringReader(Xml);
            return XmlSerializer.Deserialize(strReader);
        }

        /// <summary>
        /// Summarize : Serialize the object to an XML string with UTF-8 declaration
        /// </summary>
        /// <param name="Obj"></param>
        /// <returns></returns>
        public string Serialize(T Obj){
            // The writer reports UTF-8, so the XML declaration says utf-8 even though the returned
            // string is UTF-16 in memory.
            using (EldeTro.EzUTF8StringWriter writer = new EldeTro.EzUTF8StringWriter()){
                // Serializes with the runtime type of Obj, so a subclass of T keeps its own
                // members. A null Obj throws here.
                var xmlSerializer = new XmlSerializer(Obj.GetType());
                xmlSerializer.Serialize(writer, Obj, null);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Summarize : Serialize the object to a compact XML string through an XmlWriter
        /// </summary>
        /// <param name="Obj"></param>
        /// <returns></returns>
        public string SerializeCompact(T Obj){
            using (MemoryStream mem = new MemoryStream()){
                Encoding encoding;
                // The writer must be disposed before reading, because disposing flushes its
                // buffered output into the stream.
                using (var writer = XmlWriter.Create(mem)){
                    encoding = writer.Settings.Encoding;
                    var xmlSerializer = new XmlSerializer(Obj.GetType());
                    xmlSerializer.Serialize(writer, Obj);
                } // implicitly dispose the XmlWriter to complete stream write operation
				// Summarize : need to reset the stream position if you are going to read from the beginning
                mem.Position = 0;
                // Reads the bytes back with the writer's encoding. Detection of the byte-order
                // mark stops that mark from showing up in the returned string.
                using (StreamReader reader = new StreamReader(mem, encoding, true)){
                    return reader.ReadToEnd();
                }
            }
        }
    }

    // The default StringWriter reports UTF-16 since the StringBuilder
    // can only create UTF-16 strings.  This subclass reports UTF-8 instead.
    class EzUTF8StringWriter : System.IO.StringWriter{
        /// <summary>
        /// UTF-8 without a byte-order mark. This affects only the declaration text, not how the
        /// string is stored.
        /// </summary>
        public override System.Text.Encoding Encoding{
            get {
                return new System.Text.UTF8Encoding(false);
            }
        }
    }
}
