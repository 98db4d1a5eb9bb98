/*
 * Sets a group's ShowName from its name and its current friend count; ShowName does not follow
 * later FriendList changes until this runs again.
 */
using Solredex.CC.MainModel;

namespace Solredex.CC.AppStaticHelper
{
    public static class TreeViewInfoHelper
    {
        /// <summary> 组显示名：组名加好友数，如 "我的好友 (2)"
        /// 
        /// </summary>
        public static void RefreshShowGroupName(CarteGroup group)
        {
            group.ShowName = string.Format("{0} ({1})", group.GroupName, group.FriendList.Count);
        }
    }
}
