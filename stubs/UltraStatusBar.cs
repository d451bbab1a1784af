// Stand-in for Infragistics' UltraWinStatusBar, which no registry here serves: a status bar whose
// panels are text readouts or buttons, built on WinForms' own StatusBar. Only what TestViewer uses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinStatusBar
{
    public delegate void PanelEventHandler(object sender, PanelEventArgs e);

    public class PanelEventArgs : EventArgs
    {
        public PanelEventArgs(UltraStatusPanel panel)
        {
            this.Panel = panel;
        }

        public UltraStatusPanel Panel { get; private set; }
    }

    public enum PanelStyle
    {
        Text,
        Button,
        StateButton
    }

    public class UltraStatusPanel : StatusBarPanel
    {
        private PanelStyle style;
        private bool isChecked;

        public string Key { get; set; }

        public PanelStyle PanelStyle
        {
            get { return this.style; }
            set
            {
                this.style = value;
                this.BorderStyle = value == PanelStyle.Text ? StatusBarPanelBorderStyle.Sunken : StatusBarPanelBorderStyle.Raised;
            }
        }

        // A state button shows that it is on by standing pressed in.
        public bool Checked
        {
            get { return this.isChecked; }
            set
            {
                this.isChecked = value;
                this.BorderStyle = value ? StatusBarPanelBorderStyle.Sunken : StatusBarPanelBorderStyle.Raised;
            }
        }
    }

    public class UltraStatusBar : StatusBar
    {
        public UltraStatusBar()
        {
            this.Dock = DockStyle.Bottom;
            this.ShowPanels = true;
            this.BackColor = SystemColors.Control;
            this.ForeColor = SystemColors.ControlText;
        }

        public event PanelEventHandler ButtonClick;

        protected override void OnPanelClick(StatusBarPanelClickEventArgs e)
        {
            base.OnPanelClick(e);
            UltraStatusPanel panel = e.StatusBarPanel as UltraStatusPanel;
            if ((panel != null) && (panel.PanelStyle != PanelStyle.Text) && (this.ButtonClick != null))
            {
                this.ButtonClick(this, new PanelEventArgs(panel));
            }
        }
    }
}
