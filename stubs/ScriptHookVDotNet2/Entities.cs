// Stand-in for Script Hook V .NET (v2) and GTA V: models, entities (peds, vehicles, props), blips and cameras.
// They live in World's lists, one object per handle; nothing moves or fights unless a command or a test says so.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public struct Model
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        public int Hash { get; }

        public Model(int hash)
        {
            Hash = hash;
        }

        // The game's hash of a model name (Jenkins one-at-a-time over the lower-case name).
        public Model(string name)
        {
            uint h = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                h += c; h += h << 10; h ^= h >> 6;
            }
            h += h << 3; h ^= h >> 11; h += h << 15;
            Hash = unchecked((int)h);
            names[Hash] = name;
        }

        /// <summary>
        /// Every model counts as valid, present and loaded, and Request returns true at once, where
        /// the library asks the game and may wait for the model to load.
        /// </summary>
        public bool IsValid => true;
        public bool IsInCdImage => true;
        public bool IsLoaded => true;

        public bool Request(int timeout) => true;

        public void MarkAsNoLongerNeeded()
        {
        }

        public static implicit operator Model(int hash) => new Model(hash);
        public static implicit operator Model(string name) => new Model(name);
        public static implicit operator Model(PedHash hash) => new Model(unchecked((int)hash));
        public static implicit operator Model(VehicleHash hash) => new Model(unchecked((int)hash));
        public static bool operator ==(Model a, Model b) => a.Hash == b.Hash;
        public static bool operator !=(Model a, Model b) => a.Hash != b.Hash;
        public override bool Equals(object o) => o is Model m && m.Hash == Hash;
        public override int GetHashCode() => Hash;

        internal string Name(Type hashes)
        {
            object value = Enum.ToObject(hashes, unchecked((uint)Hash));
            return Enum.IsDefined(hashes, value) ? value.ToString() : names.TryGetValue(Hash, out string n) ? n : Hash.ToString();
        }
    }

    public abstract class Entity
    {
        internal Vector3 position;
        internal Entity lastDamager;
        bool deleted;

        internal Entity(Model model, Vector3 position)
        {
            Model = model;
            this.position = position;
            Handle = World.Add(this);
            ScriptHost.Current.Show("+ " + this + " at " + position);
        }

        public int Handle { get; }
        public Model Model { get; internal set; }
        public float Heading { get; set; }
        public bool FreezePosition { get; set; }
        public bool IsInvincible { get; set; }
        public int MaxHealth { get; set; } = 200;
        public int Health { get; set; } = 200;
        public float HeightAboveGround { get; internal set; }
        public bool IsDead => deleted || Health <= 0;
        public bool IsAlive => !IsDead;

        public virtual Vector3 Position
        {
            get => position;
            set
            {
                position = value;
                ScriptHost.Current.Show(this + " moves to " + value);
            }
        }

        public Blip CurrentBlip => World.Objects.Values.OfType<Blip>().FirstOrDefault(b => b.entity == this) ?? new Blip();

        public Blip AddBlip() => new Blip(this, default(Vector3));

        public bool Exists() => !deleted;

        public bool HasBeenDamagedBy(Entity entity) => lastDamager == entity;

        /// <summary>
        /// Does nothing in this stub, where the library hands the entity back to the game to clean
        /// up.
        /// </summary>
        public void MarkAsNoLongerNeeded()
        {
        }

        public virtual void Delete()
        {
            if (deleted || this == Game.Player.Character)
            {
                return;
            }
            CurrentBlip.Remove();
            deleted = true;
            World.Objects.Remove(Handle);
            ScriptHost.Current.Show("- " + this + " deleted");
        }

        // Damage as the game deals it, by the command's or test's say.
        internal void Damage(int amount, Entity by)
        {
            Health = System.Math.Max(0, Health - amount);
            lastDamager = by;
            ScriptHost.Current.Show(this + (IsDead ? " is dead" : " is hurt, health " + Health));
        }

        internal abstract string Kind { get; }

        public override string ToString() => Kind + " #" + Handle + " " + Model.Name(this is Vehicle ? typeof(VehicleHash) : typeof(PedHash));
    }

    public sealed class Ped : Entity
    {
        internal Vehicle vehicle;
        internal bool running;

        internal Ped(Model model, Vector3 position) : base(model, position)
        {
            Task = new Tasks(this);
            Weapons = new WeaponCollection();
        }

        public Tasks Task { get; }
        public WeaponCollection Weapons { get; }
        public int RelationshipGroup { get; set; }
        public bool CanBeTargetted { get; set; }
        public int Accuracy { get; set; }
        public bool AlwaysKeepTask { get; set; }
        public bool IsEnemy { get; set; }
        public bool CanRagdoll { get; set; }

        public bool IsInjured => IsDead || Health < MaxHealth / 2;
        public bool IsRunning => running && IsAlive;
        /// <summary>
        /// These four are fixed at false here, where the library reads them from the game.
        /// </summary>
        public bool IsSprinting => false;
        public bool IsDucking => false;
        public bool IsAimingFromCover => false;
        public bool IsInCombat => false;
        public bool IsShooting => this == Game.Player.Character && Game.Player.shooting;
        public Vehicle CurrentVehicle => vehicle;
        public bool IsOnFoot => vehicle == null;

        public bool IsInVehicle() => vehicle != null;
        public bool IsInVehicle(Vehicle v) => vehicle != null && vehicle == v;
        public bool IsSittingInVehicle() => vehicle != null;

        // A ped in a vehicle is where the vehicle is; moving the ped takes it out first.
        public override Vector3 Position
        {
            get => vehicle != null ? vehicle.position : position;
            set
            {
                LeaveVehicle();
                base.Position = value;
            }
        }

        public override void Delete()
        {
            LeaveVehicle();
            base.Delete();
        }

        internal void LeaveVehicle()
        {
            if (vehicle != null)
            {
                position = vehicle.position;
                vehicle.seats.Remove(vehicle.seats.First(s => s.Value == this).Key);
                ScriptHost.Current.Show(this + " leaves " + vehicle);
                vehicle = null;
            }
        }

        // Seats the ped at once: -1 the driver's seat, -2 any free passenger seat; whoever sat there gets out.
        internal void SetIntoVehicle(Vehicle v, int seat)
        {
            LeaveVehicle();
            if (seat == (int)VehicleSeat.Any)
            {
                seat = 0;
                while (v.seats.ContainsKey(seat))
                {
                    seat++;
                }
            }
            if (v.seats.TryGetValue(seat, out Ped other))
            {
                other.LeaveVehicle();
            }
            v.seats[seat] = this;
            vehicle = v;
            ScriptHost.Current.Show(this + " sits in " + v + (seat == -1 ? " as driver" : " seat " + seat));
        }

        internal override string Kind => "ped";
    }

    public sealed class Vehicle : Entity
    {
        internal readonly Dictionary<int, Ped> seats = new Dictionary<int, Ped>();

        internal Vehicle(Model model, Vector3 position) : base(model, position)
        {
        }

        public VehicleColor PrimaryColor { get; set; }
        public VehicleColor SecondaryColor { get; set; }
        public VehicleColor PearlescentColor { get; set; }
        public bool CanTiresBurst { get; set; }
        public string NumberPlate { get; set; }
        public bool SirenActive { get; set; }
        public bool IsDriveable { get; set; } = true;
        /// <summary>
        /// A stored value only: setting it moves nothing and nothing here changes it, unlike the
        /// library, which reads the vehicle's speed from the game.
        /// </summary>
        public float Speed { get; set; }

        public Ped GetPedOnSeat(VehicleSeat seat) => seats.TryGetValue((int)seat, out Ped p) ? p : null;

        /// <summary>
        /// Only zeroes HeightAboveGround and leaves the position as it was, where the library sets
        /// the vehicle on the ground.
        /// </summary>
        public void PlaceOnGround()
        {
            HeightAboveGround = 0;
        }

        public override void Delete()
        {
            foreach (Ped p in seats.Values.ToArray())
            {
                p.LeaveVehicle();
            }
            base.Delete();
        }

        internal override string Kind => "vehicle";
    }

    public sealed class Prop : Entity
    {
        internal Prop(Model model, Vector3 position) : base(model, position)
        {
        }

        internal override string Kind => "prop";
    }

    public sealed class Blip
    {
        internal readonly Entity entity;
        bool exists;
        BlipSprite sprite;
        BlipColor color;
        bool route, flashing;

        // The game's "no blip" of an entity without one: it does not exist, and removing it does nothing.
        internal Blip()
        {
        }

        internal Blip(Entity on, Vector3 at)
        {
            entity = on;
            exists = true;
            Handle = World.Add(this);
            ScriptHost.Current.Show("+ blip #" + Handle + (on != null ? " on " + on : " at " + at));
        }

        public int Handle { get; }
        public float Scale { get; set; }
        public bool IsShortRange { get; set; }
        public BlipSprite Sprite { get => sprite; set => Set(ref sprite, value, "sprite"); }
        public BlipColor Color { get => color; set => Set(ref color, value, "color"); }
        public bool ShowRoute { get => route; set => Set(ref route, value, "route"); }
        public bool IsFlashing { get => flashing; set => Set(ref flashing, value, "flashing"); }

        public bool Exists() => exists;

        public void Remove()
        {
            if (exists)
            {
                exists = false;
                World.Objects.Remove(Handle);
                ScriptHost.Current.Show("- blip #" + Handle + " removed");
            }
        }

        void Set<T>(ref T field, T value, string what)
        {
            if (exists && !EqualityComparer<T>.Default.Equals(field, value))
            {
                ScriptHost.Current.Show("blip #" + Handle + " " + what + ": " + value);
            }
            field = value;
        }
    }

    public sealed class Camera
    {
        /// <summary>
        /// The field of view is ignored, and neither position nor rotation is kept, unlike the
        /// library's camera.
        /// </summary>
        internal Camera(Vector3 position, Vector3 rotation, float fov)
        {
            Handle = World.Add(this);
            ScriptHost.Current.Show("+ camera #" + Handle + " at " + position + " looking " + rotation);
        }

        public int Handle { get; }

        public void Destroy()
        {
            World.Objects.Remove(Handle);
            ScriptHost.Current.Show("- camera #" + Handle + " destroyed");
        }
    }

    // Tasks are recorded, not carried out, except seating, which the game does at once.
    public sealed class Tasks
    {
        readonly Ped ped;

        internal Tasks(Ped ped)
        {
            this.ped = ped;
        }

        void Record(string task) => ScriptHost.Current.Show(ped + " task: " + task);

        public void WarpIntoVehicle(Vehicle vehicle, VehicleSeat seat) => ped.SetIntoVehicle(vehicle, (int)seat);
        /// <summary>
        /// Seats the ped at once, where the game's enter-vehicle task has the ped walk to the
        /// vehicle and climb in.
        /// </summary>
        public void EnterVehicle(Vehicle vehicle, VehicleSeat seat) => ped.SetIntoVehicle(vehicle, (int)seat);
        public void PlayAnimation(string dict, string name, float speed, int duration, bool loop, float rate) => Record("animation " + dict + "/" + name);
        public void FightAgainstHatedTargets(float radius) => Record("fight hated targets");
        public void FightAgainst(Ped target) => Record("fight " + target);
        public void RunTo(Vector3 position) => Record("run to " + position);
        public void ClearAllImmediately() => Record("clear all");
    }

    public sealed class WeaponCollection
    {
        internal readonly List<WeaponHash> held = new List<WeaponHash>();

        /// <summary>
        /// Only the weapon is kept: the ammo and both flags are ignored, where the library gives
        /// the ammo and can equip the weapon at once.
        /// </summary>
        public void Give(WeaponHash weapon, int ammo, bool equipNow, bool isAmmoLoaded) => held.Add(weapon);
        public void RemoveAll() => held.Clear();
    }
}
