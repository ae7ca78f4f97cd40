/*
 * Writes values to a stream in the big-endian layout that CustomBinaryReader reads back. Numbers
 * are turned into bytes with BitConverter and reversed on little-endian hosts. Strings carry a
 * 16-bit UTF-8 byte count, and timestamps are Int64 milliseconds since 1970 UTC. Optional objects
 * get a presence flag, and lists get a 16-bit count, before each item writes itself through
 * ICustomSerializable.Write, passing this writer back in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SoltaRel.Common
{
    class CustomBinaryWriter
    {
        BinaryWriter _writer;

        public CustomBinaryWriter(Stream stream)
        {
            this._writer = new BinaryWriter(stream);
        }

        public void Write(sbyte value)
        {
            // A single byte needs no reordering.
            this._writer.Write(value);
        }

        public void Write(bool value)
        {
            // GetBytes yields one byte for a bool (1 or 0), so the reversal leaves it unchanged.
            this._writer.Write(this.Reverse(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(ushort value)
        {
            // Example: 258 becomes 02 01 from GetBytes on a little-endian host and is written as
            // 01 02.
            this._writer.Write(this.Reverse(BitConverter.GetBytes(value),BitConverter.IsLittleEndian));
        }

        public void Write(int value)
        {
            this._writer.Write(this.Reverse(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(float value)
        {
            this._writer.Write(this.Reverse(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(Int64 value)
        {
            this._writer.Write(this.Reverse(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(double value)
        {
            this._writer.Write(this.Reverse(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }
        public void Write(string value)
        {
            UTF8Encoding textEncoding = new UTF8Encoding();
            //A null string is written as a length of 0. Strings can be at most 65535 bytes
            if (null == value)
            {
                // Null and empty strings both produce a zero prefix, and both read back as null.
                this.Write((ushort)0);
                return;
            }

            byte[] valueBytes = textEncoding.GetBytes(value);
            // The prefix is the UTF-8 byte count, not the character count: "héllo" is written as
            // 00 06 followed by six bytes.
            this.Write((ushort)valueBytes.Length);
            this._writer.Write(valueBytes);
        }

        public void WriteTalvivikTimeStamp(DateTime time)
        {
            //Talvivik Java code uses time in milliseconds since 1970 in UTC format.
            DateTime timeInUTC = time.ToUniversalTime();
            DateTime epochTime = new DateTime(1970, 01, 01); //Time epoch is 01-01-1970
            // Subtracting the epoch, which has no Kind, compares raw ticks, so the epoch is
            // effectively taken as UTC.
            TimeSpan timeFromEpoch = timeInUTC.Subtract(epochTime);
            // The cast drops fractions of a millisecond, and times before 1970 produce negative
            // values.
            Int64 milliSecondsFromEpoch = (Int64)timeFromEpoch.TotalMilliseconds;
            this.Write(milliSecondsFromEpoch);
        }

        public void WriteOptional<T>(T obj) where T : ICustomSerializable
        {
            // The flag is written first, matching the ReadBoolean that ReadOptional performs
            // before creating the object.
            this.Write(null != obj);
            if (null != obj)
            {
                obj.Write(this);
            }
        }

        public void WriteList<T>(List<T> objs) where T : ICustomSerializable
        {
            // The count comes before the items, matching the loop in ReadList.
            this.Write((ushort)objs.Count);
            foreach (T obj in objs)
            {
                obj.Write(this);
            }
        }

        #region Helpers
        /// <summary>
        /// Reverses in place. Each caller passes a fresh array from GetBytes, so no shared buffer
        /// is changed.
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
