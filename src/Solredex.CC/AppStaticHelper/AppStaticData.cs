/*
 * Holds process-wide client state that the main program fills in: the signed-in user, server
 * addresses, the contact groups, unread messages and the tray icon. Outgoing datagrams all go
 * through one shared UdpClient. Sequence hands out increasing numbers safely across threads. The
 * flicker timer is created stopped; once started, it hides and shows the tray icon every 500 ms.
 * NotifyIcon must be set before the timer starts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Solredex.CC.MainModel;
using Solredex.CC.CommunicationHelper;
using Solredex.CC.AppStaticHelper.ImServices;

namespace Solredex.CC.AppStaticHelper
{
    /// <summary> 客户端全局数据，由主程序填写
    /// 
    /// </summary>
    public static class AppStaticData
    {
        /// <summary> 陌生人组的 GroupID
        /// </summary>
        public const long GroupID_Stranger = -1;

        /// <summary>
        /// Counter behind Sequence; it starts at 0, so the first number read is 1.
        /// </summary>
        private static int sequence;

        public static ObservableCollection<CarteGroup> GroupFriendList = new ObservableCollection<CarteGroup>();

        /// <summary> 当前登录用户，由主程序设置
        /// </summary>
        public static AccountInfoModel CurrentUserInfo { get; set; }

        /// <summary> IM 服务器地址，由主程序设置
        /// </summary>
        public static IPEndPoint ServerIp { get; set; }

        /// <summary> 账号 Web 服务地址，由主程序设置
        /// </summary>
        public static string AccountServiceUrl { get; set; }

        /// <summary>
        /// Created without a local endpoint and shared by every sender in the process.
        /// </summary>
        public static UdpClient NetWorkServer = new UdpClient();

        /// <summary> 未读消息，键为发送者的 UserIdentity
        /// </summary>
        public static List<KeyValuePair<string, IMRequest>> UnreadMessageList = new List<KeyValuePair<string, IMRequest>>();

        /// <summary> 主程序的托盘图标
        /// </summary>
        public static System.Windows.Forms.NotifyIcon NotifyIcon { get; set; }

        /// <summary> 托盘图标闪烁，有消息等待时由主程序启动
        /// </summary>
        public static System.Timers.Timer NotifyIconFlicker_Timer = CreateFlickerTimer();

        /// <summary> 每次读取得到新的序号
        /// </summary>
        public static UInt32 Sequence
        {
            // Increment wraps from int.MaxValue to int.MinValue, and the cast turns that into
            // 2147483648, so values keep rising as uint until they wrap back to 0.
            get { return (UInt32)Interlocked.Increment(ref sequence); }
        }

        public static void AddSendList(SendInfoModel sendInfo)
        {
            // Sends the first Size bytes of Sendbuffer to SendIp at once. Nothing is kept in a
            // list.
            NetWorkServer.Send(sendInfo.Sendbuffer, sendInfo.Size, sendInfo.SendIp);
        }

        private static System.Timers.Timer CreateFlickerTimer()
        {
            // 500 ms interval. The timer stays stopped until the main program starts it, and its
            // Elapsed handler runs on a thread-pool thread.
            System.Timers.Timer timer = new System.Timers.Timer(500);
            timer.Elapsed += (sender, e) => FlickerNotifyIcon();
            return timer;
        }

        private static void FlickerNotifyIcon()
        {
            // Each tick alternates the icon: null becomes Logo, and Logo becomes null. The icon is
            // therefore visible for 500 ms, then hidden for 500 ms.
            NotifyIcon.Icon = NotifyIcon.Icon == null ? AppResource.Properties.Resources.Logo : null;
        }
    }
}
