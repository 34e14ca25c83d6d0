// Stand-in for Script Hook V .NET (v2) and GTA V: the Script base class, and ScriptHost, the loader and frame loop
// that the game and Script Hook V .NET run: it creates the scripts, ticks them, hands them key presses and records
// what the player would see.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script : IDisposable
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        // Lets the game go on for ms of game time while the calling script waits.
        public static void Wait(int ms)
        {
            ScriptHost.Current.Wait(ms);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool A_0)
        {
        }

        internal void OnTick() => Tick?.Invoke(this, EventArgs.Empty);
        internal void OnKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        internal void OnKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);
    }

    public sealed class ScriptHost
    {
        public const int FrameMs = 20;

        public static ScriptHost Current { get; private set; }

        public int GameTime { get; private set; }
        public List<string> Seen { get; } = new List<string>();
        public event Action<string> Shown;

        readonly List<Script> scripts = new List<Script>();
        readonly HashSet<Script> busy = new HashSet<Script>();
        readonly HashSet<Script> stopped = new HashSet<Script>();
        HashSet<string> drawnBefore = new HashSet<string>(), drawnNow = new HashSet<string>();
        readonly Dictionary<Native.Hash, string> lastNative = new Dictionary<Native.Hash, string>();

        // A new game: an empty world with the player standing in it.
        public ScriptHost()
        {
            Current = this;
            World.Reset();
        }

        // Creates one instance of each public script class of the assembly at path, in the order it lists them.
        public void Load(string path)
        {
            foreach (Type type in Assembly.LoadFrom(path).GetTypes())
            {
                if (type.IsPublic && !type.IsAbstract && type.IsSubclassOf(typeof(Script)) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    try
                    {
                        scripts.Add((Script)Activator.CreateInstance(type));
                    }
                    catch (TargetInvocationException e)
                    {
                        Show(type.Name + " failed to start: " + e.InnerException);
                    }
                }
            }
        }

        public IEnumerable<Script> Scripts => scripts.Where(s => !stopped.Contains(s));

        // One frame: every script that is not inside a handler of its own is ticked once.
        public void Frame()
        {
            GameTime += FrameMs;
            foreach (Script s in scripts.ToArray())
            {
                Run(s, s.OnTick);
            }
            drawnBefore = drawnNow;
            drawnNow = new HashSet<string>();
            World.EndFrame();
        }

        public void Wait(int ms)
        {
            int end = GameTime + ms;
            do
            {
                Frame();
            }
            while (GameTime < end);
        }

        // A key press with its modifiers: KeyDown, then KeyUp, on every script.
        public void KeyPress(Keys keyData)
        {
            var e = new KeyEventArgs(keyData);
            foreach (Script s in scripts.ToArray())
            {
                Run(s, () => s.OnKeyDown(e));
            }
            foreach (Script s in scripts.ToArray())
            {
                Run(s, () => s.OnKeyUp(e));
            }
        }

        // The game ends: every script is disposed.
        public void Quit()
        {
            foreach (Script s in scripts.ToArray())
            {
                Run(s, s.Dispose);
            }
            stopped.UnionWith(scripts);
        }

        void Run(Script s, Action handler)
        {
            if (busy.Contains(s) || stopped.Contains(s))
            {
                return;
            }
            busy.Add(s);
            try
            {
                handler();
            }
            catch (Exception e)
            {
                stopped.Add(s);
                Show(s.GetType().Name + " stopped: " + e);
            }
            finally
            {
                busy.Remove(s);
            }
        }

        internal void Show(string line)
        {
            Seen.Add(line);
            Shown?.Invoke(line);
        }

        // What is drawn anew every frame is shown when it was not drawn in the frame before.
        internal void Drawn(string line)
        {
            if (drawnNow.Add(line) && !drawnBefore.Contains(line))
            {
                Show(line);
            }
        }

        // A native call is shown unless it repeats that native's last call or was made the frame before.
        internal void Called(Native.Hash hash, string line)
        {
            bool repeated = lastNative.TryGetValue(hash, out string last) && last == line;
            lastNative[hash] = line;
            if (repeated)
            {
                drawnNow.Add(line);
            }
            else
            {
                Drawn(line);
            }
        }
    }
}
