using SoltaRel.Common;

namespace SoltaRel.Models
{
    internal class Property : ICustomSerializable
    {
        #region Properties

        public string Name { get; set; }

        public string Value { get; set; }

        #endregion

        #region Constructors

        public Property()
        {
            Name = null;
            Value = null;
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
        /// <param name="writer">Writer used to write all class properties</param>
        public void Write(CustomBinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write(Value);
        }

        #endregion
    }
}
