/*
 * Describes one UDP datagram; AddSendList sends the first Size bytes of Sendbuffer to SendIp.
 */
using System.Net;

namespace Solredex.CC.CommunicationHelper
{
    /// <summary> 待发送的数据包
    /// 
    /// </summary>
    public class SendInfoModel
    {
        public uint ID { get; set; }
        public byte[] Sendbuffer { get; set; }
        public int Size { get; set; }
        public IPEndPoint SendIp { get; set; }
    }
}
