/*
 * Copies parsed RDP settings onto the control wrapper before a connection starts. MapSettings
 * writes credentials, gateway, display, performance and redirection options in turn. Most values
 * go through SetValue, so empty strings, nulls and zeros leave the control's own defaults in
 * place. Window sizing, CredSSP, full-screen and redirection flags are written unconditionally.
 */
using System;
using System.IO;
using MideZa.Connectors.Model.RDP.Interfaces;

namespace MideZa.Connectors.Model.RDP.Helpers
{
    public class RDPSettingsMapper : IRDPSettingsMapper
    {
        public void MapSettings(RDPConnectorSettings settings, IRdpControlWrapper rdpClient)
        {
            // An empty or null server, user, domain or password is skipped rather than written as
            // blank.
            SetValue(v => { rdpClient.Server = v; }, settings.Server, string.Empty);
            SetValue(v => { rdpClient.UserName = v; }, settings.Username, string.Empty);
            SetValue(v => { rdpClient.Domain = v; }, settings.Domain, string.Empty);
            SetValue(v => { rdpClient.AdvancedSettings9.ClearTextPassword = v; }, settings.Password, string.Empty);

            // Convert.ToInt32 turns the bool into 0 or 1, and 0 is the skip value, so the method
            // is written (as 1) only when the gateway is enabled.
            SetValue(v => { rdpClient.TransportSettings4.GatewayUsageMethod = (uint)v; }, Convert.ToInt32(settings.GateWayUsageMethod), 0);
            SetValue(v => { rdpClient.TransportSettings4.GatewayProfileUsageMethod = (uint)v; }, Convert.ToInt32(settings.GateWayProfileUsageMethod), 0);
            // Bypassing local addresses replaces the gateway usage method with 2 (use the gateway
            // but bypass it for local addresses), and only when a gateway is in use.
            if (settings.GatewayBypassLocalAdresses && settings.GateWayUsageMethod)
            {
                rdpClient.TransportSettings4.GatewayUsageMethod = 2;
            }
            SetValue(v => { rdpClient.TransportSettings4.GatewayHostname = v; }, settings.GateWay, string.Empty);
            SetValue(v => { rdpClient.TransportSettings4.GatewayDomain = v; }, settings.GateWayDomain, string.Empty);
            SetValue(v => { rdpClient.TransportSettings4.GatewayUsername = v; }, settings.GateWayUsername, string.Empty); 
            SetValue(v => { rdpClient.TransportSettings4.GatewayPassword = v; }, settings.GateWayPassword, string.Empty);

            rdpClient.ConnectionWindowText = "MideZa RDP Connection - " + settings.Server + " " + settings.Username;
            // Zero sizes are not sent to the remote desktop, but the control is sized from the
            // same values regardless. The outer window gets 5 extra pixels each way, so 1024x768
            // gives a 1029x773 window.
            SetValue(v => { rdpClient.DesktopHeight = v; }, settings.Height, 0);
            SetValue(v => { rdpClient.DesktopWidth = v; }, settings.Width, 0);
            rdpClient.ControlHeight = settings.Height;
            rdpClient.ControlWidth = settings.Width;
            rdpClient.ConnectionWindowWidth = settings.Width + 5;
            rdpClient.ConnectionWindowHeight = settings.Height + 5;
            SetValue(v => { rdpClient.ColorDepth = v; }, settings.ColorDepth, 0);
            SetWindowIcon(rdpClient);

            SetValue(v => { rdpClient.AdvancedSettings9.NetworkConnectionType = (uint)v; }, settings.ConnectionType, 0);
            SetValue(v => { rdpClient.AdvancedSettings9.PerformanceFlags = v; }, settings.PerformanceFlags, 0);

            //support for new Credentials Security Service Provider
            rdpClient.AdvancedSettings9.EnableCredSspSupport = true;

            rdpClient.Invisible = settings.Invisible;
            rdpClient.FullScreen = settings.FullScreen;
            // Setting FullScreen alone only sets the control's flag; SetFullScreen also makes the
            // window borderless and maximised.
            if (settings.FullScreen)
            {
                rdpClient.SetFullScreen();
            }

            // Clipboard mapping
            rdpClient.AdvancedSettings9.RedirectClipboard = settings.MapClipBoard;

            rdpClient.AdvancedSettings9.RedirectDrives = settings.MapDrives;
            rdpClient.AdvancedSettings9.RedirectDevices = settings.MapPnPDevices;
            rdpClient.AdvancedSettings9.RedirectPrinters = settings.MapPrinters;
            rdpClient.AdvancedSettings9.RedirectSmartCards = settings.MapSmartCards;
            rdpClient.AdvancedSettings9.RedirectPorts = settings.MapComports;
        }

        /// <summary>
        /// Calls the setter only when the value differs from the skip value and is not null. Equals
        /// is called on defaultValue, so that argument must never be null; for a null string value
        /// Equals returns false, and the null check then stops the call.
        /// </summary>
        private static void SetValue<T>(Action<T> parameter, T value, T defaultValue)
        {
            if (!defaultValue.Equals(value) && value != null)
                parameter.Invoke(value);
        }

        private static void SetWindowIcon(IRdpControlWrapper rdpClient)
        {
            // The relative path is resolved against the process's current directory; without the
            // file, the window keeps its existing icon.
            if (File.Exists("RDP.ico"))
            {
                rdpClient.ConnectionWindowIcon = new System.Drawing.Icon("RDP.ico");
            }
        }
    }
}
