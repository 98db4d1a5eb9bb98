/*
 * A friends group for the contacts view: GroupName, ShowName, FriendList and IsExpanded are set
 * through NotifyModel's SetProperty, while GroupID is a plain auto-property.
 */
using System.Collections.ObjectModel;

namespace Solredex.CC.MainModel
{
    /// <summary> 好友分组：GroupID 为 null 是默认好友组（排第一），AppStaticData.GroupID_Stranger 是陌生人组（排最后），大于 0 是用户自建组
    /// 
    /// </summary>
    public class CarteGroup : NotifyModel
    {
        private string groupName;
        private string showName;
        /// <summary>
        /// The list starts out empty, so friends can be added to a new group at once; adding items
        /// does not update ShowName, which TreeViewInfoHelper.RefreshShowGroupName sets.
        /// </summary>
        private ObservableCollection<AccountInfoModel> friendList = new ObservableCollection<AccountInfoModel>();
        private bool isExpanded;

        public long? GroupID { get; set; }

        public string GroupName
        {
            get { return groupName; }
            set { SetProperty(ref groupName, value); }
        }

        public string ShowName
        {
            get { return showName; }
            set { SetProperty(ref showName, value); }
        }

        public ObservableCollection<AccountInfoModel> FriendList
        {
            get { return friendList; }
            set { SetProperty(ref friendList, value); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { SetProperty(ref isExpanded, value); }
        }
    }
}
