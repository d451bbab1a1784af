// Stand-in for the MiveBex engine, the native fireworks player, renderer and keyboard device that the
// original mixed C++/CLI assembly linked in. It draws nothing: it keeps the player's state (status,
// show time, camera, view, particle counts) and the keys held down, so that TestViewer's own logic runs.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MiveBex_Fireworks.ParticleEngine;
using MiveBex_Fireworks.PlayerEngine;
using MiveBex_Framework.Hardware;

namespace MiveBex_Fireworks.ParticleEngine
{
    public struct ParticleManager
    {
        public int count;
        public int slowCount;
    }
}

namespace MiveBex_Fireworks.PlayerEngine
{
    // status: 1 playing, 2 stopped, 3 paused; times in milliseconds.
    public unsafe struct ShowPlayer
    {
        public int status;
        public int currentTime;
        public int forceRedraw;
        public ParticleManager* pParticleManager;
        public ParticleManager particleManager;
        public int width;
        public int height;
        public int duration;
        public double caliber;
        public bool smoke;
        public bool coreLight;
        public float x;
        public float y;
        public float z;
        public float rx;
        public float ry;
        public float rz;
    }
}

namespace MiveBex_Framework.Hardware
{
    // Windows virtual-key codes: true while that key is down.
    public unsafe struct Keyboard
    {
        public fixed bool keys[256];
    }
}

public static unsafe class Module1
{
    private const int FrameTime = 40;
    private static readonly bool[] keysDown = new bool[256];
    private static readonly int[] keyOfScanCode = new int[256];
    private static KeyFilter keyFilter;

    // The window, render type, particle library, name, colour and rotation are the renderer's, which this stand-in is not.
    public static ShowPlayer* CreatePlayer(IntPtr window, int width, int height, int renderType, string particleLibraryFilename,
        string effectName, int duration, double caliber, string colorString, bool randomRotation)
    {
        ShowPlayer* player = (ShowPlayer*) Marshal.AllocHGlobal(sizeof(ShowPlayer));
        *player = new ShowPlayer();
        player->pParticleManager = &player->particleManager;
        player->status = 2;
        player->width = width;
        player->height = height;
        player->duration = duration;
        player->caliber = caliber;
        return player;
    }

    public static void DeletePlayer(ShowPlayer* player)
    {
        Marshal.FreeHGlobal((IntPtr) player);
    }

    public static void SetViewSize(ShowPlayer* player, int width, int height)
    {
        player->width = width;
        player->height = height;
    }

    public static float GetScreeenRatio(ShowPlayer* player)
    {
        return (float) player->width / player->height;
    }

    public static void Start(ShowPlayer* player, int time)
    {
        player->status = 1;
        player->currentTime = time;
    }

    public static void Stop(ShowPlayer* player)
    {
        player->status = 2;
        player->currentTime = 0;
        player->particleManager = new ParticleManager();
    }

    public static void Pause(ShowPlayer* player)
    {
        player->status = 3;
    }

    public static void Continue(ShowPlayer* player)
    {
        player->status = 1;
    }

    // Clears the view before a frame: there is no picture here to clear.
    public static void Erase(ShowPlayer* player, int color)
    {
    }

    // One frame: the show moves on while playing; the stars live until the effect's duration ends, smoke beside them while it is on.
    public static void Loop(ShowPlayer* player)
    {
        if (player->status == 1)
        {
            player->currentTime += FrameTime;
        }
        player->forceRedraw = 0;
        int stars = (player->status != 2) && (player->currentTime < player->duration) ? (int) (player->caliber * 100.0) : 0;
        player->particleManager.count = stars;
        player->particleManager.slowCount = player->smoke ? stars / 2 : 0;
    }

    public static int Count(ParticleManager* particleManager)
    {
        return particleManager->count;
    }

    public static int CountSlowParticles(ParticleManager* particleManager)
    {
        return particleManager->slowCount;
    }

    public static void SetSmoke(ShowPlayer* player, bool on)
    {
        player->smoke = on;
    }

    public static void SetCoreLight(ShowPlayer* player, bool on)
    {
        player->coreLight = on;
    }

    public static void SetCamera(ShowPlayer* player, float x, float y, float z, float rx, float ry, float rz)
    {
        player->x = x;
        player->y = y;
        player->z = z;
        player->rx = rx;
        player->ry = ry;
        player->rz = rz;
    }

    public static void Move(ShowPlayer* player, float x, float y, float z)
    {
        player->x += x;
        player->y += y;
        player->z += z;
    }

    public static void Rotate(ShowPlayer* player, float rx, float ry, float rz)
    {
        player->rx += rx;
        player->ry += ry;
        player->rz += rz;
    }

    public static Keyboard* CreateKeyboard()
    {
        if (keyFilter == null)
        {
            keyFilter = new KeyFilter();
            Application.AddMessageFilter(keyFilter);
        }
        Keyboard* keyboard = (Keyboard*) Marshal.AllocHGlobal(sizeof(Keyboard));
        *keyboard = new Keyboard();
        return keyboard;
    }

    public static void DeleteKeyboard(Keyboard* keyboard)
    {
        Marshal.FreeHGlobal((IntPtr) keyboard);
    }

    // Takes the keys held down now.
    public static void KeyboardUpdate(Keyboard* keyboard)
    {
        for (int code = 0; code < 256; code++)
        {
            keyboard->keys[code] = keysDown[code];
        }
    }

    public static bool GetKeyStatus(Keyboard* keyboard, int code)
    {
        return keyboard->keys[code];
    }

    private class KeyFilter : IMessageFilter
    {
        // A key goes up under the scan code that it went down with: Mono may give it another code on the way up.
        public bool PreFilterMessage(ref Message m)
        {
            int scanCode = (int) ((m.LParam.ToInt64() >> 16) & 0xff);
            if (m.Msg == 0x100)
            {
                keyOfScanCode[scanCode] = m.WParam.ToInt32() & 0xff;
                keysDown[keyOfScanCode[scanCode]] = true;
            }
            else if (m.Msg == 0x101)
            {
                keysDown[keyOfScanCode[scanCode]] = false;
            }
            return false;
        }
    }
}
