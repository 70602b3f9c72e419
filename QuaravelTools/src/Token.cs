/*
 * Holds a customer ID and name, slot and instance counts and a data string, and converts it to and
 * from an XML string by serializing through XmlIO into an in-memory UTF-8 byte buffer.
 */
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace Quaravel.Tools
{
    public class Token
    {
        public int      CustomerID      = 0;
        public string   CustomerName    = "";
        public int      Slots           = 0;
        public int      Instances       = 0;
        public string   TokenData       = "";


        public static string ToXmlString(Token t)
        {
            MemoryStream tw = new MemoryStream();
            XmlIO<Token>.save(tw, t);
            return Encoding.UTF8.GetString(tw.ToArray());
        }

        public static Token FromXmlString(string s)
        {
            MemoryStream tr = new MemoryStream(Encoding.UTF8.GetBytes(s));
            return XmlIO<Token>.load(tr);
        }
    }
}
