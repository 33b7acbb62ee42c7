/*
 * Each test starts a ChatServer on a port the system picks and stops it in Dispose, then drives
 * Probe clients against it and waits for the lines their events leave. The first test expects a
 * login to an unknown account to be followed by the account's creation, an accepted login and
 * entry to the channel. Because WaitFor searches all lines seen, these tests check that events
 * arrive, not their order.
 */
using System;
using System.Collections.Generic;
using SkyChatServer;
using Xunit;

namespace SkyChatLibrary.Tests
{
    // Each job of SkyClient against the stand-in server, started afresh for each test.
    public sealed class SkyClientTests : IDisposable
    {
        private readonly ChatServer server = new ChatServer();

        public SkyClientTests()
        {
            // Port 0 lets the system pick a free port, which server.Port then reads.
            server.Start(0);
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// Starts the connect without waiting for any answer.
        /// </summary>
        private Probe Connected(string username, string password = "secret")
        {
            Probe probe = new Probe(server.Port, username, password);
            probe.Client.Connect();
            return probe;
        }

        /// <summary>
        /// Waits until the user has entered the channel, so users made after it see it already
        /// there.
        /// </summary>
        private Probe InChannel(string username)
        {
            Probe probe = Connected(username);
            probe.WaitFor("JoinChannel");
            return probe;
        }

        [Fact]
        public void FirstLoginCreatesTheAccountAndEntersTheChannel()
        {
            Probe alice = InChannel("alice");
            alice.WaitFor("Connected Accepted");
            alice.WaitFor("Logon AccountDoesntExist alice");
            alice.WaitFor("Create AccountCreated");
            alice.WaitFor("Logon Accepted alice");
            alice.WaitFor("News ");
            alice.WaitFor("JoinChannel JOINCHANNEL alice lobby");
            Assert.True(alice.Client.IsConnected);

            // The account now exists, so a wrong password is refused instead of creating it.
            Connected("alice", "guess").WaitFor("Logon AccountInvalidPassword alice");
            // The space makes the name fail the server's letters, digits and underscore check.
            Connected("al ice").WaitFor("Create IllegalCharactersInAccount");
        }

        [Fact]
        public void UsersInAChannelSeeEachOtherChatWhisperAndLeave()
        {
            Probe alice = InChannel("alice");
            Probe bob = InChannel("bob");
            // Bob joined second, so he is shown alice, while alice is told bob joined.
            bob.WaitFor("UserShown USER_SHOW alice");
            alice.WaitFor("UserJoins USER_JOIN bob");

            bob.Client.SendSkyChat("hello");
            alice.WaitFor("UserTalks USER_CHAT bob hello");
            alice.Client.SendSkyChat("/w bob psst");
            alice.WaitFor("WhisperSent PVT_MESSAGE_SEND bob psst");
            bob.WaitFor("WhisperReceived PVT_MESSAGE_RECV alice psst");
            alice.Client.SendSkyChat("/w nobody hi");
            // No one named "nobody" is online, so the whisper comes back as an error.
            alice.WaitFor("Error ERROR_MESSAGE");

            server.Broadcast("maintenance");
            alice.WaitFor("ServerBroadcast SERVER_BROADCAST  maintenance");
            bob.WaitFor("ServerBroadcast SERVER_BROADCAST  maintenance");

            bob.Client.Disconnect();
            bob.WaitFor("Disconnected");
            alice.WaitFor("UserLeaves USER_LEAVE bob");
        }

        [Fact]
        public void ChangingThePasswordStoresItAndLogsIn()
        {
            // Creates the account with the password "secret" and then leaves.
            InChannel("alice").Client.Disconnect();

            // No Connect precedes DoChangePassword here; the test expects a server answer all the
            // same.
            Probe stale = new Probe(server.Port, "alice", "guess");
            stale.Client.DoChangePassword("other");
            stale.WaitFor("Password IncorrectOldPassword");

            Probe alice = new Probe(server.Port, "alice");
            List<string> changed = new List<string>();
            // The event can fire on the client's thread, so the list is locked both here and when
            // read.
            alice.Client.Settings.PropertyChanged += (sender, e) => { lock (changed) changed.Add(e.PropertyName); };
            alice.Client.DoChangePassword("renewed");
            alice.WaitFor("Password Changed renewed");
            alice.WaitFor("Logon Accepted alice");
            Assert.Equal("renewed", alice.Client.Settings.Password);
            lock (changed)
                Assert.Contains("Password", changed);
        }

        [Fact]
        public void ResettingThePasswordRetiresTheOldOne()
        {
            Probe alice = InChannel("alice");
            alice.Client.SendSkyChat("/sync"); // answered once the e-mail sent at login is stored
            alice.WaitFor("Error ERROR_MESSAGE");

            Probe reset = new Probe(server.Port, "alice");
            // With ResetPassword set, connecting is expected to raise the Reset event.
            reset.Client.ResetPassword = true;
            reset.Client.Connect();
            reset.WaitFor("Reset");

            // The reset gave the account a random six-digit password, so "secret" is refused.
            Connected("alice").WaitFor("Logon AccountInvalidPassword");
        }

        [Fact]
        public void GroupsAreCreatedJoinedListedAndLeft()
        {
            Probe alice = InChannel("alice");
            Probe bob = InChannel("bob");
            alice.Client.SendCreateGroup("SKY", "Sky Riders");
            alice.WaitFor("GroupCreate Created");
            // Alice is already a member of SKY, which is checked before the tag.
            alice.Client.SendCreateGroup("SKY2", "Again");
            alice.WaitFor("GroupCreate AlreadyInAGroup");

            alice.Client.SendInviteGroup("bob");
            bob.WaitFor("Invitation alice SKY Sky Riders");
            // The stored invitation carries its tag and inviter back with the chosen response.
            bob.Invitation.Response = SkyInviteResponse.Accept;
            bob.Client.SendInviteResponse(bob.Invitation);
            alice.WaitFor("Invite Accepted");
            alice.WaitFor("GroupMessage GROUP_MSG bob joined the group");

            alice.Client.SendGroupInfo("SKY");
            // The owner, then every member with online status, in the order they joined.
            alice.WaitFor("GroupInfo RequestCompleted alice alice:Online bob:Online");
            alice.Client.SendGroupInfo("NONE");
            alice.WaitFor("GroupInfo RequestCausedError");
            alice.Client.SendInviteGroup("nobody");
            alice.WaitFor("Invite UserOffline");

            // A member may remove himself without being the owner.
            bob.Client.SendLeaveGroup("bob");
            bob.WaitFor("Leave UserRemoved");
        }
    }
}
