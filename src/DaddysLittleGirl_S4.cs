/*
 * Runs a multi-stage mission from the script's tick handler, which moves a static stage number
 * from 1 to 5 while MoreHeists reports setup 4 as active and not failed. The stages spawn the crew
 * and a car, send the player to a parking point, spawn an armed group and vehicles, wait for the
 * group to be alerted and killed, and then require the player to fly the first spawned vehicle to
 * a helipad with both crew members aboard and walk away. An eight-slot bool array records one-shot
 * steps so each spawn, blip or subtitle happens on a single tick. Start has to run before the tick
 * handler reaches the stages, because it allocates that array. Stop deletes the spawned entities,
 * clears the lists and resets the flags. All state is static, so only one run can be tracked at a
 * time.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using System;
using System.Windows.Forms;
using System.Collections.Generic;

public class DaddysLittleGirl_S4 : Script
{

    /// <summary>
    /// Current stage, from 1 to 5. Each branch of onTick moves it forward by plain assignment, and
    /// Start sets it back to 1.
    /// </summary>
    public static int stage = 1;

    /// <summary>
    /// Enemy peds spawned in stages 1 and 2. Stage 3 scans this list to detect the alert and to
    /// decide when all of them are dead.
    /// </summary>
    public static List<Ped> Rednecks = new List<Ped>();

    /// <summary>
    /// Vehicles spawned by the mission. Stop empties the list, so in a new run index 0 is the first
    /// vehicle added in stage 1. The failure check and stages 3 to 5 all read Vehicles[0] as the
    /// vehicle the player must steal and fly.
    /// </summary>
    public static List<Vehicle> Vehicles = new List<Vehicle>();

    /// <summary>
    /// Blip on the parking point. It is created in stage 1, or in stage 2 if it is still missing,
    /// and removed on arrival or in Stop.
    /// </summary>
    public static Blip ParkNearLocBlip;

    /// <summary>
    /// Parking target with several thresholds. Within 250 units the first enemies spawn, within 5
    /// units counts as arrival, and being wanted within 75 units fails the mission.
    /// </summary>
    public static Vector3 ParkNearLoc = new Vector3(2271.598f, 3116.868f, 47.86892f);

    public static Blip HelipadLocBlip;

    /// <summary>
    /// Landing target with three radii. Within 200 units in stage 4 the mission moves to stage 5,
    /// within 100 units the area is cleared, and within 10 units with the vehicle grounded counts
    /// as landed.
    /// </summary>
    public static Vector3 HelipadLoc = new Vector3(-721.7401f, -1473.036f, 5.000523f);

    /// <summary>
    /// Crew member spawned in stage 1. Stages 4 and 5 require him inside Vehicles[0], the mask
    /// hotkey targets him, and Stop deletes him.
    /// </summary>
    public static Ped franklin;

    public static Ped trevor;

    public static Vehicle FranklinCar;

    /// <summary>
    /// One-shot step flags. Start allocates the array and Stop replaces it, so it is null until
    /// Start has run and both event handlers depend on that. Stage 4 gives slots 4 and 5 their own
    /// meaning, and slot 6 carries over from stage 4 into stage 5.
    /// </summary>
    public static bool[] setup;

    /// <summary>
    /// Set while the player has a wanted level. Once the level drops to zero, the objective
    /// subtitle is shown again on a later tick, and in stages 4 and 5 the helipad blip is also
    /// recreated.
    /// </summary>
    public static bool hasBeenWanted = false;

    public static bool isWanted = false;

    /// <summary>
    /// Evaluated once, when the class is first used. The constructor makes this group respect
    /// itself, and stage 3 turns the player's group hostile toward it when the alert fires.
    /// </summary>
    public static int relationgroup = World.AddRelationshipGroup("Rednecks");

    /// <summary>
    /// Read from the player's character when the class is initialised, so it keeps the group the
    /// character had at that moment.
    /// </summary>
    public static int playerRelationgroup = Game.Player.Character.RelationshipGroup;

    public DaddysLittleGirl_S4()
    {
        Tick += onTick;
        KeyUp += onKeyUp;
        // Members of each group treat one another as allies, so enemies do not fight each other
        // and the crew does not fight the player.
        World.SetRelationshipBetweenGroups(Relationship.Respect, relationgroup, relationgroup);
        World.SetRelationshipBetweenGroups(Relationship.Companion, playerRelationgroup, playerRelationgroup);
    }

    void onTick(Object sender, EventArgs e)
    {
        // Nothing runs unless a mission is active and not already marked dead or failed. Each
        // failure path sets IsDeadOrFailed, which makes later ticks skip all mission logic.
        if (MoreHeists.InMission && !MoreHeists.IsDeadOrFailed)
        {
            var player_busted = Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, Game.Player, true);
            // An arrest during this setup ends it at once: Stop tears everything down before the
            // bust is reported.
            if (player_busted && MoreHeists.CurrentSetup == 4) { Stop(); Utils.WasBusted(); }
            if (MoreHeists.CurrentSetup == 4)
            {
                if (!player_busted)
                {
                    
                    // Destroying the first vehicle fails the mission in any stage once that
                    // vehicle exists. The count check keeps stage 1 from indexing an empty list
                    // before anything has spawned.
                    if (Vehicles.Count > 0)
                    {
                        if (Vehicles[0].IsDead)
                        {
                            MoreHeists.IsDeadOrFailed = true;
                            RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_Mission_Global", "the_vehicle_was_destroyed", "Buzzard"), false);
                            return;
                        }
                    }
                    // On player death the enemies are deleted and the respawn handler is called
                    // with true as its last argument, unlike the vehicle and police failures,
                    // which pass false.
                    if (Game.Player.Character.IsDead)
                    {
                        foreach (Ped redneck in Rednecks) { redneck.Delete(); }
                        RespawnHandler.PreventDeath();
                        RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_Mission_Global", "you_died"), true);
                    }

                    if (stage == 1)
                    {
                        // Spawns the car and both armed crew members only once, guarded by
                        // setup[0].
                        if (!setup[0])
                        {
                            FranklinCar = Utils.SpawnCar(VehicleHash.Buffalo2, new Vector3(1277.794f, -1735.354f, 52.18415f), 298.4238f);
                            FranklinCar.PrimaryColor = VehicleColor.MetallicWhite;
                            franklin = Utils.BodyguardSpawner(PedHash.Franklin, new Vector3(1278.532f, -1733.003f, 52.41243f), 329.2124f, true, WeaponHash.CarbineRifle, WeaponHash.APPistol);
                            trevor = Utils.BodyguardSpawner(PedHash.Trevor, new Vector3(1280.116f, -1732.723f, 52.54506f), 7.441258f, true, WeaponHash.AssaultRifle, WeaponHash.APPistol);
                            setup[0] = true;
                        }
                        // Shows the parking objective and its blip on the tick after the spawn,
                        // since setup[0] was just set.
                        if (!setup[1] && setup[0])
                        {
                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_4_Mission", "setup_4_mission_1"), 1000000);
                            ParkNearLocBlip = Utils.SpawnBlip(ParkNearLoc, BlipColor.Yellow, true);
                            setup[1] = true;
                        }
                        if (setup[1])
                        {
                            // While wanted, the player fails if within 75 units of the parking
                            // point and is otherwise told to lose the cops. The return skips the
                            // rest of the stage, so the enemies cannot spawn while the player is
                            // wanted.
                            if (Game.Player.WantedLevel > 0)
                            {
                                if (Utils.DistanceBetween(Game.Player.Character, ParkNearLoc) < 75)
                                {
                                    MoreHeists.IsDeadOrFailed = true;
                                    RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_4_Mission", "setup_4_mission_2"), false);
                                }
                                else
                                {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"));
                                }

                                hasBeenWanted = true;
                                return;
                            }
                            else
                            {
                                // After the wanted level clears, the parking objective subtitle is
                                // restored once and the flag is reset.
                                if (hasBeenWanted)
                                {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_4_Mission", "setup_4_mission_1"), 1000000);
                                    hasBeenWanted = false;
                                }
                            }

                            // Within 250 units, spawns two armed enemies, the Buzzard and one
                            // Rebel. The Buzzard is added first, so it becomes Vehicles[0].
                            // Setting stage to 2 makes this spawn happen only once.
                            if (Utils.DistanceBetween(Game.Player.Character, ParkNearLoc) < 250f)
                            {
                                Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly01AMM, new Vector3(2339.972f, 3136.663f, 48.20874f), 95.33556f, false));
                                Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly01AMM, new Vector3(2328.526f, 3099.397f, 48.13195f), 101.8609f, false));
                                foreach (Ped redneck in Rednecks)
                                {
                                    redneck.Weapons.Give(WeaponHash.AssaultRifle, 3000, true, true);
                                    redneck.RelationshipGroup = relationgroup;
                                    Function.Call(unchecked((Hash)0xC8A9481A01E63C28), redneck, true);
                                }
                                Vehicles.Add(Utils.SpawnCar(VehicleHash.Buzzard, new Vector3(2408.268f, 3105.308f, 48.19858f), 237.2104f));
                                Vehicles.Add(Utils.SpawnCar(VehicleHash.Rebel, new Vector3(2327.929f, 3103.003f, 48.1578f), 344.9283f));
                                stage = 2;
                            }
                        }
                    }
                    else if (stage == 2)
                    {
                        // If stage 2 begins with setup[1] unset, the parking subtitle and blip are
                        // created here, so the objective is shown either way.
                        if (!setup[1])
                        {
                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_4_Mission", "setup_4_mission_1"), 1000000);
                            ParkNearLocBlip = Utils.SpawnBlip(ParkNearLoc, BlipColor.Yellow, true);
                            setup[1] = true;
                        }
                        if (!setup[2])
                        {
                            // Arrival means being within 5 units. A vehicle the player is in is
                            // stopped dead and the blip is removed. Until then a marker is drawn;
                            // DRAW_MARKER has to be called on every frame to stay visible.
                            if (Utils.DistanceBetween(Game.Player.Character, ParkNearLoc) < 5f)
                            {
                                if (Game.Player.Character.IsInVehicle())
                                {
                                    Game.Player.Character.CurrentVehicle.Speed = 0;
                                }
                                ParkNearLocBlip.Remove();
                                setup[2] = true;
                            }
                            else
                            {
                                Function.Call(Hash.DRAW_MARKER, 2, ParkNearLoc.X, ParkNearLoc.Y, ParkNearLoc.Z, 0.0f, 0.0f, 0.0f, 180.0f, 0.0f, 0.0f, 0.5f, 0.5f, 0.5f, 204, 204, 1, 100, false, true, 1, false, false, false, false);
                            }
                        }

                        // Announces the next objective and the mask hotkey. setup[3] also enables
                        // that hotkey in onKeyUp and makes Stop reset a player clothing component.
                        if (!setup[3] && setup[2])
                        {
                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_4_Mission", "setup_4_mission_3"), 1000000);
                            UI.Notify(MoreHeists.locale.getLang("Setup_Mission_Global", "put_mask_on", MoreHeists.HotKeys[2].ToString()));
                            setup[3] = true;
                        }

                        // Runs on the same tick that setup[3] is set. It adds five Rebels and
                        // fifteen more enemies, so Vehicles holds 7 entries and Rednecks holds 17.
                        // Setting stage to 3 keeps this from repeating.
                        if (setup[3])
                        {
                            Vehicles.Add(Utils.SpawnCar(VehicleHash.Rebel, new Vector3(2392.651f, 3115.961f, 48.15177f), 308.0641f));
                            Vehicles.Add(Utils.SpawnCar(VehicleHash.Rebel, new Vector3(2410.42f, 3097.497f, 48.15289f), 237.5529f));
                            Vehicles.Add(Utils.SpawnCar(VehicleHash.Rebel, new Vector3(2383.342f, 3144.178f, 47.28467f), 54.55754f));
                            Vehicles.Add(Utils.SpawnCar(VehicleHash.Rebel, new Vector3(2329.264f, 3145.714f, 48.15592f), 33.33453f));
                            Vehicles.Add(Utils.SpawnCar(VehicleHash.Rebel, new Vector3(2319.294f, 3139.348f, 48.19287f), 119.107f));

                            // Wait pauses this script for 100 ms between spawn batches while the
                            // game keeps running.
                            Wait(100);
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2363.906f, 3124.605f, 48.22473f), 205.3136f, false));
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2364.125f, 3122.153f, 48.20976f), 296.9821f, false));
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2366.952f, 3140.002f, 48.20896f), 296.3172f, false));
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2367.894f, 3141.676f, 48.20896f), 135.3454f, false));
                            Wait(100);
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2385.266f, 3129.21f, 48.14177f), 116.0606f, false));
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2387.754f, 3104.069f, 48.14828f), 331.201f, false));
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2389.62f, 3103.664f, 48.14901f), 109.6698f, false));
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2386.157f, 3089.312f, 48.15311f), 337.33f, false));
                            Wait(100);
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2386.157f, 3089.312f, 48.15311f), 340.4337f, false));
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2390.194f, 3124.151f, 48.15331f), 224.0973f, false));
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2388.969f, 3122.873f, 48.15279f), 260.5846f, false));
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2357.041f, 3126.279f, 48.2087f), 74.7265f, false));
                            Wait(100);
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2341.441f, 3126.319f, 48.20871f), 345.9576f, false));
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2337.107f, 3136.033f, 48.19825f), 269.7036f, false));
                            Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly02AMM, new Vector3(2416.202f, 3083.104f, 49.65531f), 58.94764f, false));

                            // Every enemy, including the two from stage 1, has its weapons cleared
                            // and gets a new one. Next(1, 4) returns 1, 2 or 3, so a roll of 2,
                            // for example, gives a sawn-off shotgun. Each enemy is also put into
                            // the enemy group with accuracy 30.
                            Random random = new Random();
                            foreach (Ped redneck in Rednecks)
                            {
                                redneck.Weapons.RemoveAll();
                                switch (random.Next(1, 4))
                                {
                                    case 1: redneck.Weapons.Give(WeaponHash.AssaultRifle, 3000, true, true); break;
                                    case 2: redneck.Weapons.Give(WeaponHash.SawnOffShotgun, 3000, true, true); break;
                                    case 3: redneck.Weapons.Give(WeaponHash.MicroSMG, 3000, true, true); break;
                                    default:
                                        redneck.Weapons.Give(WeaponHash.AssaultRifle, 3000, true, true); break;
                                }
                                Function.Call(unchecked((Hash)0xC8A9481A01E63C28), redneck, true);
                                redneck.RelationshipGroup = relationgroup;
                                redneck.Accuracy = 30;
                            }
                            stage = 3;
                        }
                    }
                    else if (stage == 3)
                    {
                        // Only injured enemies can trigger the alert. For example, if the player
                        // shoots one enemy from 40 units away, that ped is injured and was damaged
                        // by the player. Every enemy then fights hated targets, the living ones
                        // get small blips, and the player's group turns hostile to theirs. The
                        // break stops the scan after the first trigger.
                        if (!setup[4])
                        {
                            foreach (Ped redneck in Rednecks)
                            {
                                if (redneck.IsInjured)
                                {
                                    if (redneck.HasBeenDamagedBy(Game.Player.Character) || (Game.Player.Character.IsShooting && Utils.DistanceBetween(Game.Player.Character, redneck) < 50f))
                                    {
                                        foreach (Ped alerted in Rednecks)
                                        {
                                            alerted.Task.FightAgainstHatedTargets(50000);
                                            if (alerted.IsAlive) { alerted.AddBlip(); alerted.CurrentBlip.Scale = 0.7f; }
                                        }
                                        // Sets the relationship in one direction only, from the
                                        // player's group toward the enemy group.
                                        World.SetRelationshipBetweenGroups(Relationship.Hate, playerRelationgroup, relationgroup);
                                        setup[4] = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!setup[5] && setup[4])
                        {
                            // During the fight the wanted level is forced back to zero on every
                            // tick that this branch runs.
                            if (Game.Player.WantedLevel > 0)
                            {
                                Game.Player.WantedLevel = 0;
                            }
                            // allDead stays true only if no ped in Rednecks is alive. The Buzzard
                            // is then marked with a blue blip and the steal objective is shown
                            // once.
                            var allDead = true;
                            foreach (Ped redneck in Rednecks)
                            {
                                if (redneck.IsAlive) { allDead = false; }
                            }
                            if (allDead)
                            {
                                Vehicles[0].AddBlip();
                                Vehicles[0].CurrentBlip.Color = BlipColor.Blue;
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_4_Mission", "setup_4_mission_4"), 1000000);
                                setup[5] = true;
                            }
                        }
                        if (setup[5])
                        {
                            if (Game.Player.WantedLevel > 0)
                            {
                                Game.Player.WantedLevel = 0;
                            }
                            // Taking the driver seat of Vehicles[0] sets wanted level 4 and moves
                            // to stage 4. setup[4] and setup[5] are already true, so stage 4 skips
                            // its opening block.
                            if (Game.Player.Character.IsSittingInVehicle() && Vehicles[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character)
                            {
                                Game.Player.WantedLevel = 4;
                                stage = 4;
                            }
                        }
                        // Removes the blips of dead enemies on every stage 3 tick, checking first
                        // that each blip exists.
                        foreach (Ped redneck in Rednecks)
                        {
                            if (redneck.IsDead && redneck.CurrentBlip != null && redneck.CurrentBlip.Exists()) { redneck.CurrentBlip.Remove(); }
                        }
                    }
                    else if (stage == 4)
                    {
                        // Used when stage 4 starts without setup[5]. It adds the blip and subtitle
                        // that stage 3 would have shown, then waits for the player to drive
                        // Vehicles[0] before setting wanted level 4.
                        if (!setup[5])
                        {
                            if (!setup[4])
                            {
                                Vehicles[0].AddBlip();
                                Vehicles[0].CurrentBlip.Color = BlipColor.Blue;
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_4_Mission", "setup_4_mission_4"), 1000000);
                                setup[4] = true;
                            }
                            if (Game.Player.Character.IsSittingInVehicle() && Vehicles[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character && setup[4])
                            {
                                Game.Player.WantedLevel = 4;
                                setup[5] = true;
                            }
                        }
                        // All later steps of stage 4 need the player in the driver seat of
                        // Vehicles[0] after setup[5]. Otherwise they are told to get back in.
                        if (Game.Player.Character.IsSittingInVehicle() && Vehicles[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character && setup[5])
                        {
                            if (franklin.IsInVehicle(Vehicles[0]) && trevor.IsInVehicle(Vehicles[0]))
                            {
                                // The point checked is the Buzzard's spawn position. On the first
                                // qualifying tick within 200 units, the remaining enemy blips are
                                // removed and setup[6] is set.
                                if (Utils.DistanceBetween(Game.Player.Character, new Vector3(2408.268f, 3105.308f, 48.19858f)) < 200 && !setup[6])
                                {
                                    foreach (Ped redneck in Rednecks)
                                    {
                                        if (redneck.CurrentBlip != null && redneck.CurrentBlip.Exists()) { redneck.CurrentBlip.Remove(); }
                                    }
                                    setup[6] = true;
                                }
                                else
                                {
                                    // Before setup[6], being more than 200 units from that point
                                    // shows a separate objective. After it, only the wanted-level
                                    // handling runs.
                                    if (!setup[6])
                                        UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_4_Mission", "setup_4_mission_5"), 1000000);
                                    else
                                    {
                                        // A wanted level sets hasBeenWanted. Entering the vehicle
                                        // already set level 4, so the helipad blip first appears
                                        // once the player loses that level. Any old blip is
                                        // removed before the new one is made, so only one exists.
                                        // Coming within 200 units of the helipad moves the mission
                                        // to stage 5.
                                        if (Game.Player.WantedLevel > 0)
                                        {
                                            hasBeenWanted = true;
                                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"), 1000000);
                                        }
                                        else
                                        {
                                            if (hasBeenWanted)
                                            {
                                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_4_Mission", "setup_4_mission_6"), 1000000);
                                                if (HelipadLocBlip != null && HelipadLocBlip.Exists())
                                                {
                                                    HelipadLocBlip.Remove();
                                                }
                                                HelipadLocBlip = Utils.SpawnBlip(HelipadLoc, BlipColor.Yellow, true);
                                                hasBeenWanted = false;
                                            }

                                            if (Utils.DistanceBetween(Game.Player.Character, HelipadLoc) < 200)
                                            {
                                                stage = 5;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Shown when the player is driving but Franklin or Trevor is not
                                // aboard.
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "trevor_franklin_in_vehicle", "Buzzard"), 1000000);
                            }
                        }
                        else
                        {
                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "get_back_in_car", "Buzzard"), 1000000);
                        }
                    }
                    else if (stage == 5)
                    {
                        // In stage 5, a wanted level picks one of three subtitles depending on the
                        // driver seat and crew. It also sets hasBeenWanted and removes the helipad
                        // blip, so the blip has to be recreated later.
                        if (Game.Player.WantedLevel > 0)
                        {
                            if (Game.Player.Character.IsSittingInVehicle() && Vehicles[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character)
                            {
                                if (franklin.IsInVehicle(Vehicles[0]) && trevor.IsInVehicle(Vehicles[0]))
                                {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"), 1000000);
                                }
                                else
                                {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "trevor_franklin_in_vehicle", "Buzzard"), 1000000);
                                }
                            }
                            else
                            {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "get_back_in_car", "Buzzard"), 1000000);
                            }
                            hasBeenWanted = true;
                            HelipadLocBlip.Remove();
                        }
                        else
                        {
                            // The helipad blip and subtitle are recreated after the cops are lost,
                            // or on entry if setup[6] was never set. setup[6] then stays true.
                            if (hasBeenWanted || !setup[6])
                            {

                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_4_Mission", "setup_4_mission_6"), 1000000);
                                HelipadLocBlip = Utils.SpawnBlip(HelipadLoc, BlipColor.Yellow, true);
                                hasBeenWanted = false;
                                setup[6] = true;
                            }

                            // Before landing and within 100 units, every tick draws the marker,
                            // deletes peds within 25 units other than the crew and player, and
                            // deletes vehicles within 10 units other than Vehicles[0].
                            if (Utils.DistanceBetween(Game.Player.Character, HelipadLoc) < 100f && !setup[7])
                            {
                                Function.Call(Hash.DRAW_MARKER, 2, HelipadLoc.X, HelipadLoc.Y, HelipadLoc.Z, 0.0f, 0.0f, 0.0f, 180.0f, 0.0f, 0.0f, 0.5f, 0.5f, 0.5f, 204, 204, 1, 100, false, true, 1, false, false, false, false);
                                Ped[] nearbyPeds = World.GetNearbyPeds(HelipadLoc, 25f);
                                Vehicle[] nearbyVehicles = World.GetNearbyVehicles(HelipadLoc, 10f);
                                foreach (Ped ped in nearbyPeds)
                                {
                                    if (ped != franklin && ped != trevor && ped != Game.Player.Character)
                                    {
                                        ped.Delete();
                                    }
                                }
                                foreach (Vehicle vehicle in nearbyVehicles)
                                {
                                    if (vehicle != Vehicles[0])
                                    {
                                        vehicle.Delete();
                                    }
                                }
                            }
                            // Counts as landed when Vehicles[0] is within 10 units of the helipad
                            // and less than 1 unit above the ground. It is stopped, made
                            // undriveable and flagged with setup[7], so this runs only once.
                            if (World.GetDistance(Vehicles[0].Position, HelipadLoc) < 10f && Vehicles[0].HeightAboveGround < 1f && !setup[7])
                            {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "leave_the_area"), 1000000);
                                HelipadLocBlip.Remove();
                                Vehicles[0].Speed = 0f;
                                setup[7] = true;
                                Vehicles[0].IsDriveable = false;
                            }


                            // After landing, the player moving more than 100 units from the
                            // helipad completes the setup. Success is reported, everything is torn
                            // down, and progress is saved.
                            if (Utils.DistanceBetween(Game.Player.Character, HelipadLoc) > 100f && setup[7])
                            {
                                RespawnHandler.FakeHeistSuccess("Setup: Buzzard");
                                Stop();
                                Utils.SaveHeistProgress(1, 5);
                            }
                        }
                    }
                }
            }
        }
    }

    void onKeyUp(object sender, KeyEventArgs e)
    {
        // HotKeys[2] is the same key named in the mask notification of stage 2.
        if (e.KeyCode == MoreHeists.HotKeys[2])
        {
            if (MoreHeists.InMission && !MoreHeists.IsDeadOrFailed)
            {
                if (MoreHeists.CurrentSetup == 4)
                {
                    // Masks go on only after setup[3], so the hotkey has no effect in earlier
                    // stages.
                    if (setup[3])
                    {
                        Utils.PutMasksOn(trevor, franklin);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Must be called before the tick handler runs, because onTick indexes setup without a null
    /// check.
    /// </summary>
    public static void Start()
    {
        stage = 1;
        setup = new bool[8];
    }

    /// <summary>
    /// Ends the mission: clears the mission flags, deletes the vehicles, blips, enemies, car and
    /// crew, and makes the groups neutral again.
    /// </summary>
    public static void Stop()
    {
        Game.MissionFlag = false;
        MoreHeists.InMission = false;
        foreach (Vehicle vehicle in Vehicles)
        {
            vehicle.Delete();
        }
        Vehicles.Clear();
        if (ParkNearLocBlip != null && ParkNearLocBlip.Exists())
        {
            ParkNearLocBlip.Remove();
        }
        if (HelipadLocBlip != null && HelipadLocBlip.Exists())
        {
            HelipadLocBlip.Remove();
        }
        // Reads the flags of the ending run; the array is replaced only at the end of Stop.
        if (setup[3])
        {
            // Resets component slot 8 of the player's character to variation 0.
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character, 8, 0, 0, 0);
        }
        foreach (Ped redneck in Rednecks)
        {
            redneck.Delete();
        }
        Rednecks.Clear();
        // Undoes the hostility set in stage 3 so the enemy group is neutral to the player's group
        // in the next run.
        World.SetRelationshipBetweenGroups(Relationship.Neutral, playerRelationgroup, relationgroup);
        FranklinCar.Delete();
        franklin.Delete();
        trevor.Delete();
        // A fresh array clears every step flag. stage itself is only reset by Start.
        setup = new bool[8];
    }
}
