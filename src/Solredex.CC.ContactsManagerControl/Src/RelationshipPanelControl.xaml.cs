/*
 * Manages the contact tree panel. It binds to the shared group list and lets the user add, rename
 * and delete groups through an inline text box shown in TreeView_Edit. It also handles the context
 * menu and double-click actions for contacts: open chat, show card, add as friend, delete, or move
 * between groups. Group add, rename and delete are sent as GroupDataRequest packets queued with
 * AppStaticData.AddSendList. Contact moves and deletions call AccountService directly and update
 * the local list only when the call returns 0. Changes to AppStaticData.GroupFriendList are made
 * while holding a lock on that list. The context menu is built in two steps: the tree-level
 * right-click handler hides every item, then the item-level handler shows the items that fit the
 * selection and stores the group id or contact for the click handlers.
 */
using Solredex.CC.AppResource.Properties;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.AppStaticHelper.ImServices;
using Solredex.CC.AppStaticHelper.WebServices;
using Solredex.CC.ChatWindow;
using Solredex.CC.CommunicationHelper;
using Solredex.CC.DigitalHelper;
using Solredex.CC.MainModel;
using Solredex.CC.PromptAppWindow;
using Solredex.CC.Protocol;
using Solredex.CC.Protocols;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Version = Solredex.CC.Protocols.Version;
using AccountInfoModel = Solredex.CC.MainModel.AccountInfoModel;

namespace Solredex.CC.ContactsManagerControl
{
    /// <summary>
    /// RelationshipPanelControl.xaml 的交互逻辑
    /// </summary>
    public partial class RelationshipPanelControl : UserControl
    {
        /// <summary>
        /// Text box of the inline edit row. CreateGroupUIElement sets it, and CreateGroup clears it
        /// after queuing its request.
        /// </summary>
        private TextBox m_txtboxEdit;
        /// <summary>
        /// Edit row currently shown in TreeView_Edit. A non-null value means an add or rename is
        /// pending, which is what the MouseDown and LostFocus handlers test before calling
        /// CreateGroup.
        /// </summary>
        private Expander m_CurrExpander;
        /// <summary>
        /// For a rename, holds the group taken out of the list and its 1-based position in it, so
        /// CreateGroup can put it back where it was.
        /// </summary>
        private KeyValuePair<int, CarteGroup> m_UpdateCarteGroup = new KeyValuePair<int, CarteGroup>();
        /// <summary>
        /// True when the pending edit adds a group, false when it renames one. It chooses the
        /// branch in CreateGroup.
        /// </summary>
        private bool m_OperType = true;
        /// <summary>
        /// Contact last right-clicked in the tree. The context-menu click handlers act on it.
        /// </summary>
        private AccountInfoModel accountInfoModel;
        public RelationshipPanelControl()
        {
            InitializeComponent();
            this.MouseDown += new MouseButtonEventHandler(RelationshipPanelControl_MouseDown);
            // Binds the panel to the shared group list that every handler below reads and changes.
            this.DataContext = AppStaticData.GroupFriendList;
        }

        /// <summary>
        /// 初始化 好友TO添加组UI
        /// </summary>
        /// <param name="defText">初始值</param>
        /// <returns>新组控件</returns>
        private Expander CreateGroupUIElement(string defText = "")
        {
            // Replaces any stored edit row. The caller inserts the returned Expander at the top of
            // TreeView_Edit.
            m_CurrExpander = new Expander();
            m_CurrExpander.Margin = new Thickness(-19, 0, 0, 0);
            StackPanel stack = new StackPanel();
            stack.Orientation = Orientation.Horizontal;
            m_txtboxEdit = new TextBox();
            m_txtboxEdit.Width = 200;
            m_txtboxEdit.Height = 23;
            m_txtboxEdit.Text = defText;
            // Eight characters encode to at most 16 UTF-16 bytes, which is exactly the name field
            // CreateGroup writes. For example, a two-character name becomes 4 bytes and the rest
            // of the field stays zero.
            m_txtboxEdit.MaxLength = 8;
            // When the box loads, it takes focus so typing can start at once. When it loses focus,
            // the edit is committed.
            m_txtboxEdit.Loaded += new RoutedEventHandler(txtboxEdit_Loaded);
            m_txtboxEdit.LostFocus += new RoutedEventHandler(txtboxEdit_LostFocus);
            stack.Children.Add(m_txtboxEdit);
            TextBlock text = new TextBlock();
            text.Text = "请填写所属行业。";
            text.Foreground = new SolidColorBrush(Colors.Gray);
            text.VerticalAlignment = VerticalAlignment.Center;
            text.Margin = new Thickness(5, 0, 0, 0);
            stack.Children.Add(text);
            m_CurrExpander.Header = stack;
            return m_CurrExpander;
        }

