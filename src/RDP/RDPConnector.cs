/*
 * Runs an RDP session as a connector. ConnectAction parses the arguments, maps them onto the
 * control wrapper and blocks in Connect until the connection window closes, then returns a result
 * code. The control's events, subscribed once in the constructor, log progress and move State
 * through its stages. They also record _result, the state shared between the event handlers and
 * ConnectAction. Dispose detaches the handlers before closing the window.
 */
using System;
using MideZa.Connectors.ArgumentsParser.Interfaces;
using MideZa.Connectors.Interfaces;
using MideZa.Connectors.Model.Base;
using MideZa.Connectors.Model.RDP.Helpers;
using MideZa.Connectors.Model.RDP.Interfaces;
using MideZa.Connectors.Services;
using MideZa.Connectors.Services.Errors;
using MideZa.Connectors.Services.Logging.Interfaces;
using MSTSCLib;
using AxMSTSCLib;

namespace MideZa.Connectors.Model.RDP
{
    public class RDPConnector : VSIConnector, IRDPConnector
    {
        /// <summary>
        /// Keeps the enum's default value unless the disconnect or logon-error handler assigns it
        /// before the window closes.
        /// </summary>
        private ResultCode _result;
        private readonly IRdpControlWrapper _rdpControl;
        private readonly IRdpArgumentParser _settingsParser;
        private readonly IRDPSettingsMapper _settingsMapper;
        public const string NAME = "RDP";

        public override string Name
        {
            get { return NAME; }
        }

        /// <summary>
        /// Subscribing here attaches the handlers once per connector, before any connection
        /// attempt.
        /// </summary>
        public RDPConnector(ILogger logger, IErrorHandler errorHandler,IParametersParser parser,IConnectorInfo infoManager,IRdpControlWrapper rdpControlWrapper, IRdpArgumentParser settingsParser, IRDPSettingsMapper settingsMapper,IArgumentsFactory argumentsFactory)
            : base(logger, errorHandler,parser,infoManager, argumentsFactory)
        {
            _rdpControl = rdpControlWrapper;
            _settingsParser = settingsParser;
            _settingsMapper = settingsMapper;
            SubscribeEvents();
            ArgumentsFileLocation = "RDP.RDPArguments.xml";
        }

        /// <summary>
        /// Settings must be mapped before Connect, because Connect does not return until the window
        /// closes; the value returned afterwards is whatever the event handlers left in _result.
        /// </summary>
        protected override ResultCode ConnectAction()
        {
            var settings = _settingsParser.ParseSettings(this.Arguments);
            _settingsMapper.MapSettings(settings, _rdpControl);
            State = ConnectorState.Initializing;
            _rdpControl.Connect();
            return _result;
        }

        /// <summary>
        /// Exceptions from closing the window are swallowed, so base.Dispose always runs.
        /// </summary>
        public override void Dispose()
        {
            UnSubscribeEvents();
            try
            {
                _rdpControl.CloseConnectionWindow();
            }
            catch{}
            base.Dispose();
        }

        private void SubscribeEvents()
        {
            _rdpControl.OnConnecting += MsRdpClient_OnConnecting;
            _rdpControl.OnLoginComplete += MsRdpClient_OnLoginComplete;
            _rdpControl.OnDisconnected += MsRdpClient_OnDisconnected;
            _rdpControl.OnFatalError += MsRdpClient_OnFatalError;
            _rdpControl.OnWarning += MsRdpClient_OnWarning;
            _rdpControl.OnAuthenticationWarningDisplayed += MsRdpClient_OnAuthenticationWarningDisplayed;
            _rdpControl.OnAuthenticationWarningDismissed += MsRdpClient_OnAuthenticationWarningDismissed;
            _rdpControl.OnLogonError += MsRdpClient_OnLogonError;
            _rdpControl.OnServiceMessageReceived += MsRdpClient_OnServiceMessageReceived;
            _rdpControl.OnConnected += MsRdpClient_OnConnected;
        }

        /// <summary>
        /// Must remove exactly the handlers added in SubscribeEvents, so the two lists have to
        /// change together whenever an event is added.
        /// </summary>
        private void UnSubscribeEvents()
        {
            _rdpControl.OnConnecting -= MsRdpClient_OnConnecting;
            _rdpControl.OnLoginComplete -= MsRdpClient_OnLoginComplete;
            _rdpControl.OnDisconnected -= MsRdpClient_OnDisconnected;
            _rdpControl.OnFatalError -= MsRdpClient_OnFatalError;
            _rdpControl.OnWarning -= MsRdpClient_OnWarning;
            _rdpControl.OnAuthenticationWarningDisplayed -= MsRdpClient_OnAuthenticationWarningDisplayed;
            _rdpControl.OnAuthenticationWarningDismissed -= MsRdpClient_OnAuthenticationWarningDismissed;
            _rdpControl.OnLogonError -= MsRdpClient_OnLogonError;
            _rdpControl.OnServiceMessageReceived -= MsRdpClient_OnServiceMessageReceived;
            _rdpControl.OnConnected -= MsRdpClient_OnConnected;
        }

