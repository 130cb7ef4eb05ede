/*
 * Wraps the Remote Desktop ActiveX client hosted in a ConnectionWindow form behind the
 * IRdpControlWrapper interface. The constructor creates the window and takes its client control.
 * Properties and event accessors then forward either to that control or to the window. Connect
 * runs the window's message loop and blocks until the window closes, while CloseConnectionWindow
 * may be called from any thread.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using AxMSTSCLib;
using MideZa.Connectors.Model.RDP.Interfaces;
using MSTSCLib;

namespace MideZa.Connectors.Model.RDP.Helpers
{
    [ExcludeFromCodeCoverage]
    public class RdpControlWrapper : IRdpControlWrapper
    {
        /// <summary>
        /// Read from Window.MsRdpClient once in the constructor; assigning a new Window later does
        /// not update this field.
        /// </summary>
        private readonly AxMsRdpClient9NotSafeForScripting _rdpControl;

        public ConnectionWindow Window { get; set; }

        /// <summary>
        /// Stored on the window rather than on the RDP control.
        /// </summary>
        public bool Invisible
        {
            get { return Window.IsInvisible; }
            set { Window.IsInvisible = value; }
        }

        public bool FullScreen
        {
            get { return _rdpControl.FullScreen; }
            set { _rdpControl.FullScreen = value; }
        }

        public ExtendedDisconnectReasonCode ExtendedDisconnectReason
        {
            get { return _rdpControl.ExtendedDisconnectReason; }
        }

        /// <summary>
        /// This is the window's size, separate from the control's size exposed by Width/Height and
        /// ControlWidth/ControlHeight.
        /// </summary>
        public int ConnectionWindowWidth
        {
            get { return Window.Width; }
            set { Window.Width = value; }
        }

        public int ConnectionWindowHeight
        {
            get { return Window.Height; }
            set
            {
                // Assigns only when the height actually changes; an equal value leaves the window
                // untouched.
                if (Window.Height != value)
                {
                    Window.Height = value;
                }
            }
        }

        public Icon ConnectionWindowIcon
        {
            get { return Window.Icon; }
            set { Window.Icon = value; }
        }

        public string ConnectionWindowText
        {
            get { return Window.Text; }
            set { Window.Text = value; }
        }

        /// <summary>
        /// Width and ControlWidth are two names for the same control property, as are Height and
        /// ControlHeight, so setting either one changes what both return.
        /// </summary>
        public int Width
        {
            get { return _rdpControl.Width; }
            set { _rdpControl.Width = value; }
        }

        public int ControlHeight
        {
            get { return _rdpControl.Height; }
            set { _rdpControl.Height = value; }
        }

        public int ControlWidth
        {
            get { return _rdpControl.Width; }
            set { _rdpControl.Width = value; }
        }

        public int DesktopHeight
        {
            get { return _rdpControl.DesktopHeight; }
            set { _rdpControl.DesktopHeight = value; }
        }

        public int DesktopWidth
        {
            get { return _rdpControl.DesktopWidth; }
            set { _rdpControl.DesktopWidth = value; }
        }

        public int ColorDepth
        {
            get { return _rdpControl.ColorDepth; }
            set { _rdpControl.ColorDepth = value; }
        }

        public int Height
        {
            get { return _rdpControl.Height; }
            set { _rdpControl.Height = value; }
        }

        public string Server
        {
            get { return _rdpControl.Server; }
            set { _rdpControl.Server = value; }
        }

        public string UserName
        {
            get { return _rdpControl.UserName; }
            set { _rdpControl.UserName = value; }
        }

        public string Domain
        {
            get { return _rdpControl.Domain; }
            set { _rdpControl.Domain = value; }
        }

        /// <summary>
        /// Returns the control's AdvancedSettings9 object through the IMsRdpClientAdvancedSettings8
        /// interface, so only that interface's members are reachable here.
        /// </summary>
        public IMsRdpClientAdvancedSettings8 AdvancedSettings9
        {
            get { return _rdpControl.AdvancedSettings9; }
        }

        public IMsRdpClientTransportSettings4 TransportSettings4
        {
            get { return _rdpControl.TransportSettings4; }
        }

        /// <summary>
        /// Each event accessor adds or removes the handler directly on the ActiveX control, so
        /// handlers attach to the control rather than to this wrapper.
        /// </summary>
        public event EventHandler OnConnecting
        {
            add { _rdpControl.OnConnecting += value; }
            remove { _rdpControl.OnConnecting -= value; }
        }

        public event EventHandler OnConnected
        {
            add { _rdpControl.OnConnected += value; }
            remove { _rdpControl.OnConnected -= value; }
        }

        public event EventHandler OnLoginComplete
        {
            add { _rdpControl.OnLoginComplete += value; }
            remove { _rdpControl.OnLoginComplete -= value; }
        }

        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected
        {
            add { _rdpControl.OnDisconnected += value; }
            remove { _rdpControl.OnDisconnected -= value; }
        }

        public event IMsTscAxEvents_OnFatalErrorEventHandler OnFatalError
        {
            add { _rdpControl.OnFatalError += value; }
            remove { _rdpControl.OnFatalError -= value; }
        }

        public event IMsTscAxEvents_OnWarningEventHandler OnWarning
        {
            add { _rdpControl.OnWarning += value; }
            remove { _rdpControl.OnWarning -= value; }
        }

        public event EventHandler OnAuthenticationWarningDisplayed
        {
            add { _rdpControl.OnAuthenticationWarningDisplayed += value; }
            remove { _rdpControl.OnAuthenticationWarningDisplayed -= value; }
        }

        public event EventHandler OnAuthenticationWarningDismissed
        {
            add { _rdpControl.OnAuthenticationWarningDismissed += value; }
            remove { _rdpControl.OnAuthenticationWarningDismissed -= value; }
        }

        public event IMsTscAxEvents_OnLogonErrorEventHandler OnLogonError
        {
            add { _rdpControl.OnLogonError += value; }
            remove { _rdpControl.OnLogonError -= value; }
        }

        public event IMsTscAxEvents_OnServiceMessageReceivedEventHandler OnServiceMessageReceived
        {
            add { _rdpControl.OnServiceMessageReceived += value; }
            remove { _rdpControl.OnServiceMessageReceived -= value; }
        }

        /// <summary>
        /// The order matters: the window must exist before its client control can be read into the
        /// readonly field.
        /// </summary>
        public RdpControlWrapper()
        {
            Window = new ConnectionWindow();
            _rdpControl = Window.MsRdpClient;
        }

        /// <summary>
        /// Application.Run shows the window and pumps its messages on the calling thread, and
        /// returns only after the window closes.
        /// </summary>
        public void Connect()
        {
            Application.Run(Window);
        }

        /// <summary>
        /// Off the UI thread, the call re-queues itself through BeginInvoke and returns at once; on
        /// the UI thread, it closes the window directly. Any exception, such as one from a window
        /// whose handle is already gone, is swallowed, so repeat calls raise nothing.
        /// </summary>
        public void CloseConnectionWindow()
        {
            try
            {
                if (Window.InvokeRequired)
                {
                    Window.BeginInvoke(new Action(CloseConnectionWindow));
                }
                else
                {
                    Window.Close();
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch {}
        }

        public string GetErrorDescription(uint disconnectReason, uint extendedDisconnectReason)
        {
            return _rdpControl.GetErrorDescription(disconnectReason, extendedDisconnectReason);
        }

        /// <summary>
        /// Switching to Normal first makes the final assignment a real state change, so the now
        /// borderless window is maximised afresh even if it was already maximised.
        /// </summary>
        public void SetFullScreen()
        {
            Window.WindowState = FormWindowState.Normal;
            Window.FormBorderStyle = FormBorderStyle.None;
            Window.WindowState = FormWindowState.Maximized;
        }
    }
}
