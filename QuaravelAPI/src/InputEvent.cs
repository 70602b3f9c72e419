/*
 * Represents one bound input, either a key or a mouse button, and converts it to and from a
 * compact text form. A key is kept as its code string, which must begin with 'k' or 's'; a mouse
 * button as 'm' plus its number; an optional '#' and display name may follow. convertFromString is
 * the only parser and the string constructor relies on it, while CompareTo lets events be matched
 * or sorted by code or button number.
 */
using System;

namespace Quaravel.API
{
    public class InputEvent : IComparable
    {
        public EventType type;
        public KeyEvent key;
        public MouseButtonEvent button;

        public class KeyEvent : IComparable
        {
            public string code;
            public string name;
            /// <summary>
            /// No constructor here sets this, so it stays false unless a caller assigns it.
            /// </summary>
            public bool down;

            public KeyEvent()
            {
            }

            public KeyEvent(string code, string name)
            {
                this.code = code;
                this.name = name;
            }

            public override string ToString()
            {
                return name;
            }
            public int CompareTo(object obj)
            {
                // Compares the code string only, so two key events with the same code but
                // different names are equal; obj must be a KeyEvent or the cast throws.
                return code.CompareTo(((KeyEvent)obj).code);
            }
        }

        public class MouseButtonEvent : IComparable
        {
            public int button;
            public string name;

            public MouseButtonEvent()
            {
            }
            public MouseButtonEvent(int button, string name)
            {
                this.button = button;
                this.name = name;
            }
            public override string ToString()
            {
                return name;
            }
            public int CompareTo(object obj)
            {
                return button.CompareTo(((MouseButtonEvent)obj).button);
            }
        }

        public enum EventType {
            EVENT_NONE,
            EVENT_KEY,
            EVENT_MOUSE
        }

        public InputEvent()
        {
        }

        public InputEvent(string str)
        {
            // The bool result is discarded, so an unparsable string leaves this event as
            // EVENT_NONE with key and button both null.
            convertFromString(str);
        }
        
        public InputEvent(KeyEvent k)
        {
            type = EventType.EVENT_KEY;
            key = k;
            button = null;
        }
        
        public InputEvent(MouseButtonEvent ev)
        {
            type = EventType.EVENT_MOUSE;
            key = null;
            button = ev;
        }

        public string convertToString()
        {
            string str = "";
            switch (type)
            {
                case EventType.EVENT_MOUSE:
                    // Mouse events serialize as 'm' plus the number, e.g. button 2 gives "m2";
                    // EVENT_NONE yields an empty string.
                    str += "m" + button.button;
                    break;
                case EventType.EVENT_KEY:
                    str += key.code;
                    break;
            }
            return str;
        }
        public string convertToStringAndName()
        {
            string str = "";
            switch (type)
            {
                case EventType.EVENT_MOUSE:
                    str += "m" + button.button + "#" + button.name;
                    break;
                case EventType.EVENT_KEY:
                    // Key form is code#name; convertFromString splits only at the first '#', so a
                    // key name that itself contains '#' comes back whole.
                    str += key.code + "#" + key.name;
                    break;
            }
            return str;
        }

        public bool convertFromString(string str)
        {
            try
            {
                string[] sparts = str.Split(new char[] { '#' }, 2);
                string key = sparts[0];
                string name = sparts.Length > 1 ? sparts[1] : "";

                // An empty key part makes key[0] throw, and a null str throws in Split; both land
                // in the catch and fall through to the reset below.
                if (key[0] == 'k' || key[0] == 's')
                {
                    type = EventType.EVENT_KEY;
                    this.key = new KeyEvent(key, name);
                    this.button = null;
                    return true;
                }
                else if (key[0] == 'm')
                {
                    // For mouse input any name after '#' is ignored and replaced by "Mouse <n>"; a
                    // non-numeric suffix parses as 0 through Tools.toInt, so "mx" becomes button
                    // 0.
                    int mbutton = Tools.toInt(key.Substring(1));
                    type = EventType.EVENT_MOUSE;
                    this.key = null;
                    this.button = new MouseButtonEvent(mbutton, "Mouse " + mbutton);
                    return true;
                }
            }
            catch
            {
            }
            // Reached for any unrecognized prefix or caught exception, so a failed parse never
            // keeps the previous key or button.
            type = EventType.EVENT_NONE;
            this.key = null;
            this.button = null;
            return false;
        }

        public override string ToString()
        {
            switch (type)
            {
                case EventType.EVENT_KEY:
                    return key.name;
                case EventType.EVENT_MOUSE:
                    return button.name;
            }
            return "none";
        }
        
        //
        // delegates for input plugins
        //
        public delegate void MouseListenDelegate(MouseButtonEvent b, bool down);
        public delegate void KeyListenDelegate(KeyEvent k, bool down);

        public int CompareTo(object obj)
        {
            InputEvent input = (InputEvent)obj;
            // Events of different types return -1 whichever side is which; two EVENT_NONE events
            // compare as 0.
            if (type != input.type)
                return -1;
            switch (type)
            {
                case EventType.EVENT_KEY:
                    return key.CompareTo(input.key);
                case EventType.EVENT_MOUSE:
                    return button.CompareTo(input.button);
            }
            return 0;
        }
    }

}
