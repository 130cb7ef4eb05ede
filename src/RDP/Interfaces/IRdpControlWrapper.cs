/*
 * Groups settings that are assigned before connecting, window and desktop sizes, and the events
 * that report a session's progress through to its end. AxMsRdpClient9NotSafeForScripting passes
 * Server to its connection thread at the moment Connect is called, so Server must be set before
 * Connect.
 */
using System;
using System.Drawing;
using AxMSTSCLib;
using MSTSCLib;

namespace MideZa.Connectors.Model.RDP.Interfaces
{
    /// <summary>
    /// The RDP client control and its connection window, as the connector and the settings
    /// mapper use them.
    /// </summary>
    public interface IRdpControlWrapper
    {
        bool Invisible { get; set; }
        bool FullScreen { get; set; }
        /// <summary>
        /// The control sets this just before it raises OnDisconnected, so the value is only
        /// meaningful from that event onwards.
        /// </summary>
        ExtendedDisconnectReasonCode ExtendedDisconnectReason { get; }
        int ConnectionWindowWidth { get; set; }
        int ConnectionWindowHeight { get; set; }
        Icon ConnectionWindowIcon { get; set; }
        string ConnectionWindowText { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        int ControlHeight { get; set; }
        int ControlWidth { get; set; }
        int DesktopHeight { get; set; }
        int DesktopWidth { get; set; }
        int ColorDepth { get; set; }
        /// <summary>
        /// Server may carry a port after a colon, as in "host:3390"; without a colon the control
        /// connects to port 3389.
        /// </summary>
        string Server { get; set; }
        string UserName { get; set; }
        string Domain { get; set; }
        IMsRdpClientAdvancedSettings8 AdvancedSettings9 { get; }
        IMsRdpClientTransportSettings4 TransportSettings4 { get; }

        event EventHandler OnConnecting;
        event EventHandler OnConnected;
        event EventHandler OnLoginComplete;
        /// <summary>
        /// The control raises this once per Connect: with reason 516 if the TCP connection cannot
        /// be opened, otherwise with reason 2 when the host closes or resets it.
        /// </summary>
        event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;
        event IMsTscAxEvents_OnFatalErrorEventHandler OnFatalError;
        event IMsTscAxEvents_OnWarningEventHandler OnWarning;
        event EventHandler OnAuthenticationWarningDisplayed;
        event EventHandler OnAuthenticationWarningDismissed;
        event IMsTscAxEvents_OnLogonErrorEventHandler OnLogonError;
        event IMsTscAxEvents_OnServiceMessageReceivedEventHandler OnServiceMessageReceived;

        /// <summary>
        /// This must be called on a thread with a SynchronizationContext, such as the UI thread,
        /// because the control posts its events back through that context.
        /// </summary>
        void Connect();
        void CloseConnectionWindow();
        /// <summary>
        /// For reason 2 or 516 the control returns a fixed sentence; for any other reason it
        /// reports both numbers.
        /// </summary>
        string GetErrorDescription(uint disconnectReason, uint extendedDisconnectReason);
        void SetFullScreen();
    }
}
