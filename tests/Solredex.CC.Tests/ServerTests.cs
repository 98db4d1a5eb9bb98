/*
 * Runs the client's network calls against a StubServer loaded from data.json. Each test gets its
 * own instance (xUnit creates one per test), so each starts with fresh server state, and Dispose
 * stops that server. The constructor points the shared AppStaticData at the server as account 1
 * with "token-1" and "10001". UDP packets go through the client's protocol classes and send paths,
 * and WaitFor polls the server's state under its lock until the packet shows. Web service calls
 * are checked by their return codes and by the first account's Contacts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Solredex.CC.AppStaticHelper;
using Solredex.CC.AppStaticHelper.WebServices;
using Solredex.CC.CommunicationHelper;
using Solredex.CC.MainService;
using Solredex.CC.Protocol;
using Solredex.CC.Protocols;
using Solredex.CC.ServerStub;
using Xunit;
using AccountInfoModel = Solredex.CC.MainModel.AccountInfoModel;
using CarteInfoModel = Solredex.CC.MainModel.CarteInfoModel;
using Version = Solredex.CC.Protocols.Version;

namespace Solredex.CC.Tests
{
    /// <summary> The jobs' network calls, made as the controls make them, against the stand-in server (stubs/data.json).
    /// </summary>
    public sealed class ServerTests : IDisposable
    {
        /// <summary>
        /// A StringWriter keeps the server's log lines, so the presence test can search them and
        /// WaitFor can print them on failure.
        /// </summary>
        private readonly StubServer server = new StubServer("data.json") { Output = new StringWriter() };
        private readonly AccountService service = new AccountService();

        public ServerTests()
        {
            // The HTTP port is found by binding a TcpListener to port 0, reading the port the
            // system chose and releasing it for the server; UDP is started on port 0 directly, and
            // UdpEndPoint reports the port it got.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int httpPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server.Start(httpPort, 0);

            AppStaticData.AccountServiceUrl = "http://127.0.0.1:" + httpPort;
            AppStaticData.ServerIp = server.UdpEndPoint;
            // The stub refuses packets unless AccountID and UserIdentity match the same account,
            // so the UDP tests pass only if data.json holds account 1 as "10001".
            AppStaticData.CurrentUserInfo = new AccountInfoModel() { AccountID = 1, Token = "token-1", UserIdentity = "10001" };
        }

        public void Dispose()
        {
            server.Stop();
        }

        private Contact Contact(long accountID)
        {
            // The tests treat the first account of data.json as account 1, the caller.
            return server.Accounts[0].Contacts.Find(c => c.AccountID == accountID);
        }

        /// <summary>
        /// Tries up to 100 times, 50 ms apart, about five seconds in all. Each check runs under
        /// lock(server), the same lock the stub takes while applying a packet, so a check never
        /// sees a half-applied change.
        /// </summary>
        private void WaitFor(Func<bool> applied)
        {
            for (int i = 0; i < 100; i++, Thread.Sleep(50))
            {
                lock (server)
                {
                    if (applied())
                        return;
                }
            }
            Assert.Fail("the stand-in did not apply the packet: " + server.Output);
        }

        /// <summary> As RelationshipPanelControl.CreatGroup and DeleteGroups_Click build and send it.
        /// </summary>
        private static void SendGroupData(Flags flags, long groupID, string name)
        {
            // The same sequence number goes into the packet and is used as the send-list ID.
            uint sequence = AppStaticData.Sequence;
            GroupDataRequest request = new GroupDataRequest(Version.V_0001, sequence, flags);
            request.SessionKey = (uint)AppStaticData.CurrentUserInfo.AccountID;
            request.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);
            request.GroupCount = 1;
            // The stub reads each group as an Int64 id and then 16 bytes of UTF-16 name, trimming
            // trailing zeros. "朋友" fills 4 of those 16 bytes. A name over 8 characters would not
            // fit, and CopyTo would throw.
            byte[] groupData = new byte[24];
            BitConverter.GetBytes(groupID).CopyTo(groupData, 0);
            Encoding.Unicode.GetBytes(name).CopyTo(groupData, 8);
            request.GroupData = groupData;
            byte[] sendbuffer = new byte[2048];
            int size = request.Serialize(sendbuffer, 0);
            // Queued through AppStaticData.AddSendList, as the controls send it, not written to
            // the socket here.
            AppStaticData.AddSendList(new SendInfoModel() { ID = sequence, Sendbuffer = sendbuffer, Size = size, SendIp = AppStaticData.ServerIp });
        }

        [Fact]
        public void AddGroup_SendsNewGroupWithIdMinusOne()
        {
            // The stub adds a group when flags is 1 and the id is -1, taking the lowest unused id
            // counting from 1. So id 2 is expected when account 1 already has group 1 and no group
            // 2.
            SendGroupData(Flags.DataUpload, -1, "朋友");

            WaitFor(() => server.Accounts[0].Groups.Exists(g => g.GroupID == 2 && g.GroupName == "朋友"));
        }

        [Fact]
        public void RenameGroup_SendsItsIdWithTheNewName()
        {
            SendGroupData(Flags.DataUpload, 1, "老同事们");

            WaitFor(() => server.Accounts[0].Groups[0].GroupName == "老同事们");
        }

        [Fact]
        public void DeleteGroup_SendsItsIdWithDataDelete()
        {
            // For an existing group, flags 2 makes the stub remove it, and the name is ignored. A
            // count of 0 then means group 1 was the account's only group.
            SendGroupData(Flags.DataDelete, 1, "");

            WaitFor(() => server.Accounts[0].Groups.Count == 0);
        }

        [Fact]
        public void Presence_ActiveStateRequestReachesTheServer()
        {
            // as UserInfoControl.dispatcherTimer_Tick2 sends it
            ActiveStateRequest activeState = new ActiveStateRequest(Version.V_0001, AppStaticData.Sequence, (UInt16)ProtocolsType.ClientGetOpponentActiveStateRequest);
            activeState.SessionKey = (UInt32)AppStaticData.CurrentUserInfo.AccountID.Value;
            activeState.UserIdentity = Encoding.ASCII.GetBytes(AppStaticData.CurrentUserInfo.UserIdentity);
            activeState.TargetID = 2;
            activeState.TargetUserIdentity = Encoding.ASCII.GetBytes("10002");
            byte[] buffer = new byte[2048];
            int size = activeState.Serialize(buffer, 0);
            // Sent straight through NetWorkServer, without the send list.
            AppStaticData.NetWorkServer.Send(buffer, size, AppStaticData.ServerIp);

            // The stub marks only senders as online, and account 2 has sent nothing to this fresh
            // server, so its state is printed as OffLine.
            WaitFor(() => server.Output.ToString().Contains("10001 asks 10002: OffLine"));
        }

        [Fact]
        public void CardSync_SavesTheServicesAccountAsCard()
        {
            // as UserInfoControl.dispatcherTimer_Tick does
            AccountInfoModel userInfo = (AccountInfoModel)Generic.copyObject2Vo(
                service.GetAccountInfoByID(1, "token-1", 2), new AccountInfoModel());
            UserInfoDAL userDAL = new UserInfoDAL(Path.GetTempFileName());
            // The card is stored under the account's own ID, so it is read back as CarteID 2.
            userDAL.Create(new CarteInfoModel() { CarteID = (int)userInfo.AccountID.Value, Carte = P2PHelper.GetBinaryFormatData(userInfo) });

            AccountInfoModel card = (AccountInfoModel)P2PHelper.RetrieveObject(userDAL.GetModel(2).Carte);
            Assert.Equal("10002", card.UserIdentity);
            Assert.Equal("李娜", card.RealName);
            Assert.Equal("lina", card.NickName);
            Assert.True(card.Sex);
            Assert.NotEmpty(card.CarteImage);

            // The stub answers an element with xsi:nil for a wrong token or an unknown target, and
            // the service is expected to turn that into null.
            Assert.Null(service.GetAccountInfoByID(1, "token-2", 2));
            Assert.Null(service.GetAccountInfoByID(1, "token-1", 99));
        }

        [Fact]
        public void AddStranger_MovesItToTheDefaultGroup()
        {
            // A null group sends the account to the default group, and the stub creates the
            // contact if the caller did not have it.
            Assert.Equal(0, service.MoveAccountToGroup(1, "token-1", 4, null));

            Assert.Null(Contact(4).GroupID);
        }

        [Fact]
        public void DeleteFriend_MovesItToStrangersThenDeletesIt()
        {
            // The stub lets GroupID_Stranger pass without the own-group check, so a friend can be
            // moved to strangers before it is deleted.
            Assert.Equal(0, service.MoveAccountToGroup(1, "token-1", 2, AppStaticData.GroupID_Stranger));
            Assert.Equal(AppStaticData.GroupID_Stranger, Contact(2).GroupID);

            Assert.Equal(0, service.DeleteFriend(1, "token-1", 2));
            Assert.Null(Contact(2));
        }

        [Fact]
        public void MoveFriend_ToAnotherOwnGroup()
        {
            // Group 1 is one of the caller's own groups, so the move is accepted.
            Assert.Equal(0, service.MoveAccountToGroup(1, "token-1", 2, 1));

            Assert.Equal(1, Contact(2).GroupID);
        }

        [Fact]
        public void RefusedCalls_AnswerNonZeroAndChangeNothing()
        {
            // Each call meets a different refusal in the stub: group 7 is not the caller's (3),
            // the token is wrong (1), target 99 is unknown (2), 99 is not a contact (2), and the
            // token is wrong again (1).
            Assert.NotEqual(0, service.MoveAccountToGroup(1, "token-1", 2, 7));
            Assert.NotEqual(0, service.MoveAccountToGroup(1, "token-2", 2, 1));
            Assert.NotEqual(0, service.MoveAccountToGroup(1, "token-1", 99, null));
            Assert.NotEqual(0, service.DeleteFriend(1, "token-1", 99));
            Assert.NotEqual(0, service.DeleteFriend(1, "token-2", 2));

            // The stub checks before it touches Contacts, so none of the refused calls added,
            // moved or removed a contact.
            Assert.Null(Contact(2).GroupID);
            Assert.Equal(3, server.Accounts[0].Contacts.Count);
        }
    }
}
