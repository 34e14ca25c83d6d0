// Stand-in for GTA V itself: started in the game folder, it loads every dll in scripts/ through ScriptHookVDotNet2's
// loader, then plays the game by typed commands, one a line (see README.md), printing what the player would see.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;

static class Program
{
    static void Main()
    {
        var host = new ScriptHost();
        host.Seen.ForEach(Console.WriteLine);
        host.Shown += Console.WriteLine;
        foreach (string dll in Directory.GetFiles("scripts", "*.dll"))
        {
            host.Load(Path.GetFullPath(dll));
        }
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (a.Length > 0)
                {
                    Run(host, a, line);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        host.Quit();
    }

    static void Run(ScriptHost host, string[] a, string line)
    {
        Player player = Game.Player;
        switch (a[0])
        {
            case "tick":
                for (int i = a.Length > 1 ? Number(a[1]) : 1; i > 0; i--)
                {
                    host.Frame();
                }
                break;
            case "wait": host.Wait(Number(a[1])); break;
            // The press reaches scripts as KeyDown and then KeyUp inside one call with no frame
            // between them, where the game delivers the two at separate moments.
            case "key": host.KeyPress(a[1].Split('+').Aggregate(Keys.None, (k, name) => k | (Keys)Enum.Parse(typeof(Keys), name, true))); break;
            case "goto":
                Entity mover = (Entity)player.Character.CurrentVehicle ?? player.Character;
                mover.Position = Place(a, 1);
                break;
            case "model": player.Character.Model = (PedHash)Enum.Parse(typeof(PedHash), a[1], true); break;
            case "money": player.Money = Number(a[1]); break;
            case "wanted": player.WantedLevel = Number(a[1]); break;
            case "arrest": player.arrested = true; break;
            case "horn": player.horn = true; break;
            case "shoot": player.shooting = true; break;
            case "enter": player.Character.SetIntoVehicle(Get<Vehicle>(a[1]), a.Length > 2 ? Seat(a[2]) : -1); break;
            case "exit": player.Character.LeaveVehicle(); break;
            case "move": Get<Entity>(a[1]).Position = Place(a, 2); break;
            case "seat": Get<Ped>(a[1]).SetIntoVehicle(Get<Vehicle>(a[2]), a.Length > 3 ? Seat(a[3]) : -2); break;
            case "unseat": Get<Ped>(a[1]).LeaveVehicle(); break;
            case "hurt": Get<Entity>(a[1]).Damage(Number(a[2]), player.Character); break;
            case "kill": Get<Entity>(a[1]).Damage(int.MaxValue, player.Character); break;
            case "run": Get<Ped>(a[1]).running = true; break;
            case "height": Get<Entity>(a[1]).HeightAboveGround = float.Parse(a[2], CultureInfo.InvariantCulture); break;
            // The text after "input" is stored for the next Game.GetUserInput call to return,
            // where the game would open a keyboard for the player to type into.
            case "input": Game.NextInput = line.Trim().Substring(5).Trim(); break;
            case "list": List(player); break;
            default: throw new ArgumentException("unknown command '" + a[0] + "'");
        }
    }

    static int Number(string s) => int.Parse(s, CultureInfo.InvariantCulture);

    static int Seat(string s) => Enum.TryParse(s, true, out VehicleSeat seat) ? (int)seat : Number(s);

    static T Get<T>(string handle) where T : class =>
        int.TryParse(handle.TrimStart('#'), out int h) && World.Objects.TryGetValue(h, out object o) && o is T t
            ? t : throw new ArgumentException("no " + typeof(T).Name.ToLowerInvariant() + " #" + handle.TrimStart('#'));

    // Coordinates "X Y Z", or the handle of an entity to go to.
    static Vector3 Place(string[] a, int i) =>
        a.Length > i + 2
            ? new Vector3(float.Parse(a[i], CultureInfo.InvariantCulture), float.Parse(a[i + 1], CultureInfo.InvariantCulture), float.Parse(a[i + 2], CultureInfo.InvariantCulture))
            : Get<Entity>(a[i]).Position;

    static void List(Player player)
    {
        Console.WriteLine("player: " + player.Character + " money $" + player.Money + " wanted " + player.WantedLevel);
        foreach (object o in World.Objects.Values)
        {
            if (o is Entity e)
            {
                Console.WriteLine("  " + e + " at " + e.Position + " health " + e.Health + (e is Ped p && p.IsInVehicle() ? " in " + p.CurrentVehicle : ""));
            }
            else if (o is Blip b)
            {
                Console.WriteLine("  blip #" + b.Handle + (b.entity != null ? " on " + b.entity : "") + " " + b.Color);
            }
        }
    }
}
