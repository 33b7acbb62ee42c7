using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace SkyChatLibrary
{
    /// <summary>
    /// A Socket Client that can send and recieve byte arrays asyncronosly.
    /// </summary>
    public class SocketClient
    {
        #region Events

        /// <summary>
        /// This handler allows you to capture the data being recieved from your socket. This is called just after your
        /// byte[] length is read and is sent when the buffer is at lenght. This means that the data you recieve via this
        /// handler are properly formatted byte array's with no extra information at the end.
        /// 
        /// If you do need to re-store any data you can use the buffer part of the SocketClient.
        /// DO NOT PASS DATA AFTER THIS HAS BEEN CALLED MANUALLY. THIS IS SENT HERE AUTOMATICALLY.
        /// </summary>
        /// <param name="sck"> This is the socket itself</param>
        /// <param name="data"> The formatted formatted byte array that has been recieved.</param>
        public delegate void Handle_DataReceived(Socket sck, byte[] data);

        public event Handle_DataReceived Event_DataReceived;

        /// <summary>
        /// This is called when the socket manages to connect to the server
        /// </summary>
        /// <param name="sock">This is the socket itself</param>
        public delegate void Handle_Connected(Socket sock);

        public event Handle_Connected Event_ClientConnected;

        /// <summary>
        /// This is called when the client diconnects from the server. This can happen if the disconect function is called
        /// manually or if for some reason the connection between server/client is destroyed.
        /// </summary>
        /// <param name="sock">This is the socket itself</param>
        public delegate void Handle_Disconnected(Socket sock);

        public event Handle_Disconnected Event_ClientDisconnected;

        /// <summary>
        /// This is a event for issuing information.
        /// </summary>
        /// <param name="message">The message we are trying to handle as information.</param>
        public delegate void Handle_SocketInformation(string message);

        public event Handle_SocketInformation Event_SocketInformation;

        /// <summary>
        /// This event is raised when something goes wrong with the socket.
        /// </summary>
        /// <param name="ex">The SocketExceptionEvent.</param>
        public delegate void Handle_SocketException(SocketException ex);

        public event Handle_SocketException Event_SocketError;

        /// <summary>
        /// This event is raised when something goes wrong with the process of the Application.
        /// </summary>
        /// <param name="ex">The Exception it self.</param>
        public delegate void Handle_Exception(Exception ex);

        public event Handle_Exception Event_Error;

        /// <summary>
        /// This event marks a given time of the timer.
        /// </summary>
        public delegate void Handle_TimerElapsed();

        public event Handle_TimerElapsed Event_TimerElapsed;

        #endregion Events

        /// <summary>
        /// This is the main socket used by the SocketClient.
        /// </summary>
        public Socket Socket { get; set; }

        /// <summary>
        /// This is where the part of the byte length is
        /// </summary>
        public int LenStart { get; set; }

        #region False Events

        /// <summary>
        /// This socket passes a SocketException.
        /// </summary>
        private void passSocketException(SocketException se)
        {
            if (Event_SocketError != null)
                Event_SocketError(se);
        }

        /// <summary>
        ///  This method passes an Error.
        /// </summary>
        private void passError(Exception ex)
        {
            if (Event_Error != null)
                Event_Error(ex);
        }

        /// <summary>
        /// This method passes a message that is considered informational.
        /// </summary>
        private void passSocketInformation(string message)
        {
            if (Event_SocketInformation != null)
                Event_SocketInformation(message);
        }

        /// <summary>
        ///  This method passes a message that is considered informational.
        /// </summary>
        private void passSocketInformation(string format, params object[] args)
        {
            if (Event_SocketInformation != null)
                Event_SocketInformation(String.Format(format, args));
        }

        /// <summary>
        /// This method passes a Disconnect event.
        /// </summary>
        /// <param name="sock">The socket that is being disconnected.</param>
        private void passDisconnected(Socket sock)
        {
            if (Event_ClientDisconnected != null)
                Event_ClientDisconnected(sock);
        }

        /// <summary>
        /// This method passes a DataReceived event.
        /// </summary>
        /// <param name="sock">The socket the data was recieved on.</param>
        /// <param name="data">The data that was recieved.</param>
        private void passDataReceived(Socket sock, byte[] data)
        {
            if (Event_DataReceived != null)
                Event_DataReceived(sock, data);
        }

        /// <summary>
        /// This method passes a elapsed event.
        /// </summary>
        private void passTimerElapsed()
        {
            if (Event_TimerElapsed != null)
                Event_TimerElapsed();
        }

        /// <summary>
        /// This method passes a connected event.
        /// </summary>
        /// <param name="sock">The socket that has connected.</param>
        private void PassConnected(Socket sock)
        {
            if (Event_ClientConnected != null)
                Event_ClientConnected(sock);
        }

        #endregion False Events

        /// <summary>
        /// The default reads each frame's 16-bit length at byte offset 2.
        /// </summary>
        public SocketClient()
            : this(2)
        {
        }

        #region Private Fields

        /// <summary>
        /// One receive reads at most 512 bytes, so larger frames build up across several reads.
        /// </summary>
        private byte[] m_Buffer = new byte[512];
        /// <summary>
        /// Holds received bytes not yet handed out as a whole frame; Connect clears it so a new
        /// connection never sees old partial data.
        /// </summary>
        private byte[] m_TempBuffer = new byte[0];
        private AsyncCallback m_SocketConnected;
        private AsyncCallback m_SocketDataArrival;
        /// <summary>
        /// Raises Event_TimerElapsed once per second after connecting; Disconnect stops it.
        /// </summary>
        private System.Timers.Timer m_Timer = new System.Timers.Timer();
        private Thread m_Thread;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// length is the byte offset of the 16-bit frame length inside each frame.
        /// </summary>
        public SocketClient(int length)
        {
            this.m_Timer.Elapsed += new ElapsedEventHandler(m_Timer_Elapsed);

            this.LenStart = length;
            this.m_SocketConnected = new AsyncCallback(SocketConnected);
            this.m_SocketDataArrival = new AsyncCallback(SocketDataArrival);
        }

        #endregion Constructors

        /// <summary>
        /// Use this to connect to a server. If a Socket is already connected to a server it will disconnect that socket and
        /// create a new one with your new server. Done in this way for less complexity to the code. If you want to make
        /// multiple connections to multiple servers create mluple sockets each instance of SockClient holds one socket.
        /// This does progress to connect to the server.
        /// </summary>
        public void Connect(string server, int port)
        {
            try
            {
                // An existing connection is closed before the new socket replaces it;
                // Disconnect(false) leaves that old socket unusable.
                if (Socket != null)
                    if (Socket.Connected)
                        Socket.Disconnect(false);

                // ResolveIp returns null for a host with no IPv4 address; IP.AddressFamily then
                // throws and the general catch reports it.
                IPAddress IP = ResolveIp(server);
                this.Socket = new Socket(IP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                this.m_TempBuffer = new byte[0];

                // Completion continues in SocketConnected on a thread pool thread.
                Socket.BeginConnect(IP, port, m_SocketConnected, Socket);
            }
            catch (SocketException se)
            {
                // Disconnected is raised before the error event, so handlers see the disconnect
                // first.
                passDisconnected(Socket);
                passSocketException(se);
            }
            catch (Exception ex)
            {
                passDisconnected(Socket);
                passError(ex);
            }
        }

        private void StartTimerThread()
        {
            ThreadStart threadStart = new ThreadStart(StartTimer);
            this.m_Thread = new Thread(threadStart);
            this.m_Thread.Start();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread pool threads, so Event_TimerElapsed
        /// handlers must not assume the caller's thread.
        /// </summary>
        private void StartTimer()
        {
            this.m_Timer.Interval = 1000; // Second
            this.m_Timer.Enabled = true;
            this.m_Timer.Start();
        }

        private void m_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            passTimerElapsed();
        }

        /// <summary>
        /// This will Disconnect the Socket gracefiully from the server.
        /// </summary>
        public void Disconnect()
        {
            // With no socket yet, this does nothing.
            if (Socket == null)
                return;
            this.m_Timer.Stop();
            // Raised before the socket is shut down, so handlers still get the live socket.
            passDisconnected(Socket);
            // true allows the socket to be reused.
            this.Socket.Disconnect(true);
        }

        /// <summary>
        /// This will close the socket with out any consideration. Use Disconnect to put yourself in a better belly.
        /// This is very risky and possible error prone.
        /// </summary>
        public void Close()
        {
            // Requires Connect to have been called, since Socket is null before that.
            this.Socket.Close();
        }

        #region CallBacks

        /// <summary>
        /// This is the callback that is called at th end of the connect process.
        /// </summary>
        /// <param name="asyn"></param>
        private void SocketConnected(IAsyncResult asyn)
        {
            try
            {
                // Any connect failure is rethrown here.
                Socket.EndConnect(asyn);
            }
            catch (SocketException se)
            {
                passDisconnected(Socket);
                passSocketException(se);
                return;
            }
            // The timer and first receive start before Connected is raised, so data or timer
            // events can reach handlers first.
            StartTimer();
            WaitForData();
            PassConnected(Socket);
        }

        private void WaitForData()
        {
            // Create a new buffer that has all of the previous old data cleared so we can read from 0 - length.
            m_Buffer = new byte[512];
            try
            {
                // Posts exactly one receive; SocketDataArrival must call WaitForData again to keep
                // reading.
                Socket.BeginReceive(m_Buffer, 0, m_Buffer.Length, SocketFlags.None, m_SocketDataArrival, Socket);
            }
            catch (SocketException se)
            {
                passDisconnected(Socket);
                passSocketException(se);
            }
            catch (Exception ex)
            {
                passDisconnected(Socket);
                passError(ex);
            }
        }

        /// <summary>
        /// This is the callback that is called when data is waiting to be receieved from the socket.
        /// When ass this calls the DataReceived method.
        /// </summary>
        private void SocketDataArrival(IAsyncResult asyn)
        {
            int recvLen = 0;
            try
            {
                recvLen = Socket.EndReceive(asyn);
            }
            catch (SocketException se)
            {
                passDisconnected(Socket);
                passSocketException(se);
                return;
            }
            catch (Exception ex)
            {
                passDisconnected(Socket);
                passError(ex);
            }

            // A zero-byte read means the peer closed; no new receive is posted, so reading stops.
            if (recvLen == 0) // Lost connection....
            {
                passDisconnected(Socket);
                return;
            }

            // New bytes go after any partial frame left from earlier reads.
            int prev_len = m_TempBuffer.Length;
            Array.Resize(ref m_TempBuffer, m_TempBuffer.Length + recvLen);
            Array.Copy(m_Buffer, 0, m_TempBuffer, prev_len, recvLen);

            int len = 0;
            // Needs at least 4 bytes so the length at offset 2 (bytes 2 and 3) exists; fewer bytes
            // stay buffered for the next read.
            if (m_TempBuffer.Length > 3) // Check so we can have a len to read from
            {
                // Machine byte order, little-endian on x86. Example: bytes 2 and 3 equal to 0x0A
                // 0x00 give len 10, and the frame is those 10 bytes from offset 0, header
                // included.
                len = BitConverter.ToInt16(m_TempBuffer, this.LenStart);
            }
            else
            {
                // Clear and reset the buffer.
                m_Buffer = new byte[512];
                WaitForData();
                return;
            }

            // Hands out every whole frame buffered; stops when fewer than len bytes remain or len
            // is not positive, keeping the rest for the next read.
            while (m_TempBuffer.Length > 3 && m_TempBuffer.Length >= len && len > 0)
            {
                byte[] data_recv = new byte[len];

                Array.Copy(m_TempBuffer, 0, data_recv, 0, len);

                // Shift the remainder to index 0. Example: 25 bytes with len 10 leave 15 bytes
                // starting at the next frame.
                Array.Copy(m_TempBuffer, len, m_TempBuffer, 0, m_TempBuffer.Length - len);
                Array.Resize(ref this.m_TempBuffer, m_TempBuffer.Length - len);

                // Handlers run on the receive thread, and the next receive waits until they
                // return.
                passDataReceived(Socket, data_recv);

                // With 3 or fewer bytes left, len keeps its old value but the loop condition ends
                // the loop.
                if (m_TempBuffer.Length > 3) // Check so we can have a len to read from
                {
                    len = BitConverter.ToInt16(m_TempBuffer, this.LenStart);
                }
            }
            WaitForData();
        }

        #endregion CallBacks

        /// <summary>
        /// Returns the first IPv4 address DNS gives; a host with only IPv6 addresses gives null.
        /// </summary>
        private IPAddress ResolveIp(string server)
        {
            IPHostEntry iphe = Dns.GetHostEntry(server);
            foreach (IPAddress ipAddress in iphe.AddressList)
            {
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ipAddress;
                }
            }
            return null;
        }
    }
}
