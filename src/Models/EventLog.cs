using System;
using System.Collections.Generic;
using SoltaRel.Common;

namespace SoltaRel.Models
{
    internal class EventLog : ICustomSerializable
    {
        #region Consts

        private const int MaxEventNameLength = 255;
        private const int MaxParametersToKeep = 10;

        #endregion

        public DateTime SessionStartTime { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        private string _name;                 // Name of event (i.e. "View listing")
        public string Name
        {
            get { return _name; }
            set { _name = (value != null && value.Length > MaxEventNameLength) ? value.Substring(0, MaxEventNameLength) : value; }
        }

        public bool Timed { get; set; }

        public long Duration
        {
            get
            {
                if (EndTime > StartTime)
                {
                    return (long)(EndTime.Subtract(StartTime).TotalMilliseconds);
                }
                return 0;
            }
        }

        private List<EventParameter> _parameters;                 // Parameters
        public List<EventParameter> Parameters
        {
            get { return _parameters; }
            set
            {
                _parameters = value ?? new List<EventParameter>();

                if (_parameters.Count > MaxParametersToKeep)
                {
                    _parameters.RemoveRange(MaxParametersToKeep, _parameters.Count - MaxParametersToKeep);
                }
            }
        }

        #region Constructor

        public EventLog()
            : this("", false, new List<EventParameter>())
        {
        }

        public EventLog(string name, bool timed, List<EventParameter> parameters)
        {
            SessionStartTime = DateTime.MinValue;
            StartTime = DateTime.Now;
            EndTime = timed ? DateTime.MinValue : StartTime;
            Name = name;
            Timed = timed;
            Parameters = parameters ?? new List<EventParameter>();
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Reading method for this class. It reads basic variables (int, string...)
        /// using BinaryReader class. 
        /// Custom variables are being read using ReadList().
        /// </summary>
        /// <param name="reader">Reader to read from</param>
        public void Read(CustomBinaryReader reader)
        {
            Name = reader.ReadString();
            Parameters = reader.ReadList<EventParameter>();
            StartTime = SessionStartTime.ToUniversalTime().Add(TimeSpan.FromMilliseconds(reader.ReadInt64())).ToLocalTime();
            EndTime = StartTime.ToUniversalTime().Add(TimeSpan.FromMilliseconds(reader.ReadInt64())).ToLocalTime();
        }

        /// <summary>
        /// Writing method for this class. It writes basic variables (int, string...)
        /// using BinaryWriter class. 
        /// Custom variables are being written using the custom serializable object interface.
        /// </summary>
        /// <param name="writer">Writer to write to</param>
        public void Write(CustomBinaryWriter writer)
        {
            writer.Write(Name);
            writer.WriteList<EventParameter>(Parameters);
            writer.Write((long)StartTime.ToUniversalTime().Subtract(SessionStartTime.ToUniversalTime()).TotalMilliseconds);
            writer.Write(Duration);
        }

        #endregion
    }
}
