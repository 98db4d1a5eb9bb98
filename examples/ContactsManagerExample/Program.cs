using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;

using Solredex.CC.AppResource.Properties;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.AppStaticHelper.WebServices;
using Solredex.CC.ContactsManagerControl;
using Solredex.CC.MainModel;
using Solredex.CC.PromptAppWindow;
using AccountInfoModel = Solredex.CC.MainModel.AccountInfoModel;

namespace Solredex.CC.ContactsManagerExample
{
    /// <summary> The host's part, against the stand-in server on this machine:
    /// ContactsManagerExample &lt;HTTP port&gt; &lt;UDP port&gt; &lt;AccountID&gt; &lt;Token&gt; &lt;UserIdentity&gt; &lt;own GroupID&gt;:&lt;GroupName&gt; &lt;friend AccountID&gt;[:&lt;GroupID&gt;]...
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // Closing the main window ends the app even if other windows are still open.
            Application app = new Application() { ShutdownMode = ShutdownMode.OnMainWindowClose };
            Window main = new Window() { Title = "Solredex CC", Width = 300, Height = 600 };

            AppStaticData.AccountServiceUrl = "http://127.0.0.1:" + args[0];
            AppStaticData.ServerIp = new IPEndPoint(IPAddress.Loopback, int.Parse(args[1]));
            AppStaticData.CurrentUserInfo = new AccountInfoModel() { AccountID = long.Parse(args[2]), Token = args[3], UserIdentity = args[4], ActiveState = ActiveStates.OnLine };
            AppStaticData.NotifyIcon = new System.Windows.Forms.NotifyIcon() { Icon = Resources.Logo, Visible = true };

            // An argument of "7:同学" gives group 7 named 同学; a name that holds its own colon keeps
            // only the part before that colon.
            string[] ownGroup = args[5].Split(':');
            AppStaticData.GroupFriendList.Add(new CarteGroup() { GroupID = null, GroupName = "我的好友" });
            AppStaticData.GroupFriendList.Add(new CarteGroup() { GroupID = long.Parse(ownGroup[0]), GroupName = ownGroup[1] });
            AppStaticData.GroupFriendList.Add(new CarteGroup() { GroupID = AppStaticData.GroupID_Stranger, GroupName = "陌生人" });
            AccountService service = new AccountService();
            foreach (string[] friend in args.Skip(6).Select(m => m.Split(':')))
            {
                AccountInfoModel account = (AccountInfoModel)Generic.copyObject2Vo(
                    service.GetAccountInfoByID(AppStaticData.CurrentUserInfo.AccountID.Value, args[3], long.Parse(friend[0])), new AccountInfoModel());
                // A friend argument of "12:7" puts account 12 into group 7, and a bare "12" gives
                // GroupID null, the default group.
                account.GroupID = friend.Length > 1 ? long.Parse(friend[1]) : (long?)null;
                // First throws InvalidOperationException when no group has this GroupID, so a
                // friend's group must be null, the own GroupID or the stranger ID.
                AppStaticData.GroupFriendList.First(m => m.GroupID == account.GroupID).FriendList.Add(account);
            }
            // ShowName includes the friend count, so it is set only after every friend has been
            // added.
            foreach (CarteGroup group in AppStaticData.GroupFriendList)
            {
                TreeViewInfoHelper.RefreshShowGroupName(group);
            }

            // [1]: the detailed card of the account handed in its DataContext, or of the AccountID in its Tag
            Button detailedCard = new Button();
            detailedCard.Click += (sender, e) =>
            {
                AccountInfoModel account = detailedCard.DataContext as AccountInfoModel;
                WarningWindow warning = new WarningWindow() { Owner = main };
                // With no account in DataContext, a Tag of 5 shows "AccountID 5"; with neither
                // set, only "AccountID " is shown.
                warning.SetWarningText(account != null ? account.RealName + " (" + account.UserIdentity + ")" : "AccountID " + detailedCard.Tag);
                // Both are cleared before the dialog opens, so the next click does not show this
                // account again unless a new one is handed in.
                detailedCard.DataContext = detailedCard.Tag = null;
                warning.ShowDialog();
            };
            string dataBasePath = Path.Combine(Path.GetTempPath(), "Solredex.CC");
            // CreateDirectory does nothing when the folder already exists, so later runs reuse it.
            Directory.CreateDirectory(dataBasePath);
            app.Properties["CardLayerWindow"] = new CardLayerWindow();
            app.Properties["LeftMenuFunction"] = new List<Button>() { new Button(), detailedCard };
            app.Properties["DataBasePath"] = dataBasePath;

            main.Content = new ContactsManagerTabControl();
            app.Run(main);
        }
    }
}
