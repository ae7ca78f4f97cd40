/*
 * Types implementing this read and write themselves through custom binary streams.
 */
namespace SoltaRel.Common
{
    interface ICustomSerializable
    {
        void Read(CustomBinaryReader reader);

        void Write(CustomBinaryWriter writer);
    }
}
