/*
 * Resets a heist mission to a checkpoint after the player dies or fails, and plays the fake fail
 * and pass sequences around those resets. Heist1 picks a branch from the setup number (1 to 4 for
 * the setup missions, 5 for the finale) and from the stage. Each branch first calls RespawnPlayer,
 * which blocks for the whole FakeHeistFailed sequence and only then moves the player. The branch
 * then rebuilds the mission's static state: it deletes spawned entities, spawns what the
 * checkpoint needs, replaces the setup flag array and sometimes rewinds the stage. State flows one
 * way, from here into static fields of the mission classes and MoreHeists, and the class keeps no
 * fields of its own.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.Native;
using System.Media;
using System.Windows.Forms;

/// <summary>
/// Derives from Script, but every member is static and nothing is overridden or subscribed, so
/// these methods run on whichever script calls them. Script.Wait inside them pauses that calling
/// script.
/// </summary>
public class RespawnHandler : Script
{
    /// <summary>
    /// setup selects the mission and stage selects the checkpoint within it. A pair with no case,
    /// such as setup 2 with stage 6, skips every respawn and reset but still runs the three closing
    /// lines. reason becomes the fail text, and wasdead switches on the death-restart handling in
    /// FakeHeistFailed. Because each branch calls RespawnPlayer first, all cleanup below happens
    /// only after the roughly 11.2 second fail sequence has returned.
    /// </summary>
    public static void Heist1(int setup, int stage, String reason, Boolean wasdead = false)
    {
        switch (setup)
        {
            case 1:
                switch (stage)
                {
                    // Stage 1 checkpoint: the player returns to the shared starting spot, the
                    // location blip is removed, and the array is replaced with six false flags, so
                    // every step of this setup runs again.
                    case 1:
                        RespawnPlayer(new Vector3(1276.933F, -1725.531F, 54.65F), 207.3358F, reason, wasdead);
                        DaddysLittleGirl_S1.setup[0] = false;
                        DaddysLittleGirl_S1.setup[1] = false;
                        DaddysLittleGirl_S1.GangMemberLocBlip.Remove();
                        DaddysLittleGirl_S1.setup = new Boolean[] { false, false, false, false, false, false };
                        break;
                    // Stage 2 rewinds to stage 1 with only flag 0 set. The gang member, his car,
                    // the truck and the gang peds are all deleted, so nothing from the failed
                    // attempt remains.
                    case 2:
                        RespawnPlayer(new Vector3(347.4372F, -1740.857F, 28.90214F), 143.4873F, reason, wasdead);
                        DaddysLittleGirl_S1.stage = 1;
                        DaddysLittleGirl_S1.GangMemberCar.Delete();
                        // The blip is removed while the ped still exists, because it is reached
                        // through the ped's CurrentBlip.
                        DaddysLittleGirl_S1.GangMember.CurrentBlip.Remove();
                        DaddysLittleGirl_S1.GangMember.Delete();
                        // The truck may not have been spawned yet, hence the null and Exists test
                        // before deleting it.
                        if (DaddysLittleGirl_S1.DrugsTruck != null && DaddysLittleGirl_S1.DrugsTruck.Exists())
                        {
                            DaddysLittleGirl_S1.DrugsTruck.Delete();
                        }

                        foreach (Ped p in DaddysLittleGirl_S1.GangMembers)
                        {
                            p.Delete();
                        }
                        DaddysLittleGirl_S1.setup = new Boolean[] { true, false, false, false, false, false };
                        break;
                    // Stage 3 checkpoint: the final array { true, true, true, false, true, false }
                    // marks indices 0, 1, 2 and 4 as done and leaves 3 and 5 to run again. The
                    // stage number is not changed here.
                    case 3:
                        RespawnPlayer(new Vector3(64.54906F, -2605.264F, 6.002545F), 143.4873F, reason, wasdead);
                        DaddysLittleGirl_S1.setup[5] = false;
                        // Removes the blip on MoreHeists.Lester, so that ped must carry a blip
                        // when this branch runs.
                        MoreHeists.Lester.CurrentBlip.Remove();
                        if (DaddysLittleGirl_S1.DrugsTruck != null && DaddysLittleGirl_S1.DrugsTruck.Exists())
                        {
                            DaddysLittleGirl_S1.DrugsTruck.Delete();
                        }

                        foreach (Ped p in DaddysLittleGirl_S1.GangMembers)
                        {
                            p.Delete();
                        }
                        DaddysLittleGirl_S1.setup = new Boolean[] { true, true, true, false, true, false };
                        break;
                }
                break;
            // Second setup: the mission's stage is also stored in DaddysLittleGirl_S2.stage, which
            // some branches rewind.
            case 2:
                switch (stage)
                {
                    // Stages 1 to 3 share one checkpoint at the common start spot, and both
                    // companion peds are placed on the player's own spawn point and heading.
                    case 1:
                    case 2:
                    case 3:
                        RespawnPlayer(new Vector3(1276.933F, -1725.531F, 54.65F), 207.3358F, reason, wasdead);
                        RespawnPed(DaddysLittleGirl_S2.franklin, new Vector3(1276.933F, -1725.531F, 54.65F), 207.3358F);
                        RespawnPed(DaddysLittleGirl_S2.trevor, new Vector3(1276.933F, -1725.531F, 54.65F), 207.3358F);
                        // Only the last of the six flags stays set, and the stage is forced back
                        // to 1 further down.
                        DaddysLittleGirl_S2.setup = new Boolean[] { false, false, false, false, false, true };

                        // The convoy cars and SWAT peds are deleted one by one. ConvoyCars is
                        // emptied afterwards, so the next attempt starts from an empty list.
                        foreach (Vehicle v in DaddysLittleGirl_S2.ConvoyCars)
                        {
                            v.Delete();
                        }
                        foreach (Ped p in DaddysLittleGirl_S2.SwatOfficers)
                        {
                            p.Delete();
                        }
                        if (DaddysLittleGirl_S2.crate != null && DaddysLittleGirl_S2.crate.Exists())
                        {
                            DaddysLittleGirl_S2.crate.Delete();
                        }
                        DaddysLittleGirl_S2.ConvoyCars.Clear();
                        DaddysLittleGirl_S2.FranklinCar.Delete();
                        DaddysLittleGirl_S2.stage = 1;
                        break;
                    // Stage 4 checkpoint, with flags 0 to 2 and 5 set. A new crate and a new Riot
                    // are spawned, and the crate is attached to the Riot, so the attempt resumes
                    // with the crate already riding on the vehicle.
                    case 4:
                        RespawnPlayer(new Vector3(2094.409F, -873.1101F, 79.14905F), 281.2483F, reason, wasdead);
                        RespawnPed(DaddysLittleGirl_S2.franklin, new Vector3(2094.409F, -873.1101F, 79.14905F), 281.2483F);
                        // The trevor ped goes one unit lower on z than the player and franklin;
                        // the x, y and heading are the same.
                        RespawnPed(DaddysLittleGirl_S2.trevor, new Vector3(2094.409F, -873.1101F, 78.14905F), 281.2483F);
                        DaddysLittleGirl_S2.setup = new Boolean[] { true, true, true, false, false, true };

                        foreach (Vehicle v in DaddysLittleGirl_S2.ConvoyCars)
                        {
                            v.Delete();
                        }
                        foreach (Ped p in DaddysLittleGirl_S2.SwatOfficers)
                        {
                            p.Delete();
                        }
                        if (DaddysLittleGirl_S2.crate != null && DaddysLittleGirl_S2.crate.Exists())
                        {
                            DaddysLittleGirl_S2.crate.Delete();
                        }
                        // Request(250) waits up to 250 ms for the model to load. The prop is
                        // created at a fixed position as a dynamic object that is not snapped to
                        // the ground, and the attach call below then moves it onto the Riot.
                        Model crateModel = new Model("prop_mil_crate_02");
                        crateModel.Request(250);
                        DaddysLittleGirl_S2.crate = World.CreateProp(crateModel, new Vector3(2589.103F, -381.2126F, 92.40689F), true, false);



                        // The list is cleared before the Add so the new Riot becomes index 0, and
                        // every following line relies on that index.
                        DaddysLittleGirl_S2.ConvoyCars.Clear();
                        DaddysLittleGirl_S2.FranklinCar.Delete();
                        DaddysLittleGirl_S2.ConvoyCars.Add(Utils.SpawnCar(VehicleHash.Riot, new Vector3(2089.885F, -874.6481F, 79.15127F), 281.2483F));
                        // Attaches the crate to bone 0 of the Riot at local offset (0, -2.2, 1.0),
                        // which is 2.2 units along the vehicle's negative y axis and 1 unit up,
                        // rotated -90 degrees about z. Collision is off and the rotation is fixed.
                        Function.Call(Hash.ATTACH_ENTITY_TO_ENTITY, DaddysLittleGirl_S2.crate, DaddysLittleGirl_S2.ConvoyCars[0], 0, 0.0f, -2.2f, 1.0f, 0.0f, 0.0f, -90.0f, false, false, false, false, 2, true);
                        // Opens doors 2 and 3 at once (the last argument is true) rather than
                        // animating them.
                        Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, DaddysLittleGirl_S2.ConvoyCars[0], 2, false, true);
                        Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, DaddysLittleGirl_S2.ConvoyCars[0], 3, false, true);
                        // A blue blip marks the rebuilt vehicle on the map.
                        DaddysLittleGirl_S2.ConvoyCars[0].AddBlip();
                        DaddysLittleGirl_S2.ConvoyCars[0].CurrentBlip.Color = BlipColor.Blue;
                        // Only the stage 4 branch sets isWanted; stage 5 rebuilds the same vehicle
                        // and crate without touching it.
                        DaddysLittleGirl_S2.isWanted = true;
                        break;
                    // Stage 5 checkpoint, with flags 0 to 3 and 5 set. The crate and Riot are
                    // rebuilt the same way as in stage 4, and the Riot is placed 4 units along x
                    // from the player's spawn.
                    case 5:
                        RespawnPlayer(new Vector3(740.7856F, -981.6956F, 24.73232F), 96.08937F, reason, wasdead);
                        RespawnPed(DaddysLittleGirl_S2.franklin, new Vector3(740.7856F, -981.6956F, 24.73232F), 96.08937F);
                        RespawnPed(DaddysLittleGirl_S2.trevor, new Vector3(740.7856F, -981.6956F, 24.73232F), 96.08937F);
                        DaddysLittleGirl_S2.setup = new Boolean[] { true, true, true, true, false, true };

                        foreach (Vehicle v in DaddysLittleGirl_S2.ConvoyCars)
                        {
                            v.Delete();
                        }
                        foreach (Ped p in DaddysLittleGirl_S2.SwatOfficers)
                        {
                            p.Delete();
                        }
                        if (DaddysLittleGirl_S2.crate != null && DaddysLittleGirl_S2.crate.Exists())
                        {
                            DaddysLittleGirl_S2.crate.Delete();
                        }
                        Model crateModel2 = new Model("prop_mil_crate_02");
                        crateModel2.Request(250);
                        DaddysLittleGirl_S2.crate = World.CreateProp(crateModel2, new Vector3(2589.103F, -381.2126F, 92.40689F), true, false);



                        DaddysLittleGirl_S2.ConvoyCars.Clear();
                        DaddysLittleGirl_S2.FranklinCar.Delete();
                        DaddysLittleGirl_S2.ConvoyCars.Add(Utils.SpawnCar(VehicleHash.Riot, new Vector3(744.7856F, -981.6956F, 24.73232F), 96.08937F));
                        Function.Call(Hash.ATTACH_ENTITY_TO_ENTITY, DaddysLittleGirl_S2.crate, DaddysLittleGirl_S2.ConvoyCars[0], 0, 0.0f, -2.2f, 1.0f, 0.0f, 0.0f, -90.0f, false, false, false, false, 2, true);
                        Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, DaddysLittleGirl_S2.ConvoyCars[0], 2, false, true);
                        Function.Call(Hash.SET_VEHICLE_DOOR_OPEN, DaddysLittleGirl_S2.ConvoyCars[0], 3, false, true);
                        DaddysLittleGirl_S2.ConvoyCars[0].AddBlip();
                        DaddysLittleGirl_S2.ConvoyCars[0].CurrentBlip.Color = BlipColor.Blue;
                        break;
                }
                break;
            // Third setup: several branches tear down the same four entity lists before spawning
            // the checkpoint's own vehicles.
            case 3:
                switch (stage)
                {
                    // Stage 1: the companions return to the start with a new white Buffalo2, and
                    // only flag 0 of seven is set.
                    case 1:
                        RespawnPlayer(new Vector3(1276.933F, -1725.531F, 54.65F), 207.3358F, reason, wasdead);
                        RespawnPed(DaddysLittleGirl_S3.franklin, new Vector3(1276.933F, -1725.531F, 54.65F), 207.3358F);
                        RespawnPed(DaddysLittleGirl_S3.trevor, new Vector3(1276.933F, -1725.531F, 54.65F), 207.3358F);
                        // The old car is deleted before the field is reassigned; reassigning first
                        // would leave the old entity with no reference to delete it through.
                        DaddysLittleGirl_S3.FranklinCar.Delete();
                        DaddysLittleGirl_S3.FranklinCar = Utils.SpawnCar(VehicleHash.Buffalo2, new Vector3(1277.794F, -1735.354F, 52.18415F), 298.4238F);
                        DaddysLittleGirl_S3.FranklinCar.PrimaryColor = VehicleColor.MetallicWhite;
                        DaddysLittleGirl_S3.setup = new Boolean[] { true, false, false, false, false, false, false };

                        break;
                    // Stages 2 and 3 both resume at stage 2 with all seven flags false.
                    case 2:
                    case 3:
                        RespawnPlayer(new Vector3(3343.703F, 3680.601F, 41.76837F), 352.7678F, reason, wasdead);
                        RespawnPed(DaddysLittleGirl_S3.franklin, new Vector3(3343.703F, 3680.601F, 41.76837F), 352.7678F);
                        RespawnPed(DaddysLittleGirl_S3.trevor, new Vector3(3343.703F, 3680.601F, 41.76837F), 352.7678F);
                        // Resets the player group and the mission group to Neutral, so the
                        // respawned player does not start the attempt with the groups still
                        // hostile.
                        World.SetRelationshipBetweenGroups(Relationship.Neutral, DaddysLittleGirl_S3.playerRelationgroup, DaddysLittleGirl_S3.relationgroup);

                        foreach (Ped p in DaddysLittleGirl_S3.ShootingGuys)
                        {
                            p.Delete();
                        }
                        foreach (Ped p in DaddysLittleGirl_S3.Reinforcements)
                        {
                            p.Delete();
                        }
                        foreach (Vehicle v in DaddysLittleGirl_S3.LabVehicles)
                        {
                            v.Delete();
                        }
                        foreach (Vehicle v in DaddysLittleGirl_S3.ReinforcementsVehicles)
                        {
                            v.Delete();
                        }
                        // Only LabVehicles and ShootingGuys are emptied after the deletes; the two
                        // reinforcement lists keep their entries.
                        DaddysLittleGirl_S3.LabVehicles.Clear();
                        DaddysLittleGirl_S3.ShootingGuys.Clear();
                        // Stops and disables the timer and resets total to 120, so the next
                        // attempt counts from the same starting value.
                        DaddysLittleGirl_S3._timer.Stop();
                        DaddysLittleGirl_S3._timer.Enabled = false;
                        DaddysLittleGirl_S3.total = 120;

                        DaddysLittleGirl_S3.FranklinCar.Delete();
                        DaddysLittleGirl_S3.FranklinCar = Utils.SpawnCar(VehicleHash.Buffalo2, new Vector3(3342.327F, 3677.216F, 42.27683F), 318.2381F);
                        DaddysLittleGirl_S3.FranklinCar.PrimaryColor = VehicleColor.MetallicWhite;

                        DaddysLittleGirl_S3.setup = new Boolean[] { false, false, false, false, false, false, false };
                        DaddysLittleGirl_S3.stage = 2;
                        break;
                    // Stage 4: everything from the fight is removed, and three lab vehicles are
                    // spawned in the order Insurgent2, Savage, Mesa3. Index 0 is therefore the
                    // Insurgent2 that receives the black and green paint. FranklinCar is deleted
                    // here and not replaced.
                    case 4:
                        RespawnPlayer(new Vector3(3601.975F, 3663.076F, 33.87175F), 101.0428F, reason, wasdead);
                        RespawnPed(DaddysLittleGirl_S3.franklin, new Vector3(3601.975F, 3663.076F, 33.87175F), 101.0428F);
                        RespawnPed(DaddysLittleGirl_S3.trevor, new Vector3(3601.975F, 3663.076F, 33.87175F), 101.0428F);

                        foreach (Ped p in DaddysLittleGirl_S3.ShootingGuys)
                        {
                            p.Delete();
                        }
                        foreach (Ped p in DaddysLittleGirl_S3.Reinforcements)
                        {
                            p.Delete();
                        }
                        foreach (Vehicle v in DaddysLittleGirl_S3.LabVehicles)
                        {
                            v.Delete();
                        }
                        foreach (Vehicle v in DaddysLittleGirl_S3.ReinforcementsVehicles)
                        {
                            v.Delete();
                        }
                        DaddysLittleGirl_S3.LabVehicles.Clear();
                        DaddysLittleGirl_S3.ShootingGuys.Clear();
                        DaddysLittleGirl_S3.FranklinCar.Delete();
                        DaddysLittleGirl_S3._timer.Stop();
                        DaddysLittleGirl_S3._timer.Enabled = false;
                        DaddysLittleGirl_S3.total = 120;
                        DaddysLittleGirl_S3.LabVehicles.Add(Utils.SpawnCar(VehicleHash.Insurgent2, new Vector3(3596.73F, 3661.643F, 33.87176F), 75.35436F));
                        DaddysLittleGirl_S3.LabVehicles.Add(Utils.SpawnCar(VehicleHash.Savage, new Vector3(3462.886F, 3695.703F, 32.72597F), 51.11189F));
                        DaddysLittleGirl_S3.LabVehicles.Add(Utils.SpawnCar(VehicleHash.Mesa3, new Vector3(3549.704F, 3667.86F, 33.92676F), 349.6047F));

                        DaddysLittleGirl_S3.LabVehicles[0].PrimaryColor = VehicleColor.MatteBlack;
                        DaddysLittleGirl_S3.LabVehicles[0].SecondaryColor = VehicleColor.MatteGreen;

                        DaddysLittleGirl_S3.setup = new Boolean[] { true, false, false, false, false, false, false };
                        break;
                    // Stage 5: a single lab vehicle is rebuilt 4 units along x from the spawn and
                    // FactoryBlip is removed. The timer and total are left as they are.
                    case 5:
                        RespawnPlayer(new Vector3(740.7856F, -981.6956F, 24.73232F), 96.08937F, reason, wasdead);
                        RespawnPed(DaddysLittleGirl_S3.franklin, new Vector3(740.7856F, -981.6956F, 24.73232F), 96.08937F);
                        RespawnPed(DaddysLittleGirl_S3.trevor, new Vector3(740.7856F, -981.6956F, 24.73232F), 96.08937F);

                        foreach (Ped p in DaddysLittleGirl_S3.ShootingGuys)
                        {
                            p.Delete();
                        }
                        foreach (Ped p in DaddysLittleGirl_S3.Reinforcements)
                        {
                            p.Delete();
                        }
                        foreach (Vehicle v in DaddysLittleGirl_S3.LabVehicles)
                        {
                            v.Delete();
                        }
                        foreach (Vehicle v in DaddysLittleGirl_S3.ReinforcementsVehicles)
                        {
                            v.Delete();
                        }
                        DaddysLittleGirl_S3.LabVehicles.Clear();

                        // After the Clear above, this Insurgent2 is the only entry, so it is index
                        // 0 for the paint lines.
                        DaddysLittleGirl_S3.LabVehicles.Add(Utils.SpawnCar(VehicleHash.Insurgent2, new Vector3(744.7856F, -981.6956F, 24.73232F), 96.08937F));

                        DaddysLittleGirl_S3.LabVehicles[0].PrimaryColor = VehicleColor.MatteBlack;
                        DaddysLittleGirl_S3.LabVehicles[0].SecondaryColor = VehicleColor.MatteGreen;

                        DaddysLittleGirl_S3.FactoryBlip.Remove();
                        DaddysLittleGirl_S3.setup = new Boolean[] { true, false, false, false, false, false, false };

                        break;
                }
                break;
            // Fourth setup: Vehicles and Rednecks are emptied of entities at every checkpoint, and
            // the later checkpoints spawn their own replacements.
            case 4:
                switch (stage)
                {
                    // Stage 1: vehicles, rednecks and the park blip are deleted, and only flag 0
                    // of eight is set. The stage number is not changed.
                    case 1:
                        RespawnPlayer(new Vector3(1276.933F, -1725.531F, 54.65F), 207.3358F, reason, wasdead);
                        RespawnPed(DaddysLittleGirl_S4.franklin, new Vector3(1276.933F, -1725.531F, 54.65F), 207.3358F);
                        RespawnPed(DaddysLittleGirl_S4.trevor, new Vector3(1276.933F, -1725.531F, 54.65F), 207.3358F);

                        foreach (Vehicle v in DaddysLittleGirl_S4.Vehicles)
                        {
                            v.Delete();
                        }
                        if (DaddysLittleGirl_S4.ParkNearLocBlip != null && DaddysLittleGirl_S4.ParkNearLocBlip.Exists())
                        {
                            DaddysLittleGirl_S4.ParkNearLocBlip.Remove();
                        }
                        foreach (Ped p in DaddysLittleGirl_S4.Rednecks)
                        {
                            p.Delete();
                        }

                        DaddysLittleGirl_S4.setup = new Boolean[] { true, false, false, false, false, false, false, false };

                        break;
                    // Stages 2 and 3 resume at stage 2: a new white Buffalo2, two Hillbilly peds,
                    // a Buzzard and a Rebel are spawned, and the group relation goes back to
                    // Neutral.
                    case 2:
                    case 3:
                        RespawnPlayer(new Vector3(2288.64F, 3046.388F, 46.11491F), 328.8355F, reason, wasdead);
                        RespawnPed(DaddysLittleGirl_S4.franklin, new Vector3(2288.64F, 3046.388F, 46.11491F), 328.8355F);
                        RespawnPed(DaddysLittleGirl_S4.trevor, new Vector3(2288.64F, 3046.388F, 46.11491F), 328.8355F);
                        DaddysLittleGirl_S4.FranklinCar.Delete();
                        DaddysLittleGirl_S4.FranklinCar = Utils.SpawnCar(VehicleHash.Buffalo2, new Vector3(2291.307F, 3047.32F, 46.21259F), 338.4033F);
                        DaddysLittleGirl_S4.FranklinCar.PrimaryColor = VehicleColor.MetallicWhite;

                        foreach (Vehicle v in DaddysLittleGirl_S4.Vehicles)
                        {
                            v.Delete();
                        }
                        DaddysLittleGirl_S4.Vehicles.Clear();
                        // Either blip may not exist yet at this point, so each is tested before
                        // removal.
                        if (DaddysLittleGirl_S4.HelipadLocBlip != null && DaddysLittleGirl_S4.HelipadLocBlip.Exists())
                        {
                            DaddysLittleGirl_S4.HelipadLocBlip.Remove();
                        }
                        if (DaddysLittleGirl_S4.ParkNearLocBlip != null && DaddysLittleGirl_S4.ParkNearLocBlip.Exists())
                        {
                            DaddysLittleGirl_S4.ParkNearLocBlip.Remove();
                        }
                        foreach (Ped p in DaddysLittleGirl_S4.Rednecks)
                        {
                            p.Delete();
                        }
                        DaddysLittleGirl_S4.Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly01AMM, new Vector3(2339.972F, 3136.663F, 48.20874F), 95.33556F, false));
                        DaddysLittleGirl_S4.Rednecks.Add(Utils.SpawnPed(PedHash.Hillbilly01AMM, new Vector3(2328.526F, 3099.397F, 48.13195F), 101.8609F, false));

                        DaddysLittleGirl_S4.Vehicles.Add(Utils.SpawnCar(VehicleHash.Buzzard, new Vector3(2408.268F, 3105.308F, 48.19858F), 237.2104F));
                        DaddysLittleGirl_S4.Vehicles.Add(Utils.SpawnCar(VehicleHash.Rebel, new Vector3(2327.929F, 3103.003F, 48.1578F), 344.9283F));

                        World.SetRelationshipBetweenGroups(Relationship.Neutral, DaddysLittleGirl_S4.playerRelationgroup, DaddysLittleGirl_S4.relationgroup);
                        DaddysLittleGirl_S4.setup = new Boolean[] { true, false, false, false, false, false, false, false };
                        DaddysLittleGirl_S4.stage = 2;

                        break;
                    // Stages 4 and 5 resume at stage 4 with flags 0 to 3 set. Here the companions
                    // are deleted and spawned again through BodyguardSpawner with a rifle and a
                    // pistol each, instead of being moved.
                    case 4:
                    case 5:
                        RespawnPlayer(new Vector3(2404.113F, 3101.609F, 48.21894F), 316.2333F, reason, wasdead);
                        // The old peds are deleted before the fields are reassigned, so the
                        // previous entities do not linger.
                        DaddysLittleGirl_S4.franklin.Delete();
                        DaddysLittleGirl_S4.trevor.Delete();
                        DaddysLittleGirl_S4.franklin = Utils.BodyguardSpawner(PedHash.Franklin, new Vector3(2404.113F, 3101.609F, 48.21894F), 316.2333F, true, WeaponHash.CarbineRifle, WeaponHash.APPistol);
                        DaddysLittleGirl_S4.trevor = Utils.BodyguardSpawner(PedHash.Trevor, new Vector3(2404.113F, 3101.609F, 48.21894F), 316.2333F, true, WeaponHash.AssaultRifle, WeaponHash.APPistol);
                        foreach (Vehicle v in DaddysLittleGirl_S4.Vehicles)
                        {
                            v.Delete();
                        }
                        DaddysLittleGirl_S4.Vehicles.Clear();
                        if (DaddysLittleGirl_S4.HelipadLocBlip != null && DaddysLittleGirl_S4.HelipadLocBlip.Exists())
                        {
                            DaddysLittleGirl_S4.HelipadLocBlip.Remove();
                        }
                        if (DaddysLittleGirl_S4.ParkNearLocBlip != null && DaddysLittleGirl_S4.ParkNearLocBlip.Exists())
                        {
                            DaddysLittleGirl_S4.ParkNearLocBlip.Remove();
                        }
                        foreach (Ped p in DaddysLittleGirl_S4.Rednecks)
                        {
                            p.Delete();
                        }
                        // Rebuilds one Buzzard and five Rebels, in that order, at fixed positions.
                        DaddysLittleGirl_S4.Vehicles.Add(Utils.SpawnCar(VehicleHash.Buzzard, new Vector3(2408.268F, 3105.308F, 48.19858F), 237.2104F));
                        DaddysLittleGirl_S4.Vehicles.Add(Utils.SpawnCar(VehicleHash.Rebel, new Vector3(2392.651F, 3115.961F, 48.15177F), 308.0641F));
                        DaddysLittleGirl_S4.Vehicles.Add(Utils.SpawnCar(VehicleHash.Rebel, new Vector3(2410.42F, 3097.497F, 48.15289F), 237.5529F));
                        DaddysLittleGirl_S4.Vehicles.Add(Utils.SpawnCar(VehicleHash.Rebel, new Vector3(2383.342F, 3144.178F, 47.28467F), 54.55754F));
                        DaddysLittleGirl_S4.Vehicles.Add(Utils.SpawnCar(VehicleHash.Rebel, new Vector3(2329.264F, 3145.714F, 48.15592F), 33.33453F));
                        DaddysLittleGirl_S4.Vehicles.Add(Utils.SpawnCar(VehicleHash.Rebel, new Vector3(2319.294F, 3139.348F, 48.19287F), 119.107F));

                        DaddysLittleGirl_S4.setup = new Boolean[] { true, true, true, true, false, false, false, false };
                        DaddysLittleGirl_S4.stage = 4;

                        break;
                }
                break;

            // Finale branches; the finale uses eleven setup flags.
            case 5:
                switch (stage)
                {
                    // Stage 1 tears down the whole finale. Its vehicles, crate, paige, blip, car
                    // and both companions are deleted without being respawned, and all eleven
                    // flags are cleared.
                    case 1:
                        {
                            RespawnPlayer(new Vector3(1276.933F, -1725.531F, 54.65F), 207.3358F, reason, wasdead);

                            if (DaddysLittleGirl_Finale.GoToBlip != null && DaddysLittleGirl_Finale.GoToBlip.Exists())
                            {
                                DaddysLittleGirl_Finale.GoToBlip.Remove();
                            }
                            foreach (Vehicle v in DaddysLittleGirl_Finale.OwnVehicles)
                            {
                                v.Delete();
                            }
                            DaddysLittleGirl_Finale.OwnVehicles.Clear();
                            if (DaddysLittleGirl_Finale.crate != null && DaddysLittleGirl_Finale.crate.Exists())
                            {
                                DaddysLittleGirl_Finale.crate.Delete();
                            }
                            if (DaddysLittleGirl_Finale.paige != null && DaddysLittleGirl_Finale.paige.Exists())
                            {
                                DaddysLittleGirl_Finale.paige.Delete();
                            }
                            if (DaddysLittleGirl_Finale.GoToBlip != null && DaddysLittleGirl_Finale.GoToBlip.Exists())
                            {
                                DaddysLittleGirl_Finale.GoToBlip.Remove();
                            }
                            DaddysLittleGirl_Finale.FranklinCar.Delete();
                            DaddysLittleGirl_Finale.franklin.Delete();
                            DaddysLittleGirl_Finale.trevor.Delete();
                            DaddysLittleGirl_Finale.setup = new Boolean[] { false, false, false, false, false, false, false, false, false, false, false };

                            break;
                        }
                    // Stage 2 rebuilds the scene at the start of the finale: a black Insurgent2
                    // that cannot be driven, and paige spawned again as invincible.
                    case 2:
                        RespawnPlayer(new Vector3(743.2607F, -982.2147F, 24.7138F), 107.062F, reason, wasdead);
                        RespawnPed(DaddysLittleGirl_Finale.franklin, new Vector3(743.2607F, -982.2147F, 24.7138F), 107.062F);
                        RespawnPed(DaddysLittleGirl_Finale.trevor, new Vector3(743.2607F, -982.2147F, 24.7138F), 107.062F);
                        // Indexing OwnVehicles[0] before the null test requires the list to hold
                        // at least one element when this stage is reached.
                        if (DaddysLittleGirl_Finale.OwnVehicles[0] != null && DaddysLittleGirl_Finale.OwnVehicles[0].Exists())
                        {
                            DaddysLittleGirl_Finale.OwnVehicles[0].Delete();
                        }
                        DaddysLittleGirl_Finale.OwnVehicles.Clear();
                        DaddysLittleGirl_Finale.OwnVehicles.Add(Utils.SpawnCar(VehicleHash.Insurgent2, new Vector3(709.5373F, -984.9258F, 24.11255F), 266.0569F));
                        DaddysLittleGirl_Finale.OwnVehicles[0].PrimaryColor = VehicleColor.MatteBlack;
                        DaddysLittleGirl_Finale.OwnVehicles[0].SecondaryColor = VehicleColor.MatteBlack;
                        DaddysLittleGirl_Finale.OwnVehicles[0].IsDriveable = false;
                        if (DaddysLittleGirl_Finale.FranklinCar != null && DaddysLittleGirl_Finale.FranklinCar.Exists())
                        {
                            DaddysLittleGirl_Finale.FranklinCar.Delete();
                        }
                        if (DaddysLittleGirl_Finale.GoToBlip != null && DaddysLittleGirl_Finale.GoToBlip.Exists())
                        {
                            DaddysLittleGirl_Finale.GoToBlip.Remove();
                        }
                        DaddysLittleGirl_Finale.paige.Delete();
                        // The old paige is deleted, then replaced with a new ped whose component
                        // slots 0, 2, 3 and 4 are set to drawable 1, texture 0, palette 0.
                        DaddysLittleGirl_Finale.paige = Utils.SpawnPed(PedHash.Paige, new Vector3(702.2812F, -980.386F, 24.13484F), 231.884F, true);
                        DaddysLittleGirl_Finale.paige.IsInvincible = true;
                        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, DaddysLittleGirl_Finale.paige, 0, 1, 0, 0);
                        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, DaddysLittleGirl_Finale.paige, 2, 1, 0, 0);
                        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, DaddysLittleGirl_Finale.paige, 3, 1, 0, 0);
                        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, DaddysLittleGirl_Finale.paige, 4, 1, 0, 0);
                        // The player and both companions are reset to their default clothing
                        // components.
                        Function.Call(Hash.SET_PED_DEFAULT_COMPONENT_VARIATION, Game.Player.Character);
                        Function.Call(Hash.SET_PED_DEFAULT_COMPONENT_VARIATION, DaddysLittleGirl_Finale.trevor);
                        Function.Call(Hash.SET_PED_DEFAULT_COMPONENT_VARIATION, DaddysLittleGirl_Finale.franklin);
                        Function.Call(Hash.SET_CUTSCENE_PED_COMPONENT_VARIATION, 23, 0, 0);

                        // All flags are cleared, but the stage number is left as it was.
                        DaddysLittleGirl_Finale.setup = new Boolean[] { false, false, false, false, false, false, false, false, false, false, false };

                        break;
                    // Stages 3 and 4 resume at stage 3 with flags 0 to 3 set. Gang vehicles, gang
                    // peds, the cage, the girl and the PossibleLocs blips are removed, and their
                    // lists are emptied.
                    case 3:
                    case 4:
                        RespawnPlayer(new Vector3(167.7316F, -2559.391F, 5.966885F), 128.5264F, reason, wasdead);
                        RespawnPed(DaddysLittleGirl_Finale.franklin, new Vector3(167.7316F, -2559.391F, 5.966885F), 128.5264F);
                        RespawnPed(DaddysLittleGirl_Finale.trevor, new Vector3(167.7316F, -2559.391F, 5.966885F), 128.5264F);
                        if (DaddysLittleGirl_Finale.OwnVehicles[0] != null && DaddysLittleGirl_Finale.OwnVehicles[0].Exists())
                        {
                            DaddysLittleGirl_Finale.OwnVehicles[0].Delete();
                        }
                        DaddysLittleGirl_Finale.OwnVehicles.Clear();

                        foreach (Vehicle v in DaddysLittleGirl_Finale.GangVehicles)
                        {
                            v.Delete();
                        }
                        DaddysLittleGirl_Finale.GangVehicles.Clear();
                        foreach (Ped p in DaddysLittleGirl_Finale.GangMembers)
                        {
                            p.Delete();
                        }
                        DaddysLittleGirl_Finale.GangMembers.Clear();
                        if (DaddysLittleGirl_Finale.cage != null && DaddysLittleGirl_Finale.cage.Exists())
                        {
                            DaddysLittleGirl_Finale.cage.Delete();
                        }
                        if (DaddysLittleGirl_Finale.girl != null && DaddysLittleGirl_Finale.girl.Exists())
                        {
                            DaddysLittleGirl_Finale.girl.Delete();
                        }
                        foreach (Blip b in DaddysLittleGirl_Finale.PossibleLocs)
                        {
                            b.Remove();
                        }
                        DaddysLittleGirl_Finale.PossibleLocs.Clear();

                        // OwnVehicles was cleared above, so this blue-blipped Insurgent2 becomes
                        // index 0.
                        DaddysLittleGirl_Finale.OwnVehicles.Add(Utils.SpawnCar(VehicleHash.Insurgent2, new Vector3(164.1618F, -2557.789F, 6.004595F), 92.75568F));
                        DaddysLittleGirl_Finale.OwnVehicles[0].PrimaryColor = VehicleColor.MatteBlack;
                        DaddysLittleGirl_Finale.OwnVehicles[0].SecondaryColor = VehicleColor.MatteBlack;
                        DaddysLittleGirl_Finale.OwnVehicles[0].AddBlip();
                        DaddysLittleGirl_Finale.OwnVehicles[0].CurrentBlip.Color = BlipColor.Blue;

                        if (DaddysLittleGirl_Finale.GoToBlip != null && DaddysLittleGirl_Finale.GoToBlip.Exists())
                        {
                            DaddysLittleGirl_Finale.GoToBlip.Remove();
                        }

                        // Puts the player and mission groups back to Neutral, as the other combat
                        // checkpoints do.
                        World.SetRelationshipBetweenGroups(Relationship.Neutral, DaddysLittleGirl_Finale.playerRelationgroup, DaddysLittleGirl_Finale.relationgroup);
                        Function.Call(Hash.SET_CUTSCENE_PED_COMPONENT_VARIATION, 23, 0, 0);

                        DaddysLittleGirl_Finale.setup = new Boolean[] { true, true, true, true, false, false, false, false, false, false, false };
                        DaddysLittleGirl_Finale.stage = 3;

                        break;
                    // Stage 5 also moves the girl ped to the spawn and deletes both own vehicles,
                    // which needs indices 0 and 1 to exist in the list. It removes the bodyguards
                    // and their vehicles and sets inaVehicle to false. The stage number is not
                    // changed.
                    case 5:
                        {
                            RespawnPlayer(new Vector3(-682.2125F, -1354.601F, 9.071173F), 141.163F, reason, wasdead);
                            RespawnPed(DaddysLittleGirl_Finale.franklin, new Vector3(-682.2125F, -1354.601F, 9.071173F), 141.163F);
                            RespawnPed(DaddysLittleGirl_Finale.trevor, new Vector3(-682.2125F, -1354.601F, 9.071173F), 141.163F);
                            RespawnPed(DaddysLittleGirl_Finale.girl, new Vector3(-682.2125F, -1354.601F, 9.071173F), 141.163F);
                            if (DaddysLittleGirl_Finale.OwnVehicles[0] != null && DaddysLittleGirl_Finale.OwnVehicles[0].Exists())
                            {
                                DaddysLittleGirl_Finale.OwnVehicles[0].Delete();
                            }
                            if (DaddysLittleGirl_Finale.OwnVehicles[1] != null && DaddysLittleGirl_Finale.OwnVehicles[1].Exists())
                            {
                                DaddysLittleGirl_Finale.OwnVehicles[1].Delete();
                            }
                            DaddysLittleGirl_Finale.OwnVehicles.Clear();
                            foreach (Vehicle v in DaddysLittleGirl_Finale.GangVehicles)
                            {
                                v.Delete();
                            }
                            foreach (Ped p in DaddysLittleGirl_Finale.GangMembers)
                            {
                                p.Delete();
                            }
                            foreach (Vehicle v in DaddysLittleGirl_Finale.BodyguardVehicles)
                            {
                                v.Delete();
                            }
                            DaddysLittleGirl_Finale.BodyguardVehicles.Clear();
                            foreach (Ped p in DaddysLittleGirl_Finale.Bodyguards)
                            {
                                p.Delete();
                            }
                            DaddysLittleGirl_Finale.Bodyguards.Clear();
                            if (DaddysLittleGirl_Finale.GoToBlip != null && DaddysLittleGirl_Finale.GoToBlip.Exists())
                            {
                                DaddysLittleGirl_Finale.GoToBlip.Remove();
                            }
                            Function.Call(Hash.SET_CUTSCENE_PED_COMPONENT_VARIATION, 23, 0, 0);
                            DaddysLittleGirl_Finale.setup = new Boolean[] { true, true, true, true, false, false, false, false, false, false, false };
                            DaddysLittleGirl_Finale.inaVehicle = false;

                            break;
                        }
                }
                break;
        }
        // These three lines run after every branch and also when no case matched. IsDeadOrFailed
        // is cleared again so that this also holds on paths that skipped RespawnPlayer. Health is
        // then filled to MaxHealth and the wanted level set to 0.
        MoreHeists.IsDeadOrFailed = false;
        Game.Player.Character.Health = Game.Player.Character.MaxHealth;
        Game.Player.WantedLevel = 0;
    }

    /// <summary>
    /// Runs the full blocking fail sequence first and only then moves the player. The teleport
    /// therefore happens after the screen has faded back in and the time scale is back to 1.0.
    /// </summary>
    private static void RespawnPlayer(Vector3 spawn, float heading, String reason, Boolean wasdead)
    {
        FakeHeistFailed(reason, wasdead);

        Game.Player.Character.Position = spawn;
        Game.Player.Character.Heading = heading;
    }
    /// <summary>
    /// Wipes the ped's blood and moves it, but does not revive or heal it. ped must be non-null
    /// because its properties are set directly.
    /// </summary>
    private static void RespawnPed(Ped ped, Vector3 spawn, float heading)
    {
        Function.Call(Hash.CLEAR_PED_BLOOD_DAMAGE, ped);
        ped.Position = spawn;
        ped.Heading = heading;
    }
    /// <summary>
    /// Blocks the caller for 9.8 seconds. The pass audio starts, and after 1800 ms
    /// MoreHeists.MissionPassed is raised for 8000 ms while a screen effect plays, then it is
    /// lowered again.
    /// </summary>
    public static void FakeHeistSuccess(String subtitle)
    {
        UI.ShowSubtitle("");

        Function.Call(Hash.PLAY_MISSION_COMPLETE_AUDIO, "FRANKLIN_BIG_01");
        Script.Wait(1800);
        MoreHeists.MissionPassed = true;
        Function.Call(Hash.START_SCREEN_EFFECT, "ExplosionJosh3", 1000, false);
        Script.Wait(8000);
        MoreHeists.MissionPassed = false;

    }

    /// <summary>
    /// Blocks for 11.2 seconds in total (2000 + 4000 + 5000 + 200 ms). FailReason holds subtitle
    /// for the whole run and is emptied at the end, while IsDeadOrFailed is true only from the
    /// first wait until the fade-in.
    /// </summary>
    public static void FakeHeistFailed(String subtitle, Boolean wasdead)
    {
        MoreHeists.FailReason = subtitle;
        // When the player actually died, the ped is ragdolled for 10000 ms, and the game's own
        // death restart and death fade-out are suspended so it does not respawn the player itself.
        // Both are restored at the end under the same condition.
        if (wasdead)
        {
            Game.Player.Character.CanRagdoll = true;
            Function.Call(Hash.SET_PED_TO_RAGDOLL, Game.Player.Character, 10000, 10000, 0, true, true, true);
            Function.Call(Hash.IGNORE_NEXT_RESTART, true);
            Function.Call(Hash.PAUSE_DEATH_ARREST_RESTART, true);
            Function.Call(Hash.SET_FADE_OUT_AFTER_DEATH, false);
        }
        // Camera effect 1 stays on until it is set back to 0 after the fade-in.
        Function.Call(Hash._SET_CAM_EFFECT, 1);
        Function.Call(Hash.CLEAR_PLAYER_WANTED_LEVEL, Game.Player);
        Function.Call(Hash.DISPLAY_RADAR, false);
        Function.Call(Hash.DISPLAY_HUD, false);

        // First phase: a fade-in screen effect and a frontend sound, and the game slowed to 0.4
        // times normal speed for the 2000 ms wait.
        Function.Call(Hash.START_SCREEN_EFFECT, "DeathFailNeutralIn", 2000, false);
        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ScreenFlash", "BustedSounds", 1);
        Function.Call(Hash.SET_TIME_SCALE, 0.40F);
        Function.Call(Hash.CLEAR_PED_BLOOD_DAMAGE, Game.Player.Character);
        UI.ShowSubtitle("");

        Script.Wait(2000);

        // From here until the fade-in, the shared MoreHeists.IsDeadOrFailed flag reports the
        // failure.
        MoreHeists.IsDeadOrFailed = true;

        Function.Call(Hash.START_SCREEN_EFFECT, "DeathFailOut", 5000, false);
        Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "TextHit", "BustedSounds");
        // Second phase: 0.1 times speed for 4000 ms, then a 1000 ms fade-out held inside a 5000 ms
        // wait before the fade back in.
        Function.Call(Hash.SET_TIME_SCALE, 0.1F);

        Script.Wait(4000);
        Function.Call(Hash.DO_SCREEN_FADE_OUT, 1000);
        Script.Wait(5000);
        Function.Call(Hash.DO_SCREEN_FADE_IN, 500);
        // Normal speed, radar and HUD return together with the fade-in, and the failure flag drops
        // at the same moment.
        Function.Call(Hash.SET_TIME_SCALE, 1.0F);
        Function.Call(Hash.DISPLAY_RADAR, true);
        Function.Call(Hash.DISPLAY_HUD, true);
        MoreHeists.IsDeadOrFailed = false;
        Script.Wait(200);

        Function.Call(Hash._SET_CAM_EFFECT, 0);
        Function.Call(Hash.START_SCREEN_EFFECT, "ExplosionJosh3", 1000, false);
        MoreHeists.FailReason = "";
        // Clears invincibility, including the invincibility set by PreventDeath, so the player can
        // take damage again after the sequence.
        Game.Player.Character.IsInvincible = false;
        if (wasdead)
        {
            Function.Call(Hash.PAUSE_DEATH_ARREST_RESTART, false);
            Function.Call(Hash.SET_FADE_OUT_AFTER_DEATH, true);
        }

    }
    /// <summary>
    /// Keeps the player alive when a fail is triggered: the ped is made invincible, its health is
    /// set to 200 and its current tasks are cleared at once. FakeHeistFailed turns the
    /// invincibility off at the end of its run.
    /// </summary>
    public static void PreventDeath()
    {
        Game.Player.Character.IsInvincible = true;
        Function.Call(Hash.SET_ENTITY_HEALTH, Game.Player.Character, 200);
        Function.Call(Hash.CLEAR_PED_TASKS_IMMEDIATELY, Game.Player.Character);
    }



}
