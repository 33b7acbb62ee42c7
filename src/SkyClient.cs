/*
 * Drives a chat client session over a SocketClient: it frames outgoing messages with a four-byte
 * header, hands each incoming message to a handler in the Packets table chosen by its second byte,
 * and raises one public event per server reply or chat event. After the socket connects, a
 * handshake runs in a fixed order: connect request, then a password reset, a password change or a
 * login, then account creation if the login reports an unknown account, then entering the channel
 * in Settings. The ChangePassword and ResetPassword flags must be set before Connect and are
 * consumed once, when the server accepts the connect request. IsConnected becomes true only when a
 * join-channel chat event arrives, and the disconnected event is raised only while it is true.
 */
#region Using Statement
using System.Net.Sockets;
using System;
using System.Collections.Generic;
using SkyChatLibrary.MBNCSUtil;
#endregion

namespace SkyChatLibrary
{
    public class SkyClient
    {
        #region Delegates

        public delegate void DelegateClientSocketConnecting();
        public delegate void DelegateClientSocketConnected();
        public delegate void DelegateClientDisconnected();
        public delegate void DelegateClientSocketError(SocketException ex);
        public delegate void DelegateClientMessage(string message);
        /// <summary>
        /// One signature is shared by every chat event, so the ChatEvents table can map each
        /// SkyChatEvents value to a method of this type.
        /// </summary>
        public delegate void DelegateChatEvent(ChatEventArgs e);
        public delegate void DelegateClientEventLogonResponse(SkyLogin result, string Username);
        public delegate void DelegateClientEventConnectedResponse(SkyRequestConnectEx result);
        public delegate void DelegateClientAccountCreationResponse(SkyAccountCreate result);
        public delegate void DelegateClientAccountRequestingPassword();
        public delegate void DelegateClientGroupInvitation(InviteResponseEventArgs e);
        public delegate void DelegateClientNews(string news);
        public delegate void DelegateClientEventPasswordChanged(SkyAccountChangePasswordResponse result, string newpassword);
        public delegate void DelegateClientEventLeaveGroupResponse(SkyLeaveGroupResponse response);
        public delegate void DelegateEventClientRequestGroupInfoResponse(GroupInfoEventArgs e);
        public delegate void DelegateEventClientGroupCreationResponse(SkyCreateGroupResponse response);
        public delegate void DelegateEventClientSendGroupInviteResponse(SkyInviteGroup response);

        #endregion

        //Event Handlers
        #region Events

        public event DelegateClientSocketConnecting EventClientSocketConnecting;
        public event DelegateClientSocketConnected EventClientSocketConnected;
        public event DelegateClientDisconnected EventClientSocketDisconnected;
        public event DelegateClientSocketError EventClientSocketError;
        public event DelegateClientMessage EventClientMessage;
        public event DelegateChatEvent EventClientChatUserJoins;
        public event DelegateChatEvent EventClientChatUserShown;
        public event DelegateChatEvent EventClientChatUserLeaves;
        public event DelegateChatEvent EventClientChatUserUpdated;
        public event DelegateChatEvent EventClientChatUserTalks;
        public event DelegateChatEvent EventClientChatInfo;
        public event DelegateChatEvent EventClientChatJoinChannel;
        public event DelegateChatEvent EventClientChatServerBroadcast;
        public event DelegateChatEvent EventClientChatUserWhisperSent;
        public event DelegateChatEvent EventClientChatUserWhisperReceived;
        public event DelegateChatEvent EventClientChatError;
        public event DelegateChatEvent EventClientChatGroupMessage;
        public event DelegateClientEventLogonResponse EventClientLogonResponse;
        public event DelegateClientEventConnectedResponse EventClientConnectedResponse;
        public event DelegateClientAccountCreationResponse EventClientAccountCreationResponse;
        public event DelegateClientAccountRequestingPassword EventClientAccountRequestingPassword;
        public event DelegateClientGroupInvitation EventClientGroupInvitation;
        public event DelegateClientNews EventClientNews;
        public event DelegateClientEventPasswordChanged EventClientPasswordChanged;
        public event DelegateClientEventLeaveGroupResponse EventClientLeaveGroupResponse;
        public event DelegateEventClientRequestGroupInfoResponse EventClientRequestGroupInfoResponse;
        public event DelegateEventClientGroupCreationResponse EventClientGroupCreationResponse;
        public event DelegateEventClientSendGroupInviteResponse EventClientSendGroupInviteResponse;
      
