/*
 * Contract that parses one packet string and returns a success flag.
 */
namespace NetworkGame.Packets
{
    public interface IPacketParser
    {
        bool Parse(string packet);
    }
}
