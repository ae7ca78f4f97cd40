/*
 * Holds a name and value pair whose setters cut either string to its first 255 characters; null
 * and shorter strings are stored as given.
 */
namespace SoltaRel.Models
{
    public sealed partial class Parameter : IParameterClass
    {
        private const int MaxStringLength = 255;

        //member vars
        string _name;
        string _value;

        //methods
        internal Parameter()
        {
        }        

        public Parameter(string name, string paramvalue)
        {
            // Goes through the property setters, so constructor arguments are clipped too.
            Name = name;
            Value = paramvalue;
        }

        //properties
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // For example, a 300-character name keeps only characters 0 to 254.
                _name = value != null && value.Length > MaxStringLength ? value.Substring(0, MaxStringLength) : value;
            }
        }
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value != null && value.Length > MaxStringLength ? value.Substring(0, MaxStringLength) : value;
            }
        }
    }
}