        #endregion

        #region Parsing Packets

        //Each Packet is handeled by various method.
        public delegate void ParsePacket(DataReader dr);

        #endregion

        #region Properties

        //Dictionnary of packets
        public Dictionary<SkyPackets, ParsePacket> Packets { get; set; }
        /// <summary>
        /// Looked up in HandleChatEvent each time a chat event arrives, so replacing an entry
        /// through the public setter changes the dispatch for later events.
        /// </summary>
        public Dictionary<SkyChatEvents, DelegateChatEvent> ChatEvents { get; set; }
        //socket wrapper
        public SocketClient Sock { get; protected set; }
        public SkyClientSettings Settings { get; set; }
        /// <summary>
        /// Set by DoChangePassword and cleared in HandleRequestConnectEx, where it makes the
        /// accepted connection send a password change instead of a login.
        /// </summary>
        private bool ChangePassword { get; set; }
        private string NewPassword { get; set; }
        /// <summary>
        /// Checked before ChangePassword when the connect request is accepted, so if both are set
        /// only the reset is sent and ChangePassword stays set for the next connection.
        /// </summary>
        public bool ResetPassword { get; set; }
        //Client and server token
        private int ClientToken { get; set; }
        //RequestConnectEx slot ID
        private int ServerToken { get; set; }

        /// <summary>
        /// Counts SocketClient timer ticks; reset on connect and after each keep-alive is sent.
        /// </summary>
        private int TickCount { get; set; }
        /// <summary>
        /// Only a join-channel chat event sets this true; the disconnect and socket error handlers
        /// set it false.
        /// </summary>
        public bool IsConnected { get; protected set; }
        #endregion

        #region Constructor

        public SkyClient(SkyClientSettings settings)
        {
            // Settings must be assigned before Init, and every later send reads it again, so
            // changes made to it through the property take effect on the next packet built.
            Settings = settings;
            Init();
        }

        /// <summary>
        /// Builds both dispatch tables and wires the socket events; Dictionary.Add throws on a
        /// repeated key, so each packet id and chat event can be registered only once here.
        /// </summary>
        private void Init()
        {

            //packets
            Packets = new Dictionary<SkyPackets, ParsePacket>();
            // Each entry is called with the reader once the header is consumed; ids not listed
            // here are read and dropped without any event.
            Packets.Add(SkyPackets.SC_REQUESTCONNECTEX, HandleRequestConnectEx);
            Packets.Add(SkyPackets.SC_PING, HandlePing);
            Packets.Add(SkyPackets.SC_LOGIN, HandleLogin);
            Packets.Add(SkyPackets.SC_CREATEACCOUNT, HandleAccountCreate);
            Packets.Add(SkyPackets.SC_SETEMAIL, HandleSetEmail);
            Packets.Add(SkyPackets.SC_CHATEVENT, HandleChatEvent);
            Packets.Add(SkyPackets.SC_INVITERESPONSE, HandleInviteResponse);
            Packets.Add(SkyPackets.SC_NEWS, HandleNews);
            Packets.Add(SkyPackets.SC_CHANGEPASSWORD, HandleChangePassword);
            Packets.Add(SkyPackets.SC_GROUPINFO, HandleGroupInfo);
            Packets.Add(SkyPackets.SC_LEAVEGROUP, HandleLeaveGroup);
            Packets.Add(SkyPackets.SC_CREATEGROUP, HandleCreateGroup);
            Packets.Add(SkyPackets.SC_INVITEGROUP, HandleInviteGroup);

            //ChatEvents
			ChatEvents = new Dictionary<SkyChatEvents, DelegateChatEvent>();
            // Every mapped method ends in a public chat event; OnEventClientChatJoinChannel also
            // marks the session as connected.
            ChatEvents.Add(SkyChatEvents.ERROR_MESSAGE, OnEventClientChatError);
            ChatEvents.Add(SkyChatEvents.GROUP_MSG, OnEventClientChatGroupMessage);
            ChatEvents.Add(SkyChatEvents.INFO, OnEventClientChatInfo);
            ChatEvents.Add(SkyChatEvents.JOINCHANNEL, OnEventClientChatJoinChannel);
            ChatEvents.Add(SkyChatEvents.PVT_MESSAGE_RECV, OnEventClientChatUserWhisperReceived);
            ChatEvents.Add(SkyChatEvents.PVT_MESSAGE_SEND, OnEventClientChatUserWhisperSent);
            ChatEvents.Add(SkyChatEvents.SERVER_BROADCAST, OnEventClientChatServerBroadcast);
            ChatEvents.Add(SkyChatEvents.USER_CHAT, OnEventClientChatUserTalks);
            ChatEvents.Add(SkyChatEvents.USER_JOIN, OnEventClientChatUserJoins);
            ChatEvents.Add(SkyChatEvents.USER_LEAVE, OnEventClientChatUserLeaves);
            ChatEvents.Add(SkyChatEvents.USER_SHOW, OnEventClientChatUserShown);
            ChatEvents.Add(SkyChatEvents.USER_UPDATE, OnEventClientChatUserUpdated);
			
            //create socket
            Sock = new SocketClient();
            
            //subscribe to relevent socket events
            Sock.Event_ClientConnected += new SocketClient.Handle_Connected(Sock_Event_ClientConnected);
            // The handlers below run on whatever thread SocketClient raises its events on, and the
            // public events are raised from there too.
            Sock.Event_ClientDisconnected += new SocketClient.Handle_Disconnected(Sock_Event_ClientDisconnected);
            Sock.Event_DataReceived += new SocketClient.Handle_DataReceived(Sock_Event_DataReceived);
            Sock.Event_Error += new SocketClient.Handle_Exception(Sock_Event_Error);
            Sock.Event_SocketError += new SocketClient.Handle_SocketException(Sock_Event_SocketError);
            Sock.Event_SocketInformation += new SocketClient.Handle_SocketInformation(Sock_Event_SocketInformation);
            Sock.Event_TimerElapsed += new SocketClient.Handle_TimerElapsed(Sock_Event_TimerElapsed);

        }

