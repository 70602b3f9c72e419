/*
 * Static helpers for the text protocol and storage: URL-style encoding and decoding in one of two
 * modes chosen by UseASCIIEncoding, quoting of tokens, culture-fixed number and compact date
 * conversion, parsing that falls back to 0, clamping, array merging and Deflate compression. The
 * number parsers don't throw on bad text; toInt returns 0 and toBool and toIntRange build on it.
 */
using System;
using System.Text;
using System.Web;
using System.IO;

namespace Quaravel.API
{
    public sealed class Tools
    {
        /// <summary>
        /// Fixed en-US culture, so floats always use '.' as the decimal separator whatever the
        /// thread culture is.
        /// </summary>
        private static System.Globalization.CultureInfo m_CI = new System.Globalization.CultureInfo("en-US");
        public static bool UseASCIIEncoding = false;      // if set, Tools.urlencode() and Tools.urldecode() use the String.ASCII encoding instead of UTF8

        /// <summary>
        /// Decode an input string encoded as an URL string back.
        /// This implementation is a workaround for microsoft bug.
        /// </summary>
        /// <param name="input">String to be decoded.</param>
        /// <returns>String: decoded input string.</returns>
        public static string urldecode(string input)
        {
            if (UseASCIIEncoding)
            {
                string output = "";
                int input_length = input.Length;
                for (int pos = 0; pos < input_length; pos++)
                {
                    char c = input[pos];
                    // Mirrors urlencode's ASCII mode: '+' becomes a space and %xx becomes the char
                    // with that hex code, e.g. "%2f" gives '/'.
                    if (c == '+')
                        output += ' ';
                    else if (c == '%')
                    {
                        string s = "";
                        s += input[++pos];
                        s += input[++pos];
                        int decoded = int.Parse(s, System.Globalization.NumberStyles.HexNumber);
                        output += (char)decoded;
                    }
                    else
                        output += c;
                }
                return output;
            }
            else
            {
                byte[] output;
                // UTF-8 mode turns %xx sequences into raw bytes first, so multi-byte characters
                // are joined back together before the bytes become text.
                output = HttpUtility.UrlDecodeToBytes(input);
                return Encoding.UTF8.GetString(output);
            }
        }

        /// <summary>
        /// Encode an input string as an URL string.
        /// This implementation is a workaround for microsoft bug.
        /// </summary>
        /// <param name="input">String to be encoded.</param>
        /// <returns>String: encoded input string.</returns>
        public static string urlencode(string input)
        {
            if (UseASCIIEncoding)
            {
                string output = "";
                int input_len = input.Length;
                for (int pos = 0; pos < input_len; pos++)
                {
                    char c = input[pos];
                    if (c == ' ')
                        output += '+';
                    else if (
                        (c >= '0' && c <= '9') ||
                        (c >= 'a' && c <= 'z') ||
                        (c >= 'A' && c <= 'Z')
                    )
                        output += c;
                    else
                    {
                        // Any other char is written as its hex code padded to two digits, in
                        // lowercase, e.g. tab (9) gives "%09" and '/' gives "%2f".
                        string h = Convert.ToString((int)c, 16);
                        if (h.Length == 1)
                            h = "0" + h;
                        output += "%" + h;
                    }
                }
                return output;
            }
            else
            {
                // UTF-8 mode encodes the string's UTF-8 bytes, so one non-ASCII char becomes
                // several %xx groups.
                byte[] stringbytes = Encoding.UTF8.GetBytes(input);
                return HttpUtility.UrlEncode(stringbytes);
            }
        }

        public static string encode(string input)
        {
            // The encoded text has no spaces or quotes of its own, so the quoted result reads back
            // as one quoted token in Splitter.process.
            return "\"" + urlencode(input) + "\"";
        }

        public static string decode(string input)
        {
            // Does not strip quotes; pass the text without them, as Splitter.process returns
            // quoted tokens.
            return urldecode(input);
        }

