/*
 * Serializable name-and-count pair for one kind of event. Read takes the string name and then a
 * 32-bit count, the same order in which Write emits them.
 */
using SoltaRel.Common;

namespace SoltaRel.Models
{
    internal class EventSummary : ICustomSerializable
    {
        public string Name { get; set; }                           // Name of event
        public int Count { get; set; }                             // Number of this kind of events

        public void Read(CustomBinaryReader reader)
        {
            Name = reader.ReadString();
            Count = reader.ReadInt32();
        }

        public void Write(CustomBinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write(Count);
        }
    }
}