        #endregion

        #region Methods

        public void Connect()
        {
            // The connecting event is raised only after Sock.Connect returns, and if that call
            // throws the event is not raised.
            Sock.Connect( Settings.Server, Settings.Port);
            OnClientSocketConnecting();
        }

        public void Disconnect()
        {
            Sock.Disconnect();
        }

        /// <summary>
        /// The new password is not sent here; it is stored and sent by SendChangePassword once the
        /// server accepts the connect request on the new connection.
        /// </summary>
        public void DoChangePassword(string newpassword)
        {
            ChangePassword = true;
            NewPassword = newpassword;
            Connect();
        }
        #endregion
        #region Event Delegate Methods
        private void OnEventClientGroupCreationResponse(SkyCreateGroupResponse response)
        {
            // Each On method checks for subscribers first, so a reply with no listener is simply
            // dropped rather than throwing.
            if (EventClientGroupCreationResponse != null)
                EventClientGroupCreationResponse(response);
        }
        private void OnEventClientSendGroupInviteResponse(SkyInviteGroup response)
        {
            if (EventClientSendGroupInviteResponse != null)
                EventClientSendGroupInviteResponse(response);
        }
        private void OnEventClientRequestGroupInfoResponse(GroupInfoEventArgs e)
        {
            if (EventClientRequestGroupInfoResponse != null)
                EventClientRequestGroupInfoResponse(e);
        }
        private void OnEventClientLeaveGroupResponse(SkyLeaveGroupResponse response)
        {
            if (EventClientLeaveGroupResponse != null)
                EventClientLeaveGroupResponse(response);
        }
        private void OnEventClientPasswordChanged(SkyAccountChangePasswordResponse result, string newpassword)
        {
            // Raised before HandleChangePassword updates Settings.Password, so listeners still see
            // the old password in Settings.
            if (EventClientPasswordChanged != null)
                EventClientPasswordChanged(result, newpassword);

        }
        private void OnEventClientNews(string news)
        {
            if (EventClientNews != null)
                EventClientNews(news);
        }
        private void OnEventClientGroupInvitation(InviteResponseEventArgs e)
        {
            if (EventClientGroupInvitation != null)
                EventClientGroupInvitation(e);
        }
        private void OnEventClientAccountRequestingPassword()
        {
            if (EventClientAccountRequestingPassword != null)
                EventClientAccountRequestingPassword();
        }
        private void OnEventClientAccountCreationResponse(SkyAccountCreate result)
        {
            if (EventClientAccountCreationResponse != null)
                EventClientAccountCreationResponse(result);
        }

