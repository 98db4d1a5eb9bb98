/*
 * Both enums are written as UInt16 values, at header offsets 0 and 2.
 */
namespace Solredex.CC.Protocols
{
    public enum Version : ushort
    {
        V_0001 = 1
    }

    public enum ProtocolsType : ushort
    {
        GroupDataRequest = 0x0201,
        ClientGetOpponentActiveStateRequest = 0x0301
    }
}
