// Stand-in for the SkyChat server, which cannot be had here: accounts, channels and groups live in memory, and it
// listens on 127.0.0.1 only. Packets are read with the library's DataReader and sent through SkyClient.SendSkyPacket.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SkyChatLibrary;
using SkyChatLibrary.MBNCSUtil;

namespace SkyChatServer
{
    /// <summary>
    /// Runs an in-memory chat server whose shared state is guarded by the one lock object. A
    /// background thread accepts sockets, and every accepted connection gets its own reader thread.
    /// That thread cuts packets from the stream using a 4-byte header, whose last 16 bits give the
    /// length including the header, and hands each packet to Handle under the lock. Handle answers
    /// connect, ping, login, account creation and password change or reset for any connection, and
    /// the rest (e-mail, channels, chat, groups) only once a login has set the connection's name.
    /// Replies go out through a SkyClient per connection, whose socket is swapped for the accepted
    /// one, and a connection whose reader ends leaves its channel and is dropped.
    /// </summary>
    public class ChatServer
    {
        private class Account { public string Password, Email; }
        private class Member { public string Name, Rank, DateJoined; }
        private class Group { public string Tag, Name, Owner, DateCreated; public List<Member> Members = new List<Member>(); }
        private class Connection
        {
            public Socket Socket;
            public SkyClient Out;
            public string Name, Channel;
            public int Ping, Cookie;
            public Stopwatch PingTimer = new Stopwatch();
        }

        private readonly object gate = new object();
        private readonly Random random = new Random();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Group> groups = new Dictionary<string, Group>();
        private readonly List<Connection> connections = new List<Connection>();
        private readonly List<(string Invitee, string Tag, string Inviter)> invitations = new List<(string, string, string)>();
        private TcpListener listener;

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (gate)
                foreach (Connection c in connections)
                    c.Socket.Close();
        }

