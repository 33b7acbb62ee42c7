/*
 * Turns every SkyClient event it subscribes to into a text line in one shared list, so tests can
 * wait for or count lines by prefix. Event handlers run on the client's threads and call Add,
 * which appends under the list's lock and wakes all waiters. WaitFor scans from the start of the
 * list, so a line seen once keeps matching later waits with the same prefix, and the test fails
 * after ten seconds without a match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace SkyChatLibrary.Tests
{
    // A SkyClient whose events are written down as lines, to be waited for from the test's thread.
    public sealed class Probe
    {
        /// <summary>
        /// The list is both the record of lines and the monitor that Add and WaitFor lock and
        /// signal on.
        /// </summary>
        private readonly List<string> seen = new List<string>();
        public SkyClient Client { get; }
        /// <summary>
        /// Holds the latest invitation so a test can set its response and send it back.
        /// </summary>
        public InviteResponseEventArgs Invitation { get; private set; }

        public Probe(int port, string username, string password = "secret")
        {
            // Every probe uses the channel "lobby" and an e-mail built from its username.
            Client = new SkyClient(new SkyClientSettings { Server = "localhost", Port = port, Username = username, Password = password, Email = username + "@example.org", Channel = "lobby" });
            Client.EventClientSocketConnected += () => Add("SocketConnected");
            Client.EventClientSocketDisconnected += () => Add("Disconnected");
            Client.EventClientSocketError += ex => Add("SocketError " + ex.SocketErrorCode);
            Client.EventClientConnectedResponse += result => Add("Connected " + result);
            Client.EventClientLogonResponse += (result, user) => Add("Logon " + result + " " + user);
            Client.EventClientAccountCreationResponse += result => Add("Create " + result);
            Client.EventClientNews += news => Add("News " + news);
            Client.EventClientPasswordChanged += (result, password) => Add("Password " + result + " " + password);
            Client.EventClientAccountRequestingPassword += () => Add("Reset");
            Client.EventClientGroupCreationResponse += result => Add("GroupCreate " + result);
            Client.EventClientSendGroupInviteResponse += result => Add("Invite " + result);
            // The invitation is stored before its line is added, so a test that has waited for the
            // line finds Invitation already set.
            Client.EventClientGroupInvitation += e => { Invitation = e; Add("Invitation " + e.Inviter + " " + e.GroupTag + " " + e.GroupName); };
            // A result without a member list gives just the result; otherwise the owner and each
            // member as name:status follow.
            Client.EventClientRequestGroupInfoResponse += e => Add("GroupInfo " + e.Result + (e.Members == null ? "" : " " + e.Owner + " " + string.Join(" ", e.Members.Select(m => m.Username + ":" + m.Status))));
            Client.EventClientLeaveGroupResponse += result => Add("Leave " + result);
            Client.EventClientChatUserShown += e => Chat("UserShown", e);
            Client.EventClientChatUserJoins += e => Chat("UserJoins", e);
            Client.EventClientChatUserLeaves += e => Chat("UserLeaves", e);
            Client.EventClientChatUserUpdated += e => Chat("UserUpdated", e);
            Client.EventClientChatUserTalks += e => Chat("UserTalks", e);
            Client.EventClientChatInfo += e => Chat("Info", e);
            Client.EventClientChatJoinChannel += e => Chat("JoinChannel", e);
            Client.EventClientChatServerBroadcast += e => Chat("ServerBroadcast", e);
            Client.EventClientChatUserWhisperSent += e => Chat("WhisperSent", e);
            Client.EventClientChatUserWhisperReceived += e => Chat("WhisperReceived", e);
            Client.EventClientChatError += e => Chat("Error", e);
            Client.EventClientChatGroupMessage += e => Chat("GroupMessage", e);
        }

        /// <summary>
        /// Lines read name, event, username, text; an empty username leaves two spaces, as in
        /// "SERVER_BROADCAST  maintenance".
        /// </summary>
        private void Chat(string name, ChatEventArgs e)
        {
            Add(name + " " + e.Event + " " + e.Username + " " + e.Text);
        }

        private void Add(string line)
        {
            lock (seen)
            {
                seen.Add(line);
                // Wakes every thread blocked in WaitFor so it rescans for its prefix.
                Monitor.PulseAll(seen);
            }
        }

        public int Count(string prefix)
        {
            lock (seen)
                return seen.Count(s => s.StartsWith(prefix));
        }

        /// <summary>
        /// Returns the first matching line in the list, not the newest, since lines are never
        /// removed.
        /// </summary>
        public string WaitFor(string prefix)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            lock (seen)
            {
                while (true)
                {
                    string hit = seen.FirstOrDefault(s => s.StartsWith(prefix));
                    if (hit != null)
                        return hit;
                    TimeSpan left = deadline - DateTime.UtcNow;
                    // Assert.Fail throws, which ends the loop and releases the lock.
                    if (left <= TimeSpan.Zero)
                        Assert.Fail("Waited for '" + prefix + "', saw: " + string.Join(" | ", seen));
                    // Wait drops the lock until a pulse or the remaining time; a pulse for an
                    // unrelated line only leads to a rescan and a shorter wait.
                    Monitor.Wait(seen, left);
                }
            }
        }
    }
}
