using SoltaRel.Common;

namespace SoltaRel.Models
{
    internal class EventParameter : ICustomSerializable
    {
        #region Consts

        private const int MaxStringLength = 255;

        #endregion

        private string _name;                  // Name of parameter (i.e. "Listing ID")
        public string Name
        {
            get { return _name; }
            set { _name = (value != null && value.Length > MaxStringLength) ? value.Substring(0, MaxStringLength) : value; }
        }

        private string _value;                 // Value of (i.e. "38735522")
        public string Value
        {
            get { return _value; }
            set { _value = (value != null && value.Length > MaxStringLength) ? value.Substring(0, MaxStringLength) : value; }
        }

        #region Constructors

        public EventParameter()
        {
        }

        public EventParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Reading method for this class. It reads basic variables (int, string...)
        /// using BinaryReader class. 
        /// </summary>
        /// <param name="reader">Reader to read from</param>
        public void Read(CustomBinaryReader reader)
        {
            Name = reader.ReadString();
            Value = reader.ReadString();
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
            writer.Write(Value);
        }

        #endregion
    }
}
