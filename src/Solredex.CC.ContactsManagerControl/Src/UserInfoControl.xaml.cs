/*
 * One contact's tile in the contacts panel: it keeps the contact's data fresh, polls the contact's
 * online state and offers context-menu actions that change groups or delete. Two thread-pool
 * timers, armed on Loaded and disarmed on Unloaded, drive an hourly web-service sync into the
 * local info.db store and DataContext, and an 8-second UDP state request. Group changes and
 * deletes go through the web service, update info.db, then rebuild the affected groups in
 * AppStaticData.GroupFriendList from info.db via Refresh. The ActiveStatus dependency property
 * swaps the avatar brush, and hovering the avatar drives the shared CardLayerWindow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.IO;

using Solredex.CC.DigitalHelper;
using Solredex.CC.MainService;

using Solredex.CC.MainModel;
using Solredex.CC.Protocols;
using Solredex.CC.AppStaticHelper;
using AccountService = Solredex.CC.AppStaticHelper.WebServices.AccountService;

namespace Solredex.CC.ContactsManagerControl
{
    /// <summary>
    /// UserInfoControl.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoControl : UserControl
    {
        /// <summary>
        /// Id of the contact this tile shows; fixed at construction and used for the sync request
        /// and as the state request's target.
        /// </summary>
        private Int64 m_AccountID;

        #region ActiveStatus

        /// <summary>
        /// Registered with default 0; each change runs OnActiveStatusChanged to swap the avatar
        /// brush.
        /// </summary>
        public static readonly DependencyProperty ActiveStatusProperty =
            DependencyProperty.Register(
            "ActiveStatus",
            typeof(int),
            typeof(UserInfoControl),
            new FrameworkPropertyMetadata(
                0,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(OnActiveStatusChanged)));
        #endregion

        #region Timer

        private Storyboard m_storyboard_FlickerAvatar;//闪烁头像故事板
        public Storyboard m_storyboard_BorderBrush;//边框颜色故事板

        bool IsAvatarFlicker = false;

        #endregion Timer
        /// <summary>
        /// Group of this contact; null is a valid group here, negative ids are handled specially on
        /// delete, and MoveToGroup updates it after a successful move.
        /// </summary>
        public long? m_GroupID = null;

        Timer syncTimer;
        Timer activeStateTimer;

        public UserInfoControl(Int64 AccountID,Int64? groupID)
        {
            InitializeComponent();

            m_AccountID = AccountID;
            m_GroupID = groupID;

            m_storyboard_FlickerAvatar = this.Resources["storyboard_FlickerAvatar"] as Storyboard;
            m_storyboard_BorderBrush = this.Resources["storyboard_BorderBrush"] as Storyboard;

            border_Avatar.MouseEnter += new MouseEventHandler(border_UserImg_MouseEnter);
            border_Avatar.MouseLeave += new MouseEventHandler(border_UserImg_MouseLeave);

            this.MouseRightButtonUp += new MouseButtonEventHandler(UserInfoControl_MouseRightButtonUp);

            this.ContextMenu = cmenu_UserMenu;

            // Both timers start disarmed (due time Infinite); their periods are 3,600,000 ms = 1
            // hour and 8,000 ms = 8 s.
            syncTimer = new Timer(new TimerCallback(syncTimer_Tick), null, Timeout.Infinite, 3600000);
            activeStateTimer = new Timer(new TimerCallback(activeStateTimer_Tick), null, Timeout.Infinite, 8000);

            //显示时开始同步，移出界面时停止
            this.Loaded += delegate { syncTimer.Change(0, 3600000); activeStateTimer.Change(0, 8000); };
            // Loaded fires both timers at once and then on their periods; Unloaded disarms them,
            // so a tile removed from the tree stops contacting the server.
            this.Unloaded += delegate { syncTimer.Change(Timeout.Infinite, Timeout.Infinite); activeStateTimer.Change(Timeout.Infinite, Timeout.Infinite); };
        }

        /// <summary> 每小时使用Web服务同步一次数据
        /// 
        /// </summary>
        /// <param name="sender"></param>
        private void syncTimer_Tick(object sender)
        {

            // Runs on a thread-pool thread and is skipped entirely while the current user is
            // offline.
            if (AppStaticData.CurrentUserInfo.ActiveState == ActiveStates.OffLine)
                return;

                try
                {
                    AccountService service = new AccountService();
                    AppStaticHelper.WebServices.AccountInfoModel tempUserInfo = service.GetAccountInfoByID(
                        AppStaticData.CurrentUserInfo.AccountID.Value,
                        AppStaticData.CurrentUserInfo.Token,
                        this.m_AccountID);


                    // The web-service result is converted into the app's AccountInfoModel so it
                    // can be stored and bound.
                    AccountInfoModel userInfo = (AccountInfoModel)Generic.copyObject2Vo(tempUserInfo, new AccountInfoModel());

                    if (userInfo != null)
                    {
                        // The tile's own group is written over the returned GroupID, so the stored
                        // card keeps this tile's grouping and Refresh still places it here.
                        userInfo.GroupID = this.m_GroupID;

                        UserInfoDAL userDAL = new UserInfoDAL(Application.Current.Properties["DataBasePath"] + "\\info.db");
                        // Stores the serialized card keyed by the account id cast to int.
                        userDAL.Create(new CarteInfoModel() { CarteID = (int)userInfo.AccountID.Value, Carte = P2PHelper.GetBinaryFormatData(userInfo) });

                        // DataContext belongs to the UI thread, so the assignment is posted to the
                        // dispatcher instead of being made from the timer thread.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => this.DataContext = userInfo));
                    }

                }
                catch (Exception)
                { }

        }



        /// <summary> UDP 获取对方在线状态
        /// 
        /// </summary>
        /// <param name="sender"></param>
        private void activeStateTimer_Tick(object sender)
        {

            // Runs on a thread-pool thread; the offline check is made under the lock on the
            // current user, and the packet is built on the UI thread because it reads
            // this.DataContext.
            lock (AppStaticData.CurrentUserInfo)
            {
                if (AppStaticData.CurrentUserInfo.ActiveState == ActiveStates.OffLine)
                    return;

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    try
                                    {
                                        UInt32 sequence = AppStaticData.Sequence;
                                        ActiveStateRequest activeState = new ActiveStateRequest(Protocols.Version.V_0001, sequence, (UInt16)ProtocolsType.ClientGetOpponentActiveStateRequest);

                                        // The session key is the current user's account id
                                        // truncated to 32 bits; identities are sent as ASCII
                                        // bytes.
                                        activeState.SessionKey = (UInt32)AppStaticData.CurrentUserInfo.AccountID.Value;
                                        activeState.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);

                                        activeState.TargetID = (UInt32)this.m_AccountID;
                                        // The target identity comes from the bound
                                        // AccountInfoModel; if DataContext holds none, the access
                                        // throws and the catch drops this tick, and the next one
                                        // comes 8 seconds later.
                                        activeState.TargetUserIdentity = Encoding.ASCII.GetBytes(((AccountInfoModel)this.DataContext).UserIdentity);

                                        byte[] buffer = new byte[2048];

                                        // Serialize writes into the 2048-byte buffer and returns
                                        // the length used, so only size bytes are sent to the
                                        // server address.
                                        int size = activeState.Serialize(buffer, 0);

                                        AppStaticData.NetWorkServer.Send(buffer, size, AppStaticData.ServerIp);
                                    }
                                    catch (Exception)
                                    { }
                                }));
            }
        }

        #region ActiveStatusPropertyC#

        /// <summary> ActiveStatus属性数据变化的回调函数
        /// 在此回调函数中，我们需要把会话框变化出对应图形及状态
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnActiveStatusChanged(DependencyObject d,
                     DependencyPropertyChangedEventArgs e)
        {
            UserInfoControl itemControl = d as UserInfoControl;

            int newValue = (int)e.NewValue;

            // OnLine shows the sex-based avatar; Hidden and OffLine both gray the current avatar;
            // any other value leaves it unchanged.
            if (newValue == (int)ActiveStates.OnLine)
            {
                itemControl.OnLine();
            }
            else if (newValue == (int)ActiveStates.Hidden || newValue == (int)ActiveStates.OffLine)
            {
                itemControl.OffLine();
            }
        }
        /// <summary> 用于更改/返回通过该依赖项属性保存的值
        /// 
        /// </summary>
        public int ActiveStatus
        {
            get { return (int)GetValue(ActiveStatusProperty); }
            set { SetValue(ActiveStatusProperty, value); }
        }
        #endregion


        #region border_UserImg_MouseEnter border_UserImg_MouseLeave

        private void border_UserImg_MouseEnter(object sender, MouseEventArgs e)
        {

            // One card window is shared by all tiles through the application properties; entering
            // another tile calls ShowDelay, which stops the hide timer started by leaving the
            // previous one.
            CardLayerWindow layerWindow = Application.Current.Properties["CardLayerWindow"] as CardLayerWindow;

            layerWindow.ShowDelay();

            var point = border_Avatar.TranslatePoint(new Point(0, 0), this);

            // Moves the card level with this avatar, 70 pixels up and just left of the main
            // window, the same placement CardLayerWindow uses on load.
            layerWindow.Top = this.PointToScreen(point).Y - 70;
            layerWindow.Left = Application.Current.MainWindow.Left - layerWindow.ActualWidth - 1;


        }
        private void border_UserImg_MouseLeave(object sender, MouseEventArgs e)
        {

            CardLayerWindow layerWindow = Application.Current.Properties["CardLayerWindow"] as CardLayerWindow;
            layerWindow.HideDelay();
        }


        #endregion


        private void UserInfoControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The move-to-group submenu is rebuilt on each right-click from the current group id,
            // and its items call back into menuItem_MoveToGroup_Click.
            RelationshipPanelControl.FillGroupMenu(menuItem_MoveToGroup, this.m_GroupID, menuItem_MoveToGroup_Click);
        }


        /// <summary> 右键菜单点击事件
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem_MoveToGroup_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            // Each submenu item carries the target group id in its Tag.
            MoveToGroup((Int64?)item.Tag);
        }

        /// <summary> 移动到分组：更新保存的名片，刷新原组和新组
        /// 
        /// </summary>
        private bool MoveToGroup(Int64? groupID)
        {
            // The contact id is read from the name label's Tag, with 0 as the fallback.
            Int64 userID = DigitalConvert.ToLong(txt_UserName.Tag, 0);


            AccountService service = new AccountService();
            lock (AppStaticData.CurrentUserInfo)
            {

                // Only a result of 0 counts as success; any other value leaves info.db and the
                // lists untouched and returns false.
                long result = service.MoveAccountToGroup(
                    AppStaticData.CurrentUserInfo.AccountID.Value,
                    AppStaticData.CurrentUserInfo.Token,
                    userID,
                    groupID);

                if (result == 0)
                {

                    UserInfoDAL userDAL = new UserInfoDAL(Application.Current.Properties["DataBasePath"] + "\\info.db");

                    CarteInfoModel carte = userDAL.GetModel(userID);

                    AccountInfoModel account = P2PHelper.RetrieveObject(carte.Carte) as AccountInfoModel;
                    account.GroupID = groupID;

                    // The stored card is read, its GroupID changed and written back, because
                    // Refresh rebuilds lists from info.db, not from the service.
                    userDAL.Update(new CarteInfoModel() { CarteID = (int)account.AccountID.Value, Carte = P2PHelper.GetBinaryFormatData(account) });


                    //更新数据
                    this.Refresh(this.m_GroupID);

                    // Order matters: the old group is refreshed before m_GroupID changes. For a
                    // move from group 3 to 5, Refresh(3) rebuilds group 3 without this contact,
                    // because its stored card now says 5. Then Refresh(5) rebuilds group 5 with
                    // it.
                    this.m_GroupID = groupID;

                    this.Refresh(groupID);

                }
                return result == 0;
            }

        }

        /// <summary> 打开对话框
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem_OpenChat_Click(object sender, RoutedEventArgs e)
        {
            this.OpenChat();
        }
        private void OpenChat_Click(object sender, MouseButtonEventArgs e)
        {
            OpenChat();
        }
        public void OpenChat()
        {
            //过滤点击自己头像情况
            if (m_AccountID != AppStaticData.CurrentUserInfo.AccountID)
            {
                // Opens the chat with the bound contact; the check above skips the user's own
                // tile.
                RelationshipPanelControl.OpenChat(this.DataContext as AccountInfoModel);
            }
        }


        #region 展示详细名片、移动端名片


        /// <summary>  展示详细名片
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem_DetailedCard_Click(object sender, RoutedEventArgs e)
        {
            List<Button> buttons = (List<Button>)Application.Current.Properties["LeftMenuFunction"];

            // Reuses the left menu's second button: its Tag gets this contact's id and a Click is
            // raised on it, so the list must hold at least two buttons.
            buttons[1].Tag = txt_UserName.Tag;

            RoutedEventArgs eg = new RoutedEventArgs(Button.ClickEvent, buttons[1]);
            buttons[1].RaiseEvent(eg);
        }


        #endregion


        private void menuItem_Add_Click(object sender, RoutedEventArgs e)
        {
            // Add moves the contact into the group with a null id; the prompt only shows when the
            // move succeeded.
            if (MoveToGroup(null))
            {
                PromptAppWindow.WarningWindow warning = new PromptAppWindow.WarningWindow();
                warning.Owner = Application.Current.MainWindow;
                warning.SetWarningText("添加成功！");
                warning.ShowDialog();
            }
        }

        private void menuItem_Delete_Click(object sender, RoutedEventArgs e)
        {
            PromptAppWindow.ConfirmWindow window = new PromptAppWindow.ConfirmWindow();
            window.Owner = Application.Current.MainWindow;
            window.SetWarningText(string.Format("确定要删除‘{0}({1})’？", txt_UserName.Text,txt_USER_IDENTITY.Tag));
            if (window.ShowDialog() == true)
            {
                long userID = DigitalConvert.ToLong(txt_UserName.Tag, 0);

                // A negative group is removed locally without calling the service; a null group
                // compares false here and goes through DeleteFriend.
                if (m_GroupID < 0)
                {
                    LocalDelete(userID);
                    return;
                }

                AccountService service = new AccountService();

               int result = service.DeleteFriend(
                    AppStaticData.CurrentUserInfo.AccountID.Value,
                    AppStaticData.CurrentUserInfo.Token,
                    userID);

               // The local record and list change only when the service returns 0.
               if (result == 0)
               {
                   this.LocalDelete(userID);
               }
            }
        }
        private void LocalDelete(long userID)
        {
            UserInfoDAL userDAL = new UserInfoDAL(Application.Current.Properties["DataBasePath"] + "\\info.db");
            userDAL.Delete(userID);

            // Rebuilding the current group from info.db drops the deleted contact from its list.
            this.Refresh(this.m_GroupID);
        }

        /// <summary> 黑名单功能
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem_Blacklist_Click(object sender, RoutedEventArgs e)
        {

        }


        #region load save  刷新

        public void Refresh(long? group)
        {
            UserInfoDAL userDAL = new UserInfoDAL(Application.Current.Properties["DataBasePath"] + "\\info.db");

            lock (AppStaticData.GroupFriendList)
            {
                // Every shared group with a matching GroupID (null matches null) is cleared and
                // refilled.
                foreach (CarteGroup carteGroup in AppStaticData.GroupFriendList)
                {
                    if (carteGroup.GroupID != group)
                        continue;

                    carteGroup.FriendList.Clear();
                    // All stored cards are deserialized and only those whose GroupID equals group
                    // are kept, so a group of 2 out of 50 cards still reads all 50.
                    foreach (CarteInfoModel carte in userDAL.GetList())
                    {
                        AccountInfoModel account = P2PHelper.RetrieveObject(carte.Carte) as AccountInfoModel;
                        if (account.GroupID == group)
                            carteGroup.FriendList.Add(account);
                    }
                    TreeViewInfoHelper.RefreshShowGroupName(carteGroup);
                }
            }
        }
        #endregion

        #region   //置顶头像采用的画刷

        public void SetAvatar(ImageBrush brush)
        {
            border_Avatar.Background = brush;
        }

        #endregion


        #region  置顶头像闪烁

        /// <summary>   开始闪烁
        /// 
        /// </summary>
        public void FlickerAvatarStart()
        {
            IsAvatarFlicker = true;

            // Begin with isControllable true so that Stop(this) can end the animation later.
            m_storyboard_FlickerAvatar.Begin(this, true);
        }
        /// <summary>   停止闪烁
        /// 
        /// </summary>
        public void FlickerAvatarStop()
        {
            IsAvatarFlicker = false;

            m_storyboard_FlickerAvatar.Stop(this);
        }

        #endregion


        #region 设置图像

        private void OnLine()
        {
            AccountInfoModel dataSource = this.DataContext as AccountInfoModel;

            // Sex true picks the women brush and false the men brush; this replaces any avatar set
            // by SetAvatar.
            ImageBrush brush = dataSource.Sex.Value ? (this.Resources["app_Avatar_WomenBrush"] as ImageBrush) : (this.Resources["app_Avatar_ManBrush"] as ImageBrush);

            border_Avatar.Background = brush;
        }

        private void OffLine()
        {
            // Grays whichever brush is on the avatar now, so it works on what OnLine or SetAvatar
            // last set.
            border_Avatar.Background = ImageConvert.SetImageGray32Float(border_Avatar.Background as ImageBrush);
        }


        #endregion
    }
}
