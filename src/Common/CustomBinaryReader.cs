/*
 * Reads the big-endian record layout that CustomBinaryWriter produces from a stream wrapped in a
 * BinaryReader. Multi-byte numbers are read as raw bytes and reversed on little-endian hosts
 * before BitConverter decodes them. Strings are a 16-bit UTF-8 byte count followed by the bytes,
 * and timestamps are Int64 milliseconds since 1970. Optional objects and lists are filled through
 * ICustomSerializable.Read, which calls back into this reader, so fields must be read in exactly
 * the order they were written. Every primitive value is logged at Trace level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using SoltaRel.Models;

namespace SoltaRel.Common
{
    class CustomBinaryReader
    {
        BinaryReader _reader;

        public CustomBinaryReader(Stream stream)
        {
            this._reader = new BinaryReader(stream);
        }

        public sbyte ReadSByte()
        {
            sbyte _tempvalue = this._reader.ReadSByte();
            Debugger.Log(Debugger.LogLevel.Trace, _tempvalue + "(" + _tempvalue.GetType() + ")");
            return _tempvalue;
        }

        public bool ReadBoolean()
        {
            // Booleans occupy one byte, and BitConverter.ToBoolean treats any nonzero byte as
            // true.
            bool _tempvalue = BitConverter.ToBoolean(this._reader.ReadBytes(1), 0);
            Debugger.Log(Debugger.LogLevel.Trace, _tempvalue + "(" + _tempvalue.GetType() + ")");
            return _tempvalue;
        }

        public ushort ReadUInt16()
        {
            // Example: the stream bytes 01 02 become 02 01 on a little-endian host and decode to
            // 0x0102 = 258. If the stream ends early, ReadBytes returns fewer bytes and
            // BitConverter throws ArgumentException.
            ushort _tempvalue = BitConverter.ToUInt16(this.Reverse(this._reader.ReadBytes(2), BitConverter.IsLittleEndian), 0);
            Debugger.Log(Debugger.LogLevel.Trace, _tempvalue + "(" + _tempvalue.GetType() + ")");
            return _tempvalue;
        }

        public int ReadInt32()
        {
            int _tempvalue = BitConverter.ToInt32(this.Reverse(this._reader.ReadBytes(4), BitConverter.IsLittleEndian), 0);
            Debugger.Log(Debugger.LogLevel.Trace, _tempvalue + "(" + _tempvalue.GetType() + ")");
            return _tempvalue;
        }

        public float ReadFloat()
        {
            float _tempvalue = BitConverter.ToSingle(this.Reverse(this._reader.ReadBytes(4), BitConverter.IsLittleEndian), 0);
            Debugger.Log(Debugger.LogLevel.Trace, _tempvalue + "(" + _tempvalue.GetType() + ")");
            return _tempvalue;
        }

        public long ReadInt64()
        {
            long _tempvalue = BitConverter.ToInt64(this.Reverse(this._reader.ReadBytes(8), BitConverter.IsLittleEndian), 0);
            Debugger.Log(Debugger.LogLevel.Trace, _tempvalue + "(" + _tempvalue.GetType() + ")");
            return _tempvalue;
        }

        public double ReadDouble()
        {
            double _tempvalue = BitConverter.ToDouble(this.Reverse(this._reader.ReadBytes(8), BitConverter.IsLittleEndian), 0);
            Debugger.Log(Debugger.LogLevel.Trace, _tempvalue + "(" + _tempvalue.GetType() + ")");
            return _tempvalue;
        }

        public string ReadString()
        {
            String _tempvalue = null;
            UTF8Encoding textEncoding = new UTF8Encoding();

            // The prefix counts UTF-8 bytes, not characters. A count of zero yields null, so an
            // empty string written by the writer comes back as null.
            ushort bytes = this.ReadUInt16();
            if (bytes > 0)
            {
                _tempvalue = new string(textEncoding.GetChars(this._reader.ReadBytes(bytes)));
            }

            Debugger.Log(Debugger.LogLevel.Trace, _tempvalue + "(string)");
            return _tempvalue;
        }

        /// <summary>
        /// Example: a stored value of 86400000 gives 1970-01-02 00:00. Since the epoch has no Kind,
        /// ToLocalTime treats it as UTC and shifts it to the local zone.
        /// </summary>
        public DateTime ReadTalvivikTimeStamp()
        {
            long milliseconds = this.ReadInt64(); //Talvivik java uses millisecond time.
            DateTime epochTime = new DateTime(1970, 01, 01); //Time epoch is 01-01-1970
            DateTime dt = epochTime.Add(TimeSpan.FromMilliseconds(milliseconds)); //add the time from epoch converted to milliseconds.
            DateTime localTime = dt.ToLocalTime(); //Time from epoch is UTC compliant.
            return localTime;
        }

        /// <summary>
        /// A one-byte presence flag comes before the object; when the flag is false, default(T) is
        /// returned. T must have a public parameterless constructor for Activator.CreateInstance.
        /// </summary>
        public T ReadOptional<T>() where T : ICustomSerializable
        {
            bool doesObjectExist = this.ReadBoolean();
            if (doesObjectExist)
            {
                T _obj = Activator.CreateInstance<T>();
                _obj.Read(this);
                return _obj;
            }

            return default(T);
        }

        public List<T> ReadList<T>() where T : ICustomSerializable
        {
            List<T> objs = new List<T>();
            // The 16-bit count limits a list to 65535 items. Each item reads its own fields from
            // the stream in turn.
            ushort length = this.ReadUInt16();
            for (int i = 0; i < length; i++)
            {
                T obj = Activator.CreateInstance<T>();
                obj.Read(this);
                objs.Add(obj);
            }
            return objs;
        }

        /// <summary>
        /// Same layout as ReadList, but SessionStartTime is assigned before each log's Read runs,
        /// so that value is already set while the log reads its fields.
        /// </summary>
        public List<T> ReadEventLogs<T>(DateTime sessionStartTime) where T : EventLog
        {
            List<T> objs = new List<T>();
            ushort length = this.ReadUInt16();
            for (int i = 0; i < length; i++)
            {
                T obj = Activator.CreateInstance<T>();
                obj.SessionStartTime = sessionStartTime;
                obj.Read(this);
                objs.Add(obj);
            }
            return objs;
        }

        #region Helpers
        /// <summary>
        /// Reverses the array in place and returns the same instance.
        /// </summary>
        private byte[] Reverse(byte[] bytes, bool isLittleEndian)
        {
            if (isLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
        #endregion
    }
}