        private void OnEventClientConnectedResponse(SkyRequestConnectEx result)
        {
            if (EventClientConnectedResponse != null)
                EventClientConnectedResponse(result);
        }

        private void OnEventClientLogonResponse(SkyLogin result, string Username)
        {
            if (EventClientLogonResponse != null)
                EventClientLogonResponse(result, Username);
        }

        private void OnClientSocketDisconnected()
        {
            if (EventClientSocketDisconnected != null)
                EventClientSocketDisconnected();

        }

        private void OnClientSocketConnected()
        {
            if (EventClientSocketConnected != null)
                EventClientSocketConnected();
        }

        private void OnClientSocketConnecting()
        {
            if (EventClientSocketConnecting != null)
                EventClientSocketConnecting();
        }

        private void OnClientMessage(string message)
        {
            if (EventClientMessage != null)
                EventClientMessage(message);

        }

        private void OnClientSocketError(SocketException ex)
        {
            if (EventClientSocketError != null)
                EventClientSocketError(ex);

        }
        #endregion
        #region Skychat event methods

        private void OnEventClientChatJoinChannel(ChatEventArgs e)
        {
            // Reaching the channel is what the class treats as a live session; from here on a
            // socket close or socket error raises the disconnected event.
            IsConnected = true;
            if (EventClientChatJoinChannel != null)
                EventClientChatJoinChannel(e);
        }
        private void OnEventClientChatError(ChatEventArgs e)
        {
            if (EventClientChatError != null)
                EventClientChatError(e);
        }
        private void OnEventClientChatGroupMessage(ChatEventArgs e)
        {
            if (EventClientChatGroupMessage != null)
                EventClientChatGroupMessage(e);
        }
        private void OnEventClientChatInfo(ChatEventArgs e)
        {
            if (EventClientChatInfo != null)
                EventClientChatInfo(e);
        }
        private void OnEventClientChatServerBroadcast(ChatEventArgs e)
        {
            if (EventClientChatServerBroadcast != null)
                EventClientChatServerBroadcast(e);
        }
        private void OnEventClientChatUserJoins(ChatEventArgs e)
        {
            if (EventClientChatUserJoins != null)
                EventClientChatUserJoins(e);
        }
        private void OnEventClientChatUserLeaves(ChatEventArgs e)
        {
            if (EventClientChatUserLeaves != null)
                EventClientChatUserLeaves(e);
        }
        private void OnEventClientChatUserShown(ChatEventArgs e)
        {
            if (EventClientChatUserShown != null)
                EventClientChatUserShown(e);
        }
        private void OnEventClientChatUserTalks(ChatEventArgs e)
        {
            if (EventClientChatUserTalks != null)
                EventClientChatUserTalks(e);
        }
        private void OnEventClientChatUserUpdated(ChatEventArgs e)
        {
            if (EventClientChatUserUpdated != null)
                EventClientChatUserUpdated(e);
        }
        private void OnEventClientChatUserWhisperReceived(ChatEventArgs e)
        {
            if(EventClientChatUserWhisperReceived != null)
                EventClientChatUserWhisperReceived(e);
        }
        private void OnEventClientChatUserWhisperSent(ChatEventArgs e)
        {
            if(EventClientChatUserWhisperSent != null)
                EventClientChatUserWhisperSent(e);
        }
        #endregion
        #region Socket Event Handles
        private void Sock_Event_TimerElapsed()
        {
            // The check comes before the increment: after connect the first keep-alive goes out on
            // the 60th tick, and because TickCount is then reset to 0 and incremented to 1, later
            // ones go out every 59 ticks.
            if (TickCount >= 59)
            {
                // A keep-alive carries an empty payload, so the framed packet is just the four
                // header bytes with length 4.
                SendSkyPacket(SkyPackets.SC_KEEPALIVE, new DataBuffer());
                TickCount = 0;
            }
            TickCount++;
        }

