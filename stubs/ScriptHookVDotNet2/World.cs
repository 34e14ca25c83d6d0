// Stand-in for Script Hook V .NET (v2) and GTA V: the world, the game, the player and what the screen shows.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public static class World
    {
        internal static readonly Dictionary<int, object> Objects = new Dictionary<int, object>();
        static int nextHandle;
        static Camera rendering;

        internal static void Reset()
        {
            Objects.Clear();
            nextHandle = 1;
            rendering = null;
            Game.Player = new Player(new Ped(PedHash.Michael, new Vector3(-813.6f, 179.5f, 72.2f)));
            Game.MissionFlag = false;
            Game.NextInput = "";
            UI.subtitle = "";
        }

        internal static int Add(object o)
        {
            Objects[nextHandle] = o;
            return nextHandle++;
        }

        // What lasts one frame: the horn, a shot, the arrest.
        internal static void EndFrame()
        {
            Game.Player.horn = Game.Player.shooting = Game.Player.arrested = false;
        }

        public static Ped CreatePed(Model model, Vector3 position) => new Ped(model, position);
        public static Vehicle CreateVehicle(Model model, Vector3 position) => new Vehicle(model, position);
        public static Prop CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround) => new Prop(model, position);
        public static Blip CreateBlip(Vector3 position) => new Blip(null, position);
        public static Camera CreateCamera(Vector3 position, Vector3 rotation, float fov) => new Camera(position, rotation, fov);

        public static Camera RenderingCamera
        {
            get => rendering;
            set
            {
                rendering = value;
                ScriptHost.Current.Show("rendering " + (value == null ? "the gameplay camera" : "camera #" + value.Handle));
            }
        }

        public static float GetDistance(Vector3 a, Vector3 b) => a.DistanceTo(b);

        public static Ped[] GetNearbyPeds(Vector3 position, float radius) =>
            Objects.Values.OfType<Ped>().Where(p => p != Game.Player.Character && p.Position.DistanceTo(position) <= radius).ToArray();

        public static Vehicle[] GetNearbyVehicles(Vector3 position, float radius) =>
            Objects.Values.OfType<Vehicle>().Where(v => v.Position.DistanceTo(position) <= radius).ToArray();

        public static int AddRelationshipGroup(string name) => new Model(name).Hash;

        /// <summary>
        /// Only shows a line, and no ped here acts on it, where the library sets the relationship
        /// in the game.
        /// </summary>
        public static void SetRelationshipBetweenGroups(Relationship relationship, int group1, int group2)
        {
            ScriptHost.Current.Show("relationship " + relationship + " between groups " + group1 + " and " + group2);
        }
    }

    public static class Game
    {
        internal static string NextInput;
        static Player player;

        // The game is there before any script: asked for before a ScriptHost is made, the player comes with a new game.
        public static Player Player
        {
            get
            {
                if (player == null)
                {
                    new ScriptHost();
                }
                return player;
            }
            internal set => player = value;
        }
        public static bool MissionFlag { get; set; }

        /// <summary>
        /// Only shows a line; no save is made, unlike the game.
        /// </summary>
        public static void DoAutoSave()
        {
            ScriptHost.Current.Show("autosave");
        }

        // The on-screen keyboard; it returns what the command or test typed beforehand.
        public static string GetUserInput(string title, int maxLength)
        {
            ScriptHost.Current.Show("input box '" + title + "': " + NextInput);
            return NextInput;
        }
    }

    public sealed class Player
    {
        int money = 500000, wanted;
        internal bool horn, shooting, arrested;

        internal Player(Ped character)
        {
            Character = character;
            character.RelationshipGroup = World.AddRelationshipGroup("PLAYER");
        }

        public Ped Character { get; }
        public int Handle => 0;
        public bool IsPressingHorn => horn;

        public int Money
        {
            get => money;
            set
            {
                money = value;
                ScriptHost.Current.Show("money: $" + value);
            }
        }

        public int WantedLevel
        {
            get => wanted;
            set
            {
                if (wanted != value)
                {
                    ScriptHost.Current.Show("wanted level: " + value);
                }
                wanted = value;
            }
        }
    }

    public static class UI
    {
        public const int WIDTH = 1280;
        public const int HEIGHT = 720;
        internal static string subtitle = "";
        static int subtitleUntil;

        public static void Notify(string message)
        {
            ScriptHost.Current.Show("notification: " + message);
        }

        public static void ShowSubtitle(string message)
        {
            ShowSubtitle(message, 2500);
        }

        // A subtitle is shown when it is not the one already on screen.
        public static void ShowSubtitle(string message, int duration)
        {
            int now = ScriptHost.Current.GameTime;
            if (message != "" && (message != subtitle || now > subtitleUntil))
            {
                ScriptHost.Current.Show("subtitle: " + message);
            }
            subtitle = message;
            subtitleUntil = now + duration;
        }
    }

    public sealed class UIText
    {
        readonly string caption;

        public UIText(string caption, Point position, float scale, Color color, Font font, bool centered)
        {
            this.caption = caption;
        }

        /// <summary>
        /// Position, scale, colour, font and centring are dropped. Only the caption is shown, and
        /// only in a frame that follows one where it was not drawn.
        /// </summary>
        public void Draw()
        {
            ScriptHost.Current.Drawn("text: " + caption);
        }
    }
}
