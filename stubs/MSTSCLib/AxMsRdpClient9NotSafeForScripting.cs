// Stand-in for the Windows RDP client control (AxMSTSCLib), which exists only on Windows. It speaks no
// RDP: Connect opens a TCP connection to Server, and any TCP listener stands in for the RDP host.

using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using MSTSCLib;

namespace AxMSTSCLib
{
    /// <summary>
    /// A plain control that holds its settings and raises the connection events on the UI thread.
    /// </summary>
    public class AxMsRdpClient9NotSafeForScripting : Control
    {
        private const int DefaultPort = 3389;
        private const int RemoteDisconnectByUser = 2;
        private const int SocketConnectFailed = 516;

        private SynchronizationContext _uiContext;

        public string Server { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public bool FullScreen { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public int ColorDepth { get; set; }
        public ExtendedDisconnectReasonCode ExtendedDisconnectReason { get; private set; }
        public IMsRdpClientAdvancedSettings8 AdvancedSettings9 { get; } = new MsRdpClientAdvancedSettings();
        public IMsRdpClientTransportSettings4 TransportSettings4 { get; } = new MsRdpClientTransportSettings();

        public event EventHandler OnConnecting;
        public event EventHandler OnConnected;
        public event EventHandler OnLoginComplete;
        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;
        // The stand-in has no errors, warnings or service messages of its own to raise.
#pragma warning disable CS0067
        public event IMsTscAxEvents_OnFatalErrorEventHandler OnFatalError;
        public event IMsTscAxEvents_OnWarningEventHandler OnWarning;
        public event EventHandler OnAuthenticationWarningDisplayed;
        public event EventHandler OnAuthenticationWarningDismissed;
        public event IMsTscAxEvents_OnLogonErrorEventHandler OnLogonError;
        public event IMsTscAxEvents_OnServiceMessageReceivedEventHandler OnServiceMessageReceived;
#pragma warning restore CS0067

        /// <summary>
        /// Must be called on the UI thread; the connection runs on another thread.
        /// </summary>
        public void Connect()
        {
            _uiContext = SynchronizationContext.Current;
            OnConnecting?.Invoke(this, EventArgs.Empty);
            new Thread(RunConnection) { IsBackground = true }.Start(Server);
        }

        public string GetErrorDescription(uint disconnectReason, uint extendedDisconnectReason)
        {
            switch (disconnectReason)
            {
                case RemoteDisconnectByUser: return "The remote computer ended the session.";
                case SocketConnectFailed: return "Unable to establish a connection to the remote computer.";
                default: return $"Disconnect reason {disconnectReason}, extended reason {extendedDisconnectReason}.";
            }
        }

        /// <summary>
        /// The session lasts as long as the TCP connection: the host closing it stands for the
        /// user's logoff.
        /// </summary>
        private void RunConnection(object server)
        {
            string[] address = ((string)server).Split(':');
            int port = address.Length > 1 ? int.Parse(address[1]) : DefaultPort;

            using (var client = new TcpClient())
            {
                try
                {
                    client.Connect(address[0], port);
                }
                catch (SocketException)
                {
                    Raise(() => Disconnect(ExtendedDisconnectReasonCode.exDiscReasonNoInfo, SocketConnectFailed));
                    return;
                }

                Raise(() =>
                {
                    OnConnected?.Invoke(this, EventArgs.Empty);
                    OnLoginComplete?.Invoke(this, EventArgs.Empty);
                });

                var buffer = new byte[256];
                try
                {
                    while (client.GetStream().Read(buffer, 0, buffer.Length) > 0)
                    {
                        // What the host sends is dropped: only the end of the connection counts.
                    }
                }
                catch (IOException)
                {
                    // A reset connection has ended too.
                }
            }

            Raise(() => Disconnect(ExtendedDisconnectReasonCode.exDiscReasonLogoffByUser, RemoteDisconnectByUser));
        }

        private void Disconnect(ExtendedDisconnectReasonCode extendedReason, int reason)
        {
            ExtendedDisconnectReason = extendedReason;
            OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent(reason));
        }

        private void Raise(Action action)
        {
            _uiContext.Post(state => action(), null);
        }
    }
}
