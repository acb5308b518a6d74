/*
 * Lets an object write its binary form to a BinaryWriter.
 */
using System.IO;

namespace Spooler.Configuration.Remote.Dhcp
{
    public interface ISerializable
    {
        void Serialize(BinaryWriter writer);
    }
}
