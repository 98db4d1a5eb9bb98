/*
 * A contact that BinaryFormatter can serialize. Only ActiveState, AvatarFlicker and SearchFlicker
 * raise PropertyChanged, so bindings to the other properties don't refresh when they change.
 */
using System;
using System.Windows;

namespace Solredex.CC.MainModel
{
    /// <summary> 联系人账号，序列化后即 info.db 中保存的名片
    /// 
    /// </summary>
    [Serializable]
    public class AccountInfoModel : NotifyModel
    {
        private ActiveStates activeState;
        private bool avatarFlicker;
        private bool searchFlicker;

        public long? AccountID { get; set; }
        public long? GroupID { get; set; }
        public string UserIdentity { get; set; }
        public string RealName { get; set; }
        public string NickName { get; set; }
        public string Token { get; set; }
        public bool? Sex { get; set; }
        public byte[] CarteImage { get; set; }

        /// <summary>
        /// "field:" attaches NonSerialized to the auto-property's backing field. Without it,
        /// serializing the contact would try to serialize a Window and fail.
        /// </summary>
        [field: NonSerialized]
        public Window ChatWindow { get; set; }

        public ActiveStates ActiveState
        {
            get { return activeState; }
            set { SetProperty(ref activeState, value); }
        }

        public bool AvatarFlicker
        {
            get { return avatarFlicker; }
            set { SetProperty(ref avatarFlicker, value); }
        }

        public bool SearchFlicker
        {
            get { return searchFlicker; }
            set { SetProperty(ref searchFlicker, value); }
        }
    }
}
