/*
 * Plays the server by hand over a raw socket. Packet frames a body as byte 0x17, the packet id and
 * a 16-bit length, and the tests send such frames joined, split and cut short to check that the
 * client rebuilds them. They also check that the client raises one distinct event per chat event
 * value and that it reports a refused connect.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SkyChatLibrary.MBNCSUtil;
using Xunit;

namespace SkyChatLibrary.Tests
{
    // The rules every job rests on: how SocketClient frames the stream and how SkyClient dispatches chat events,
    // with a plain listener playing the server.
    public class ReceivingTests
    {
        private static byte[] Packet(SkyPackets packet, DataBuffer body)
        {
            DataBuffer db = new DataBuffer();
            db.InsertByte(0x17);
            db.InsertByte((byte)packet);
            // The length counts the 4 header bytes: News("one") has a body of "one" plus its zero,
            // 4 bytes, so the field is 8.
            db.InsertInt16((short)(body.Count + 4));
            db.Insert(body.GetData());
            return db.GetData();
        }

        private static byte[] News(string text)
        {
            DataBuffer body = new DataBuffer();
            body.InsertCString(text);
            return Packet(SkyPackets.SC_NEWS, body);
        }

        private static void SendInTwo(Socket socket, byte[] data, int split)
        {
            socket.Send(data[..split]);
            Thread.Sleep(100); // so that the halves arrive in two reads
            socket.Send(data[split..]);
        }

        [Fact]
        public void PacketsAreCutFromTheStreamAndChatEventsRaiseTheirOwnEvent()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Probe probe = new Probe(((IPEndPoint)listener.LocalEndpoint).Port, "alice");
            probe.Client.Connect();
            using Socket socket = listener.AcceptSocket();

            // Two packets in one send must come out as two events.
            socket.Send(News("one").Concat(News("two")).ToArray());
            probe.WaitFor("News one");
            probe.WaitFor("News two");
            // Splitting at 4 puts the whole header in the first read; splitting at 2 cuts the
            // header itself.
            SendInTwo(socket, News("three"), 4);
            probe.WaitFor("News three");
            SendInTwo(socket, News("four"), 2);
            probe.WaitFor("News four");
            // The split packet raised its event once, not again when its second half came.
            Assert.Equal(1, probe.Count("News three"));

            // Indexed by (int)chatEvent, so the order must follow the numeric values of
            // SkyChatEvents from zero.
            string[] names = { "UserShown", "UserJoins", "UserLeaves", "UserUpdated", "UserTalks", "Info", "JoinChannel",
                "ServerBroadcast", "WhisperSent", "WhisperReceived", "Error", "GroupMessage" };
            foreach (SkyChatEvents chatEvent in Enum.GetValues<SkyChatEvents>())
            {
                DataBuffer body = new DataBuffer();
                body.InsertByte((byte)chatEvent);
                body.InsertInt32((int)SkyUserFlags.Normal);
                body.InsertInt32(5);
                body.InsertByte((byte)SkyChannelFlags.Public);
                body.InsertCString("bob");
                body.InsertCString("text");
                socket.Send(Packet(SkyPackets.SC_CHATEVENT, body));
                probe.WaitFor(names[(int)chatEvent] + " " + chatEvent + " bob text");
            }

            // A packet cut short by a dropped connection is not carried into the next connection.
            socket.Send(News("lost")[..3]);
            // Ending the send side makes the client see the stream close, with three bytes of a
            // packet still unfinished.
            socket.Shutdown(SocketShutdown.Send);
            probe.WaitFor("Disconnected");
            probe.Client.Connect();
            using Socket second = listener.AcceptSocket();
            // The listener is no longer needed once the second connection is accepted.
            listener.Stop();
            second.Send(News("five"));
            probe.WaitFor("News five");
        }

        [Fact]
        public void ARefusedConnectIsReportedAndNeverAsConnected()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Taking a free port and closing it leaves nothing listening there, so the connect is
            // refused.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Probe probe = new Probe(port, "alice");
            probe.Client.Connect();
            probe.WaitFor("SocketError ConnectionRefused");
            // A refused connect must not also raise the connected event.
            Assert.Equal(0, probe.Count("SocketConnected"));
        }
    }
}
