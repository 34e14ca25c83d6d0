/*
 * Runs one heist setup mission as a state machine driven each game tick, with static fields
 * holding the current stage, every spawned entity and a six-slot `setup` flag array. `Start` must
 * run first, because it allocates `setup` and sets the stage to 1. After that, `onTick` does work
 * only while `MoreHeists` reports an active, unfailed mission whose `CurrentSetup` is 2. Stage 1
 * spawns the crew, a crate and three armored trucks with officers, then sends the trucks toward
 * `StationLoc`. Stages 2 to 5 have the player get wanted near the convoy, take the driver seat of
 * the lead truck with both crew aboard, lose the cops, park at `FactoryLoc` and then leave the
 * area. `Stop` ends the mission, deletes the spawned entities and resets the flags, and `onKeyUp`
 * lets the player put masks on the two crew peds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using GTA.Math;

public class DaddysLittleGirl_S2 : Script
{
    /// <summary>
    /// The handlers attached here run for the life of the script, so every check of mission state
    /// happens inside them rather than at subscription time.
    /// </summary>
    public DaddysLittleGirl_S2()
    {
        Tick += onTick;
        KeyUp += onKeyUp;

    }
    /// <summary>
    /// Mission step from 1 to 5. `Start` resets it to 1 and `Stop` leaves it unchanged, so a new
    /// run depends on `Start` being called.
    /// </summary>
    public static int stage = 1;
    /// <summary>
    /// Order matters: index 0 is the lead truck that carries the crate, the blip and the player,
    /// and indexes 1 and 2 are the escorts, all filled in stage 1.
    /// </summary>
    public static List<Vehicle> ConvoyCars = new List<Vehicle>();
    /// <summary>
    /// Holds the 18 officers seated into the convoy. They are deleted on player death and in
    /// `Stop`.
    /// </summary>
    public static List<Ped> SwatOfficers = new List<Ped>();
    public static Blip FactoryBlip;
    public static Vector3 StationLoc = new Vector3(-1051.754f, -855.0074f, 4.86819f);
    public static Vector3 FactoryLoc = new Vector3(692.8708f, -1011.795f, 22.73364f);
    /// <summary>
    /// `hasBeenWanted` records that the "lose the cops" text was shown, so the objective text and
    /// factory blip are restored only once after the wanted level drops to zero.
    /// </summary>
    public static bool hasBeenWanted = false, isWanted = false;
    public static Prop crate;
    public static Ped paige, franklin, trevor;
    public static Vehicle FranklinCar;
    /// <summary>
    /// Flags set once each: 0 marks trucks and crate spawned, 1 marks officers seated, 3 marks that
    /// the player took the lead truck, 4 marks the truck parked at the factory, and 5 marks the
    /// crew spawned. It stays null until `Start`, and both handlers index into it.
    /// </summary>
    public static bool[] setup;
    private void onTick(object sender, EventArgs e)
    {
        if (MoreHeists.InMission && !MoreHeists.IsDeadOrFailed)
        {
            // Checked every tick before any stage logic. If arrested during this setup, the
            // mission stops before `Utils.WasBusted` runs.
            var busted = Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, Game.Player, true);
            if (busted && MoreHeists.CurrentSetup == 2)
            {
                Stop();
                Utils.WasBusted();
            }
            if (MoreHeists.CurrentSetup == 2 && !busted)
            {
                // The `Count` guard covers the first stage-1 tick, before any truck exists. Only
                // the lead truck's destruction fails the mission; the escorts can be destroyed
                // freely.
                if (ConvoyCars.Count > 0 && ConvoyCars[0].IsDead)
                {
                    MoreHeists.IsDeadOrFailed = true;
                    RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_Mission_Global", "the_vehicle_was_destroyed", "NOOSE truck"), false);
                }
                else
                {
                    // The officers are deleted before the respawn handler runs, but the list is
                    // not cleared here.
                    if (Game.Player.Character.IsDead)
                    {
                        foreach (Ped officer in SwatOfficers)
                        {
                            officer.Delete();
                        }
                        RespawnHandler.PreventDeath();
                        RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_Mission_Global", "you_died"), true);
                    }
                    if (stage == 1)
                    {
                        // One-shot spawn done in a single tick. The crew has its own flag, index
                        // 5, so it is created at most once even if this block runs again.
                        if (!setup[0])
                        {
                            FranklinCar = Utils.SpawnCar(VehicleHash.Buffalo2, new Vector3(1277.794f, -1735.354f, 52.18415f), 298.4238f);
                            FranklinCar.PrimaryColor = VehicleColor.MetallicWhite;
                            FranklinCar.MarkAsNoLongerNeeded();
                            if (!setup[5])
                            {
                                franklin = Utils.BodyguardSpawner(PedHash.Franklin, new Vector3(1278.532f, -1733.003f, 52.41243f), 329.2124f, true, WeaponHash.CarbineRifle, WeaponHash.APPistol);
                                trevor = Utils.BodyguardSpawner(PedHash.Trevor, new Vector3(1280.116f, -1732.723f, 52.54506f), 7.441258f, true, WeaponHash.AssaultRifle, WeaponHash.APPistol);
                                setup[5] = true;
                            }
                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_2_Mission", "setup_2_mission_1"), 100000);
                            UI.Notify(MoreHeists.locale.getLang("Setup_Mission_Global", "put_mask_on", MoreHeists.HotKeys[2].ToString()));
                            // `Request(250)` waits up to 250 ms for the crate model to load before
                            // the prop is created.
                            Model crateModel = new Model("prop_mil_crate_02");
                            crateModel.Request(250);
                            crate = World.CreateProp(crateModel, new Vector3(2589.103f, -381.2126f, 92.40689f), true, false);
                            ConvoyCars.Add(Utils.SpawnCar(VehicleHash.Riot, new Vector3(2617.617f, -665.5976f, 47.8317f), 91.39037f));
                            ConvoyCars.Add(Utils.SpawnCar(VehicleHash.Riot, new Vector3(2604.887f, -666.5829f, 49.7511f), 91.39037f));
                            ConvoyCars.Add(Utils.SpawnCar(VehicleHash.Riot, new Vector3(2626.228f, -665.4374f, 46.43728f), 91.39037f));
                            ConvoyCars[0].AddBlip();
                            ConvoyCars[0].CurrentBlip.Color = BlipColor.Blue;
                            ConvoyCars[0].CanTiresBurst = false;
                            // Attaches the crate to the lead truck at offset (0, -2.2, 1) with -90
                            // degrees of Z rotation, so it rides behind the cab wherever the truck
                            // goes.
                            Function.Call(Hash.ATTACH_ENTITY_TO_ENTITY, crate, ConvoyCars[0], 0, 0f, -2.2f, 1f, 0f, 0f, -90f, false, false, false, false, 2, true);
                            // All three trucks stay frozen until the officers are seated and the
                            // drive task is issued in the following blocks.
                            ConvoyCars[0].FreezePosition = true;
                            ConvoyCars[1].FreezePosition = true;
                            ConvoyCars[2].FreezePosition = true;
                            setup[0] = true;
                        }
                        if (!setup[1] && setup[0])
                        {
                            // Seating plan: i=1 drives truck 0 (seat -1) and i=2 takes any free
                            // seat (-2) in it. i=3 drives truck 1 and i=4..10 fill it. i=11 drives
                            // truck 2 and i=12..18 fill it, giving 2 + 8 + 8 = 18 officers.
                            for (int i = 1; i <= 18; i++)
                            {
                                if (i <= 2)
                                {
                                    Ped officer = World.CreatePed(PedHash.Swat01SMY, new Vector3(2596.033f, -371.61f, 92.87775f));
                                    officer.Weapons.RemoveAll();
                                    officer.Weapons.Give(WeaponHash.CarbineRifle, 3000, false, true);
                                    officer.Weapons.Give(WeaponHash.Pistol, 1000, false, true);
                                    if (i == 1)
                                    {
                                        Function.Call(Hash.SET_PED_INTO_VEHICLE, officer, ConvoyCars[0], -1);
                                    }
                                    else
                                    {
                                        Function.Call(Hash.SET_PED_INTO_VEHICLE, officer, ConvoyCars[0], -2);
                                    }
                                    SwatOfficers.Add(officer);
                                }
                                else
                                {
                                    Ped officer = World.CreatePed(PedHash.Swat01SMY, new Vector3(2596.033f, -371.61f, 92.87775f));
                                    officer.Weapons.RemoveAll();
                                    officer.Weapons.Give(WeaponHash.CarbineRifle, 3000, false, true);
                                    officer.Weapons.Give(WeaponHash.Pistol, 1000, false, true);
                                    if (i > 2 && i <= 10)
                                    {
                                        if (i == 3)
                                        {
                                            Function.Call(Hash.SET_PED_INTO_VEHICLE, officer, ConvoyCars[1], -1);
                                        }
                                        else
                                        {
                                            Function.Call(Hash.SET_PED_INTO_VEHICLE, officer, ConvoyCars[1], -2);
                                        }
                                    }
                                    else if (i > 10)
                                    {
                                        if (i == 11)
                                        {
                                            Function.Call(Hash.SET_PED_INTO_VEHICLE, officer, ConvoyCars[2], -1);
                                        }
                                        else
                                        {
                                            Function.Call(Hash.SET_PED_INTO_VEHICLE, officer, ConvoyCars[2], -2);
                                        }
                                    }
                                    SwatOfficers.Add(officer);
                                }
                            }
                            setup[1] = true;
                        }
                        // Only the driver of each truck gets the long-range drive task, at speed
                        // 10 with driving style 5. `Wait(50)` yields between trucks, and setting
                        // stage 2 keeps this block from running again.
                        if (!setup[2] && setup[1])
                        {
                            foreach (Vehicle car in ConvoyCars)
                            {
                                car.FreezePosition = false;
                                car.SirenActive = true;
                                Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE, car.GetPedOnSeat(VehicleSeat.Driver), car, StationLoc.X, StationLoc.Y, StationLoc.Z, 10f, 5);
                                Script.Wait(50);
                            }
                            stage = 2;
                        }
                    }
                    else if (stage == 2)
                    {
                        // The distance is measured from the lead truck's driver ped, not the
                        // truck. Once that driver is within 25 units of the station, the convoy
                        // has arrived and the mission fails.
                        if (Utils.DistanceBetween(ConvoyCars[0].GetPedOnSeat(VehicleSeat.Driver), StationLoc) > 25f)
                        {
                            // Getting wanted within 250 units of the lead driver starts the
                            // hijack. Getting wanted farther away only asks the player to lose the
                            // cops, and the objective text returns when the wanted level clears.
                            if (Game.Player.WantedLevel > 0)
                            {
                                if (Utils.DistanceBetween(Game.Player.Character, ConvoyCars[0].GetPedOnSeat(VehicleSeat.Driver)) < 250f)
                                {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_2_Mission", "setup_2_mission_2"), 1000000);
                                    stage = 3;
                                }
                                else
                                {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"), 1000000);
                                    hasBeenWanted = true;
                                }
                            }
                            else
                            {
                                if (hasBeenWanted)
                                {
                                    hasBeenWanted = false;
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_2_Mission", "setup_2_mission_1"), 1000000);
                                }
                            }
                        }
                        else
                        {
                            MoreHeists.IsDeadOrFailed = true;
                            RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_2_Mission", "setup_2_mission_3"), false);
                        }
                    }
                    else if (stage == 3)
                    {
                        // Stage 3 waits until the player is the lead truck's driver. It then runs
                        // once: it shows the objective, adds the factory blip, opens doors 2 and 3
                        // and spawns `paige` before moving to stage 4.
                        if (Game.Player.Character.IsSittingInVehicle() && ConvoyCars[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character)
                        {
                            if (Game.Player.WantedLevel < 1)
                            {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_2_Mission", "setup_2_mission_4"), 1000000);
                            }
                            else
                            {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"), 1000000);
                            }

                            FactoryBlip = Utils.SpawnBlip(FactoryLoc, BlipColor.Yellow, true);
                            Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, ConvoyCars[0], 2, false, false);
                            Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, ConvoyCars[0], 3, false, false);

                            paige = Utils.SpawnPaige();

                            setup[3] = true;
                            stage = 4;
                        }
                    }
                    else if (stage == 4)
                    {
                        // Stage 4 makes progress only while the player drives the lead truck with
                        // both crew inside; otherwise it only shows a reminder subtitle.
                        if (Game.Player.Character.IsSittingInVehicle() && ConvoyCars[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character)
                        {
                            if (franklin.IsInVehicle(ConvoyCars[0]) && trevor.IsInVehicle(ConvoyCars[0]))
                            {
                                if (!setup[3])
                                {
                                    FactoryBlip = Utils.SpawnBlip(FactoryLoc, BlipColor.Yellow, true);
                                    Game.Player.WantedLevel = 5;
                                    setup[3] = true;
                                }

                                // While wanted, the factory blip is removed. When the wanted level
                                // reaches zero, `hasBeenWanted` restores the blip and text once,
                                // and coming within 200 units of `FactoryLoc` moves to stage 5.
                                if (Game.Player.WantedLevel > 0)
                                {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"), 1000000);
                                    hasBeenWanted = true;
                                    FactoryBlip.Remove();
                                }
                                else
                                {
                                    if (hasBeenWanted)
                                    {
                                        UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_2_Mission", "setup_2_mission_4"), 1000000);
                                        FactoryBlip = Utils.SpawnBlip(FactoryLoc, BlipColor.Yellow, true);
                                        hasBeenWanted = false;
                                    }
                                    if (Utils.DistanceBetween(Game.Player.Character, FactoryLoc) < 200f)
                                    {
                                        stage = 5;
                                    }
                                }
                            }
                            else
                            {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "trevor_franklin_in_vehicle", "truck"), 1000000);
                            }
                        }
                        else
                        {
                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "get_back_in_car", "truck"), 1000000);
                        }
                    }
                    else if (stage == 5)
                    {
                        // Stage 5 still reacts to a wanted level by pulling the blip. Once
                        // unwanted, however, it no longer checks who is in the truck, and delivery
                        // is judged only by the lead truck's position.
                        if (Game.Player.WantedLevel > 0)
                        {
                            if (Game.Player.Character.IsSittingInVehicle() && ConvoyCars[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character)
                            {
                                if (franklin.IsInVehicle(ConvoyCars[0]) && trevor.IsInVehicle(ConvoyCars[0]))
                                {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"), 1000000);
                                }
                                else
                                {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "trevor_franklin_in_vehicle", "truck"), 1000000);
                                }
                            }
                            else
                            {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "get_back_in_car", "truck"), 1000000);
                            }
                            hasBeenWanted = true;
                            FactoryBlip.Remove();
                        }
                        else
                        {
                            if (hasBeenWanted)
                            {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_2_Mission", "setup_2_mission_4"), 1000000);
                                FactoryBlip = Utils.SpawnBlip(FactoryLoc, BlipColor.Yellow, true);
                                hasBeenWanted = false;
                            }

                            if (Utils.DistanceBetween(Game.Player.Character, FactoryLoc) < 100f && !setup[4])
                            {
                                // Called every tick while within 100 units and not yet delivered,
                                // because the native draws the marker for one frame only. It draws
                                // a type-2 marker rotated 180 degrees on X, at 0.5 scale, with
                                // color 204,204,1 and alpha 100.
                                Function.Call(Hash.DRAW_MARKER, 2, FactoryLoc.X, FactoryLoc.Y, FactoryLoc.Z, 0f, 0f, 0f, 180f, 0f, 0f, 0.5f, 0.5f, 0.5f, 204, 204, 1, 100, false, true, 1, false, false, false, false);
                            }
                            // Delivery means the lead truck is within 2 units of `FactoryLoc`.
                            // `setup[4]` latches it, so the blip removal and the speed reset to 0
                            // happen once and the marker stops drawing.
                            if (World.GetDistance(ConvoyCars[0].Position, FactoryLoc) < 2f && !setup[4])
                            {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "leave_the_area"), 1000000);
                                FactoryBlip.Remove();
                                ConvoyCars[0].Speed = 0f;
                                setup[4] = true;
                            }

                            // After delivery, the player must move more than 100 units from the
                            // factory. Success is shown, `Stop` cleans up, and progress is then
                            // saved with the values 1 and 3.
                            if (Utils.DistanceBetween(Game.Player.Character, FactoryLoc) > 100f && setup[4])
                            {
                                RespawnHandler.FakeHeistSuccess("Setup: SWAT");
                                Stop();
                                Utils.SaveHeistProgress(1, 3);
                            }
                        }
                    }
                }
            }

        }
    }

    private void onKeyUp(object sender, KeyEventArgs e)
    {
        // Reacts to the third configured hotkey only during an active, unfailed mission.
        if (e.KeyCode == MoreHeists.HotKeys[2] && MoreHeists.InMission && !MoreHeists.IsDeadOrFailed)
        {
            if (MoreHeists.CurrentSetup == 2)
            {
                // `setup[0]` is set in the same block that spawns `franklin` and `trevor`, so both
                // peds exist by the time masks are applied.
                if (setup[0])
                {
                    Utils.PutMasksOn(trevor, franklin);
                }
            }
        }
    }

    /// <summary>
    /// Must run before the first tick of a mission: it resets the stage and replaces `setup` with
    /// six false flags that both handlers read.
    /// </summary>
    public static void Start()
    {
        stage = 1;
        setup = new bool[6];
    }

    /// <summary>
    /// Clears the mission flags first, so `onTick` and `onKeyUp` stop acting on later frames, then
    /// deletes the entities spawned in the stages above.
    /// </summary>
    public static void Stop()
    {
        Game.MissionFlag = false;
        MoreHeists.InMission = false;
        // The list is empty if the mission ends before stage 1 spawns the trucks. The lead truck's
        // blip is removed before the vehicles are deleted.
        if (ConvoyCars.Count > 0)
        {
            ConvoyCars[0].CurrentBlip.Remove();
        }
        foreach (Vehicle car in ConvoyCars)
        {
            car.Delete();
        }
        foreach (Ped officer in SwatOfficers)
        {
            officer.Delete();
        }
        SwatOfficers.Clear();
        if (crate != null && crate.Exists())
        {
            crate.Delete();
        }

        if (paige != null && paige.Exists())
        {
            paige.Delete();
        }

        if (FactoryBlip != null && FactoryBlip.Exists())
        {
            FactoryBlip.Remove();
        }

        // `setup[3]` is set when the player took over the lead truck, and only then is the
        // player's component slot 8 set back to variation 0.
        if (setup[3])
        {
            Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character, 8, 0, 0, 0);
        }

        // Clearing the list makes the next run's index 0 the new lead truck, and it makes the
        // `Count` check in `onTick` see an empty convoy until stage 1 spawns again.
        ConvoyCars.Clear();
        FranklinCar.Delete();
        franklin.Delete();
        trevor.Delete();
        // A fresh array rather than null, so a late `onKeyUp` or tick that reads `setup` sees all
        // flags false.
        setup = new bool[6];
    }
}