        private void MsRdpClient_OnAuthenticationWarningDisplayed(object sender, EventArgs e)
        {
            Logger.Log("Authentication Warning Displayed");
        }

        private void MsRdpClient_OnConnecting(object sender, EventArgs e)
        {
            Logger.Log("RDP control is connecting...");
            State = ConnectorState.Connecting;
        }

        private void MsRdpClient_OnDisconnected(object sender, IMsTscAxEvents_OnDisconnectedEvent e)
        {
            // The extended reason is an enum; it is cast to uint alongside the basic reason code
            // to get a readable description for the log.
            var win32Message = _rdpControl.GetErrorDescription((uint)e.discReason, (uint)_rdpControl.ExtendedDisconnectReason);
            Logger.Log("Disconnected. Reason: " + win32Message);
            Logger.Log("Extended disconnect reason: " + _rdpControl.ExtendedDisconnectReason.ToString());

            // Only a logoff by the user or a user-initiated RPC disconnect counts as clean and
            // yields Success; every other reason is treated as a logon error.
            if (_rdpControl.ExtendedDisconnectReason == ExtendedDisconnectReasonCode.exDiscReasonLogoffByUser ||
                _rdpControl.ExtendedDisconnectReason == ExtendedDisconnectReasonCode.exDiscReasonRpcInitiatedDisconnectByUser)
            {
                State = ConnectorState.DisconnectedClean;
                _result = ResultCode.Success;
                _rdpControl.CloseConnectionWindow();
            }
            else
            {
                // The state, the result and the window close are all set before ThrowError, so
                // they are in place whatever ThrowError does.
                State = ConnectorState.DisconnectedDirty;
                _result = ResultCode.Rdp_LogonError;
                _rdpControl.CloseConnectionWindow();
                ErrorHandler.ThrowError(ResultCode.Rdp_LogonError);
            }
        }

        /// <summary>
        /// Unlike the other failure paths, this handler sets neither State nor _result; it only
        /// logs and reports the description through the error handler.
        /// </summary>
        private void MsRdpClient_OnFatalError(object sender, IMsTscAxEvents_OnFatalErrorEvent e)
        {
            var win32Message = _rdpControl.GetErrorDescription((uint)e.errorCode, (uint)_rdpControl.ExtendedDisconnectReason);
            Logger.Log("Fatal Error. Reason: " + win32Message);
            Logger.Log("Extended disconnect reason: " + _rdpControl.ExtendedDisconnectReason.ToString());
            ErrorHandler.ThrowError(ResultCode.Rdp_FatalClientError,win32Message);
        }

        private void MsRdpClient_OnConnected(object sender, EventArgs e)
        {
            State = ConnectorState.Connected;
        }

        /// <summary>
        /// State passes through Logging straight to LaunchSuccess. The window is then resized to
        /// the control width plus 5 and exactly the control height, which replaces the +5 height
        /// set by the mapper. Any exception here is swallowed, so it never escapes the event.
        /// </summary>
        private void MsRdpClient_OnLoginComplete(object sender, EventArgs e)
        {
            try
            {
                State = ConnectorState.Logging;
                Logger.Log("Login Complete");
                State = ConnectorState.LaunchSuccess;
                _rdpControl.ConnectionWindowWidth = _rdpControl.Width + 5;
                _rdpControl.ConnectionWindowHeight = _rdpControl.Height;
            }
            catch
            {
            }
        }

        private void MsRdpClient_OnServiceMessageReceived(object sender, IMsTscAxEvents_OnServiceMessageReceivedEvent e)
        {
            Logger.Log("Service message received: " + e.serviceMessage);
        }

        private void MsRdpClient_OnWarning(object sender, IMsTscAxEvents_OnWarningEvent e)
        {
            Logger.Log("Warning code received: " + e.warningCode.ToString());
        }

        private void MsRdpClient_OnLogonError(object sender, IMsTscAxEvents_OnLogonErrorEvent e)
        {
            // An lError of -2 is ignored entirely. Any other code marks the session dirty with
            // Rdp_LogonError but neither closes the window nor throws. ConnectAction returns that
            // result unless a later disconnect overwrites it.
            if (e.lError != -2)
            {
                var logonError = _rdpControl.GetErrorDescription((uint)e.lError,
                    (uint)_rdpControl.ExtendedDisconnectReason);
                Logger.Log("Logon Error: " + logonError);
                Logger.Log("Extended disconnect reason: " + _rdpControl.ExtendedDisconnectReason.ToString());
                State = ConnectorState.DisconnectedDirty;
                _result = ResultCode.Rdp_LogonError;
            }
        }

        private void MsRdpClient_OnAuthenticationWarningDismissed(object sender, EventArgs e)
        {
            Logger.Log("Authentication warning dismissed");
        }
    }
}
