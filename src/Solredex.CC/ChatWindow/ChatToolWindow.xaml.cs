/*
 * Shows the conversation with one contact as text lines. When the window closes, the contact's
 * ChatWindow reference is cleared so that a new window gets created next time. DataContext must be
 * a MainModel.AccountInfoModel.
 */
using System;
using System.Windows;

using Solredex.CC.MainModel;
using Solredex.CC.AppStaticHelper.ImServices;

namespace Solredex.CC.ChatWindow
{
    /// <summary> 与 DataContext 中联系人的聊天窗口
    /// 
    /// </summary>
    public partial class ChatToolWindow : Window
    {
        public ChatToolWindow()
        {
            InitializeComponent();
            this.Closed += new EventHandler(ChatToolWindow_Closed);
        }

        /// <summary> 显示一条消息
        /// </summary>
        public IMRequest ShowMessage
        {
            // A write-only setter: each assignment appends one line, for example "u1: hi".
            set { listBox_Message.Items.Add(string.Format("{0}: {1}", value.UserIdentity, value.Text)); }
        }

        /// <summary> 关闭后，下次打开聊天时新建窗口
        /// </summary>
        private void ChatToolWindow_Closed(object sender, EventArgs e)
        {
            ((AccountInfoModel)this.DataContext).ChatWindow = null;
        }
    }
}