        private void Sock_Event_SocketInformation(string message)
        {
         
        }
        private void Sock_Event_SocketError(SocketException ex)
        {
			// A socket error during the handshake, before the channel is joined, raises only the
			// error event and not the disconnected event.
			if(IsConnected)
                OnClientSocketDisconnected();
            IsConnected = false;
            //packet failed to send or recieve, that usually indcitcates lost or broken connection
            OnClientSocketError(ex);
        }
        private void Sock_Event_Error(Exception ex)
        {

        }
        private void Sock_Event_DataReceived(Socket sck, byte[] data)
        {
            // Each received byte array is read as one packet starting at its header: one skipped
            // byte, the packet id byte, then a two-byte length that is read and ignored.
            DataReader dr = new DataReader(data);
            dr.ReadByte();
            SkyPackets Packet = (SkyPackets)dr.ReadByte();
            dr.ReadInt16();
            if (Packets.ContainsKey(Packet))
            {
                // The handler runs synchronously, so anything it sends in reply is written to the
                // socket before this method returns.
                Packets[Packet](dr);
            }

        }

        private void Sock_Event_ClientDisconnected(Socket sock)
        {
            // Same rule as the socket error path: the disconnected event fires only for a session
            // that had reached a channel.
            if (IsConnected)
                OnClientSocketDisconnected();
			
			IsConnected = false;		
        }
        private void Sock_Event_ClientConnected(Socket sock)
        {
            // Restarting the count here keeps the keep-alive schedule relative to this connection,
            // not to any earlier one.
            TickCount = 0;
            OnClientSocketConnected();
            // Starts the handshake; every later step is sent from a packet handler in reply to the
            // server.
            SendRequestConnectEx();
        }

