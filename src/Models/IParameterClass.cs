/*
 * The instance members of Parameter: its name and value strings.
 */
namespace SoltaRel.Models
{
    internal interface IParameterClass
    {
        string Name { get; set; }

        string Value { get; set; }
    }
}