        private void txtboxEdit_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting all the text lets the user overwrite the default value, such as the old
            // name during a rename.
            m_txtboxEdit.Focus();
            m_txtboxEdit.SelectAll();
        }

        private void RelationshipPanelControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press on the panel while an edit row exists commits that edit.
            if (m_CurrExpander != null)
            {
                CreateGroup();
            }
        }

        private void txtboxEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            // If both this handler and the panel MouseDown fire for one edit, only the first
            // sends, because CreateGroup clears m_CurrExpander once it has queued the request.
            if (m_CurrExpander != null)
            {
                CreateGroup();
            }
        }

        /// <summary>
        /// Returns true only if Convert.ToInt32 accepts the text. "12a" and the overflowing
        /// "2147483648" both give false, and a null string converts to 0 and gives true.
        /// </summary>
        private bool IsNumeric(string oText)
        {
            try
            {
                Convert.ToInt32(oText);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Commits the inline edit. It builds a GroupDataRequest carrying one 24-byte group record,
        /// queues it for sending and removes the edit row. The record is an 8-byte group id
        /// followed by a 16-byte name field of UTF-16 text padded with zeros. If anything throws,
        /// the catch discards the exception, m_CurrExpander and m_txtboxEdit stay set, and the next
        /// click or focus loss tries again.
        /// </summary>
        private void CreateGroup()
        {
            try
            {
                AccountService account = new AccountService();
                //添加组请求
                if (m_OperType)
                {
                    // The same sequence value becomes the ID of the send-queue entry.
                    uint sequence = AppStaticData.Sequence;
                    GroupDataRequest request = new GroupDataRequest(Version.V_0001, sequence, Flags.DataUpload);
                    request.SessionKey =(uint) AppStaticData.CurrentUserInfo.AccountID;
                    // Reads UserIdentity under the user-info lock, as the other request builders
                    // in this class do.
                    lock (AppStaticData.CurrentUserInfo)
                    {
                        request.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);
                    }
                    request.GroupCount = 1;
                    MemoryStream ms = new MemoryStream();
                    // The buffer is 24 bytes, but only its first 8 are written to the stream. They
                    // hold the bytes of -1L from BitConverter.
                    byte[] buffer = new byte[24];
                    byte[] groupidbuffer = BitConverter.GetBytes(-1L);
                    Buffer.BlockCopy(groupidbuffer, 0, buffer, 0, groupidbuffer.Length);
                    ms.Write(buffer, 0, 8);

                    // A fresh zeroed buffer means a name shorter than 16 bytes leaves trailing
                    // zeros. Writing 16 bytes after the 8 id bytes gives the 24-byte record.
                    buffer = new byte[24];
                    byte[] groupNamebuffer = Encoding.Unicode.GetBytes(m_txtboxEdit.Text.Trim());
                    Buffer.BlockCopy(groupNamebuffer, 0, buffer, 0, groupNamebuffer.Length);
                    ms.Write(buffer, 0, 16);
                    request.GroupData = ms.ToArray();
                    // Serialize fills the 2048-byte buffer from offset 0 and returns the byte
                    // count, which is sent along with the buffer as Size.
                    byte[] sendbuffer = new byte[2048];
                    int size = request.Serialize(sendbuffer, 0);
                    //发送,添加发送队列
                    AppStaticData.AddSendList(new SendInfoModel() { ID = sequence, Sendbuffer = sendbuffer, Size = size, SendIp = AppStaticData.ServerIp });
                    // The new group is not added to the local list here. GroupEdit inserts an
                    // unknown group once it is given one with a positive id.
                    TreeView_Edit.Items.Remove(m_CurrExpander);
                    TreeView_Edit.Visibility = Visibility.Hidden;
                    
                }
                else //修改组请求
                {
                    TreeView_Edit.Items.Remove(m_CurrExpander);
                    TreeView_Edit.Visibility = Visibility.Hidden;
                    lock (AppStaticData.GroupFriendList)
                    {
                        // Puts the renamed group back at its old position. Key is 1-based, so a
                        // group that was third (Key 3) is inserted at index 2. The restored object
                        // keeps its old name; only the request carries the new text.
                        AppStaticData.GroupFriendList.Insert(m_UpdateCarteGroup.Key - 1, m_UpdateCarteGroup.Value);
                    }
                    
                    uint sequence = AppStaticData.Sequence;
                    GroupDataRequest request = new GroupDataRequest(Version.V_0001, sequence, Flags.DataUpload);
                    request.SessionKey = (uint)AppStaticData.CurrentUserInfo.AccountID;
                    lock (AppStaticData.CurrentUserInfo)
                    {
                        request.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);
                    }
                    request.GroupCount = 1;
                    MemoryStream ms = new MemoryStream();
                    byte[] buffer = new byte[24];
                    // Uses the real id of the group being renamed where the add branch uses -1.
                    byte[] groupidbuffer = BitConverter.GetBytes(m_UpdateCarteGroup.Value.GroupID.Value);
                    Buffer.BlockCopy(groupidbuffer, 0, buffer, 0, groupidbuffer.Length);
                    ms.Write(buffer, 0, 8);

                    buffer = new byte[24];
                    byte[] groupNamebuffer = Encoding.Unicode.GetBytes(m_txtboxEdit.Text.Trim());
                    Buffer.BlockCopy(groupNamebuffer, 0, buffer, 0, groupNamebuffer.Length);
                    ms.Write(buffer, 0, 16);
                    request.GroupData = ms.ToArray();
                    byte[] sendbuffer = new byte[2048];
                    int size = request.Serialize(sendbuffer, 0);
                    //发送,添加发送队列
                    AppStaticData.AddSendList(new SendInfoModel() { ID = sequence, Sendbuffer = sendbuffer, Size = size, SendIp = AppStaticData.ServerIp });
                    
                    
                }
                // Clearing both marks the edit as finished, so later clicks and focus changes do
                // nothing.
                m_CurrExpander = null;
                m_txtboxEdit = null;
            }
            catch (System.Exception ex)
            { }
        }

        /// <summary>
        /// Applies a group add or rename to the local list, ignoring ids that are null or not
        /// positive. An unknown id is inserted before the last entry (with 5 groups, at index 4),
        /// which keeps the last group at the end. A known id has its GroupName and ShowName
        /// overwritten.
        /// </summary>
        public void GroupEdit(CarteGroup carteGroup)
        {
            if (carteGroup.GroupID != null && carteGroup.GroupID > 0)
            {
                lock (AppStaticData.GroupFriendList)
                {
                     CarteGroup _group = AppStaticData.GroupFriendList.Where(m => m.GroupID == carteGroup.GroupID).FirstOrDefault();
                    //添加组
                    if (_group == null)
                    {
                        AppStaticData.GroupFriendList.Insert(AppStaticData.GroupFriendList.Count - 1, carteGroup);
                    }
                    else //修改组
                    {
                        _group.GroupName = carteGroup.GroupName;
                        _group.ShowName = carteGroup.ShowName;
                    }
                }


            }
        }

        /// <summary>
        /// Removes the group whose id matches a positive id from the local list, then shows a modal
        /// notice naming it. The dialog is shown while the list lock is still held.
        /// </summary>
        public void GroupDelete(CarteGroup carteGroup)
        {
            if (carteGroup.GroupID != null && carteGroup.GroupID > 0)
            {
                lock (AppStaticData.GroupFriendList)
                {
                     CarteGroup _group = AppStaticData.GroupFriendList.Where(m => m.GroupID == carteGroup.GroupID).FirstOrDefault();
                    AppStaticData.GroupFriendList.Remove(_group);
                    WarningWindow warning = new WarningWindow();
                    warning.SetWarningText("已删除组 " + _group.GroupName);
                    warning.Owner = Application.Current.MainWindow;
                    warning.ShowDialog();
                }

            }
        }
        #region Click
        /// <summary>
        /// 添加组
        /// </summary>
        private void AddGroup_Click(object sender, RoutedEventArgs e)
        {
            // The cap counts every entry in GroupFriendList, including those whose id is null or
            // not positive.
            if (AppStaticData.GroupFriendList.Count >= 40)
            {
                WarningWindow warning = new WarningWindow();
                warning.SetWarningText("您的用户组数量已超上限。");
                warning.Owner = Application.Current.MainWindow;
                warning.ShowDialog();
                return;
            }
            // Marks the edit as an add and shows an empty edit row at the top. Nothing is sent
            // until CreateGroup runs.
            m_OperType = true;
            TreeView_Edit.Items.Insert(0, CreateGroupUIElement(""));
            TreeView_Edit.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 修改选中组
        /// </summary>
        private void GroupUpdate_Click(object sender, RoutedEventArgs e)
        {
            // index is incremented before the comparison, so it ends up 1-based: the first group
            // gets 1.
            int index = 0;
            // Tag holds the group id stored by the right-click handler. The cast to long needs a
            // non-null value, which holds because this menu item is shown only for groups with a
            // positive id.
            long tagID = (long)menu_TreeViewMenu.Tag;
            lock (AppStaticData.GroupFriendList)
            {
                foreach (CarteGroup carteGroup in AppStaticData.GroupFriendList)
                {
                    index++;
                    if (carteGroup.GroupID == tagID)
                    {
                        m_OperType = false;
                        m_UpdateCarteGroup = new KeyValuePair<int, CarteGroup>(index, carteGroup);
                        // Removing the group hides it while its edit row is shown, and CreateGroup
                        // re-inserts it. The break right after Remove stops the foreach before it
                        // touches the changed list again.
                        AppStaticData.GroupFriendList.Remove(carteGroup);
                        TreeView_Edit.Items.Insert(0, CreateGroupUIElement(carteGroup.GroupName));
                        TreeView_Edit.Visibility = Visibility.Visible;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 删除选中组
        /// </summary>
        private void DeleteGroups_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                long tagID = (long)menu_TreeViewMenu.Tag;
                lock (AppStaticData.GroupFriendList)
                {
                    foreach (CarteGroup carteGroup in AppStaticData.GroupFriendList)
                    {
                        if (carteGroup.GroupID == tagID)
                        {
                            //组里有多个时不可删除
                            if (carteGroup.FriendList.Count > 0)
                            {
                                // A group that still holds contacts is refused with a notice, and
                                // nothing is sent.
                                WarningWindow warning = new WarningWindow();
                                warning.SetWarningText("该组存在用户无法删除！");
                                warning.Owner = Application.Current.MainWindow;
                                warning.ShowDialog();
                            }
                            else
                            {
                                // Only the request is sent here; the local list is left unchanged.
                                // GroupDelete is the method that removes an entry by id.
                                uint sequence = AppStaticData.Sequence;
                                GroupDataRequest request = new GroupDataRequest(Version.V_0001, sequence, Flags.DataDelete);
                                request.SessionKey = (uint)AppStaticData.CurrentUserInfo.AccountID;
                                lock (AppStaticData.CurrentUserInfo)
                                {
                                    request.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);
                                }
                                request.GroupCount = 1;
                                MemoryStream ms = new MemoryStream();
                                byte[] buffer = new byte[24];
                                // The record carries the group id, and its name field is left as
                                // 16 zero bytes.
                                byte[] groupidbuffer = BitConverter.GetBytes(tagID);
                                Buffer.BlockCopy(groupidbuffer, 0, buffer, 0, groupidbuffer.Length);
                                ms.Write(buffer, 0, 8);

                                buffer = new byte[24];
                                byte[] groupNamebuffer = new byte[16];
                                Buffer.BlockCopy(groupNamebuffer, 0, buffer, 0, groupNamebuffer.Length);
                                ms.Write(buffer, 0, 16);
                                request.GroupData = ms.ToArray();
                                byte[] sendbuffer = new byte[2048];
                                int size = request.Serialize(sendbuffer, 0);
                                //发送,添加发送队列
                                AppStaticData.AddSendList(new SendInfoModel() { ID = sequence, Sendbuffer = sendbuffer, Size = size, SendIp = AppStaticData.ServerIp });



                            }
                            // Ends the search after the first matching id, whether or not a
                            // request was sent.
                            break;
                        }

                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 打开聊天
        /// </summary>
        private void menuItem_OpenChat_Click(object sender, RoutedEventArgs e)
        {
            // Opens a chat with the contact stored by the last right-click.
            OpenChat(accountInfoModel);
        }

        /// <summary>
        /// 详细名片
        /// </summary>
        private void menuItem_DetailedCard_Click(object sender, RoutedEventArgs e)
        {
            if (accountInfoModel == null)
            {
                return;
            }
            // Reads the left-menu buttons from application properties. The button at index 1 gets
            // the contact as its DataContext, and a Click event is raised on it, which runs that
            // button's own handler.
            List<Button> LeftMenuFunction = (List<Button>)Application.Current.Properties["LeftMenuFunction"];
            LeftMenuFunction[1].DataContext = accountInfoModel;
            RoutedEventArgs args = new RoutedEventArgs(Button.ClickEvent, LeftMenuFunction[1]);
            LeftMenuFunction[1].RaiseEvent(args);
        }

        /// <summary>
        /// 添加到好友
        /// </summary>
        private void menuItem_Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only contacts whose GroupID is set and not positive get past this check; a null
                // or positive id returns at once.
                if (accountInfoModel == null || accountInfoModel.GroupID == null || accountInfoModel.GroupID > 0)
                {
                    return;
                }

                AccountService accountService = new AccountService();
                //添加好友
                if (accountService.MoveAccountToGroup(AppStaticData.CurrentUserInfo.AccountID.Value, AppStaticData.CurrentUserInfo.Token, accountInfoModel.AccountID.Value, null) == 0)
                {
                    // The list is updated only when the service call with a null target returns 0.
                    // The contact then leaves its current group and joins the group whose id is
                    // null.
                    lock (AppStaticData.GroupFriendList)
                    {
                        //当前好友
                        CarteGroup currentGroup = AppStaticData.GroupFriendList.Where(m => m.GroupID == accountInfoModel.GroupID).FirstOrDefault();
                        currentGroup.FriendList.Remove(accountInfoModel);

                        //添加好友
                        CarteGroup carteGroup = AppStaticData.GroupFriendList.Where(m => m.GroupID == null).FirstOrDefault();
                        // GroupID is reset before the add so the model matches the group it now
                        // sits in.
                        accountInfoModel.GroupID = null;
                        carteGroup.FriendList.Add(accountInfoModel);

                        //刷新组名
                        TreeViewInfoHelper.RefreshShowGroupName(currentGroup);
                        // Besides the old group, the first entry of the list has its shown name
                        // refreshed.
                        TreeViewInfoHelper.RefreshShowGroupName(AppStaticData.GroupFriendList[0]);
                    }
                    WarningWindow warning = new WarningWindow();
                    warning.Owner = Application.Current.MainWindow;
                    warning.SetWarningText("添加成功！");
                    warning.ShowDialog();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 删除好友
        /// </summary>
        private void menuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (accountInfoModel == null)
                {
                    return;
                }
                // Nothing changes unless the user confirms the modal dialog with true.
                ConfirmWindow confirm = new ConfirmWindow();
                confirm.Owner = Application.Current.MainWindow;
                confirm.SetWarningText(string.Format("确定要删除‘{0}({1})’？", accountInfoModel.RealName, accountInfoModel.UserIdentity));
                if (confirm.ShowDialog() == true)
                {
                    lock (AppStaticData.GroupFriendList)
                    {
                        AccountService accountService = new AccountService();
                        //好友,移到陌生人
                        if (accountInfoModel.GroupID == null || accountInfoModel.GroupID > 0)
                        {
                            // Friends, meaning a null or positive GroupID, are moved to
                            // AppStaticData.GroupID_Stranger rather than deleted. The local move
                            // happens only when the service returns 0.
                            if (accountService.MoveAccountToGroup(AppStaticData.CurrentUserInfo.AccountID.Value, AppStaticData.CurrentUserInfo.Token, accountInfoModel.AccountID.Value, AppStaticData.GroupID_Stranger) == 0)
                            {
                                CarteGroup friendCarteGroup = AppStaticData.GroupFriendList.Where(m => m.GroupID == accountInfoModel.GroupID).FirstOrDefault();
                                CarteGroup strangerCarteGroup = AppStaticData.GroupFriendList.Where(m => m.GroupID == AppStaticData.GroupID_Stranger).FirstOrDefault();
                                // The id changes only after friendCarteGroup was looked up,
                                // because that lookup needs the old id.
                                accountInfoModel.GroupID = AppStaticData.GroupID_Stranger;
                                strangerCarteGroup.FriendList.Add(accountInfoModel);
                                friendCarteGroup.FriendList.Remove(accountInfoModel);
                                TreeViewInfoHelper.RefreshShowGroupName(friendCarteGroup);
                                TreeViewInfoHelper.RefreshShowGroupName(strangerCarteGroup);
                            }
                        }
                        else//陌生人，则删除
                        {
                            // Any other contact is deleted outright. An open chat window is closed
                            // and unlinked first.
                            if (accountInfoModel.ChatWindow != null)
                            {
                                accountInfoModel.ChatWindow.Close();
                                accountInfoModel.ChatWindow = null;
                            }
                            int result = accountService.DeleteFriend(AppStaticData.CurrentUserInfo.AccountID.Value, AppStaticData.CurrentUserInfo.Token, accountInfoModel.AccountID.Value);
                            if (result == 0)
                            {
                                // Here the contact keeps its GroupID, so the lookup finds the
                                // group it is still in.
                                CarteGroup carteGroup = AppStaticData.GroupFriendList.Where(m => m.GroupID == accountInfoModel.GroupID).FirstOrDefault();
                                carteGroup.FriendList.Remove(accountInfoModel);
                                TreeViewInfoHelper.RefreshShowGroupName(carteGroup);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 移动到分组
        /// </summary>
        private void menuItem_MoveToGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The submenu item's Tag, filled by FillGroupMenu, is the target group id, and
                // null is a valid target.
                MenuItem menuItem = sender as MenuItem;
                long? newGroupID = (long?)menuItem.Tag;
                long TargetAccountID = DigitalConvert.ToLong(accountInfoModel.AccountID, 0);
                AccountService accountService = new AccountService();
                lock (AppStaticData.GroupFriendList)
                {
                    // The service call runs while the list lock is held, and the local move
                    // follows only a return value of 0.
                    if (accountService.MoveAccountToGroup(AppStaticData.CurrentUserInfo.AccountID.Value, AppStaticData.CurrentUserInfo.Token, TargetAccountID, newGroupID) == 0)
                    {
                        CarteGroup oldGroup = AppStaticData.GroupFriendList.Where(m => m.GroupID == accountInfoModel.GroupID).FirstOrDefault();
                        // The contact joins the new group only if it was actually found and
                        // removed from its old one.
                        if (oldGroup.FriendList.Remove(accountInfoModel))
                        {
                            TreeViewInfoHelper.RefreshShowGroupName(oldGroup);
                            CarteGroup newGroup = AppStaticData.GroupFriendList.Where(m => m.GroupID == newGroupID).FirstOrDefault();
                            // The id is updated after oldGroup was found by the previous id, and
                            // before the contact is added to newGroup.
                            accountInfoModel.GroupID = newGroupID;
                            newGroup.FriendList.Add(accountInfoModel);
                            TreeViewInfoHelper.RefreshShowGroupName(newGroup);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region 好友列表事件
        /// <summary>
        ///  停止闪烁动画
        /// </summary>
        private void treeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            // Passing null to BeginAnimation removes the opacity animation that the collapse
            // handler started.
            item.BeginAnimation(TreeViewItem.OpacityProperty, null);
        }

        /// <summary>
        ///  折叠时组内有未读消息则闪烁
        /// </summary>
        private void treeViewItem_Collapsed(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty unread list means no group can have anything to flag, so the item is
                // left as it is.
                if (AppStaticData.UnreadMessageList.Count <= 0)
                {
                    return;
                }
                TreeViewItem item = sender as TreeViewItem;
                foreach (AccountInfoModel friend in item.Items)
                {
                    // Find returns a default pair with a null Value when no queued message is
                    // keyed by this contact's UserIdentity.
                    KeyValuePair<string, IMRequest> keyValue = AppStaticData.UnreadMessageList.Find(m => m.Key == friend.UserIdentity);
                    if (keyValue.Value != null)
                    {
                        // A single contact with unread messages is enough to start the flicker
                        // storyboard, so the loop stops there.
                        Storyboard storyboard = (Storyboard)item.FindResource("storyboard_TreeItemFlicker");
                        item.BeginStoryboard(storyboard);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        public void SetActiveOffline()
        {
            // BeginInvoke queues the work on the control's UI thread, so callers on other threads
            // can use this method. It returns before any state has changed.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (AppStaticData.GroupFriendList)
                {
                    foreach (CarteGroup carteGroup in AppStaticData.GroupFriendList)
                    {
                        foreach (AccountInfoModel friend in carteGroup.FriendList)
                        {
                            // Every contact in every group, including the signed-in user if
                            // listed, is marked offline.
                            friend.ActiveState = ActiveStates.OffLine;
                        }
                    }
                }
            }
            ), null);
        }

        /// <summary>
        /// 通过类型,捕获可视元素树中元素
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // Walks up the visual tree until an element's exact type is T. Subclasses do not
            // match, and null is returned when no ancestor matches.
            while (source != null && source.GetType() != typeof(T))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            return source;
        }

        #region 打开聊天,头像点击,双击打开聊天,头像点击
        /// <summary>
        /// 打开聊天
        /// </summary>
        internal static void OpenChat(AccountInfoModel accountInfoModel)
        {
            try
            {
                // The hover card is told to hide whenever a chat is opened.
                CardLayerWindow cardLayerWindow = Application.Current.Properties["CardLayerWindow"] as CardLayerWindow;
                cardLayerWindow.HideDelay();
                // The outer and inner locks are on the same list. Monitor locks are re-entrant, so
                // the inner lock does not block.
                lock (AppStaticData.UnreadMessageList)
                {
                    // Each contact has at most one chat window. An existing window is restored to
                    // Normal state instead of a new one being created.
                    if (accountInfoModel.ChatWindow == null)
                    {
                        ChatToolWindow chatToolWindow = new ChatToolWindow() { DataContext = accountInfoModel };
                        accountInfoModel.ChatWindow = chatToolWindow;
                        chatToolWindow.Show();
                        // When the contact's avatar is flagged, its queued unread messages are
                        // passed to the new window one by one through ShowMessage, in list order,
                        // then removed from the queue.
                        if (accountInfoModel.AvatarFlicker == true)
                        {
                            accountInfoModel.AvatarFlicker = false;
                            lock (AppStaticData.UnreadMessageList)
                            {
                                List<KeyValuePair<string, IMRequest>> list = AppStaticData.UnreadMessageList.FindAll(m => m.Key == accountInfoModel.UserIdentity);
                                foreach (KeyValuePair<string, IMRequest> server in list)
                                {
                                    chatToolWindow.ShowMessage = server.Value;
                                }
                                AppStaticData.UnreadMessageList.RemoveAll(m => m.Key == accountInfoModel.UserIdentity);
                                // Once no unread messages remain for anyone, the tray flicker
                                // timer stops and the icon goes back to the logo.
                                if (AppStaticData.UnreadMessageList.Count == 0)
                                {
                                    AppStaticData.NotifyIconFlicker_Timer.Stop();
                                    AppStaticData.NotifyIcon.Icon = Solredex.CC.AppResource.Properties.Resources.Logo;
                                }
                            }
                        }
                    }
                    else
                    {
                        (accountInfoModel.ChatWindow as ChatToolWindow).WindowState = System.Windows.WindowState.Normal;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 鼠标移入头像，显示名片
        /// </summary> 
        private void Avatar_MouseEnter(object sender, MouseEventArgs e)
        {
            // The avatar Grid's Tag holds bytes that SetUserInfo uses to fill the card.
            Grid contact = sender as Grid;
            CardLayerWindow cardLayerWindow = Application.Current.Properties["CardLayerWindow"] as CardLayerWindow;
            cardLayerWindow.ShowDelay();
            cardLayerWindow.SetUserInfo((byte[])contact.Tag);
            // The avatar's top-left corner is mapped into this control and then to screen
            // coordinates. The card's top is placed 145 units above that point.
            Point point = contact.TranslatePoint(new Point(0, 0), this);
            cardLayerWindow.Top = PointToScreen(point).Y - 145;
            // Places the card so its right edge sits 1 unit to the left of the main window's left
            // edge.
            cardLayerWindow.Left = Application.Current.MainWindow.Left - cardLayerWindow.ActualWidth - 1;
        }

        /// <summary>
        /// 鼠标移出头像，隐藏
        /// </summary>
        private void Avatar_MouseLeave(object sender, MouseEventArgs e)
        {
            CardLayerWindow cardLayerWindow = Application.Current.Properties["CardLayerWindow"] as CardLayerWindow;
            cardLayerWindow.HideDelay();
        }

        /// <summary>
        /// 双击打开聊天窗口
        /// </summary>
        private void FriendTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if ((sender as TreeView).SelectedItem == null)
                {
                    return;
                }

                // Uses exact type checks: a group does nothing, and a contact opens a chat unless
                // it is the signed-in user.
                Type type = (sender as TreeView).SelectedItem.GetType();
                if (type == typeof(CarteGroup))
                {
                }
                else if (type == typeof(AccountInfoModel))
                {
                    //过滤点击自己头像情况
                    AccountInfoModel accountInfoModel = (AccountInfoModel)(sender as TreeView).SelectedItem;
                    if (accountInfoModel.AccountID == AppStaticData.CurrentUserInfo.AccountID)
                    {
                        return;
                    }

                    OpenChat(accountInfoModel);
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region 好友列表右键菜单显示
        /// <summary>
        /// 右键菜单TreeViewItem显示效果
        /// </summary>
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Finds the TreeViewItem under the pointer. Focusing it selects it, and the
                // branches below then read TreeView_Expander.SelectedItem.
                TreeViewItem item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
                if (item != null)
                {
                    item.Focus();
                    // Marking the event handled stops it from being processed any further.
                    e.Handled = true;

                    //组或分组
                    if (TreeView_Expander.SelectedItem is CarteGroup)
                    {
                        CarteGroup carteGroup = TreeView_Expander.SelectedItem as CarteGroup;
                        // The group id goes into the menu's Tag for the rename and delete
                        // handlers.
                        menu_TreeViewMenu.Tag = carteGroup.GroupID;
                        // Rename and delete are offered only for positive ids, while adding a
                        // group is offered on every group.
                        if (carteGroup.GroupID != null && carteGroup.GroupID > 0)
                        {
                            GroupUpdate.Visibility = Visibility.Visible;
                            DeleteGroups.Visibility = Visibility.Visible;
                        }
                        AddGroup.Visibility = Visibility.Visible;
                    }
                    //联系人
                    else if (TreeView_Expander.SelectedItem is AccountInfoModel)
                    {

                        AccountInfoModel selectAccountInfoModel = TreeView_Expander.SelectedItem as AccountInfoModel;
                        accountInfoModel = selectAccountInfoModel;
                        //点击自己时只显示个人资料
                        if (selectAccountInfoModel.AccountID == AppStaticData.CurrentUserInfo.AccountID)
                        {
                            // For the signed-in user's own entry, only the profile item is shown.
                            menuItem_UserInfo.Visibility = Visibility.Visible;
                        }
                        else if (selectAccountInfoModel != null)
                        {
                            menuItem_OpenChat.Visibility = Visibility.Visible;
                            menuItem_DetailedCard.Visibility = Visibility.Visible;
                            menuItem_Delete.Visibility = Visibility.Visible;

                            //陌生人显示"添加到好友"项
                            if (selectAccountInfoModel.GroupID < 0)
                            {
                                // GroupID < 0 is false for a null id. Contacts in the null-id
                                // group therefore fall to the else branch and get the move
                                // submenu.
                                menuItem_Add.Visibility = Visibility.Visible;
                            }
                            //好友显示"分组"项
                            else
                            {
                                FillGroupMenu(menuItem_MoveToGroup, selectAccountInfoModel.GroupID, menuItem_MoveToGroup_Click);
                                if (menuItem_MoveToGroup.Items.Count > 0)
                                {
                                    // The submenu is shown only if at least one other group
                                    // qualifies as a target.
                                    menuItem_MoveToGroup.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Right-clicking empty space offers only the Add group item.
                    AddGroup.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// "移动到分组"子菜单：好友可在的其他组
        /// </summary>
        internal static void FillGroupMenu(MenuItem menuItem_MoveToGroup, long? groupID, RoutedEventHandler menuItem_MoveToGroup_Click)
        {
            // Rebuilds the submenu each time it is called. It skips the contact's current group
            // and every group whose id is set but not positive. The null-id group and positive ids
            // become items whose Tag is the target id. For example, with ids null, 3, 7 and -2 and
            // a contact in group 3, the items are for null and 7.
            menuItem_MoveToGroup.Items.Clear();
            foreach (CarteGroup carteGroup in AppStaticData.GroupFriendList)
            {
                if (carteGroup.GroupID == groupID)
                {
                    continue;
                }

                if (carteGroup.GroupID !=null && carteGroup.GroupID <= 0)
                {
                    continue;
                }
                MenuItem menu = new MenuItem();
                menu.Header = carteGroup.GroupName;
                menu.Tag = carteGroup.GroupID;
                menu.Click += new RoutedEventHandler(menuItem_MoveToGroup_Click);
                menuItem_MoveToGroup.Items.Add(menu);
            }
        }

        /// <summary>
        /// 右键TreeView
        /// </summary>
        private void TreeView_Expander_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every item starts hidden, so each right-click shows only what the item handler turns
            // back on. That handler must be called after these resets.
            AddGroup.Visibility = Visibility.Collapsed;
            GroupUpdate.Visibility = Visibility.Collapsed;
            DeleteGroups.Visibility = Visibility.Collapsed;
            menuItem_OpenChat.Visibility = Visibility.Collapsed;
            menuItem_DetailedCard.Visibility = Visibility.Collapsed;
            menuItem_MoveToGroup.Visibility = Visibility.Collapsed;
            menuItem_Add.Visibility = Visibility.Collapsed;
            menuItem_Delete.Visibility = Visibility.Collapsed;
            menuItem_UserInfo.Visibility = Visibility.Collapsed;
            TreeViewItem_PreviewMouseRightButtonDown(sender, e);
        }
        /// <summary>
        /// 再次点击选中原先右键项
        /// </summary>
        private void TreeView_Expander_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Focusing the item under the pointer on any press selects it again. Handled is left
            // false so normal handling of the press continues.
            TreeViewItem item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
            if (item != null)
            {
                item.Focus();
            }
            e.Handled = false;
        }

        #endregion

        #endregion
    }
}
