using System;
using System.Windows.Forms;
using AxMSTSCLib;

namespace MideZa.Connectors.Model.RDP.Helpers
{
    /// <summary>
    /// The window that hosts the RDP client control; the control connects when the window loads.
    /// </summary>
    public class ConnectionWindow : Form
    {
        public AxMsRdpClient9NotSafeForScripting MsRdpClient { get; }

        /// <summary>
        /// An invisible window is loaded, and so connects, but is never shown.
        /// </summary>
        public bool IsInvisible { get; set; }

        public ConnectionWindow()
        {
            MsRdpClient = new AxMsRdpClient9NotSafeForScripting { Dock = DockStyle.Fill };
            Controls.Add(MsRdpClient);
            Load += (sender, e) => MsRdpClient.Connect();
        }

        protected override void SetVisibleCore(bool value)
        {
            if (value && IsInvisible)
            {
                if (!IsHandleCreated)
                {
                    CreateHandle();
                    OnLoad(EventArgs.Empty);
                }
                value = false;
            }
            base.SetVisibleCore(value);
        }
    }
}
