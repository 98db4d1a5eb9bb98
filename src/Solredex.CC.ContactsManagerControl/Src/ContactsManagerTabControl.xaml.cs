/*
 * Hosts the contacts panel in a tab and finds, expands and highlights contacts by user identity.
 * Searches read the shared AppStaticData.GroupFriendList under a lock on that list, the same lock
 * ClearTreeViewItem takes. AutoCitiesSelectCarte and SetTreeViewItem also walk the groups bound to
 * the panel's tree.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;

using Solredex.CC.MainModel;
using Solredex.CC.ContactsManagerControl.Properties;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.DigitalHelper;

namespace Solredex.CC.ContactsManagerControl
{
    /// <summary>
    /// ContactsManagerTabControl.xaml 的交互逻辑
    /// </summary>
    public partial class ContactsManagerTabControl : UserControl
    {

        public RelationshipPanelControl m_relationshipPanelControl { get; set; }

        public ContactsManagerTabControl()
        {
            InitializeComponent();

            // The panel is created once and kept in this property, so the search and tree methods
            // below work on the same instance shown in the single tab.
            this.m_relationshipPanelControl = new RelationshipPanelControl();

            tabControl_ContactsManage.Items.Add(new TabItem() { Header = "人脉关系", Content = this.m_relationshipPanelControl, Style= this.Resources["app_TabItemStyle"] as Style });
        }

        /// <summary> 自动查询搜索
        /// 
        /// </summary>
        public void CitiesSelectCarte(string user_Identity)
        {
            try
            {
                AccountInfoModel accountData = null;

                lock (AppStaticData.GroupFriendList)
                {

                    foreach (CarteGroup friendGroup in AppStaticData.GroupFriendList)
                    {
                        ObservableCollection<AccountInfoModel> friendList = friendGroup.FriendList;

                        // Takes the first friend with a matching identity; the break below stops
                        // at the first group that holds one, so a contact listed in two groups is
                        // only highlighted in the earlier group.
                        accountData = friendList.FirstOrDefault(m => m.UserIdentity == user_Identity);

                        if (accountData != null)
                        {
                            //进来是闪烁两次
                            accountData.SearchFlicker = true;
                            accountData.SearchFlicker = false;

                            // Expanding the group makes the flagged row visible in the tree.
                            friendGroup.IsExpanded = true;
                            break;
                        }
                    }
                }

             


               
            }
            catch (Exception)
            {   }
        }


        /// <summary> 自动查询搜索
        /// 
        /// </summary>
        public bool AutoCitiesSelectCarte(string user_Identity)
        {
            // The shared list is searched only to learn the contact's GroupID; the highlight is
            // then applied to the matching item in the tree.
            AccountInfoModel accountData = null;
            lock (AppStaticData.GroupFriendList)
            {
                foreach (CarteGroup friendGroup in AppStaticData.GroupFriendList)
                {

                    ObservableCollection<AccountInfoModel> friendList = friendGroup.FriendList;

                    accountData = friendList.FirstOrDefault(m => m.UserIdentity == user_Identity);

                    if (accountData != null)
                        break;
                }
            }

            if (accountData != null)
            {
                bool find = false;
                try
                {

                    // The inner break leaves only the friend loop; the remaining tree items are
                    // still checked, and any with the same GroupID are searched as well.
                    foreach (object child in m_relationshipPanelControl.TreeView_Expander.Items)
                    {
                        if (child is CarteGroup)
                        {
                            CarteGroup item = child as CarteGroup;
                            if (item.GroupID == accountData.GroupID)
                            {
                                foreach (AccountInfoModel friend in item.FriendList)
                                {
                                    if (friend.UserIdentity == user_Identity)
                                    {
                                        //进来是闪烁两次
                                        friend.SearchFlicker = true;
                                        friend.SearchFlicker = false;

                                        item.IsExpanded = true;

                                        find = true;
                                        break;
                                    }

                                }
                            }
                        }

                    }
                }
                catch (Exception)
                {
                  
                }

                // True only when the contact was found in the tree; if an exception occurs during
                // the walk, the method returns whatever was found before it.
                return find;
            }
            else
            {
                // Contact not in any shared group: nothing is highlighted.
                return false;
            }
        }



        #region GroupUI

        /// <summary>
        /// 设置TreeView树结构
        /// </summary>
        public void SetTreeViewItem(Int64? groupID, ObservableCollection<AccountInfoModel> group_list)
        {
            foreach (object child in m_relationshipPanelControl.TreeView_Expander.Items)
            {
                if (child is CarteGroup)
                {
                    CarteGroup item = child as CarteGroup;
                    // Lifted comparison: a null groupID matches a group whose GroupID is null, and
                    // only the first match gets the new list.
                    if (item.GroupID == groupID)
                    {
                        item.FriendList = group_list;

                        break;
                    }
                }
            }
        }

        /// <summary> 清除treeview数据
        /// 
        /// </summary>
        public void ClearTreeViewItem()
        {
            lock (AppStaticData.GroupFriendList)
            {
                // Takes the same lock as the searches, so the clear waits for any running search
                // of the shared list.
                AppStaticData.GroupFriendList.Clear();
            }
        }

        #endregion
    }
}