        public static DateTime stringToDate(string date)
        {
            // Expects exactly the 14-digit yyyyMMddHHmmss form that dateToString writes; any other
            // length yields the default DateTime.
            if (date.Length != 14)
                return new DateTime();
            int year = toInt(date.Substring(0, 4));
            int month = toInt(date.Substring(4, 2));
            int day = toInt(date.Substring(6, 2));
            int hour = toInt(date.Substring(8, 2));
            int minute = toInt(date.Substring(10, 2));
            int second = toInt(date.Substring(12, 2));
            return new DateTime(year, month, day, hour, minute, second);
        }
        public static string dateToString(DateTime date)
        {
            return date.ToString("yyyyMMddHHmmss");
        }
        public static int toInt(string str)
        {
            int retval = 0;
            if (!int.TryParse(str, out retval))
                return 0;
            return retval;
        }

        public static bool toBool(string str)
        {
            if (str.ToLower() == "true")
                return true;
            if (str.ToLower() == "false")
                return false;
            // Checks true/false without regard to case first, then any nonzero integer: "TRUE" and
            // "2" give true, while "abc" parses to 0 and gives false.
            return toInt(str) != 0;
        }

        public static float toFloat(string str)
        {
            float retval = 0;
            if (!float.TryParse(str, System.Globalization.NumberStyles.Float, m_CI, out retval))
                return 0;
            return retval;
        }

        public static string floatToString(float f)
        {
            // Always three decimals with '.', e.g. 1.5f gives "1.500".
            return f.ToString("0.000", m_CI);
        }

        public static string checkString(string str)
        {
            // Doubles single quotes, the SQL string-literal escape, e.g. it's becomes it''s.
            return str.Replace("'", "''");
        }

        public static int toIntRange(string str, int min, int max)
        {
            // Unparsable input becomes 0 before clamping, so toIntRange("abc", 1, 5) returns 1.
            return mid(min, toInt(str), max);
        }

        public static int mid(int v1, int v2, int v3)
        {
            // Clamps v2 into v1..v3, checking the lower bound first, e.g. mid(1, 7, 5) returns 5.
            if (v2 < v1)
                return v1;
            if (v2 > v3)
                return v3;
            return v2;
        }
        public static System.Array mergeArrays(Type t, params object[] p)
        {
            int size = 0;
            // Every element of p must be an array; lengths are summed first so one array of type t
            // holds them all, e.g. lengths 2 and 3 give 5 with the second copied in from offset 2.
            foreach (System.Array arr in p)
            {
                size += arr.Length;
            }
            System.Array array = System.Array.CreateInstance(t, size);
            int offset = 0;
            foreach (System.Array arr in p)
            {
                System.Array.Copy(arr, 0, array, offset, arr.Length);
                offset += arr.Length;
            }
            return array;
        }

        public static string csvEscape(string input)
        {
            // Control characters and quotes become a backslash plus a letter or quote, e.g. a
            // newline becomes backslash-n, so the value stays on one line.
            input = input.Replace("\n", "\\n");
            input = input.Replace("\r", "\\r");
            input = input.Replace("\t", "\\t");
            input = input.Replace("\"", "\\\"");
            return input;
        }

        public static byte[] gzipCompress(byte[] data)
        {
            MemoryStream ms = new MemoryStream();
            // Produces raw Deflate data without a gzip header; gzipDecompress reads the same
            // format.
            System.IO.Compression.DeflateStream gs = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionMode.Compress);
            gs.Write(data, 0, data.Length);
            // Closing flushes the final compressed block into ms, and output read before this
            // would be incomplete; MemoryStream.ToArray still works after the stream is closed.
            gs.Close();
            return ms.ToArray();
        }

        public static byte[] gzipDecompress(byte[] data)
        {
            MemoryStream ms = new MemoryStream(data);
            System.IO.Compression.DeflateStream gs = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionMode.Decompress);
            MemoryStream outms = new MemoryStream(10000);
            while (true)
            {
                // Reads one byte at a time until ReadByte returns -1 at the end of the compressed
                // data.
                int b = gs.ReadByte();
                if (b == -1)
                {
                    outms.Flush();
                    return outms.ToArray();
                }
                outms.WriteByte((byte)b);
            }
        }
    }
}
