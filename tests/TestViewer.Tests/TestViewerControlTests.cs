/*
 * Drives a TestViewerControl hosted on a shown form and checks both its status-bar readouts and
 * the MiveBex player struct beneath it. Load builds a two-shell library, initialises the player,
 * and pulls the control's private player pointer out with a dynamic method, so asserts can read
 * camera, switches and view size straight from the struct. Input arrives three ways: Frames calls
 * RedrawAll for an exact number of frames, Raise invokes protected On handlers as clicks, drags
 * and the wheel would, and Key posts real key messages and pumps the loop. Expected counts follow
 * the MiveBex Loop: caliber 1.0 gives 100 stars, plus half as many smoke particles while smoke is
 * on.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Forms;
using Infragistics.Win.UltraWinStatusBar;
using MiveBex_Fireworks.PlayerEngine;
using VSDSupport;
using Xunit;

namespace TestViewer.Tests
{
    // Each test hosts the viewer on a form, as a host program does, and reads its status bar; the camera and
    // the switches, which the stand-in engine doesn't draw, are read off the player.
    public unsafe class TestViewerControlTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own form and viewer and
        /// Dispose closes them.
        /// </summary>
        private readonly Form form = new Form();
        private readonly TestViewerControl viewer = new TestViewerControl();

        public TestViewerControlTests()
        {
            this.viewer.Dock = DockStyle.Fill;
            this.form.ClientSize = new Size(640, 480);
            this.form.Controls.Add(this.viewer);
            // Showing the form creates the window handles that PostMessage and PointToScreen need.
            this.form.Show();
        }

        public void Dispose()
        {
            this.form.Dispose();
        }

        /// <summary>
        /// Each call builds a fresh library with Peony of type 0 and Cake of type 1 and uses
        /// caliber 1.0, so a playing frame shows 100 stars; calling it again makes a new player, so
        /// use the pointer it returns.
        /// </summary>
        private ShowPlayer* Load(string effectName, int duration)
        {
            EffectLibrary effectLibrary = new EffectLibrary();
            effectLibrary.ShellLibrary.AddShell(new Shell("Peony", 0));
            effectLibrary.ShellLibrary.AddShell(new Shell("Cake", 1));
            this.viewer.InitializePlayer(new PlayerParams { effectLibrary = effectLibrary, effectName = effectName, duration = duration, caliber = 1.0 });
            // Mono's reflection reads a pointer field wrongly: read it in IL.
            DynamicMethod readPlayer = new DynamicMethod("readPlayer", typeof(IntPtr), new[] { typeof(TestViewerControl) }, typeof(TestViewerControl), true);
            ILGenerator il = readPlayer.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, typeof(TestViewerControl).GetField("player", BindingFlags.Instance | BindingFlags.NonPublic));
            il.Emit(OpCodes.Ret);
            // The dynamic method is owned by TestViewerControl and skips visibility checks, which
            // lets it load the private field; the pointer comes back as an IntPtr and is cast.
            return (ShowPlayer*) (IntPtr) readPlayer.Invoke(null, new object[] { this.viewer });
        }

        /// <summary>
        /// Panel 7 is the particle count, 8 the window size and 9 the time, as the key list in the
        /// first test fixes.
        /// </summary>
        private string Readout(int index)
        {
            return this.viewer.ultraStatusBar1.Panels[index].Text;
        }

        /// <summary>
        /// Calls RedrawAll directly, so the count of frames is exact rather than whatever the timer
        /// manages during a Pump.
        /// </summary>
        private void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                this.viewer.RedrawAll();
            }
        }

        // Raises what a click, a drag or the wheel raises.
        private static void Raise(Control control, string method, EventArgs e)
        {
            // NonPublic finds the protected On handlers; calling them skips the window system, and
            // for the status bar it is the overridden OnPanelClick that turns a click on a button
            // panel into ButtonClick.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        private void Mouse(MouseButtons button, int x, int y, int delta, params string[] methods)
        {
            foreach (string method in methods)
            {
                Raise(this.viewer, method, new MouseEventArgs(button, 1, x, y, delta));
            }
        }

        private void ClickButton(string key)
        {
            // Single throws unless exactly one panel carries the key.
            StatusBarPanel panel = this.viewer.ultraStatusBar1.Panels.Cast<UltraStatusPanel>().Single(p => p.Key == key);
            Raise(this.viewer.ultraStatusBar1, "OnPanelClick", new StatusBarPanelClickEventArgs(panel, MouseButtons.Left, 1, 0, 0));
        }

        private static void Pump(int milliseconds)
        {
            // DoEvents every 5 ms keeps the message loop running, so posted key messages and timer
            // ticks are handled while the test waits.
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        // Posts a key message as the window system does, then lets the timer run a few frames.
        private void Key(int message, int code)
        {
            // XplatUI is internal to Mono's WinForms; its four-argument PostMessage takes handle,
            // message, wParam and lParam, and the message parameter is an enum, hence
            // Enum.ToObject.
            MethodInfo postMessage = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI")
                .GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).First(m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
            // The code also sits in bits 16 to 23 of lParam, where the MiveBex key filter reads
            // the scan code, so key up finds the key that went down.
            postMessage.Invoke(null, new object[] { this.viewer.Handle, Enum.ToObject(postMessage.GetParameters()[1].ParameterType, message), (IntPtr) code, (IntPtr) (code << 16) });
            Pump(150);
        }

        private void Press(int code)
        {
            // 0x100 is WM_KEYDOWN and 0x101 WM_KEYUP.
            this.Key(0x100, code);
            this.Key(0x101, code);
        }

        private static float[] Rounded(params float[] values)
        {
            // Camera positions are compared to one decimal place.
            return values.Select(v => (float) Math.Round(v, 1)).ToArray();
        }

        [Fact]
        public void OpenShowsTheButtonsAndReadoutsWithTheirTooltips()
        {
            // The panels exist from construction, before any text or player is set.
            UltraStatusPanel[] panels = this.viewer.ultraStatusBar1.Panels.Cast<UltraStatusPanel>().ToArray();
            Assert.Equal(new[] { "stop Button", "play Button", "pause Button", "captureSnapshot Button", "resetCamera Button", "coreLight StateButton", "smoke StateButton", "particles Text", "windowSize Text", "time Text" },
                panels.Select(p => p.Key + " " + p.PanelStyle));
            // Each tooltip is set to its own panel's key, so the check below proves every button
            // got its own text; Take(7) skips the three readouts.
            this.viewer.InitializeText(new TextDescriptor { stopTooltip = "stop", playTooltip = "play", pauseTooltip = "pause", snapshotTooltip = "captureSnapshot",
                resetCameraTooltip = "resetCamera", coreLightTooltip = "coreLight", smokeTooltip = "smoke" });
            Assert.All(panels.Take(7), p => Assert.Equal(p.Key, p.ToolTipText));
        }

        [Fact]
        public void LoadingAnEffectRunsTheTimerAndResetCameraFramesTheShell()
        {
            ShowPlayer* player = this.Load("Peony", 4000);
            this.viewer.ExecutePlay();
            Pump(300);
            // Pump lets the real timer run, so the clock must leave zero without any Frames call.
            Assert.NotEqual("Time: 00:00:00", this.Readout(9));
            this.ClickButton("resetCamera");
            Assert.Equal(new[] { 0f, 733.3f, -2414.2f }, Rounded(player->x, player->y, player->z));
        }

        [Fact]
        public void PlayPauseAndStopDriveTheClockAndTheParticleCount()
        {
            // Play and a redraw before any effect is loaded must pass without a player.
            this.ClickButton("play");
            this.viewer.RedrawAll();
            this.Load("Peony", 4000);
            this.ClickButton("play");
            // 32 frames at 40 ms each take the MiveBex show time to 1280 ms; 150 particles are 100
            // stars and 50 smoke.
            this.Frames(32);
            Assert.Equal("Time: 00:01:08", this.Readout(9));
            Assert.Equal("Particles: 150", this.Readout(7));
            // The MiveBex Loop advances time only while the status is 1, so five paused frames
            // leave the clock where it was.
            this.ClickButton("pause");
            this.Frames(5);
            Assert.Equal("Time: 00:01:08", this.Readout(9));
            // A second pause resumes, and one 40 ms frame moves the readout on by one.
            this.viewer.ExecutePause();
            this.Frames(1);
            Assert.Equal("Time: 00:01:09", this.Readout(9));
            // Stop zeroes the time and the particle counts in the player.
            this.ClickButton("stop");
            this.Frames(1);
            Assert.Equal(new[] { "Time: 00:00:00", "Particles: 0" }, new[] { this.Readout(9), this.Readout(7) });
        }

        [Fact]
        public void WhenTheParticlesAreGoneTheClockHidesAndTheEffectStartsAgainTwentyFramesLater()
        {
            // With a 200 ms effect, four frames reach 160 ms, still under the duration; the fifth
            // reaches 200 and Loop gives no stars. The test then expects clock and count at zero
            // after 24 frames and running again after 26.
            this.Load("Peony", 200);
            this.viewer.ExecutePlay();
            this.Frames(4);
            Assert.Equal("Time: 00:00:04", this.Readout(9));
            this.Frames(20);
            Assert.Equal(new[] { "Time: 00:00:00", "Particles: 0" }, new[] { this.Readout(9), this.Readout(7) });
            this.Frames(2);
            Assert.Equal(new[] { "Time: 00:00:01", "Particles: 150" }, new[] { this.Readout(9), this.Readout(7) });
        }

        [Fact]
        public void TheCameraFollowsResetSetCameraTheMouseAndTheWheel()
        {
            ShowPlayer* player = this.Load("Cake", 4000);
            this.viewer.ExecuteResetCamera();
            Assert.Equal(new[] { 366.7f, -1207.1f }, Rounded(player->y, player->z));
            // A name missing from the library still loads and gets a framing of its own.
            player = this.Load("Unknown", 4000);
            this.viewer.ExecuteResetCamera();
            Assert.Equal(new[] { 666.7f, -2414.2f }, Rounded(player->y, player->z));

            this.viewer.SetCamera(new CameraProp { x = 1, y = 2, z = 3, rx = 4, ry = 5, rz = 6 });
            Assert.Equal(new[] { 1f, 2f, 3f, 4f, 5f, 6f }, new[] { player->x, player->y, player->z, player->rx, player->ry, player->rz });
            // Mouse deltas below are checked from a zeroed camera.
            this.viewer.SetCamera(0, 0, 0, 0, 0, 0);
            // A left drag of 10 by 20 and a right drag of 5 by 10 must end as x -5, y 10, rx 4, ry
            // 2; the buttonless move must change nothing.
            this.Mouse(MouseButtons.Left, 10, 10, 0, "OnMouseDown");
            this.Mouse(MouseButtons.Left, 20, 30, 0, "OnMouseMove", "OnMouseUp");
            this.Mouse(MouseButtons.Right, 20, 30, 0, "OnMouseDown");
            this.Mouse(MouseButtons.Right, 25, 40, 0, "OnMouseMove", "OnMouseUp");
            this.Mouse(MouseButtons.None, 90, 90, 0, "OnMouseMove");
            // The cursor is placed where each wheel event claims to be; the wheel inside the view
            // adds its 120 to z, and the one left of the view adds nothing.
            Cursor.Position = this.viewer.PointToScreen(new Point(100, 100));
            this.Mouse(MouseButtons.None, 100, 100, 120, "OnMouseWheel");
            Cursor.Position = this.viewer.PointToScreen(new Point(-10, 100));
            this.Mouse(MouseButtons.None, -10, 100, 120, "OnMouseWheel");
            Assert.Equal(new[] { -5f, 10f, 120f, 4f, 2f, 0f }, new[] { player->x, player->y, player->z, player->rx, player->ry, player->rz });
        }

        [Fact]
        public void KeysMoveTheCameraWhileTheViewerHasTheFocusAndShiftStepsIt()
        {
            ShowPlayer* player = this.Load("Peony", 4000);
            // Keys move the camera only while the viewer has focus, and pumping lets the focus
            // change land.
            this.viewer.Focus();
            Pump(100);
            // Up, Down, Right, Left, Page Up and Down, then the keypad's 5, 2, 1 and 3: each first one adds, each second one takes away.
            int[] codes = new[] { 0x26, 0x28, 0x27, 0x25, 0x21, 0x22, 0x65, 0x62, 0x61, 0x63 };
            // The player lives in memory from AllocHGlobal, which the garbage collector does not
            // move, so these field addresses stay valid.
            float*[] moved = new[] { &player->y, &player->y, &player->x, &player->x, &player->z, &player->z, &player->rx, &player->rx, &player->ry, &player->ry };
            for (int i = 0; i < codes.Length; i++)
            {
                float before = *moved[i];
                this.Press(codes[i]);
                Assert.True(i % 2 == 0 ? *moved[i] > before : *moved[i] < before, "key " + codes[i]);
            }

            this.viewer.SetCamera(0, 0, 0, 0, 0, 0);
            // Shift stays down over both presses, which must take z to 10 and then 30.
            this.Key(0x100, 0x10);
            this.Press(0x21);
            Assert.Equal(10f, player->z);
            this.Press(0x21);
            Assert.Equal(30f, player->z);
            this.Key(0x101, 0x10);

            // Once another control holds the focus, Page Up must leave z alone.
            TextBox other = new TextBox();
            this.form.Controls.Add(other);
            other.Focus();
            Pump(100);
            this.Press(0x21);
            Assert.Equal(30f, player->z);
        }

        [Fact]
        public void SnapshotPutsThePictureOnTheClipboard()
        {
            // Putting text there first means an image can only have come from the snapshot.
            Clipboard.SetText("none");
            this.ClickButton("captureSnapshot");
            Assert.True(Clipboard.ContainsImage());
        }

        [Fact]
        public void SmokeAndCoreLightSwitchOnThePlayerAndTheirButtons()
        {
            ShowPlayer* player = this.Load("Peony", 4000);
            UltraStatusPanel smoke = (UltraStatusPanel) this.viewer.ultraStatusBar1.Panels[6];
            UltraStatusPanel coreLight = (UltraStatusPanel) this.viewer.ultraStatusBar1.Panels[5];
            this.viewer.ExecutePlay();
            // The first clicks turn both switches off, so they are expected to start on; with
            // smoke off only the 100 stars are counted.
            this.ClickButton("smoke");
            this.ClickButton("coreLight");
            this.Frames(1);
            Assert.Equal(new[] { false, false, false, false }, new[] { player->smoke, smoke.Checked, player->coreLight, coreLight.Checked });
            Assert.Equal("Particles: 100", this.Readout(7));
            this.ClickButton("smoke");
            this.ClickButton("coreLight");
            this.Frames(1);
            Assert.Equal(new[] { true, true, true, true }, new[] { player->smoke, smoke.Checked, player->coreLight, coreLight.Checked });
            Assert.Equal("Particles: 150", this.Readout(7));
        }

        [Fact]
        public void ResizingGivesThePlayerAndTheReadoutTheNewViewSize()
        {
            ShowPlayer* player = this.Load("Peony", 4000);
            // The status bar sits inside the viewer, so the player's height is the client height
            // less the bar's.
            this.form.ClientSize = new Size(700, 500);
            int height = 500 - this.viewer.ultraStatusBar1.Height;
            Assert.Equal(new[] { 700, height }, new[] { player->width, player->height });
            Assert.Equal("Window Size: 700x" + height, this.Readout(8));
        }
    }
}
