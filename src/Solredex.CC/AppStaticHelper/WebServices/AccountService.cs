/*
 * Calls the account web service synchronously. Each public method posts accountID, token and
 * targetID, plus any extra fields, to the service URL followed by the method name. The XML reply
 * is read in one of two ways: deserialized whole into an account, or reduced to the text of its
 * root element and parsed as a number. The calling thread blocks until the response stream is
 * returned.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Solredex.CC.AppStaticHelper.WebServices
{
    /// <summary> 账号 Web 服务客户端：以表单字段 POST 到 AppStaticData.AccountServiceUrl/方法名，读取 XML 应答
    /// 
    /// </summary>
    public class AccountService
    {
        /// <summary>
        /// One client is reused by every instance and every call.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary> 账号信息，无权查看或账号不存在时为 null
        /// </summary>
        public AccountInfoModel GetAccountInfoByID(long accountID, string token, long targetID)
        {
            using (Stream answer = Post("GetAccountInfoByID", accountID, token, targetID))
            {
                // XmlSerializer expects a root element named AccountInfoModel with no namespace,
                // and throws InvalidOperationException on any other root.
                return (AccountInfoModel)new XmlSerializer(typeof(AccountInfoModel)).Deserialize(answer);
            }
        }

        /// <summary> 把联系人移到分组（null 为默认好友组），0 为成功
        /// </summary>
        public long MoveAccountToGroup(long accountID, string token, long targetID, long? groupID)
        {
            // A null groupID turns into an empty string, so the field is sent as "groupID=".
            using (Stream answer = Post("MoveAccountToGroup", accountID, token, targetID, new KeyValuePair<string, string>("groupID", groupID.ToString())))
            {
                // Value joins all the text inside the root element. long.Parse throws
                // FormatException unless that text is a number.
                return long.Parse(XElement.Load(answer).Value);
            }
        }

        /// <summary> 删除联系人，0 为成功
        /// </summary>
        public int DeleteFriend(long accountID, string token, long targetID)
        {
            using (Stream answer = Post("DeleteFriend", accountID, token, targetID))
            {
                return int.Parse(XElement.Load(answer).Value);
            }
        }

        private static Stream Post(string method, long accountID, string token, long targetID, params KeyValuePair<string, string>[] fields)
        {
            // The initializer appends the three fixed fields after the extras, giving, for
            // example, groupID, accountID, token, targetID.
            List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>(fields)
            {
                new KeyValuePair<string, string>("accountID", accountID.ToString()),
                new KeyValuePair<string, string>("token", token),
                new KeyValuePair<string, string>("targetID", targetID.ToString())
            };
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, AppStaticData.AccountServiceUrl + "/" + method) { Content = new FormUrlEncodedContent(form) };
            HttpResponseMessage response = client.Send(request);
            // Any status outside 2xx throws HttpRequestException before the body is read.
            response.EnsureSuccessStatusCode();
            // The caller owns this stream and disposes it through its using block.
            return response.Content.ReadAsStream();
        }
    }
}