        #endregion
        #region Packet handle methods
        private void HandleCreateGroup(DataReader dr)
        {
            // The whole reply is one byte cast to the enum; a value with no named member is passed
            // on unchanged.
            OnEventClientGroupCreationResponse((SkyCreateGroupResponse)dr.ReadByte());
        }
        private void HandleInviteGroup(DataReader dr)
        {
            OnEventClientSendGroupInviteResponse((SkyInviteGroup)dr.ReadByte());
        }
        private void HandleGroupInfo(DataReader dr)
        {
          // The first byte becomes the result; the rest of the packet is read only when it reports
          // RequestCompleted, otherwise listeners get the result with no owner or members.
          GroupInfoEventArgs e = new  GroupInfoEventArgs(dr.ReadByte());
            if (e.Result == SkyGroupStatus.RequestCompleted)
            {
                e.Owner = dr.ReadCString();
                e.DateCreated = dr.ReadCString();
                // TotalMembers entries follow, each three zero-terminated strings then one byte,
                // read in the order they are passed to GroupUser.
                e.TotalMembers = dr.ReadInt32();
                e.Members = new List<GroupUser>();
                for(int i = 0; i != e.TotalMembers; i++)
                    e.Members.Add(new GroupUser(dr.ReadCString(), dr.ReadCString(), dr.ReadCString(), dr.ReadByte()));
            }
            OnEventClientRequestGroupInfoResponse(e);
        }
        private void HandleLeaveGroup(DataReader dr)
        {
           OnEventClientLeaveGroupResponse((SkyLeaveGroupResponse)dr.ReadByte());
   
        }
        private void HandleChangePassword(DataReader dr)
        {
           // The reply carries the status byte and then the new password as a zero-terminated
           // string, and that string, not NewPassword, is what gets stored.
           SkyAccountChangePasswordResponse result = (SkyAccountChangePasswordResponse)dr.ReadByte();
           string newpassword = dr.ReadCString();
            OnEventClientPasswordChanged(result, newpassword);
           if (result == SkyAccountChangePasswordResponse.Changed)
           {
               // Updating Settings before SendLogin makes the login on this same connection use
               // the new password.
               Settings.Password = newpassword;
               SendLogin();

           }
        }
        private void HandleNews(DataReader dr)
        {
            OnEventClientNews(dr.ReadCString());
        }
        private void HandleChatEvent(DataReader dr)
        {
            // Arguments are evaluated left to right, so the wire order is byte, int32, int32,
            // byte, string, string; events missing from ChatEvents are ignored.
            ChatEventArgs e = new ChatEventArgs(dr.ReadByte(), dr.ReadInt32(), dr.ReadInt32(), dr.ReadByte(), dr.ReadCString(), dr.ReadCString());
            if(ChatEvents.ContainsKey(e.Event))
                ChatEvents[e.Event](e);
        }
        private void HandleSetEmail(DataReader dr)
        {
            // The server's request carries no data that is read; the reply is built only from
            // Settings.Email.
            SendSetEmail();
        }
        private void HandlePing(DataReader dr)
        {
            // The four-byte value is echoed back unchanged.
            SendPing(dr.ReadInt32());
        }
        private void HandleAccountCreate(DataReader dr)
        {
            SkyAccountCreate Response = (SkyAccountCreate)dr.ReadByte();
            OnEventClientAccountCreationResponse(Response);
            // A created account is followed straight away by a login with the same Settings
            // credentials, so no extra call is needed from the caller.
            if (Response == SkyAccountCreate.AccountCreated)
            {
                SendLogin();
            }

        }
        private void HandleRequestConnectEx(DataReader dr)
        {

            SkyRequestConnectEx Response = (SkyRequestConnectEx)dr.ReadByte();
            // One byte between the result and the server token is skipped.
            dr.ReadByte();
            this.ServerToken = dr.ReadInt32();
            OnEventClientConnectedResponse(Response);
            if (Response == SkyRequestConnectEx.Accepted)
            {
                // Only one of reset, change or login is sent per accepted connection, in that
                // priority, and the flag that was used is cleared first.
                if (ResetPassword)
                {
                    ResetPassword = false;
                    SendPasswordReset();
                    // The requesting-password event is raised after the reset packet is written,
                    // so listeners see it only once the request has gone out.
                    OnEventClientAccountRequestingPassword();
                }
                else
                {
                    if (ChangePassword)
                    {
                        ChangePassword = false;
                        SendChangePassword();
                    }
                    else
                        SendLogin();
                }
            }  

        }
        private void HandleLogin(DataReader dr)
        {
            SkyLogin Response = (SkyLogin)dr.ReadByte();
            string Username = dr.ReadCString();
            OnEventClientLogonResponse(Response, Username);
            // An unknown account makes the client create it with the same username and password,
            // which on success leads back to SendLogin from HandleAccountCreate.
            if (Response == SkyLogin.AccountDoesntExist)
            {
                SendCreateAccount();
            }
            if (Response == SkyLogin.Accepted)
            {
                // Entering the channel is the last step of the handshake; the join-channel chat
                // event that follows sets IsConnected.
                SendEnterChatEx();
            }

        }
        private void HandleInviteResponse(DataReader dr)
        {
            // The three strings are read in order and given to the event args constructor in that
            // order; SendInviteResponse writes the group tag and inviter back after a response
            // byte.
            OnEventClientGroupInvitation(new  InviteResponseEventArgs(dr.ReadCString(), dr.ReadCString(), dr.ReadCString()));
        }
        #endregion
        #region Common assembly packets
        
        /// <summary>
        /// Strings go out as UTF-8 followed by one zero byte, so a tag "ab" adds three bytes to the
        /// payload.
        /// </summary>
        public void SendCreateGroup(string tag, string groupName)
        {
            DataBuffer db = new DataBuffer();
            db.InsertCString(tag);
            db.InsertCString(groupName);
            SendSkyPacket(SkyPackets.SC_CREATEGROUP, db);
        }
        public void SendInviteGroup(string username)
        {
            DataBuffer db = new DataBuffer();
            db.InsertCString(username);
            SendSkyPacket(SkyPackets.SC_INVITEGROUP, db);
        }
        private void SendChangePassword()
        {
            DataBuffer db = new DataBuffer();
            db.InsertCString(Settings.Username);
            db.InsertCString(Settings.Password);
            // The current password from Settings is sent beside the new one; Settings.Password is
            // replaced only when the server reports Changed.
            db.InsertCString(this.NewPassword);
            SendSkyPacket(SkyPackets.SC_CHANGEPASSWORD, db);
        }
        public void SendGroupInfo(string groupTag)
        {
            DataBuffer db = new DataBuffer();
            db.InsertCString(groupTag);
            SendSkyPacket(SkyPackets.SC_GROUPINFO, db);
        }
       	public void SendLeaveGroup(string username)
        {
            DataBuffer db = new DataBuffer();
            db.InsertCString(username);
			
            SendSkyPacket(SkyPackets.SC_LEAVEGROUP, db);
        }
        public void SendInviteResponse(InviteResponseEventArgs e)
        {
            DataBuffer db = new DataBuffer();
            // The response is written as one byte, so only the low eight bits of its value go on
            // the wire.
            db.InsertByte((byte)e.Response);
            db.InsertCString(e.GroupTag);
            db.InsertCString(e.Inviter);
            SendSkyPacket(SkyPackets.SC_INVITERESPONSE, db);
        }
        private void SendCreateAccount()
        {
            DataBuffer db = new DataBuffer();
            db.InsertCString(Settings.Username);
            db.InsertCString(Settings.Password);
            db.InsertInt32(0);
            //server doesn't matter
            SendSkyPacket(SkyPackets.SC_CREATEACCOUNT, db);
        }

