/*
 * Written as the UInt16 at offset 4 of every request header.
 */
namespace Solredex.CC.Protocol
{
    /// <summary> 数据包标志
    /// 
    /// </summary>
    public enum Flags : ushort
    {
        None = 0,
        DataUpload = 1,
        DataDelete = 2
    }
}
