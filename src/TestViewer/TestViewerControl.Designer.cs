using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TestViewer
{
    public class CameraProp
    {
        public float x;
        public float y;
        public float z;
        public float rx;
        public float ry;
        public float rz;
    }
    public class KeyboardControl
    {
        public bool lastPressed;
        public bool pressed;
        public int delay;
        public int strength;
        public KeyboardControl()
        {
            this.pressed = false;
            this.lastPressed = false;
            this.delay = 0;
            this.strength = 0;
        }
    }
    public class PlayerParams
    {
        public VSDSupport.EffectLibrary effectLibrary;
        public string effectName;
        public int duration;
        public double caliber;
        public string colorString;
        public int renderType;
        public string particleLibraryFilename;
        public bool randomRotation;
    }
    public enum RENDER_TYPE
    {
        SOFTWARE = 1,
        DIRECT3D,
        OPENGL
    }
    public class TextDescriptor
    {
        public string stopTooltip;
        public string playTooltip;
        public string pauseTooltip;
        public string snapshotTooltip;
        public string resetCameraTooltip;
        public string smokeTooltip;
        public string coreLightTooltip;
        public TextDescriptor()
        {
            string empty = "";
            this.stopTooltip = empty;
            this.playTooltip = empty;
            this.pauseTooltip = empty;
            this.snapshotTooltip = empty;
            this.resetCameraTooltip = empty;
            this.smokeTooltip = empty;
            this.coreLightTooltip = empty;
        }
    }
    public partial class TestViewerControl : UserControl
    {
        private IContainer components;
        public Infragistics.Win.UltraWinStatusBar.UltraStatusBar ultraStatusBar1;
        private ImageList imageList1;
        private Timer timer1;
        private Infragistics.Win.UltraWinStatusBar.UltraStatusPanel[] panel;
        private unsafe MiveBex_Framework.Hardware.Keyboard* keyboard;
        private unsafe MiveBex_Fireworks.PlayerEngine.ShowPlayer* player;
        private PlayerParams @params;
        private TextDescriptor texts;
        private int mouseToolActive;
        private int oldX;
        private int oldY;
        private bool refreshActive;
        private bool showClock;
        private int hiddenCount;
        private bool rotUpPressed;
        private bool rotDownPressed;
        private bool rotLeftPressed;
        private bool rotRightPressed;
        private KeyboardControl upControl;
        private KeyboardControl downControl;
        private KeyboardControl leftControl;
        private KeyboardControl rightControl;
        private KeyboardControl zoomInControl;
        private KeyboardControl zoomOutControl;

        public unsafe TestViewerControl()
        {
            this.InitializeComponent();
            InitializeVariables();
        }

        private unsafe void InitializeVariables()
        {
            this.player = null;
            this.rotUpPressed = false;
            this.rotDownPressed = false;
            this.rotLeftPressed = false;
            this.rotRightPressed = false;
            this.mouseToolActive = -1;
            this.refreshActive = false;
            this.@params = null;
            this.texts = new TextDescriptor();
            this.hiddenCount = 0;
            this.upControl = new KeyboardControl();
            this.downControl = new KeyboardControl();
            this.leftControl = new KeyboardControl();
            this.rightControl = new KeyboardControl();
            this.zoomInControl = new KeyboardControl();
            this.zoomOutControl = new KeyboardControl();
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.ultraStatusBar1 = new Infragistics.Win.UltraWinStatusBar.UltraStatusBar();
            this.imageList1 = new ImageList(this.components);
            this.timer1 = new Timer(this.components);
            base.SuspendLayout();
            this.ultraStatusBar1.Location = new Point(0, 0x191);
            this.ultraStatusBar1.Name = "ultraStatusBar1";
            this.ultraStatusBar1.Size = new Size(0x200, 0x17);
            this.ultraStatusBar1.TabIndex = 0;
            this.ultraStatusBar1.ButtonClick += new Infragistics.Win.UltraWinStatusBar.PanelEventHandler(this.ultraStatusBar1_ButtonClick);
            this.imageList1.ColorDepth = ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new Size(0x10, 0x10);
            this.imageList1.TransparentColor = Color.Transparent;
            this.timer1.Interval = 40;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.BackColor = Color.Black;
            base.Controls.Add(this.ultraStatusBar1);
            this.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.Name = "TestViewerControl";
            base.Size = new Size(0x200, 0x1a8);
            this.MouseWheel += new MouseEventHandler(this.TestViewerControl_MouseWheel);
            base.Load += new EventHandler(this.TestViewerControl_Load);
            base.MouseDown += new MouseEventHandler(this.TestViewerControl_MouseDown);
            base.MouseMove += new MouseEventHandler(this.TestViewerControl_MouseMove);
            base.Resize += new EventHandler(this.TestViewerControl_Resize);
            base.KeyUp += new KeyEventHandler(this.TestViewerControl_KeyUp);
            base.Paint += new PaintEventHandler(this.TestViewerControl_Paint);
            base.MouseUp += new MouseEventHandler(this.TestViewerControl_MouseUp);
            base.KeyDown += new KeyEventHandler(this.TestViewerControl_KeyDown);
            base.ResumeLayout(false);
        }

        private void TestViewerControl_Load(object sender, EventArgs e)
        {
            this.InitializeStatusBar();
        }

        private unsafe void TestViewerControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.player != null)
            {
                if (e.Button == MouseButtons.Left)
                {
                    this.mouseToolActive = 1;
                    this.oldX = e.X;
                    this.oldY = e.Y;
                }
                else if (e.Button == MouseButtons.Right)
                {
                    this.mouseToolActive = 2;
                    this.oldX = e.X;
                    this.oldY = e.Y;
                }
            }
        }

        private unsafe void TestViewerControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.player != null)
            {
                switch (this.mouseToolActive)
                {
                    case 1:
                        Module1.Rotate(this.player, (e.Y - this.oldY) / 5f, (e.X - this.oldX) / 5f, 0f);
                        break;

                    case 2:
                        Module1.Move(this.player, this.oldX - e.X, e.Y - this.oldY, 0f);
                        break;
                }
            }
            this.oldX = e.X;
            this.oldY = e.Y;
        }

        private void TestViewerControl_MouseUp(object sender, MouseEventArgs e)
        {
            this.mouseToolActive = -1;
        }

        private unsafe void TestViewerControl_MouseWheel(object sender, MouseEventArgs e)
        {
            if (this.player != null)
            {
                Point mousePosition = base.PointToClient(Control.MousePosition);
                if ((((mousePosition.X >= 0) && (mousePosition.Y >= 0)) && (mousePosition.X < this.ClientSize.Width)) && (mousePosition.Y < this.ClientSize.Height))
                {
                    Module1.Move(this.player, 0f, 0f, e.Delta);
                }
            }
        }

        private void TestViewerControl_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void TestViewerControl_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private unsafe void RefreshParticleCount()
        {
            MiveBex_Fireworks.ParticleEngine.ParticleManager* pParticleManager = this.player->pParticleManager;
            int count = Module1.Count(pParticleManager) + Module1.CountSlowParticles(pParticleManager);
            this.ultraStatusBar1.Panels[7].Text = "Particles: " + Convert.ToString(count);
        }

        private void RefreshWindowSize()
        {
            Size clientSize = this.ClientSize;
            this.ultraStatusBar1.Panels[8].Text = "Window Size: " + Convert.ToString(this.ClientSize.Width) + "x" + Convert.ToString((int) (clientSize.Height - this.ultraStatusBar1.Height));
        }

        private unsafe void RefreshCurrentTime()
        {
            int currentTime = this.player->currentTime;
            int totalSeconds = currentTime / 1000;
            int frames = ((currentTime - (totalSeconds * 1000)) * 30) / 1000;
            int seconds = totalSeconds % 60;
            int minutes = (currentTime / 60000) % 60;
            if (!this.showClock)
            {
                frames = 0;
                seconds = 0;
                minutes = 0;
            }
            string framesText;
            if (frames >= 10)
            {
                framesText = Convert.ToString(frames);
            }
            else
            {
                framesText = "0" + Convert.ToString(frames);
            }
            string secondsText;
            if (seconds >= 10)
            {
                secondsText = Convert.ToString(seconds);
            }
            else
            {
                secondsText = "0" + Convert.ToString(seconds);
            }
            string minutesText;
            if (minutes >= 10)
            {
                minutesText = Convert.ToString(minutes);
            }
            else
            {
                minutesText = "0" + Convert.ToString(minutes);
            }
            this.ultraStatusBar1.Panels[9].Text = "Time: " + minutesText + ":" + secondsText + ":" + framesText;
        }

        private void RefreshStatusBar()
        {
            this.RefreshParticleCount();
            this.RefreshWindowSize();
            this.RefreshCurrentTime();
            this.ultraStatusBar1.Refresh();
        }

        private void UpdateKeyboardControl(KeyboardControl keyboardControl, bool shift, bool pressed)
        {
            if (shift)
            {
                if (pressed)
                {
                    if (keyboardControl.lastPressed)
                    {
                        keyboardControl.pressed = false;
                        if (keyboardControl.delay > 0)
                        {
                            keyboardControl.delay--;
                        }
                    }
                    else
                    {
                        keyboardControl.pressed = true;
                        keyboardControl.lastPressed = true;
                        if (keyboardControl.delay > 0)
                        {
                            keyboardControl.strength++;
                        }
                        else
                        {
                            keyboardControl.strength = 1;
                        }
                        keyboardControl.delay = 20;
                    }
                }
                else
                {
                    keyboardControl.pressed = false;
                    keyboardControl.lastPressed = false;
                    if (keyboardControl.delay > 0)
                    {
                        keyboardControl.delay--;
                    }
                }
            }
            else
            {
                keyboardControl.pressed = pressed;
                keyboardControl.strength = 1;
                keyboardControl.delay = 0;
            }
        }

        private unsafe void KeyboardHandler()
        {
            if (this.Focused)
            {
                Module1.KeyboardUpdate(this.keyboard);
                bool shift = Module1.GetKeyStatus(this.keyboard, (int) Keys.ShiftKey);
                this.UpdateKeyboardControl(this.upControl, shift, Module1.GetKeyStatus(this.keyboard, (int) Keys.Up));
                this.UpdateKeyboardControl(this.downControl, shift, Module1.GetKeyStatus(this.keyboard, (int) Keys.Down));
                this.UpdateKeyboardControl(this.leftControl, shift, Module1.GetKeyStatus(this.keyboard, (int) Keys.Left));
                this.UpdateKeyboardControl(this.rightControl, shift, Module1.GetKeyStatus(this.keyboard, (int) Keys.Right));
                this.UpdateKeyboardControl(this.zoomInControl, shift, Module1.GetKeyStatus(this.keyboard, (int) Keys.PageUp));
                this.UpdateKeyboardControl(this.zoomOutControl, shift, Module1.GetKeyStatus(this.keyboard, (int) Keys.PageDown));
                this.rotUpPressed = Module1.GetKeyStatus(this.keyboard, (int) Keys.NumPad5);
                this.rotDownPressed = Module1.GetKeyStatus(this.keyboard, (int) Keys.NumPad2);
                this.rotLeftPressed = Module1.GetKeyStatus(this.keyboard, (int) Keys.NumPad1);
                this.rotRightPressed = Module1.GetKeyStatus(this.keyboard, (int) Keys.NumPad3);
                if (this.upControl.pressed)
                {
                    Module1.Move(this.player, 0f, this.upControl.strength * 10f, 0f);
                }
                if (this.downControl.pressed)
                {
                    Module1.Move(this.player, 0f, this.downControl.strength * -10f, 0f);
                }
                if (this.leftControl.pressed)
                {
                    Module1.Move(this.player, this.leftControl.strength * -10f, 0f, 0f);
                }
                if (this.rightControl.pressed)
                {
                    Module1.Move(this.player, this.rightControl.strength * 10f, 0f, 0f);
                }
                if (this.rotUpPressed)
                {
                    Module1.Rotate(this.player, 10f, 0f, 0f);
                }
                if (this.rotDownPressed)
                {
                    Module1.Rotate(this.player, -10f, 0f, 0f);
                }
                if (this.rotLeftPressed)
                {
                    Module1.Rotate(this.player, 0f, 10f, 0f);
                }
                if (this.rotRightPressed)
                {
                    Module1.Rotate(this.player, 0f, -10f, 0f);
                }
                if (this.zoomInControl.pressed)
                {
                    Module1.Move(this.player, 0f, 0f, this.zoomInControl.strength * 10f);
                }
                if (this.zoomOutControl.pressed)
                {
                    Module1.Move(this.player, 0f, 0f, this.zoomOutControl.strength * -10f);
                }
            }
        }

        public void InitializeText(TextDescriptor text)
        {
            this.texts = new TextDescriptor();
            this.texts.pauseTooltip = string.Copy(text.pauseTooltip);
            this.texts.playTooltip = string.Copy(text.playTooltip);
            this.texts.resetCameraTooltip = string.Copy(text.resetCameraTooltip);
            this.texts.snapshotTooltip = string.Copy(text.snapshotTooltip);
            this.texts.stopTooltip = string.Copy(text.stopTooltip);
            this.texts.coreLightTooltip = string.Copy(text.coreLightTooltip);
            this.texts.smokeTooltip = string.Copy(text.smokeTooltip);
            this.panel[0].ToolTipText = this.texts.stopTooltip;
            this.panel[1].ToolTipText = this.texts.playTooltip;
            this.panel[2].ToolTipText = this.texts.pauseTooltip;
            this.panel[3].ToolTipText = this.texts.snapshotTooltip;
            this.panel[4].ToolTipText = this.texts.resetCameraTooltip;
            this.panel[5].ToolTipText = this.texts.coreLightTooltip;
            this.panel[6].ToolTipText = this.texts.smokeTooltip;
        }

        public unsafe void ExecutePlay()
        {
            MiveBex_Fireworks.PlayerEngine.ShowPlayer* player = this.player;
            if (player != null)
            {
                Module1.Start(player, 0);
                this.showClock = true;
                this.refreshActive = true;
                base.Invalidate();
            }
        }

        public unsafe void ExecuteStop()
        {
            MiveBex_Fireworks.PlayerEngine.ShowPlayer* player = this.player;
            if (player != null)
            {
                Module1.Stop(player);
            }
        }

        public unsafe void ExecutePause()
        {
            MiveBex_Fireworks.PlayerEngine.ShowPlayer* player = this.player;
            if (player != null)
            {
                int status = player->status;
                if (status == 3)
                {
                    Module1.Continue(player);
                }
                else if (status == 1)
                {
                    Module1.Pause(player);
                }
            }
        }

        public unsafe void ExecuteResetCamera()
        {
            MiveBex_Fireworks.PlayerEngine.ShowPlayer* player = this.player;
            if (player != null)
            {
                float screenRatio = Module1.GetScreeenRatio(player);
                float viewHeight = (float) (1000.0 / screenRatio);
                float distance = (float) (viewHeight / (((float) Math.Tan(0.39269909262657166)) * 2.0));
                VSDSupport.Shell shell = this.@params.effectLibrary.ShellLibrary.GetShell(this.@params.effectName);
                if (shell != null)
                {
                    float x;
                    float y = (float) (viewHeight / 1.5 * screenRatio * 1.1f);
                    float z = (float) ((double) -distance * screenRatio * 2.0);
                    if (shell.ShellType == 0)
                    {
                        x = 0f;
                        Module1.SetCamera(this.player, x, y, z, 0f, 0f, 0f);
                    }
                    else
                    {
                        x = 0f * 0.5f;
                        y *= 0.5f;
                        z *= 0.5f;
                        Module1.SetCamera(this.player, x, y, z, 0f, 0f, 0f);
                    }
                }
                else
                {
                    float y = (float) (viewHeight / 1.5 * screenRatio);
                    float x = 0f;
                    Module1.SetCamera(this.player, x, y, (float) ((double) -distance * screenRatio * 2.0), 0f, 0f, 0f);
                }
            }
        }

        public unsafe void SetCamera(CameraProp prop)
        {
            MiveBex_Fireworks.PlayerEngine.ShowPlayer* player = this.player;
            if (player != null)
            {
                Module1.SetCamera(player, prop.x, prop.y, prop.z, prop.rx, prop.ry, prop.rz);
            }
        }

        public unsafe void SetCamera(float x, float y, float z, float rx, float ry, float rz)
        {
            MiveBex_Fireworks.PlayerEngine.ShowPlayer* player = this.player;
            if (player != null)
            {
                Module1.SetCamera(player, x, y, z, rx, ry, rz);
            }
        }

        public unsafe void RedrawAll()
        {
            if ((this.player != null) && this.refreshActive)
            {
                MiveBex_Fireworks.ParticleEngine.ParticleManager* pParticleManager = this.player->pParticleManager;
                int countBefore = Module1.Count(pParticleManager) + Module1.CountSlowParticles(pParticleManager);
                Module1.Erase(this.player, -1);
                this.player->forceRedraw = 1;
                Module1.Loop(this.player);
                int countAfter = Module1.Count(pParticleManager) + Module1.CountSlowParticles(pParticleManager);
                if (this.player->status != 2)
                {
                    if (countBefore != 0)
                    {
                        if (countAfter == 0)
                        {
                            this.showClock = false;
                        }
                    }
                    else if ((countAfter == 0) && !this.showClock)
                    {
                        this.hiddenCount++;
                        if (this.hiddenCount >= 20)
                        {
                            this.hiddenCount = 0;
                            this.showClock = true;
                            Module1.Stop(this.player);
                            Module1.Start(this.player, 0);
                        }
                    }
                }
                else
                {
                    this.showClock = false;
                }
                this.RefreshStatusBar();
            }
        }

        private void TestViewerControl_Paint(object sender, PaintEventArgs e)
        {
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            this.timer1.Enabled = false;
            this.RedrawAll();
            this.KeyboardHandler();
            this.timer1.Enabled = true;
        }

        private void ultraStatusBar1_ButtonClick(object sender, Infragistics.Win.UltraWinStatusBar.PanelEventArgs e)
        {
            if (e.Panel.Key.Equals("stop"))
            {
                this.ExecuteStop();
            }
            if (e.Panel.Key.Equals("play"))
            {
                this.ExecutePlay();
            }
            if (e.Panel.Key.Equals("pause"))
            {
                this.ExecutePause();
            }
            if (e.Panel.Key.Equals("captureSnapshot"))
            {
                this.ExecuteSnapshot();
            }
            if (e.Panel.Key.Equals("resetCamera"))
            {
                this.ExecuteResetCamera();
            }
            if (e.Panel.Key.Equals("smoke"))
            {
                this.ExecuteSmoke();
            }
            if (e.Panel.Key.Equals("coreLight"))
            {
                this.ExecuteCoreLight();
            }
        }
    }
}
