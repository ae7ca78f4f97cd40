using System;
using SoltaRel.Common;

namespace SoltaRel.Models
{
    internal class ErrorLog : ICustomSerializable
    {
        #region Properties

        public DateTime TimeStamp { get; set; }

        public string Id { get; set; }

        public string Message { get; set; }

        public string Class { get; set; }

        #endregion

        #region Constructors

        public ErrorLog()
        {
        }

        public ErrorLog(string id, string message, string className, DateTime timeStamp)
        {
            TimeStamp = timeStamp;
            Id = id;
            Message = message;
            Class = className;
        }

        #endregion

        #region Serialization

        public void Read(CustomBinaryReader reader)
        {
            TimeStamp = reader.ReadTalvivikTimeStamp();
            Id = reader.ReadString();
            Message = reader.ReadString();
            Class = reader.ReadString();
        }

        /// <summary>
        /// Writing method for this class. It writes basic variables (int, string...)
        /// using BinaryWriter class. 
        /// Custom variables are being written using the custom serializable object interface.
        /// </summary>
        /// <param name="writer">Binary writer used to write all class properties to</param>
        public void Write(CustomBinaryWriter writer)
        {
            writer.WriteTalvivikTimeStamp(TimeStamp);
            writer.Write(Id);
            writer.Write(Message);
            writer.Write(Class);
        }

        #endregion
    }
}
