namespace Solredex.CC.AppStaticHelper.ImServices
{
    /// <summary> 发给用户的聊天消息
    /// 
    /// </summary>
    public class IMRequest
    {
        /// <summary> 发送者的 UserIdentity
        /// </summary>
        public string UserIdentity { get; set; }

        public string Text { get; set; }
    }
}
