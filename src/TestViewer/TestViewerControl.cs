/*
 * Sets up the status bar and the native show player that draws into this control, and keeps the
 * two in step. Load builds the ten status panels, and their order fixes the indices other methods
 * use: 5 and 6 are the core-light and smoke toggles, 7 to 9 the particle, size and time readouts.
 * InitializePlayer then creates the player and keyboard and starts the timer, so the panels must
 * exist first. The toggle buttons, resizes and Dispose pass their changes straight to the player
 * through Module1; each skips the player while none exists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinStatusBar;

namespace TestViewer
{
    public partial class TestViewerControl : UserControl
    {
        private void InitializeStatusBar()
        {
            string[] keys = new string[] { "stop", "play", "pause", "captureSnapshot", "resetCamera", "coreLight", "smoke", "particles", "windowSize", "time" };
            string[] captions = new string[] { "Stop", "Play", "Pause", "Snapshot", "Reset camera", "Core light", "Smoke", "Particles: 0", "", "Time: 00:00:00" };
            this.panel = new UltraStatusPanel[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                UltraStatusPanel statusPanel = new UltraStatusPanel();
                statusPanel.Key = keys[i];
                statusPanel.Text = captions[i];
                statusPanel.AutoSize = StatusBarPanelAutoSize.Contents;
                // Indices 0 to 4 become push buttons, 5 and 6 become state buttons that start
                // checked so core light and smoke begin on, and 7 to 9 are plain text; for
                // example, i = 6 gives StateButton.
                statusPanel.PanelStyle = i < 5 ? PanelStyle.Button : (i < 7 ? PanelStyle.StateButton : PanelStyle.Text);
                if (statusPanel.PanelStyle == PanelStyle.StateButton)
                {
                    statusPanel.Checked = true;
                }
                this.panel[i] = statusPanel;
            }
            this.ultraStatusBar1.Panels.AddRange(this.panel);
            // Fills panel 8 now, since its caption starts empty and Resize refreshes it only once
            // a player exists.
            this.RefreshWindowSize();
        }

        public unsafe void InitializePlayer(PlayerParams playerParams)
        {
            // A second call replaces the player and frees the old one first, while the keyboard is
            // created only once and kept across calls.
            if (this.player != null)
            {
                Module1.DeletePlayer(this.player);
            }
            if (this.keyboard == null)
            {
                this.keyboard = Module1.CreateKeyboard();
            }
            this.@params = playerParams;
            this.player = Module1.CreatePlayer(this.Handle, this.ViewSize.Width, this.ViewSize.Height,
                playerParams.renderType, playerParams.particleLibraryFilename, playerParams.effectName, playerParams.duration,
                playerParams.caliber, playerParams.colorString, playerParams.randomRotation);
            // The new player takes the current toggle states, so a replaced player keeps the
            // user's smoke and core-light choices.
            Module1.SetCoreLight(this.player, this.panel[5].Checked);
            Module1.SetSmoke(this.player, this.panel[6].Checked);
            this.timer1.Enabled = true;
        }

        // The view is the client area above the status bar.
        private Size ViewSize
        {
            get { return new Size(this.ClientSize.Width, this.ClientSize.Height - this.ultraStatusBar1.Height); }
        }

        private unsafe void TestViewerControl_Resize(object sender, EventArgs e)
        {
            if (this.player != null)
            {
                Module1.SetViewSize(this.player, this.ViewSize.Width, this.ViewSize.Height);
                this.RefreshWindowSize();
            }
        }

        public void ExecuteSnapshot()
        {
            Bitmap bitmap = new Bitmap(this.ViewSize.Width, this.ViewSize.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // Copies from the screen at the control's top-left, so the image is what is shown
                // there, with the status bar left out.
                graphics.CopyFromScreen(this.PointToScreen(Point.Empty), Point.Empty, this.ViewSize);
            }
            // The clipboard keeps the bitmap: Mono hands it on only when another program asks for it.
            Clipboard.SetImage(bitmap);
        }

        public unsafe void ExecuteSmoke()
        {
            if (this.player != null)
            {
                // Flips the panel state first and then sends that same value, so the button and
                // the player stay in step.
                this.panel[6].Checked = !this.panel[6].Checked;
                Module1.SetSmoke(this.player, this.panel[6].Checked);
            }
        }

        public unsafe void ExecuteCoreLight()
        {
            if (this.player != null)
            {
                this.panel[5].Checked = !this.panel[5].Checked;
                Module1.SetCoreLight(this.player, this.panel[5].Checked);
            }
        }

        protected override unsafe void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // The native player and keyboard are freed whether or not disposing is true, and the
            // fields are cleared so a repeated Dispose frees nothing twice.
            if (this.player != null)
            {
                Module1.DeletePlayer(this.player);
                this.player = null;
            }
            if (this.keyboard != null)
            {
                Module1.DeleteKeyboard(this.keyboard);
                this.keyboard = null;
            }
            base.Dispose(disposing);
        }
    }
}
