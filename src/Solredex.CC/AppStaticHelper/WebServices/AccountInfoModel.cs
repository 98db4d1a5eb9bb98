/*
 * Filled by XmlSerializer from the service's reply. Any element the reply omits leaves its
 * nullable field null.
 */
namespace Solredex.CC.AppStaticHelper.WebServices
{
    /// <summary> 账号 Web 服务返回的账号
    /// 
    /// </summary>
    public class AccountInfoModel
    {
        public long? AccountID { get; set; }
        public string UserIdentity { get; set; }
        public string RealName { get; set; }
        public string NickName { get; set; }
        public bool? Sex { get; set; }
        public byte[] CarteImage { get; set; }
    }
}
