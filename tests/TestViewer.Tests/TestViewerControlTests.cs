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
    public unsafe class TestViewerControlTests
    {
        private static TestViewerControl Show(Form form)
        {
            TestViewerControl viewer = new TestViewerControl();
            viewer.Dock = DockStyle.Fill;
            form.ClientSize = new Size(640, 480);
            form.Controls.Add(viewer);
            form.Show();
            return viewer;
        }

        private static ShowPlayer* Load(TestViewerControl viewer, string effectName, int duration)
        {
            EffectLibrary effectLibrary = new EffectLibrary();
            effectLibrary.ShellLibrary.AddShell(new Shell("Peony", 0));
            effectLibrary.ShellLibrary.AddShell(new Shell("Cake", 1));
            PlayerParams playerParams = new PlayerParams();
            playerParams.effectLibrary = effectLibrary;
            playerParams.effectName = effectName;
            playerParams.duration = duration;
            playerParams.caliber = 1.0;
            viewer.InitializePlayer(playerParams);
            // Mono's reflection reads a pointer field wrongly: read it in IL.
            DynamicMethod readPlayer = new DynamicMethod("readPlayer", typeof(IntPtr), new[] { typeof(TestViewerControl) }, typeof(TestViewerControl), true);
            ILGenerator il = readPlayer.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, typeof(TestViewerControl).GetField("player", BindingFlags.Instance | BindingFlags.NonPublic));
            il.Emit(OpCodes.Ret);
            return (ShowPlayer*) (IntPtr) readPlayer.Invoke(null, new object[] { viewer });
        }

        private static string Readout(TestViewerControl viewer, int index)
        {
            return viewer.ultraStatusBar1.Panels[index].Text;
        }

        private static void Frames(TestViewerControl viewer, int count)
        {
            for (int i = 0; i < count; i++)
            {
                viewer.RedrawAll();
            }
        }

        // Raises what a click, a drag or the wheel raises.
        private static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        private static void ClickButton(TestViewerControl viewer, string key)
        {
            StatusBarPanel panel = viewer.ultraStatusBar1.Panels.Cast<UltraStatusPanel>().Single(p => p.Key == key);
            Raise(viewer.ultraStatusBar1, "OnPanelClick", new StatusBarPanelClickEventArgs(panel, MouseButtons.Left, 1, 0, 0));
        }

        private static void Pump(int milliseconds)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        // Posts a key message as the window system does, then lets the timer run a few frames.
        private static void Key(Control control, int message, int code)
        {
            MethodInfo postMessage = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI")
                .GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).First(m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
            postMessage.Invoke(null, new object[] { control.Handle, Enum.ToObject(postMessage.GetParameters()[1].ParameterType, message), (IntPtr) code, (IntPtr) (code << 16) });
            Pump(150);
        }

        private static void Press(Control control, int code)
        {
            Key(control, 0x100, code);
            Key(control, 0x101, code);
        }

        [Fact]
        public void OpenShowsTheButtonsAndReadoutsWithTheirTooltips()
        {
            using (Form form = new Form())
            {
                TestViewerControl viewer = Show(form);
                UltraStatusPanel[] panels = viewer.ultraStatusBar1.Panels.Cast<UltraStatusPanel>().ToArray();
                Assert.Equal(new[] { "stop Button", "play Button", "pause Button", "captureSnapshot Button", "resetCamera Button", "coreLight StateButton", "smoke StateButton", "particles Text", "windowSize Text", "time Text" },
                    panels.Select(p => p.Key + " " + p.PanelStyle));
                TextDescriptor texts = new TextDescriptor();
                texts.stopTooltip = "stop";
                texts.playTooltip = "play";
                texts.pauseTooltip = "pause";
                texts.snapshotTooltip = "captureSnapshot";
                texts.resetCameraTooltip = "resetCamera";
                texts.coreLightTooltip = "coreLight";
                texts.smokeTooltip = "smoke";
                viewer.InitializeText(texts);
                Assert.All(panels.Take(7), p => Assert.Equal(p.Key, p.ToolTipText));
            }
        }

        [Fact]
        public void LoadingAnEffectRunsTheTimerAndResetCameraFramesTheShell()
        {
            using (Form form = new Form())
            {
                TestViewerControl viewer = Show(form);
                ShowPlayer* player = Load(viewer, "Peony", 4000);
                viewer.ExecutePlay();
                Pump(300);
                Assert.NotEqual("Time: 00:00:00", Readout(viewer, 9));
                ClickButton(viewer, "resetCamera");
                Assert.Equal(new[] { 0f, 733.3f, -2414.2f }, new[] { player->x, player->y, player->z }.Select(v => (float) Math.Round(v, 1)));
            }
        }

        [Fact]
        public void PlayPauseAndStopDriveTheClockAndTheParticleCount()
        {
            using (Form form = new Form())
            {
                TestViewerControl viewer = Show(form);
                ClickButton(viewer, "play");
                viewer.RedrawAll();
                Load(viewer, "Peony", 4000);
                ClickButton(viewer, "play");
                Frames(viewer, 32);
                Assert.Equal("Time: 00:01:08", Readout(viewer, 9));
                Assert.Equal("Particles: 150", Readout(viewer, 7));
                ClickButton(viewer, "pause");
                Frames(viewer, 5);
                Assert.Equal("Time: 00:01:08", Readout(viewer, 9));
                viewer.ExecutePause();
                Frames(viewer, 1);
                Assert.Equal("Time: 00:01:09", Readout(viewer, 9));
                ClickButton(viewer, "stop");
                Frames(viewer, 1);
                Assert.Equal("Time: 00:00:00", Readout(viewer, 9));
                Assert.Equal("Particles: 0", Readout(viewer, 7));
            }
        }

        [Fact]
        public void WhenTheParticlesAreGoneTheClockHidesAndTheEffectStartsAgainTwentyFramesLater()
        {
            using (Form form = new Form())
            {
                TestViewerControl viewer = Show(form);
                Load(viewer, "Peony", 200);
                viewer.ExecutePlay();
                Frames(viewer, 4);
                Assert.Equal("Time: 00:00:04", Readout(viewer, 9));
                Frames(viewer, 20);
                Assert.Equal("Time: 00:00:00", Readout(viewer, 9));
                Assert.Equal("Particles: 0", Readout(viewer, 7));
                Frames(viewer, 2);
                Assert.Equal("Time: 00:00:01", Readout(viewer, 9));
                Assert.Equal("Particles: 150", Readout(viewer, 7));
            }
        }

        [Fact]
        public void TheCameraFollowsResetSetCameraTheMouseAndTheWheel()
        {
            using (Form form = new Form())
            {
                TestViewerControl viewer = Show(form);
                ShowPlayer* player = Load(viewer, "Cake", 4000);
                viewer.ExecuteResetCamera();
                Assert.Equal(new[] { 366.7f, -1207.1f }, new[] { player->y, player->z }.Select(v => (float) Math.Round(v, 1)));
                player = Load(viewer, "Unknown", 4000);
                viewer.ExecuteResetCamera();
                Assert.Equal(new[] { 666.7f, -2414.2f }, new[] { player->y, player->z }.Select(v => (float) Math.Round(v, 1)));

                viewer.SetCamera(new CameraProp { x = 1, y = 2, z = 3, rx = 4, ry = 5, rz = 6 });
                Assert.Equal(new[] { 1f, 2f, 3f, 4f, 5f, 6f }, new[] { player->x, player->y, player->z, player->rx, player->ry, player->rz });
                viewer.SetCamera(0, 0, 0, 0, 0, 0);
                Raise(viewer, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                Raise(viewer, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 20, 30, 0));
                Raise(viewer, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 20, 30, 0));
                Raise(viewer, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 20, 30, 0));
                Raise(viewer, "OnMouseMove", new MouseEventArgs(MouseButtons.Right, 0, 25, 40, 0));
                Raise(viewer, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 25, 40, 0));
                Raise(viewer, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 90, 90, 0));
                Cursor.Position = viewer.PointToScreen(new Point(100, 100));
                Raise(viewer, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 100, 100, 120));
                Cursor.Position = viewer.PointToScreen(new Point(-10, 100));
                Raise(viewer, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, -10, 100, 120));
                Assert.Equal(new[] { -5f, 10f, 120f, 4f, 2f, 0f }, new[] { player->x, player->y, player->z, player->rx, player->ry, player->rz });
            }
        }

        [Fact]
        public void KeysMoveTheCameraWhileTheViewerHasTheFocusAndShiftStepsIt()
        {
            using (Form form = new Form())
            {
                TestViewerControl viewer = Show(form);
                ShowPlayer* player = Load(viewer, "Peony", 4000);
                viewer.Focus();
                Pump(100);
                int[] codes = new[] { 0x26, 0x28, 0x27, 0x25, 0x21, 0x22, 0x65, 0x62, 0x61, 0x63 };
                float*[] moved = new[] { &player->y, &player->y, &player->x, &player->x, &player->z, &player->z, &player->rx, &player->rx, &player->ry, &player->ry };
                for (int i = 0; i < codes.Length; i++)
                {
                    float before = *moved[i];
                    Press(viewer, codes[i]);
                    Assert.True(i % 2 == 0 ? *moved[i] > before : *moved[i] < before, "key " + codes[i]);
                }

                viewer.SetCamera(0, 0, 0, 0, 0, 0);
                Key(viewer, 0x100, 0x10);
                Press(viewer, 0x21);
                Assert.Equal(10f, player->z);
                Press(viewer, 0x21);
                Assert.Equal(30f, player->z);
                Key(viewer, 0x101, 0x10);

                TextBox other = new TextBox();
                form.Controls.Add(other);
                other.Focus();
                Pump(100);
                Press(viewer, 0x21);
                Assert.Equal(30f, player->z);
            }
        }

        [Fact]
        public void SnapshotPutsThePictureOnTheClipboard()
        {
            using (Form form = new Form())
            {
                TestViewerControl viewer = Show(form);
                Clipboard.SetText("none");
                ClickButton(viewer, "captureSnapshot");
                Assert.True(Clipboard.ContainsImage());
            }
        }

        [Fact]
        public void SmokeAndCoreLightSwitchOnThePlayerAndTheirButtons()
        {
            using (Form form = new Form())
            {
                TestViewerControl viewer = Show(form);
                ShowPlayer* player = Load(viewer, "Peony", 4000);
                UltraStatusPanel smoke = (UltraStatusPanel) viewer.ultraStatusBar1.Panels[6];
                UltraStatusPanel coreLight = (UltraStatusPanel) viewer.ultraStatusBar1.Panels[5];
                viewer.ExecutePlay();
                ClickButton(viewer, "smoke");
                ClickButton(viewer, "coreLight");
                Frames(viewer, 1);
                Assert.Equal(new[] { false, false, false, false }, new[] { player->smoke, smoke.Checked, player->coreLight, coreLight.Checked });
                Assert.Equal("Particles: 100", Readout(viewer, 7));
                ClickButton(viewer, "smoke");
                ClickButton(viewer, "coreLight");
                Frames(viewer, 1);
                Assert.Equal(new[] { true, true, true, true }, new[] { player->smoke, smoke.Checked, player->coreLight, coreLight.Checked });
                Assert.Equal("Particles: 150", Readout(viewer, 7));
            }
        }

        [Fact]
        public void ResizingGivesThePlayerAndTheReadoutTheNewViewSize()
        {
            using (Form form = new Form())
            {
                TestViewerControl viewer = Show(form);
                ShowPlayer* player = Load(viewer, "Peony", 4000);
                form.ClientSize = new Size(700, 500);
                int height = 500 - viewer.ultraStatusBar1.Height;
                Assert.Equal(new[] { 700, height }, new[] { player->width, player->height });
                Assert.Equal("Window Size: 700x" + height, Readout(viewer, 8));
            }
        }
    }
}
