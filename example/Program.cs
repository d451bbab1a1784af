// The host's part: a form with the viewer, an effect library, the texts and the effect to preview.
using System;
using System.Drawing;
using System.Windows.Forms;
using TestViewer;
using VSDSupport;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// WinForms and the Clipboard need a single-threaded apartment, and the snapshot button
        /// copies the view to the clipboard.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The effect name set below must match a shell name added to this library.
            EffectLibrary effectLibrary = new EffectLibrary();
            effectLibrary.ShellLibrary.AddShell(new Shell("Red Peony", 0));
            effectLibrary.ShellLibrary.AddShell(new Shell("Gold Comet Cake", 1));

            Form form = new Form();
            form.Text = "TestViewer";
            form.ClientSize = new Size(800, 600);
            TestViewerControl viewer = new TestViewerControl();
            viewer.Dock = DockStyle.Fill;
            form.Controls.Add(viewer);
            // Texts and player are set up on Load, once the form and viewer exist, as the tests do
            // only after Show.
            form.Load += delegate
            {
                TextDescriptor texts = new TextDescriptor();
                texts.stopTooltip = "Stop the effect";
                texts.playTooltip = "Play the effect";
                texts.pauseTooltip = "Pause or go on";
                texts.snapshotTooltip = "Copy the view to the clipboard";
                texts.resetCameraTooltip = "Reset the camera";
                texts.coreLightTooltip = "Core light on or off";
                texts.smokeTooltip = "Smoke on or off";
                viewer.InitializeText(texts);

                PlayerParams playerParams = new PlayerParams();
                playerParams.effectLibrary = effectLibrary;
                playerParams.effectName = "Red Peony";
                // The duration is in milliseconds of show time, so this effect lasts four seconds.
                playerParams.duration = 4000;
                playerParams.caliber = 3.0;
                playerParams.colorString = "red";
                // The render type goes across as the enum's integer value.
                playerParams.renderType = (int) RENDER_TYPE.OPENGL;
                playerParams.particleLibraryFilename = "particles.lib";
                playerParams.randomRotation = true;
                viewer.InitializePlayer(playerParams);
            };
            // Run shows the form and keeps its message loop going until the form closes.
            Application.Run(form);
        }
    }
}
