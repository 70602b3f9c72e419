/*
 * Collects shared data types: audio format descriptions and capture and playback callbacks, audio
 * device entries, permission definitions with their scope and value range, codec settings,
 * database schema descriptors, and plugin and authentication enums. The classes only hold values;
 * their only logic is ToString formatting and CompareTo ordering.
 */
using System;

namespace Quaravel.API
{
    public sealed class Types
    {
        public delegate void SoundCaptureDelegate(byte[] data);
        /// <summary>
        /// Implementations must assign data before returning, as any out parameter requires.
        /// </summary>
        public delegate void SoundPlaybackDelegate(out byte[] data, int len);

        public class AudioStreamFormat
        {
            /// <summary>
            /// The defaults describe 8000 Hz, 16-bit mono.
            /// </summary>
            public int frequency = 8000;
            public int bits = 16;
            public int channels = 1;

            public AudioStreamFormat()
            {
            }
            public AudioStreamFormat(int frequency, int bits, int channels)
            {
                this.frequency = frequency;
                this.bits = bits;
                this.channels = channels;
            }
        }

        /// <summary>
        /// Inherits frequency, bits and channels with their defaults and adds buffersize.
        /// </summary>
        public class AudioSpec : AudioStreamFormat
        {
            public int buffersize = 16000;
        }

        // describes an audio device
        public class AudioDevice
        {
            public string device;
            public string description = "";    // can be set and modified by an audio plugin
            public string driver = "";         // can be set and modified by an audio plugin
            public override string ToString()
            {
                // Formats as description (driver); with both defaults left empty this gives " ()".
                return description + " (" + driver + ")";
            }
        }

        public enum PermissionType
        {
            /// <summary>
            /// The values are explicit, so the numbers stay fixed if members are reordered.
            /// </summary>
            TYPE_INSTALLATION = 0,
            TYPE_SERVER = 1,
            TYPE_CHANNEL = 2,
            TYPE_SERVER_AND_CHANNEL = 3,
            TYPE_ANYWHERE = 4
        }

        public enum PermissionDataType
        {
            DATATYPE_BOOL = 0,
            DATATYPE_INTEGER = 1
        }

        /// <summary>
        /// Describes a permission/right of a QuaraVel user.
        /// </summary>
        public class Permission
        {
            /// <summary>
            /// Name of the permission.
            /// </summary>
            public string name = "";

            /// <summary>
            /// Description of the permission.
            /// </summary>
            public string description = "";

            /// <summary>
            /// Type of the permission see (PermissionType)
            /// </summary>
            public PermissionType type = PermissionType.TYPE_INSTALLATION;

            public PermissionDataType datatype = PermissionDataType.DATATYPE_BOOL;   // data type of option: 0 = check box : 1 = text box

            /// <summary>
            /// The minvalue of the Permission.
            /// </summary>
            public int minvalue = 0;

            /// <summary>
            /// The maximum Permission value.
            /// </summary>
            public int maxvalue = 1;

            /// <summary>
            /// Initialize a new permission.
            /// </summary>
            /// <param name="name">Name of the permission.</param>
            /// <param name="desc">Description of the permission.</param>
            /// <param name="type">Type of the permission.</param>
            /// <param name="datatype">Set this to BOOL for Boolean values and to Integer for an integer value range (minvalue to maxvalue).</param>
            /// <param name="minvalue">Minimum allowed Integer value.</param>
            /// <param name="maxvalue">Maximum allowed Integer value.</param>
            public Permission(string name, string desc, PermissionType type, PermissionDataType datatype, int minvalue, int maxvalue)
            {
                this.name = name;
                this.description = desc;
                this.type = type;
                // For DATATYPE_BOOL the field defaults of 0 and 1 fit a checkbox, but the
                // constructor stores whatever minvalue and maxvalue it is given.
                this.datatype = datatype;
                this.minvalue = minvalue;
                this.maxvalue = maxvalue;
            }
        }

        public class CodecSetting : IComparable<CodecSetting>
        {
            public string name = "";
            public int kilobits;
            public int channels;
            public int frequency;

            /// <summary>
            /// Arguments come as name, kilobits, frequency, channels, which differs from the field
            /// order, so check which is frequency and which is channels when calling.
            /// </summary>
            public CodecSetting(string name, int kilobits, int frequency, int channels)
            {
                this.name = name;
                this.kilobits = kilobits;
                this.channels = channels;
                this.frequency = frequency;
            }

            public override string ToString()
            {
                // Frequency is divided as an integer, e.g. Voice, 16 kbit, 22050 Hz, 1 channel
                // gives "Voice (16kbits / 22khz / 1ch)".
                return name + " (" + kilobits + "kbits / " + (frequency / 1000) + "khz / " + channels + "ch)";
            }
            public string ToShortString()
            {
                // Same integer division: 16 kbit at 22050 Hz gives "16/22".
                return kilobits.ToString() + "/" + (frequency/1000).ToString();
            }
            public int CompareTo(CodecSetting other)
            {
                // Orders by name alone, so settings with the same name but different rates compare
                // as equal.
                return name.CompareTo(other.name);
            }
        }

        public enum DbDataType
        {
            DBDT_INT,
            DBDT_STRING
        }

        public class DbField
        {
            public string name;
            public DbDataType type;
            public bool primary_key;
            public bool auto_increment;
            public int size;

            /// <summary>
            /// There are six constructors; whichever of size, primary_key and auto_increment is
            /// omitted takes 0 or false.
            /// </summary>
            public DbField(string name, DbDataType type, int size, bool primary_key, bool auto_increment)
            {
                this.name = name;
                this.type = type;
                this.size = size;
                this.primary_key = primary_key;
                this.auto_increment = auto_increment;
            }
            public DbField(string name, DbDataType type, bool primary_key, bool auto_increment)
            {
                this.name = name;
                this.type = type;
                this.size = 0;
                this.primary_key = primary_key;
                this.auto_increment = auto_increment;
            }
            public DbField(string name, DbDataType type, int size, bool primary_key)
            {
                this.name = name;
                this.type = type;
                this.size = size;
                this.primary_key = primary_key;
                this.auto_increment = false;
            }
            public DbField(string name, DbDataType type, bool primary_key)
            {
                this.name = name;
                this.type = type;
                this.size = 0;
                this.primary_key = primary_key;
                this.auto_increment = false;
            }
            public DbField(string name, DbDataType type, int size)
            {
                this.name = name;
                this.type = type;
                this.size = size;
                this.primary_key = false;
                this.auto_increment = false;
            }
            public DbField(string name, DbDataType type)
            {
                this.name = name;
                this.type = type;
                this.size = 0;
                this.primary_key = false;
                this.auto_increment = false;
            }
        }

        public class DbTable
        {
            public string name;
            public DbField[] fields;

            public DbTable(string name, DbField[] fields)
            {
                this.name = name;
                // Holds the given array itself rather than a copy, so later changes to it show up
                // here.
                this.fields = fields;
            }
        }
        
        /// <summary>
        /// Members have implicit values counting from 0 in order, so inserting one shifts the
        /// numbers of all members after it.
        /// </summary>
        public enum PluginType {
            SERVERSIDE_PLUGIN,
            CLIENTSIDE_PLUGIN,
            AUTHENTICATION_PLUGIN,
            AUDIO_PLUGIN,
            INPUT_PLUGIN,
            CODEC_PLUGIN
        }

        public enum AuthResult {
            UNAUTHORIZED,
            AUTHORIZED,
            OFFLINE
        }
    }
}
