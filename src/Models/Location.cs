using SoltaRel.Common;

namespace SoltaRel.Models
{
    internal class Location : ICustomSerializable
    {
        #region Properties

        /// <summary>
        /// Latitude of location data
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Longitude of location data
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Accuracy of location data
        /// </summary>
        public float Accuracy { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor to initialize location
        /// </summary>
        public Location()
        {
        }

        /// <summary>
        /// Constructor to initialize location
        /// </summary>
        /// <param name="latitude">Latitude of location data</param>
        /// <param name="longitude">Longitude of location data</param>
        /// <param name="accuracy">Accuracy of location data</param>
        public Location(double latitude, double longitude, float accuracy)
        {
            Latitude = latitude;
            Longitude = longitude;
            Accuracy = accuracy;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Reading method for this class. It reads basic variables (int, string...)
        /// using CustomBinaryReader class. 
        /// </summary>
        /// <param name="reader">Reader to read from</param>
        public void Read(CustomBinaryReader reader)
        {
            Latitude = reader.ReadDouble();
            Longitude = reader.ReadDouble();
            Accuracy = reader.ReadFloat();
        }

        /// <summary>
        /// Writing method for this class. It writes basic variables (int, string...)
        /// using CustomBinaryWriter class. 
        /// Custom variables are being written using the custom serializable object interface.
        /// </summary>
        /// <param name="writer">Writer used to write all class properties</param>
        public void Write(CustomBinaryWriter writer)
        {
            writer.Write(Latitude);
            writer.Write(Longitude);
            writer.Write(Accuracy);
        }

        #endregion
    }
}
