// Stand-in for the Solredex CC server: the account web service (POST form fields to /<MethodName>, XML answer)
// and the IM server's UDP port (GroupDataRequest, ActiveStateRequest), on 127.0.0.1, over the accounts of a data file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace Solredex.CC.ServerStub
{
    public class Account
    {
        public long AccountID { get; set; }
        public string Token { get; set; }
        public string UserIdentity { get; set; }
        public string RealName { get; set; }
        public string NickName { get; set; }
        public bool Sex { get; set; }
        public byte[] CarteImage { get; set; }
        public List<Group> Groups { get; set; } = new List<Group>();
        public List<Contact> Contacts { get; set; } = new List<Contact>();
    }

    public class Group
    {
        public long GroupID { get; set; }
        public string GroupName { get; set; }
    }

    /// <summary> A contact of an account: GroupID null is the default friends group, -1 (GroupID_Stranger) a stranger.
    /// </summary>
    public class Contact
    {
        public long AccountID { get; set; }
        public long? GroupID { get; set; }
    }

    public class StubServer
    {
        private const long GroupID_Stranger = -1;
        private static readonly XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<long> online = new HashSet<long>();
        private UdpClient udp;

        /// <summary> The state; lock the server to read it while it runs.
        /// </summary>
        public List<Account> Accounts { get; }
        public TextWriter Output { get; set; } = Console.Out;
        public IPEndPoint UdpEndPoint { get; private set; }

        public StubServer(string dataFile)
        {
            Accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(dataFile));
        }

        public void Start(int httpPort, int udpPort)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
            listener.Start();
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
            UdpEndPoint = (IPEndPoint)udp.Client.LocalEndPoint;
            new Thread(ServeHttp) { IsBackground = true }.Start();
            new Thread(ServeUdp) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
            udp.Close();
        }

        private void Print(string format, params object[] args)
        {
            Output.WriteLine(format, args);
        }

        private Account Find(long accountID)
        {
            return Accounts.Find(a => a.AccountID == accountID);
        }

        #region account web service

        private void ServeHttp()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                XElement answer;
                lock (this)
                {
                    answer = Answer(context.Request.Url.AbsolutePath.Trim('/'), HttpUtility.ParseQueryString(body));
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private XElement Answer(string method, NameValueCollection form)
        {
            Account caller = Find(long.Parse(form["accountID"]));
            if (caller != null && caller.Token != form["token"])
                caller = null;
            long targetID = long.Parse(form["targetID"]);

            switch (method)
            {
                case "GetAccountInfoByID":
                    Account target = caller == null ? null : Find(targetID);
                    if (target == null)
                        return new XElement("AccountInfoModel", new XAttribute(XNamespace.Xmlns + "xsi", xsi), new XAttribute(xsi + "nil", true));
                    return new XElement("AccountInfoModel",
                        new XElement("AccountID", target.AccountID),
                        new XElement("UserIdentity", target.UserIdentity),
                        new XElement("RealName", target.RealName),
                        new XElement("NickName", target.NickName),
                        new XElement("Sex", target.Sex),
                        target.CarteImage == null ? null : new XElement("CarteImage", Convert.ToBase64String(target.CarteImage)));
                case "MoveAccountToGroup":
                    string groupID = form["groupID"];
                    return new XElement("long", MoveAccountToGroup(caller, targetID, string.IsNullOrEmpty(groupID) ? (long?)null : long.Parse(groupID)));
                case "DeleteFriend":
                    return new XElement("int", DeleteFriend(caller, targetID));
                default:
                    throw new ArgumentException(method);
            }
        }

        /// <summary> 0 when done; 1 wrong token, 2 unknown target, 3 a group the caller does not have.
        /// </summary>
        private long MoveAccountToGroup(Account caller, long targetID, long? groupID)
        {
            if (caller == null)
                return 1;
            if (Find(targetID) == null)
                return 2;
            if (groupID != null && groupID != GroupID_Stranger && !caller.Groups.Exists(g => g.GroupID == groupID))
                return 3;

            Contact contact = caller.Contacts.Find(c => c.AccountID == targetID);
            if (contact == null)
            {
                contact = new Contact() { AccountID = targetID };
                caller.Contacts.Add(contact);
            }
            contact.GroupID = groupID;
            return 0;
        }

        /// <summary> 0 when done; 1 wrong token, 2 not a contact.
        /// </summary>
        private int DeleteFriend(Account caller, long targetID)
        {
            if (caller == null)
                return 1;
            return caller.Contacts.RemoveAll(c => c.AccountID == targetID) > 0 ? 0 : 2;
        }

        #endregion

        #region IM server UDP port

        private void ServeUdp()
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] packet;
                try
                {
                    packet = udp.Receive(ref from);
                }
                catch (Exception)
                {
                    return;
                }
                lock (this)
                {
                    try
                    {
                        Apply(new BinaryReader(new MemoryStream(packet)));
                    }
                    catch (EndOfStreamException)
                    {
                        Print("refused: a short packet from {0}", from);
                    }
                }
            }
        }

        /// <summary> Reads the packet as documented in Solredex.CC.Protocols: a little-endian header
        /// (UInt16 version, UInt16 type, UInt16 flags, UInt32 sequence, UInt32 session key, byte n, n bytes user identity), then the body.
        /// </summary>
        private void Apply(BinaryReader reader)
        {
            reader.ReadUInt16();
            ushort type = reader.ReadUInt16();
            ushort flags = reader.ReadUInt16();
            uint sequence = reader.ReadUInt32();
            uint sessionKey = reader.ReadUInt32();
            string identity = Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadByte()));

            Account sender = Accounts.Find(a => a.AccountID == sessionKey && a.UserIdentity == identity);
            if (sender == null)
            {
                Print("refused #{0}: unknown sender {1} {2}", sequence, sessionKey, identity);
                return;
            }
            online.Add(sender.AccountID);

            if (type == 0x0201)
            {
                // GroupDataRequest: UInt16 count, then per group Int64 id and 16 bytes UTF-16 name
                for (int count = reader.ReadUInt16(); count > 0; count--)
                {
                    long groupID = reader.ReadInt64();
                    string name = Encoding.Unicode.GetString(reader.ReadBytes(16)).TrimEnd('\0');
                    ApplyGroup(sender, flags, groupID, name);
                }
            }
            else if (type == 0x0301)
            {
                // ActiveStateRequest: UInt32 target id, byte m, m bytes target identity
                uint targetID = reader.ReadUInt32();
                string targetIdentity = Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadByte()));
                Account target = Find(targetID);
                if (target == null || target.UserIdentity != targetIdentity)
                    Print("refused #{0}: {1} asks the state of unknown {2}", sequence, identity, targetIdentity);
                else
                    Print("state #{0}: {1} asks {2}: {3}", sequence, identity, targetIdentity, online.Contains(target.AccountID) ? "OnLine" : "OffLine");
            }
            else
            {
                Print("refused #{0}: unknown type {1:x4}", sequence, type);
            }
        }

        private void ApplyGroup(Account sender, ushort flags, long groupID, string name)
        {
            Group group = sender.Groups.Find(g => g.GroupID == groupID);
            if (flags == 1 && groupID == -1)
            {
                long id = 1;
                while (sender.Groups.Exists(g => g.GroupID == id))
                    id++;
                sender.Groups.Add(new Group() { GroupID = id, GroupName = name });
                Print("group: {0} adds {1} {2}", sender.UserIdentity, id, name);
            }
            else if (group == null || (flags != 1 && flags != 2))
            {
                Print("refused: {0} has no group {1} or flag {2}", sender.UserIdentity, groupID, flags);
            }
            else if (flags == 1)
            {
                group.GroupName = name;
                Print("group: {0} renames {1} {2}", sender.UserIdentity, groupID, name);
            }
            else
            {
                sender.Groups.Remove(group);
                Print("group: {0} deletes {1}", sender.UserIdentity, groupID);
            }
        }

        #endregion
    }
}
