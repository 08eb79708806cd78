// Stand-in for the device's soft input panel (SIP) of Microsoft.WindowsCE.Forms. There is no SIP
// off the device: the panel only keeps its Enabled state and raises EnabledChanged when it changes.
using System;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel
    {
        private bool m_bEnabled = false;

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get
            {
                return m_bEnabled;
            }
            set
            {
                if (m_bEnabled == value) return;
                m_bEnabled = value;
                if (EnabledChanged != null) EnabledChanged(this, EventArgs.Empty);
            }
        }
    }
}
