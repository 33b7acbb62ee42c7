// A short SkyChatLibrary example: connects, prints one line per event, and turns typed lines into library calls.
using System;
using SkyChatLibrary;

// Builds a client from six positional arguments and subscribes a console handler to each event the
// client exposes. It then connects and reads console lines until input ends or "/quit" is typed. A
// line whose first word is a known command becomes a group, password or invitation call, and any
// other line is sent as chat. The latest group invitation is kept in a local variable so that a
// later /accept or /decline can answer it.
if (args.Length < 6)
{
    Console.Error.WriteLine("usage: SkyChatExample SERVER PORT USERNAME PASSWORD EMAIL CHANNEL");
    return 1;
}
// int.Parse throws on a port that is not a number, which ends the program before Connect is
// reached.
SkyClient client = new SkyClient(new SkyClientSettings { Server = args[0], Port = int.Parse(args[1]), Username = args[2], Password = args[3], Email = args[4], Channel = args[5] });
// Holds only the most recent invitation, so a new one replaces any unanswered earlier one. It is
// not cleared after a reply, so a second /accept or /decline sends a reply for the same invitation
// again.
InviteResponseEventArgs invitation = null;
void Chat(string name, ChatEventArgs e) => Console.WriteLine(name + ": " + e.Username + " " + e.Text);

client.EventClientSocketConnecting += () => Console.WriteLine("SocketConnecting");
client.EventClientSocketConnected += () => Console.WriteLine("SocketConnected");
client.EventClientSocketDisconnected += () => Console.WriteLine("SocketDisconnected");
client.EventClientSocketError += ex => Console.WriteLine("SocketError: " + ex.SocketErrorCode);
client.EventClientMessage += message => Console.WriteLine("Message: " + message);
client.EventClientConnectedResponse += result => Console.WriteLine("ConnectedResponse: " + result);
client.EventClientLogonResponse += (result, username) => Console.WriteLine("LogonResponse: " + result + " " + username);
client.EventClientAccountCreationResponse += result => Console.WriteLine("AccountCreationResponse: " + result);
client.EventClientAccountRequestingPassword += () => Console.WriteLine("AccountRequestingPassword");
client.EventClientNews += news => Console.WriteLine("News: " + news);
client.EventClientPasswordChanged += (result, password) => Console.WriteLine("PasswordChanged: " + result + " " + password);
client.EventClientGroupCreationResponse += result => Console.WriteLine("GroupCreationResponse: " + result);
client.EventClientSendGroupInviteResponse += result => Console.WriteLine("SendGroupInviteResponse: " + result);
// The invitation is stored before it is printed, so /accept works as soon as the line appears.
client.EventClientGroupInvitation += e => { invitation = e; Console.WriteLine("GroupInvitation: " + e.Inviter + " invites you to " + e.GroupTag + " " + e.GroupName); };
client.EventClientLeaveGroupResponse += result => Console.WriteLine("LeaveGroupResponse: " + result);
client.EventClientRequestGroupInfoResponse += e =>
{
    // A null Members list is treated as a reply without details, so the owner, date and count are
    // printed only when members are present.
    Console.WriteLine("RequestGroupInfoResponse: " + e.Result + (e.Members == null ? "" : ", owner " + e.Owner + ", created " + e.DateCreated + ", " + e.TotalMembers + " member(s)"));
    if (e.Members != null)
        foreach (GroupUser member in e.Members)
            Console.WriteLine("  " + member.Username + " " + member.Rank + ", joined " + member.DateJoined + ", " + member.Status);
};
client.EventClientChatUserShown += e => Chat("ChatUserShown", e);
client.EventClientChatUserJoins += e => Chat("ChatUserJoins", e);
client.EventClientChatUserLeaves += e => Chat("ChatUserLeaves", e);
client.EventClientChatUserUpdated += e => Chat("ChatUserUpdated", e);
client.EventClientChatUserTalks += e => Chat("ChatUserTalks", e);
client.EventClientChatInfo += e => Chat("ChatInfo", e);
client.EventClientChatJoinChannel += e => Chat("ChatJoinChannel", e);
client.EventClientChatServerBroadcast += e => Chat("ChatServerBroadcast", e);
client.EventClientChatUserWhisperSent += e => Chat("ChatUserWhisperSent", e);
client.EventClientChatUserWhisperReceived += e => Chat("ChatUserWhisperReceived", e);
client.EventClientChatError += e => Chat("ChatError", e);
client.EventClientChatGroupMessage += e => Chat("ChatGroupMessage", e);
client.Connect();

string line;
while ((line = Console.ReadLine()) != null && line != "/quit")
{
    // The limit of 3 keeps spaces in the last part, so "/creategroup TAG My Group" gives first =
    // "TAG" and rest = "My Group". Missing parts become empty strings.
    string[] words = line.Split(' ', 3);
    string first = words.Length > 1 ? words[1] : "", rest = words.Length > 2 ? words[2] : "";
    switch (words[0])
    {
        case "/creategroup": client.SendCreateGroup(first, rest); break;
        case "/invite": client.SendInviteGroup(first); break;
        case "/groupinfo": client.SendGroupInfo(first); break;
        case "/leavegroup": client.SendLeaveGroup(first); break;
        case "/password": client.DoChangePassword(first); break;
        case "/resetpassword": client.ResetPassword = true; client.Connect(); break;
        case "/accept":
        case "/decline":
            if (invitation == null)
            {
                Console.WriteLine("No invitation to answer.");
                break;
            }
            // The choice is written into the stored invitation, and that same object is sent back
            // as the reply.
            invitation.Response = words[0] == "/accept" ? SkyInviteResponse.Accept : SkyInviteResponse.Decline;
            client.SendInviteResponse(invitation);
            break;
        // Unknown slash commands and empty lines also land here, so they are sent as chat text.
        default: client.SendSkyChat(line); break;
    }
}
// Reached both on "/quit" and when ReadLine returns null at the end of input.
client.Disconnect();
return 0;
