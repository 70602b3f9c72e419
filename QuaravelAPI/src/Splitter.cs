/*
 * Splits a command line into tokens: runs of characters separated by spaces or tabs, or
 * double-quoted strings whose quotes are dropped and whose inner spaces are kept. For example, set
 * "a b" 5 yields set, a b and 5. Quoted tokens match the form Tools.encode produces.
 */
using System;
using System.Collections.Generic;

namespace Quaravel.API
{
    public sealed class Splitter
    {
        public static List<string> process(string message)
        {
            List<string> retval = new List<string>();
            int pos = 0;
            // Trimming first means a blank message gives an empty list because the loop never
            // starts; Trim also removes outer newlines, which isWhitespace would not skip.
            message = message.Trim();
            while (pos < message.Length)
            {
                string str;
                // False means only spaces or tabs remained, so no empty token is added.
                if (!skipWhitespace(message, ref pos))
                    break;
                char c = message[pos];
                if (c == '"')
                    str = get_string(message, ref pos);
                else
                    str = get_value(message, ref pos);
                retval.Add(str);
            }
            return retval;
        }

        private static string get_value(string message, ref int pos)
        {
            string retval = "";
            while (true)
            {
                // A quote inside an unquoted value is kept as an ordinary character; only a space
                // or tab ends the value.
                if (isWhitespace(message[pos]))
                    break;
                retval += message[pos];
                pos++;
                if (pos >= message.Length)
                    break;
            }
            return retval;
        }

        private static string get_string(string message, ref int pos)
        {
            string retval = "";
            pos++;
            if (pos >= message.Length)
                return "";
            while (true)
            {
                // There is no escape for a quote inside a quoted string: the first closing quote
                // ends it, and without one the token runs to the end of the message.
                if (message[pos] == '"')
                {
                    pos++;
                    break;
                }
                retval += message[pos];
                pos++;
                if (pos >= message.Length)
                    break;
            }
            return retval;
        }

        private static bool skipWhitespace(string message, ref int pos)
        {
            while (true)
            {
                if (isWhitespace(message[pos]))
                {
                    pos++;
                    if (pos >= message.Length)
                        return false;
                    continue;
                }
                else
                    break;
            }
            return true;
        }

        private static bool isWhitespace(char c)
        {
            if (c == ' ' || c == '\t')
                return true;
            return false;
        }
    }
}