        private void SendPing(int ping)
        {
            DataBuffer db = new DataBuffer();
            db.InsertInt32(ping);
            SendSkyPacket(SkyPackets.SC_PING, db);
        }
        private void SendLogin()
        {
            DataBuffer db = new DataBuffer();
            db.InsertCString(Settings.Username);
            db.InsertCString(Settings.Password);
            SendSkyPacket(SkyPackets.SC_LOGIN, db);
        }
        private void SendRequestConnectEx()
        {
            // Only the low 32 bits of the tick count are kept, so the token varies with the time
            // of each connection attempt.
            ClientToken = (Int32)DateTime.Now.Ticks;
            DataBuffer db = new DataBuffer();
            // The int32 values are written low byte first by DataBuffer, followed by one zero
            // byte, for nine payload bytes.
            db.InsertInt32(0x00000007);
            db.InsertInt32(ClientToken);
            db.InsertByte(0);
            SendSkyPacket(SkyPackets.SC_REQUESTCONNECTEX, db);
        }
        private void SendSetEmail()
        {
            DataBuffer db = new DataBuffer();
            db.InsertCString(Settings.Email);
            SendSkyPacket(SkyPackets.SC_SETEMAIL, db);
        }

        private void SendEnterChatEx()
        {
            DataBuffer db = new DataBuffer();
            db.InsertCString(Settings.Channel);
            // Settings.Channel is read at send time, so it can be changed up to the moment the
            // login is accepted.
            SendSkyPacket(SkyPackets.SC_ENTERCHATEX, db);
        }
        
        private void SendPasswordReset()
        {
            DataBuffer db = new DataBuffer();
            db.InsertCString(Settings.Username);
            db.InsertCString(Settings.Email);
            SendSkyPacket(SkyPackets.SC_RESETPASSWORD, db);
        }

        /// <summary>
        /// Builds a new buffer so the caller's DataBuffer is copied into the frame and left
        /// unchanged.
        /// </summary>
        public void SendSkyPacket(SkyPackets packet, DataBuffer data)
        {
            DataBuffer pkToSend = new DataBuffer();
            // Frame layout: the fixed 0x17 byte, the packet id, a two-byte length written low byte
            // first, then the payload.
            pkToSend.InsertByte(0x17);
            pkToSend.InsertByte((byte)packet);
            // The length counts the four header bytes too: a ping with a four-byte payload gives
            // length 8 and an eight-byte packet.
            pkToSend.InsertInt16((short)(data.Count + 4));
            pkToSend.Insert(data.GetData());
            //send
            try
            {
                // Writes straight to the underlying Socket; only SocketException is caught, and
                // IsConnected is not changed on failure, unlike the socket error handler.
                Sock.Socket.Send(pkToSend.GetData());
            }
            catch (SocketException ex)
            {
                OnClientSocketError(ex);
            }
        }
        public void SendSkyChat(string message)
        {
            DataBuffer db = new DataBuffer();
            // A chat message is a single zero-terminated UTF-8 string, so a message holding a zero
            // character ends the string early on the wire.
            db.InsertCString(message);
            SendSkyPacket(SkyPackets.SC_CHATSEND, db);
        }
        #endregion

    }
  
}
