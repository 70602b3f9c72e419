/*
 * Serializes and deserializes an object of type T as XML with XmlSerializer, either to a file path
 * or to a stream the caller supplies.
 */
using System;

using System.Xml.Serialization;
using System.IO;

namespace Quaravel.Tools
{
    public class XmlIO<T>
    {
        public static T load(String strFile)
        {
            XmlSerializer s = new XmlSerializer(typeof(T));
            // The path overloads open and close their own reader or writer, and saving replaces
            // any existing file.
            StreamReader reader = new StreamReader(strFile);
            object res = s.Deserialize(reader);
            reader.Close();
            return (T)res;
        }

        public static void save(String strFile, T objData)
        {
            XmlSerializer s = new XmlSerializer(typeof(T));
            StreamWriter writer = new StreamWriter(strFile);
            s.Serialize(writer, objData);
            writer.Close();
        }

        public static T load(System.IO.Stream st)
        {
            XmlSerializer s = new XmlSerializer(typeof(T));
            // The stream overloads leave the stream to the caller and do not close it.
            StreamReader reader = new StreamReader(st);
            object res = s.Deserialize(reader);
            return (T)res;
        }

        public static void save(System.IO.Stream st, T objData)
        {
            XmlSerializer s = new XmlSerializer(typeof(T));
            StreamWriter writer = new StreamWriter(st);
            s.Serialize(writer, objData);
        }
    }
}