        public void Broadcast(string text)
        {
            lock (gate)
                foreach (Connection c in connections.Where(c => c.Channel != null))
                    SendChat(c, SkyChatEvents.SERVER_BROADCAST, "", text);
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    Connection c = new Connection { Socket = listener.AcceptSocket(), Out = new SkyClient(new SkyClientSettings()) };
                    c.Out.Sock.Socket = c.Socket;
                    Console.WriteLine("Connection from " + c.Socket.RemoteEndPoint);
                    lock (gate)
                        connections.Add(c);
                    new Thread(() => ReadLoop(c)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // the listener was stopped
        }

        private void ReadLoop(Connection c)
        {
            try
            {
                NetworkStream stream = new NetworkStream(c.Socket);
                byte[] header = new byte[4];
                while (true)
                {
                    stream.ReadExactly(header, 0, 4);
                    DataReader dr = new DataReader(header);
                    dr.ReadByte();
                    SkyPackets packet = (SkyPackets)dr.ReadByte();
                    byte[] body = new byte[dr.ReadInt16() - 4];
                    stream.ReadExactly(body, 0, body.Length);
                    lock (gate)
                        Handle(c, packet, new DataReader(body));
                }
            }
            catch (Exception) { } // closed, or a packet that does not parse: the connection ends
            lock (gate)
            {
                LeaveChannel(c);
                connections.Remove(c);
                c.Socket.Close();
            }
        }

        private void Handle(Connection c, SkyPackets packet, DataReader dr)
        {
            Account account;
            switch (packet)
            {
                case SkyPackets.SC_REQUESTCONNECTEX:
                    SkyRequestConnectEx connect = dr.ReadInt32() == 7 ? SkyRequestConnectEx.Accepted : SkyRequestConnectEx.OutDated;
                    Send(c, packet, db => { db.InsertByte((byte)connect); db.InsertByte(0); db.InsertInt32(random.Next()); });
                    c.Cookie = random.Next();
                    c.PingTimer.Restart();
                    Send(c, SkyPackets.SC_PING, db => db.InsertInt32(c.Cookie));
                    return;
                case SkyPackets.SC_PING:
                    if (dr.ReadInt32() == c.Cookie)
                        c.Ping = (int)c.PingTimer.ElapsedMilliseconds;
                    return;
                case SkyPackets.SC_LOGIN:
                {
                    string name = dr.ReadCString(), password = dr.ReadCString();
                    SkyLogin login = !accounts.TryGetValue(name, out account) ? SkyLogin.AccountDoesntExist
                        : account.Password != password ? SkyLogin.AccountInvalidPassword
                        : connections.Any(x => x != c && x.Name == name) ? SkyLogin.AccountIsAlreadyLoggedOn
                        : SkyLogin.Accepted;
                    Send(c, packet, db => { db.InsertByte((byte)login); db.InsertCString(name); });
                    if (login != SkyLogin.Accepted)
                        return;
                    c.Name = name;
                    Console.WriteLine(name + " logged in");
                    int online = connections.Count(x => x.Name != null);
                    Send(c, SkyPackets.SC_NEWS, db => db.InsertCString("Welcome to SkyChat, " + name + ": " + online + " user(s) online."));
                    if (string.IsNullOrEmpty(account.Email))
                        Send(c, SkyPackets.SC_SETEMAIL, db => { });
                    return;
                }
                case SkyPackets.SC_CREATEACCOUNT:
                {
                    string name = dr.ReadCString(), password = dr.ReadCString();
                    SkyAccountCreate create = !IsWord(name, true) ? SkyAccountCreate.IllegalCharactersInAccount
                        : accounts.ContainsKey(name) ? SkyAccountCreate.AccountExists
                        : SkyAccountCreate.AccountCreated;
                    if (create == SkyAccountCreate.AccountCreated)
                        accounts[name] = new Account { Password = password };
                    Send(c, packet, db => db.InsertByte((byte)create));
                    return;
                }
                case SkyPackets.SC_CHANGEPASSWORD:
                {
                    string name = dr.ReadCString(), oldPassword = dr.ReadCString(), newPassword = dr.ReadCString();
                    SkyAccountChangePasswordResponse change = !accounts.TryGetValue(name, out account) ? SkyAccountChangePasswordResponse.AccountDoesntExist
                        : account.Password != oldPassword ? SkyAccountChangePasswordResponse.IncorrectOldPassword
                        : SkyAccountChangePasswordResponse.Changed;
                    if (change == SkyAccountChangePasswordResponse.Changed)
                        account.Password = newPassword;
                    Send(c, packet, db => { db.InsertByte((byte)change); db.InsertCString(newPassword); });
                    return;
                }
                case SkyPackets.SC_RESETPASSWORD:
                {
                    string name = dr.ReadCString(), email = dr.ReadCString();
                    if (accounts.TryGetValue(name, out account) && !string.IsNullOrEmpty(account.Email) && account.Email == email)
                    {
                        account.Password = random.Next(100000, 1000000).ToString();
                        Console.WriteLine("Mail to " + email + ": the password of " + name + " is now " + account.Password);
                    }
                    else
                        Console.WriteLine("Password reset refused: " + name + " and " + email + " match no account");
                    return;
                }
            }
            if (c.Name == null)
                return;
            account = accounts[c.Name];
            switch (packet)
            {
                case SkyPackets.SC_SETEMAIL:
                    account.Email = dr.ReadCString();
                    break;
                case SkyPackets.SC_ENTERCHATEX:
                    LeaveChannel(c);
                    c.Channel = dr.ReadCString();
                    SendChat(c, SkyChatEvents.JOINCHANNEL, c.Name, c.Channel);
                    foreach (Connection other in InChannel(c))
                    {
                        SendChat(c, SkyChatEvents.USER_SHOW, other.Name, "");
                        SendChat(other, SkyChatEvents.USER_JOIN, c.Name, "");
                    }
                    break;
                case SkyPackets.SC_CHATSEND:
                    ChatSend(c, dr.ReadCString());
                    break;
                case SkyPackets.SC_CREATEGROUP:
                {
                    string tag = dr.ReadCString(), name = dr.ReadCString();
                    SkyCreateGroupResponse create = GroupOf(c.Name) != null ? SkyCreateGroupResponse.AlreadyInAGroup
                        : !IsWord(tag, false) || name.Length == 0 ? SkyCreateGroupResponse.IllegalTagOrName
                        : groups.ContainsKey(tag) ? SkyCreateGroupResponse.GroupTagInUse
                        : SkyCreateGroupResponse.Created;
                    if (create == SkyCreateGroupResponse.Created)
                    {
                        Group group = new Group { Tag = tag, Name = name, Owner = c.Name, DateCreated = Today() };
                        group.Members.Add(new Member { Name = c.Name, Rank = "Owner", DateJoined = Today() });
                        groups[tag] = group;
                    }
                    Send(c, packet, db => db.InsertByte((byte)create));
                    break;
                }
                case SkyPackets.SC_INVITEGROUP:
                {
                    string name = dr.ReadCString();
                    Group group = groups.Values.FirstOrDefault(g => g.Owner == c.Name);
                    Connection invitee = Online(name);
                    if (group == null || invitee == null)
                        Send(c, packet, db => db.InsertByte((byte)(group == null ? SkyInviteGroup.ImproperPermissions : SkyInviteGroup.UserOffline)));
                    else
                    {
                        invitations.Add((name, group.Tag, c.Name));
                        Send(invitee, SkyPackets.SC_INVITERESPONSE, db => { db.InsertCString(c.Name); db.InsertCString(group.Tag); db.InsertCString(group.Name); });
                    }
                    break;
                }
                case SkyPackets.SC_INVITERESPONSE:
                {
                    SkyInviteResponse response = (SkyInviteResponse)dr.ReadByte();
                    string tag = dr.ReadCString(), inviter = dr.ReadCString();
                    if (!invitations.Remove((c.Name, tag, inviter)) || !groups.TryGetValue(tag, out Group group))
                        break;
                    if (response == SkyInviteResponse.Accept)
                        group.Members.Add(new Member { Name = c.Name, Rank = "Member", DateJoined = Today() });
                    Connection from = Online(inviter);
                    if (from != null)
                        Send(from, SkyPackets.SC_INVITEGROUP, db => db.InsertByte((byte)(response == SkyInviteResponse.Accept ? SkyInviteGroup.Accepted : SkyInviteGroup.Declined)));
                    if (response == SkyInviteResponse.Accept)
                        GroupMessage(group.Members, c.Name, "joined the group");
                    break;
                }
                case SkyPackets.SC_GROUPINFO:
                {
                    if (!groups.TryGetValue(dr.ReadCString(), out Group group))
                    {
                        Send(c, packet, db => db.InsertByte((byte)SkyGroupStatus.RequestCausedError));
                        break;
                    }
                    Send(c, packet, db =>
                    {
                        db.InsertByte((byte)SkyGroupStatus.RequestCompleted);
                        db.InsertCString(group.Owner);
                        db.InsertCString(group.DateCreated);
                        db.InsertInt32(group.Members.Count);
                        foreach (Member m in group.Members)
                        {
                            db.InsertCString(m.Name);
                            db.InsertCString(m.Rank);
                            db.InsertCString(m.DateJoined);
                            db.InsertByte((byte)(Online(m.Name) != null ? SkyGroupUserStatus.Online : SkyGroupUserStatus.Offline));
                        }
                    });
                    break;
                }
                case SkyPackets.SC_LEAVEGROUP:
                {
                    string name = dr.ReadCString();
                    Group group = GroupOf(c.Name);
                    SkyLeaveGroupResponse leave = group == null ? SkyLeaveGroupResponse.YouAreNotInAGroup
                        : name == c.Name || (group.Owner == c.Name && group.Members.Any(m => m.Name == name)) ? SkyLeaveGroupResponse.UserRemoved
                        : SkyLeaveGroupResponse.PermissionDenied;
                    Send(c, packet, db => db.InsertByte((byte)leave));
                    if (leave != SkyLeaveGroupResponse.UserRemoved)
                        break;
                    List<Member> told = group.Members.ToList();
                    if (name == group.Owner)
                        groups.Remove(group.Tag);
                    else
                        group.Members.RemoveAll(m => m.Name == name);
                    GroupMessage(told, name, "left the group");
                    break;
                }
            }
        }

        private void ChatSend(Connection c, string text)
        {
            string[] words = text.Split(' ', 3);
            if (words[0] == "/w")
            {
                Connection to = words.Length > 1 ? Online(words[1]) : null;
                string message = words.Length > 2 ? words[2] : "";
                if (to == null)
                    SendChat(c, SkyChatEvents.ERROR_MESSAGE, "", "That user is not online.");
                else
                {
                    SendChat(c, SkyChatEvents.PVT_MESSAGE_SEND, to.Name, message);
                    SendChat(to, SkyChatEvents.PVT_MESSAGE_RECV, c.Name, message);
                }
            }
            else if (text.StartsWith("/"))
                SendChat(c, SkyChatEvents.ERROR_MESSAGE, "", "Unknown command.");
            else if (c.Channel != null)
                foreach (Connection other in InChannel(c))
                    SendChat(other, SkyChatEvents.USER_CHAT, c.Name, text);
        }

        private void LeaveChannel(Connection c)
        {
            if (c.Channel == null)
                return;
            foreach (Connection other in InChannel(c))
                SendChat(other, SkyChatEvents.USER_LEAVE, c.Name, "");
            c.Channel = null;
        }

        private List<Connection> InChannel(Connection c)
        {
            return connections.Where(x => x != c && x.Channel == c.Channel).ToList();
        }

        private Connection Online(string name)
        {
            return connections.FirstOrDefault(x => x.Name != null && x.Name == name);
        }

        private Group GroupOf(string name)
        {
            return groups.Values.FirstOrDefault(g => g.Members.Any(m => m.Name == name));
        }

        private void GroupMessage(List<Member> members, string username, string text)
        {
            foreach (Member m in members)
            {
                Connection to = Online(m.Name);
                if (to != null)
                    SendChat(to, SkyChatEvents.GROUP_MSG, username, text);
            }
        }

        private static bool IsWord(string text, bool underscore)
        {
            return text.Length > 0 && text.All(ch => char.IsLetterOrDigit(ch) || (underscore && ch == '_'));
        }

        private static string Today()
        {
            return DateTime.Now.ToString("yyyy-MM-dd");
        }

        private void SendChat(Connection to, SkyChatEvents chatEvent, string username, string text)
        {
            Connection user = Online(username);
            Send(to, SkyPackets.SC_CHATEVENT, db =>
            {
                db.InsertByte((byte)chatEvent);
                db.InsertInt32((int)SkyUserFlags.Normal);
                db.InsertInt32(user == null ? 0 : user.Ping);
                db.InsertByte((byte)SkyChannelFlags.Public);
                db.InsertCString(username);
                db.InsertCString(text);
            });
        }

        private void Send(Connection to, SkyPackets packet, Action<DataBuffer> body)
        {
            DataBuffer db = new DataBuffer();
            body(db);
            try
            {
                to.Out.SendSkyPacket(packet, db);
            }
            catch (ObjectDisposedException) { } // the connection is closing; its reader ends it
        }
    }
}
