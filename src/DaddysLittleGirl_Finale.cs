/*
 * Runs a heist finale as a state machine that advances once per tick: onTick first checks for
 * arrest, a destroyed vehicle or a dead player, then runs the block for the current stage.
 * One-shot flags in the shared setup array make each spawn and message happen only once. Stage 1
 * spawns the crew and the Insurgent. Stage 2 covers gearing up at a crate and driving to the
 * docks. Stage 3 covers a gang fight and a container search, stage 4 the drive to a helipad, and
 * stage 5 the flight to a handover and the payout. onKeyUp supplies the key presses these stages
 * wait for. Start must run before the mission ticks, and Stop deletes everything that was spawned.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;

/// <summary>
/// All state is static, so every instance and the static Start and Stop share the same fields, and
/// values persist from one mission run to the next unless reset.
/// </summary>
public class DaddysLittleGirl_Finale : Script
{
    /// <summary>
    /// Current mission phase, from 1 to 5. onTick branches on it, onKeyUp moves it from 3 to 4, and
    /// Start sets it back to 1; Stop leaves it unchanged.
    /// </summary>
    public static int stage = 1;
    /// <summary>
    /// Created in stage 2 only while this is null and the player is within 200 m of the gear-up
    /// point, so a single crate prop is made.
    /// </summary>
    public static Prop crate;
    /// <summary>
    /// Container prop at the search spot in stage 3 where the girl is found; it is created only if
    /// its model loads.
    /// </summary>
    public static Prop cage;
    /// <summary>
    /// Filled in stage 3 with 29 peds in a fixed spawn order; indexes 27 and 28 are then given
    /// sniper rifles, so the order and count matter.
    /// </summary>
    public static List < Ped > GangMembers = new List < Ped > ();
    public static List < Vehicle > GangVehicles = new List < Vehicle > ();
    /// <summary>
    /// Index 0 is the Insurgent and index 1 the Buzzard added in stage 4 or 5; onTick fails the
    /// mission when either is dead and names that vehicle in the message.
    /// </summary>
    public static List < Vehicle > OwnVehicles = new List < Vehicle > ();
    public static List < Vehicle > BodyguardVehicles = new List < Vehicle > ();
    /// <summary>
    /// Three search blips in a fixed order: index 0 near the warehouses, index 1 at the container
    /// (the only one that advances the mission), and index 2 at a third spot.
    /// </summary>
    public static List < Blip > PossibleLocs = new List < Blip > ();
    public static List < Ped > Bodyguards = new List < Ped > ();
    public static Blip GoToBlip;
    /// <summary>
    /// One-shot flags indexed by step, allocated with 11 entries by Start and Stop. The array is
    /// null until Start runs, so onTick needs Start first. Index 3 is set at the end of stage 2 and
    /// cleared after the stage 3 spawn. Index 1 is cleared at the stage 5 landing and reused to
    /// mark that the girl was told to run.
    /// </summary>
    public static bool[] setup;
    public static Ped franklin;
    public static Ped trevor;
    public static Ped girl;
    public static Ped paige;
    public static Vehicle FranklinCar;
    /// <summary>
    /// Set while the player has a wanted level on the drive to the docks. When the level drops, the
    /// destination blip removed during the chase is recreated and the flag is reset.
    /// </summary>
    public static bool hasBeenWanted = false;
    public static bool isWanted = false;
    /// <summary>
    /// Once-per-boarding flag for the "everyone aboard" messages and setup. Clearing it when the
    /// player leaves the vehicle, or when a new leg starts, makes that subtitle or blip setup run
    /// again on re-entry. In stages 4 and 5 the get-back-in message is shown only after it was set.
    /// </summary>
    public static bool inaVehicle = false;

    /// <summary>
    /// While true, every tick clears any wanted level. It is set once the gang spawns in stage 3
    /// and cleared as the stage 5 flight begins.
    /// </summary>
    public static bool policeIgnore = false;
    /// <summary>
    /// Created when the type is first initialised; every gang member is moved into this group, so
    /// one relationship call can turn the whole gang hostile.
    /// </summary>
    public static int relationgroup = World.AddRelationshipGroup("GangMembers");
    /// <summary>
    /// Read from the player character when the type is initialised; the girl is later put into this
    /// group, and hostility toward the gang is set from it.
    /// </summary>
    public static int playerRelationgroup = Game.Player.Character.RelationshipGroup;

    /// <summary>
    /// Subscribes both handlers and sets the starting relations: gang members respect each other,
    /// and the player's group treats itself as companions. Hostility between the two groups is
    /// added only in stage 3.
    /// </summary>
    public DaddysLittleGirl_Finale() {
        Tick += onTick;
        KeyUp += onKeyUp;
        World.SetRelationshipBetweenGroups(Relationship.Respect, relationgroup, relationgroup);
        World.SetRelationshipBetweenGroups(Relationship.Companion, playerRelationgroup, playerRelationgroup);
    }

    private void onTick(object sender, EventArgs e) {
        // Nothing runs unless a mission is active and has not failed; the CurrentSetup == 5 checks
        // below select this finale among the missions.
        if (MoreHeists.InMission && !MoreHeists.IsDeadOrFailed) {
            // Checked every tick. On an arrest during this finale, Stop cleans up before WasBusted
            // is called, and the !Busted test skips the rest of the tick.
            bool Busted = Function.Call < bool > (Hash.IS_PLAYER_BEING_ARRESTED, Game.Player, true);
            if (Busted && MoreHeists.CurrentSetup == 5)
            {
                Stop();

                Utils.WasBusted();
            }

            if (MoreHeists.CurrentSetup == 5 && !Busted)
            {
                // Losing a vehicle fails the mission and returns for this tick. The Count guards
                // keep the index reads in range before the Buzzard exists, e.g. with one vehicle
                // only index 0 is checked.
                if (OwnVehicles.Count > 0 && OwnVehicles[0].IsDead) {
                    MoreHeists.IsDeadOrFailed = true;
                    RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_Mission_Global", "the_vehicle_was_destroyed", "Insurgent"), false);
                    return;
                } else if (OwnVehicles.Count > 1 && OwnVehicles[1].IsDead) {
                    MoreHeists.IsDeadOrFailed = true;
                    RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_Mission_Global", "the_vehicle_was_destroyed", "Buzzard"), false);
                    return;
                } else if (Game.Player.Character.IsDead) {
                    foreach(Ped p in GangMembers) p.Delete();
                    RespawnHandler.PreventDeath();
                    RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_Mission_Global", "you_died"), true);
                }

                // With policeIgnore set, a wanted level gained during the dock fight is wiped on
                // the next tick.
                if (policeIgnore && Game.Player.WantedLevel > 0) {
                    Function.Call(Hash.CLEAR_PLAYER_WANTED_LEVEL, Game.Player);
                }
            
                if (stage == 1)
                {
                    // The first pass of stage 1 builds the mission: the clock is set to 23:00,
                    // Franklin's car is spawned, and the Insurgent is placed undriveable. The two
                    // crew members spawn as bodyguards, and Paige is placed invincible beside the
                    // crate point.
                    if (!setup[0]) {
                        Function.Call(Hash.SET_CLOCK_TIME, 23, 0, 0);

                        FranklinCar = Utils.SpawnCar(VehicleHash.Buffalo2, new Vector3(1277.794f, -1735.354f, 52.18415f), 298.4238f);
                        FranklinCar.PrimaryColor = VehicleColor.MetallicWhite;

                        OwnVehicles.Add(Utils.SpawnCar(VehicleHash.Insurgent2, new Vector3(709.5373f, -984.9258f, 24.11255f), 266.0569f));
                        OwnVehicles[0].PrimaryColor = VehicleColor.MatteBlack;
                        OwnVehicles[0].SecondaryColor = VehicleColor.MatteBlack;
                        OwnVehicles[0].IsDriveable = false;


                        franklin = Utils.BodyguardSpawner(PedHash.Franklin, new Vector3(1278.532f, -1733.003f, 52.41243f), 329.2124f, true, WeaponHash.CarbineRifle, WeaponHash.APPistol);
                        trevor = Utils.BodyguardSpawner(PedHash.Trevor, new Vector3(1280.116f, -1732.723f, 52.54506f), 7.441258f, true, WeaponHash.AssaultRifle, WeaponHash.APPistol);
                        Function.Call(Hash.REMOVE_PED_HELMET, trevor, false);
                        Function.Call(Hash.REMOVE_PED_HELMET, Game.Player.Character, false);
                        paige = Utils.SpawnPed(PedHash.Paige, new Vector3(702.2812f, -980.386f, 24.13484f), 231.884f, true);
                        paige.IsInvincible = true;

                        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, paige, 0, 1, 0, 0);
                        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, paige, 2, 1, 0, 0);
                        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, paige, 3, 1, 0, 0);
                        Function.Call(Hash.SET_PED_COMPONENT_VARIATION, paige, 4, 1, 0, 0);

                        // A duration of 1000000 ms, about 16.7 minutes, keeps the subtitle up
                        // until another call replaces it; most objectives in this file use that
                        // value.
                        UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_1"), 1000000);
                        GoToBlip = Utils.SpawnBlip(new Vector3(702.7563f, -983.3431f, 24.10426f), BlipColor.Yellow, true);

                        setup[0] = true;
                    }
                    // The stage moves on once the player is within 200 m of the gear-up point, the
                    // same radius that triggers the crate spawn in stage 2.
                    if (setup[0] && Utils.DistanceBetween(Game.Player.Character, new Vector3(702.4237f, -983.5818f, 24.10025f)) < 200f) {
                        stage = 2;
                    }
                }
                else if (stage == 2)
                {
                    // Stage 2 repeats the objective and blip only when it is entered with setup[0]
                    // still false; a normal pass through stage 1 leaves that flag set.
                    if (!setup[0]) {
                        UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_1"), 1000000);
                        GoToBlip = Utils.SpawnBlip(new Vector3(702.7563f, -983.3431f, 24.10426f), BlipColor.Yellow, true);
                        setup[0] = true;
                    }
                    if (!setup[1]) {
                        // Model.Request(250) waits up to 250 ms for the crate model. Creation is
                        // tried only while crate is null and the player is inside the 200 m
                        // radius.
                        if (crate == null && Utils.DistanceBetween(Game.Player.Character, new Vector3(702.4237f, -983.5818f, 24.10025f)) < 200f) {
                            Model model = new Model("prop_mil_crate_02");
                            model.Request(250);
                            crate = World.CreateProp(model, new Vector3(701.5575f, -982.0705f, 24.10626f), true, true);
                        }

                        // Within 1 m on foot the player is frozen and prompted; onKeyUp then
                        // accepts E within 2 m, gears up the crew and unfreezes the player.
                        // Otherwise a marker is drawn, and because a marker lasts a single frame
                        // it is redrawn every tick.
                        if (Utils.DistanceBetween(Game.Player.Character, new Vector3(702.4237f, -983.5818f, 24.10025f)) < 1f && Game.Player.Character.IsOnFoot) {
                            UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_2"), 1000000);
                            Game.Player.Character.FreezePosition = true;
                        } else {
                            Function.Call(Hash.DRAW_MARKER, 2, 702.4237f, -983.5818f, 24.10025f, 0f, 0f, 0f, 180f, 0f, 0f, 0.5f, 0.5f, 0.5f, 204, 204, 1, 100, false, true, 1, false, false, false, false);
                        }
                    }
                    // After the gear-up, one pass shows the Insurgent's blue blip and makes it
                    // driveable.
                    if (setup[1] && !setup[2]) {
                        UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_3"), 10000000);
                        OwnVehicles[0].AddBlip();
                        OwnVehicles[0].CurrentBlip.Color = BlipColor.Blue;
                        OwnVehicles[0].IsDriveable = true;
                        setup[2] = true;
                    }
                    if (setup[2]) {
                        // The first time the player sits in the Insurgent's driver seat, the crate
                        // blip is replaced by the docks destination. setup[3] is then set, which
                        // routes later ticks to the escort branch below.
                        if (!setup[3]) {
                            if (Game.Player.Character.IsSittingInVehicle() && OwnVehicles[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character) {
                                GoToBlip.Remove();
                                GoToBlip = Utils.SpawnBlip(new Vector3(123.8413f, -2593.596f, 6.030312f), BlipColor.Yellow, true);
                                inaVehicle = false;
                                setup[3] = true;
                            }
                        } else {
                            if (Game.Player.Character.IsSittingInVehicle() && OwnVehicles[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character) {
                                // Progress needs both crew members inside the Insurgent; until
                                // then the reminder subtitle is shown every tick.
                                if (franklin.IsInVehicle(OwnVehicles[0]) && trevor.IsInVehicle(OwnVehicles[0])) {
                                    if (!setup[2]) {
                                        GoToBlip.Remove();
                                        GoToBlip = Utils.SpawnBlip(new Vector3(123.8413f, -2593.596f, 6.030312f), BlipColor.Yellow, true);
                                        setup[2] = true;
                                    }

                                    // While wanted, the destination blip is removed and
                                    // hasBeenWanted is set; once the level is zero, the blip and
                                    // the drive subtitle come back.
                                    if (Game.Player.WantedLevel > 0) {
                                        UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"), 1000000);
                                        hasBeenWanted = true;

                                        GoToBlip.Remove();
                                    } else {
                                        if (hasBeenWanted) {
                                            UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_4"), 1000000);
                                            GoToBlip = Utils.SpawnBlip(new Vector3(123.8413f, -2593.596f, 6.030312f), BlipColor.Yellow, true);
                                            hasBeenWanted = false;
                                        }

                                        if (!inaVehicle) {
                                            UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_4"), 1000000);
                                            inaVehicle = true;
                                        }

                                        // Coming within 3 m of the docks point moves to stage 3
                                        // with setup[3] still true, which is what triggers stage
                                        // 3's one-time spawn. Until then the marker is redrawn
                                        // each tick.
                                        if (Utils.DistanceBetween(Game.Player.Character, new Vector3(123.8413f, -2593.596f, 6.030312f)) < 3f) {
                                            stage = 3;
                                        } else {
                                            Function.Call(Hash.DRAW_MARKER, 2, 123.8413f, -2593.596f, 6.030312f, 0f, 0f, 0f, 180f, 0f, 0f, 0.5f, 0.5f, 0.5f, 204, 204, 1, 100, false, true, 1, false, false, false, false);
                                        }
                                    }
                                } else {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "trevor_franklin_in_vehicle", "Insurgent"), 1000000);
                                }
                            } else {
                                // Leaving the driver seat clears inaVehicle, so the drive subtitle
                                // is shown again after re-entry.
                                inaVehicle = false;
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "get_back_in_car", "Insurgent"), 1000000);
                            }
                        }
                    }
                }
                else if (stage == 3)
                {
                    // setup[3], left true by stage 2, gates one spawn pass and is cleared at the
                    // end of this block. The Insurgent stays frozen and undriveable while the
                    // blocking waits and dialogue below run.
                    if (setup[3]) {
                        OwnVehicles[0].FreezePosition = true;
                        OwnVehicles[0].IsDriveable = false;

                        // Five gang vehicles parked around the docks; only Stop deletes them.
                        GangVehicles.Add(Utils.SpawnCar(VehicleHash.Baller2, new Vector3(11.64178f, -2650.498f, 6.005091f), 270.916f));
                        GangVehicles.Add(Utils.SpawnCar(VehicleHash.Mule3, new Vector3(32.75452f, -2650.379f, 6.005087f), 268.558f));
                        GangVehicles.Add(Utils.SpawnCar(VehicleHash.Mule3, new Vector3(59.37134f, -2637.658f, 6.028873f), 190.6517f));
                        GangVehicles.Add(Utils.SpawnCar(VehicleHash.Mule3, new Vector3(70.78228f, -2636.637f, 6.030017f), 185.0639f));
                        GangVehicles.Add(Utils.SpawnCar(VehicleHash.Baller2, new Vector3(-15.05737f, -2633.478f, 6.013497f), 97.57992f));

                        // Gang peds are added in batches of six, with a 100 ms Script.Wait between
                        // batches; the script's tick is blocked during each wait.
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(64.44175f, -2627.719f, 6.156405f), 12.00578f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaOrig01GMY, new Vector3(61.04647f, -2664.199f, 6.004653f), 114.3070f));
                        GangMembers.Add(Utils.SpawnPed(361513884, new Vector3(59.41299f, -2664.231f, 6.005158f), 258.7780f));
                        GangMembers.Add(Utils.SpawnPed(-1492432238, new Vector3(50.85744f, -2653.197f, 6.004597f), 316.5614f));
                        GangMembers.Add(Utils.SpawnPed(599294057, new Vector3(34.49693f, -2633.804f, 6.040325f), 230.7483f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(33.95293f, -2638.113f, 6.030239f), 215.4786f));
                        Script.Wait(100);
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(29.25644f, -2673.652f, 6.038184f), 306.0730f));
                        GangMembers.Add(Utils.SpawnPed(-1492432238, new Vector3(29.17406f, -2672.343f, 6.008996f), 206.6179f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(45.434f, -2683.863f, 6.032784f), 274.9743f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(47.80871f, -2705.245f, 6.00422f), 269.5599f));
                        GangMembers.Add(Utils.SpawnPed(361513884, new Vector3(35.55107f, -2711.053f, 5.380418f), 180.1232f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaOrig01GMY, new Vector3(21.1104f, -2718.809f, 6.006618f), 135.3995f));
                        Script.Wait(100);
                        GangMembers.Add(Utils.SpawnPed(-1492432238, new Vector3(13.33329f, -2698.342f, 6.020369f), 95.20272f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(12.18966f, -2698.064f, 6.008979f), 191.0275f));
                        GangMembers.Add(Utils.SpawnPed(361513884, new Vector3(14.11427f, -2666.271f, 6.008891f), 2.10716f));
                        GangMembers.Add(Utils.SpawnPed(361513884, new Vector3(-17.02863f, -2638.129f, 6.038378f), 43.9795f));
                        GangMembers.Add(Utils.SpawnPed(599294057, new Vector3(-12.32235f, -2634.249f, 6.022341f), 16.58536f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(3.24313f, -2692.608f, 6.004303f), 80.79667f));
                        Script.Wait(100);
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaOrig01GMY, new Vector3(3.381691f, -2740.762f, 6.055209f), 184.2092f));
                        GangMembers.Add(Utils.SpawnPed(599294057, new Vector3(13.60122f, -2743.792f, 6.004619f), 112.8039f));
                        GangMembers.Add(Utils.SpawnPed(361513884, new Vector3(47.5793f, -2750.723f, 6.002876f), 289.1592f));
                        GangMembers.Add(Utils.SpawnPed(599294057, new Vector3(53.09944f, -2744.463f, 6.004654f), 346.9982f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(55.60863f, -2698.406f, 8.833225f), 273.9693f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaOrig01GMY, new Vector3(66.17951f, -2689.414f, 6.00465f), 346.8116f));
                        Script.Wait(100);
                        GangMembers.Add(Utils.SpawnPed(-1492432238, new Vector3(67.47056f, -2689.511f, 6.00465f), 53.50508f));
                        GangMembers.Add(Utils.SpawnPed(599294057, new Vector3(16.18285f, -2769.812f, 2.525953f), 349.5471f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaOrig01GMY, new Vector3(11.4205f, -2776.313f, 2.525952f), 339.6543f));
                        GangMembers.Add(Utils.SpawnPed(PedHash.BallaEast01GMY, new Vector3(19.11841f, -2654.861f, 23.01822f), 10.54814f));
                        GangMembers.Add(Utils.SpawnPed(599294057, new Vector3(49.32071f, -2654.103f, 22.89159f), 297.6801f));

                        Script.Wait(100);

                        // Next(0, 4) returns 0 to 3: 1 gives an assault rifle, 2 a sawn-off
                        // shotgun and 3 a micro SMG. 0 falls to the default, so an assault rifle
                        // comes up with odds of 2 in 4.
                        Random random = new Random();

                        foreach(Ped p in GangMembers) {
                            switch (random.Next(0, 4)) {
                                case 1:
                                    p.Weapons.Give(WeaponHash.AssaultRifle, 3000, true, true);
                                    break;
                                case 2:
                                    p.Weapons.Give(WeaponHash.SawnOffShotgun, 3000, true, true);
                                    break;
                                case 3:
                                    p.Weapons.Give(WeaponHash.MicroSMG, 3000, true, true);
                                    break;
                                default:
                                    p.Weapons.Give(WeaponHash.AssaultRifle, 3000, true, true);
                                    break;
                            }
                            Function.Call(unchecked((Hash)0xC8A9481A01E63C28), p, true);
                            // Every member joins the gang group with accuracy 30, so a single
                            // relationship call later sets hostility for all of them.
                            p.RelationshipGroup = relationgroup;
                            p.Accuracy = 30;
                        }

                        // The last two members, placed at heights around 23, also get sniper
                        // rifles; both indexes depend on exactly 29 members being added above.
                        GangMembers[27].Weapons.Give(WeaponHash.SniperRifle, 1000, true, true);
                        GangMembers[28].Weapons.Give(WeaponHash.SniperRifle, 1000, true, true);

                        // The container is created only if its model is in the game files and
                        // valid. The loop then waits in 50 ms steps until the model is loaded. The
                        // model is released afterwards, but the prop stays.
                        Model cagemodel = new Model("prop_container_old1");
                        cagemodel.Request(250);

                        if (cagemodel.IsInCdImage && cagemodel.IsValid) {
                            while (!cagemodel.IsLoaded)
                                Script.Wait(50);
                            cage = World.CreateProp(cagemodel, new Vector3(14.39966f, -2785.734f, 2.525951f), true, true);
                        }

                        cagemodel.MarkAsNoLongerNeeded();

                        if (MoreHeists.EnableConversations) {
                            UI.ShowSubtitle("Lester # radio # - '" + MoreHeists.locale.getLang("Finale_Mission", "finale_mission_line_1") + "'", 100000);
                            Script.Wait(3400);
                            UI.ShowSubtitle("Lester # radio # - '" + MoreHeists.locale.getLang("Finale_Mission", "finale_mission_line_2_part_1"), 100000);
                            Script.Wait(3800);
                            UI.ShowSubtitle("Lester # radio # - " + MoreHeists.locale.getLang("Finale_Mission", "finale_mission_line_2_part_2") + "'", 100000);
                            Script.Wait(3800);
                            UI.ShowSubtitle("Lester # radio # - '" + MoreHeists.locale.getLang("Finale_Mission", "finale_mission_line_3") + "'", 100000);
                            Script.Wait(3800);
                        } else {
                            UI.Notify(MoreHeists.locale.getLang("Setup_Mission_Global", "missed_conversation"));
                            Script.Wait(1500);
                        }

                        UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_5"), 1000000);
                        // HotKeys[2] is the same key onKeyUp uses during stage 3 to put helmets on
                        // the player and Trevor.
                        UI.Notify(MoreHeists.locale.getLang("Setup_Mission_Global", "put_mask_on", MoreHeists.HotKeys[2].ToString()));

                        // The player stays invincible from here until stage 4 begins after the
                        // rescue.
                        Game.Player.Character.IsInvincible = true;

                        GoToBlip.Remove();
                        GoToBlip = Utils.SpawnBlip(new Vector3(59.6089f, -2633.157f, 6.038398f), BlipColor.Red, false);

                        // Unfreezing the Insurgent returns control. policeIgnore starts clearing
                        // wanted levels, and clearing setup[3] closes the one-time spawn.
                        OwnVehicles[0].FreezePosition = false;
                        OwnVehicles[0].IsDriveable = true;

                        policeIgnore = true;
                        setup[3] = false;
                    }
                    // The fight starts when the player comes within 10 m of the red blip, or fires
                    // within 100 m of it. Both branches remove the approach blips and add the
                    // three search blips, then send every member to fight and blip the living ones
                    // at 0.7 scale. Last, they set Hate between the player group and the gang
                    // group.
                    if (!setup[4]) {
                        if (Utils.DistanceBetween(Game.Player.Character, new Vector3(59.6089f, -2633.157f, 6.038398f)) < 10f) {
                            if (GoToBlip != null && GoToBlip.Exists()) {
                                GoToBlip.Remove();
                            }

                            OwnVehicles[0].CurrentBlip.Remove();

                            PossibleLocs.Add(Utils.SpawnBlip(new Vector3(61.23318f, -2684.265f, 6.009069f), BlipColor.Green, false));
                            PossibleLocs.Add(Utils.SpawnBlip(new Vector3(14.39966f, -2785.734f, 2.525951f), BlipColor.Green, false));
                            PossibleLocs.Add(Utils.SpawnBlip(new Vector3(11.25338f, -2663.197f, 6.008895f), BlipColor.Green, false));

                            UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_6"), 1000000);

                            foreach(Ped p in GangMembers) {
                                p.Task.FightAgainstHatedTargets(50000f);

                                if (p.IsAlive) {
                                    p.AddBlip();
                                    p.CurrentBlip.Scale = 0.7f;
                                }
                            }

                            // Hate is set only after the fight tasks are given;
                            // FightAgainstHatedTargets acts on this relation.
                            World.SetRelationshipBetweenGroups(Relationship.Hate, playerRelationgroup, relationgroup);

                            setup[4] = true;
                        } else if (Utils.DistanceBetween(Game.Player.Character, new Vector3(59.6089f, -2633.157f, 6.038398f)) < 100f && Game.Player.Character.IsShooting) {
                            GoToBlip.Remove();
                            OwnVehicles[0].CurrentBlip.Remove();

                            PossibleLocs.Add(Utils.SpawnBlip(new Vector3(61.23318f, -2684.265f, 6.009069f), BlipColor.Green, false));
                            PossibleLocs.Add(Utils.SpawnBlip(new Vector3(14.39966f, -2785.734f, 2.525951f), BlipColor.Green, false));
                            PossibleLocs.Add(Utils.SpawnBlip(new Vector3(11.25338f, -2663.197f, 6.008895f), BlipColor.Green, false));

                            UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_6"), 1000000);

                            foreach(Ped p in GangMembers) {
                                p.Task.FightAgainstHatedTargets(50000f);

                                if (p.IsAlive) {
                                    p.AddBlip();
                                    p.CurrentBlip.Scale = 0.7f;
                                }
                            }

                            World.SetRelationshipBetweenGroups(Relationship.Hate, playerRelationgroup, relationgroup);

                            setup[4] = true;
                        }
                    }
                    // Coming within 10 m of spot 0 or spot 2 only removes that spot's blip.
                    // Reaching the container spot (index 1) shows the next objective, removes the
                    // other two blips and sets setup[5].
                    if (setup[4] && !setup[5]) {
                        if (PossibleLocs[0] != null && Utils.DistanceBetween(Game.Player.Character, new Vector3(61.23318f, -2684.265f, 6.009069f)) < 10f) {
                            PossibleLocs[0].Remove();
                        }
                        if (PossibleLocs[1] != null && PossibleLocs[1].Exists() && Utils.DistanceBetween(Game.Player.Character, new Vector3(14.39966f, -2785.734f, 2.525951f)) < 10f) {
                            UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_7"), 1000000);
                            if (PossibleLocs[0] != null && PossibleLocs[0].Exists()) {
                                PossibleLocs[0].Remove();
                            }
                            if (PossibleLocs[2] != null && PossibleLocs[2].Exists()) {
                                PossibleLocs[2].Remove();
                            }
                            setup[5] = true;
                        }
                        if (PossibleLocs[2] != null && PossibleLocs[2].Exists() && Utils.DistanceBetween(Game.Player.Character, new Vector3(11.25338f, -2663.197f, 6.008895f)) < 10f) {
                            PossibleLocs[2].Remove();
                        }
                    }
                    // Within 3 m of the container the player is frozen and prompted; onKeyUp's E
                    // within 4 m spawns the girl and sets stage 4.
                    if (setup[5] && Utils.DistanceBetween(Game.Player.Character, new Vector3(14.39966f, -2785.734f, 2.525951f)) < 3f) {
                        UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_8"), 1000000);
                        Game.Player.Character.FreezePosition = true;
                    }

                    // Blips of dead gang members are removed every tick, so the map shows only the
                    // living ones.
                    foreach(Ped p in GangMembers) {
                        if (p.IsDead && p.CurrentBlip != null && p.CurrentBlip.Exists()) {
                            p.CurrentBlip.Remove();
                        }
                    }
                }
                else if (stage == 4)
                {
                    // One pass removes the container blip and blips the girl in green. It also
                    // ends the player's invincibility and gives the Insurgent its blip again.
                    // inaVehicle is cleared so the drive-away setup runs on boarding.
                    if (!setup[6]) {
                        if (PossibleLocs[1] != null && PossibleLocs[1].Exists()) {
                            PossibleLocs[1].Remove();
                        }
                        girl.AddBlip();
                        girl.CurrentBlip.Color = BlipColor.Green;
                        girl.CurrentBlip.Scale = 0.7f;

                        UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_9"), 1000000);
                        UI.Notify(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_10"));

                        Game.Player.Character.IsInvincible = false;

                        inaVehicle = false;

                        OwnVehicles[0].AddBlip();
                        OwnVehicles[0].CurrentBlip.Color = BlipColor.Blue;
                        setup[6] = true;
                    }

                    if (!setup[7] && setup[6]) {
                        // Progress needs the player driving the Insurgent with Franklin, Trevor
                        // and the girl all inside.
                        if (Game.Player.Character.IsSittingInVehicle() && OwnVehicles[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character) {
                            if (franklin.IsInVehicle(OwnVehicles[0]) && trevor.IsInVehicle(OwnVehicles[0]) && girl.IsInVehicle(OwnVehicles[0])) {
                                // The first tick with everyone aboard shows the objective and
                                // places the helipad blip.
                                if (!inaVehicle) {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_11"), 1000000);
                                    GoToBlip = Utils.SpawnBlip(new Vector3(-721.7401f, -1473.036f, 5.000523f), BlipColor.Yellow, true);
                                    inaVehicle = true;
                                }

                                // Gang blips are removed while the player is inside the ring 300
                                // to 350 m from the docks point; at 320 m away, for example, all
                                // remaining member blips are removed.
                                if (Utils.DistanceBetween(Game.Player.Character, new Vector3(123.8413f, -2593.596f, 6.030312f)) > 300f && Utils.DistanceBetween(Game.Player.Character, new Vector3(123.8413f, -2593.596f, 6.030312f)) < 350f) {
                                    foreach(Ped p in GangMembers) {
                                        if (p.CurrentBlip != null && p.CurrentBlip.Exists()) {
                                            p.CurrentBlip.Remove();
                                        }
                                    }
                                }

                                // Within 100 m of the helipad the Buzzard is spawned as
                                // OwnVehicles[1], and from then on its destruction also fails the
                                // mission. Stage 5 begins with setup[7] already set, so its
                                // respawn block is skipped.
                                if (Utils.DistanceBetween(Game.Player.Character, new Vector3(-721.7401f, -1473.036f, 5.000523f)) < 100f) {
                                    GoToBlip.Remove();
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_12"), 1000000);
                                    OwnVehicles.Add(Utils.SpawnCar(VehicleHash.Buzzard, new Vector3(-721.7401f, -1473.036f, 5.000523f), 266.0569f));
                                    OwnVehicles[1].AddBlip();
                                    OwnVehicles[1].CurrentBlip.Color = BlipColor.Blue;
                                    OwnVehicles[1].CurrentBlip.ShowRoute = false;

                                    OwnVehicles[0].CurrentBlip.Remove();

                                    inaVehicle = false;
                                    stage = 5;
                                    setup[7] = true;
                                }
                            } else {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_trevor_franklin_in_vehicle", "Insurgent"), 1000000);
                            }
                        } else {
                            if (inaVehicle) {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "get_back_in_car", "Insurgent"), 1000000);
                            }
                        }
                    }

                    foreach(Ped p in GangMembers) {
                        if (p.IsDead && p.CurrentBlip != null && p.CurrentBlip.Exists()) {
                            p.CurrentBlip.Remove();
                        }
                    }
                }
                else if (stage == 5)
                {
                    // Runs only when stage 5 begins with setup[7] false. It appends a new
                    // Insurgent and Buzzard, and indexes 0 and 1 refer to them only if OwnVehicles
                    // was empty beforehand.
                    if (!setup[7]) {
                        UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_12"), 1000000);
                        OwnVehicles.Add(Utils.SpawnCar(VehicleHash.Insurgent2, new Vector3(-681.4532f, -1358.84f, 8.651544f), 94.1493f));
                        OwnVehicles[0].PrimaryColor = VehicleColor.MatteBlack;
                        OwnVehicles[0].SecondaryColor = VehicleColor.MatteBlack;
                        OwnVehicles[0].AddBlip();
                        OwnVehicles[0].CurrentBlip.Color = BlipColor.Blue;

                        OwnVehicles.Add(Utils.SpawnCar(VehicleHash.Buzzard, new Vector3(-721.7401f, -1473.036f, 5.000523f), 266.0569f));
                        OwnVehicles[1].AddBlip();
                        OwnVehicles[1].CurrentBlip.Color = BlipColor.Blue;
                        setup[7] = true;
                    }

                    if (!setup[8]) {
                        // Police response is allowed again for the flight.
                        if (policeIgnore) {
                            policeIgnore = false;
                        }
                        // Progress needs the player piloting the Buzzard with Franklin, Trevor and
                        // the girl aboard.
                        if (Game.Player.Character.IsSittingInVehicle() && OwnVehicles[1].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character) {
                            if (franklin.IsInVehicle(OwnVehicles[1]) && trevor.IsInVehicle(OwnVehicles[1]) && girl.IsInVehicle(OwnVehicles[1])) {
                                // On the first tick aboard, the handover blip is placed and the
                                // handover party is spawned: three vehicles painted metallic black
                                // and four bodyguards. Bodyguards[3] stands at the point the girl
                                // later runs to, and BodyguardVehicles[2] is the car she gets
                                // into.
                                if (!inaVehicle) {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_13"), 1000000);
                                    GoToBlip = Utils.SpawnBlip(new Vector3(1748.923f, 3263.783f, 41.28841f), BlipColor.Yellow, false);
                                    BodyguardVehicles.Add(Utils.SpawnCar(1909141499, new Vector3(1731.017f, 3271.63f, 41.12204f), 332.654f));
                                    BodyguardVehicles.Add(Utils.SpawnCar(1909141499, new Vector3(1745.899f, 3279.504f, 41.09118f), 276.2595f));
                                    BodyguardVehicles.Add(Utils.SpawnCar(-1961627517, new Vector3(1736.937f, 3276.642f, 42.507f), 309.1743f));
                                    BodyguardVehicles[0].PrimaryColor = VehicleColor.MetallicBlack;
                                    BodyguardVehicles[1].PrimaryColor = VehicleColor.MetallicBlack;
                                    BodyguardVehicles[2].PrimaryColor = VehicleColor.MetallicBlack;

                                    Script.Wait(100);

                                    Bodyguards.Add(Utils.SpawnPed(-245247470, new Vector3(1737.237f, 3273.815f, 41.13894f), 216.068f, true));
                                    Bodyguards.Add(Utils.SpawnPed(691061163, new Vector3(1732.706f, 3271.495f, 41.12248f), 263.4741f, true));
                                    Bodyguards.Add(Utils.SpawnPed(-245247470, new Vector3(1745.75f, 3277.852f, 41.09788f), 190.2038f, true));
                                    Bodyguards.Add(Utils.SpawnPed(2120901815, new Vector3(1739.089f, 3275.197f, 41.14183f), 225.9281f, true));

                                    inaVehicle = true;
                                }
                                // Coming within 10 m of the handover point sets setup[8] and
                                // clears setup[1], which is then reused to send the girl running
                                // only once.
                                if (Utils.DistanceBetween(Game.Player.Character, new Vector3(1748.923f, 3263.783f, 41.28841f)) < 10f) {
                                    UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_14"), 1000000);
                                    GoToBlip.Remove();

                                    setup[8] = true;
                                    setup[1] = false;
                                } else {
                                    Function.Call(Hash.DRAW_MARKER, 2, 1748.923f, 3263.783f, 41.28841f, 0f, 0f, 0f, 180f, 0f, 0f, 0.5f, 0.5f, 0.5f, 204, 204, 1, 100, false, true, 1, false, false, false, false);
                                }
                            } else {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_trevor_franklin_in_vehicle", "Buzzard"), 1000000);
                            }
                        } else {
                            if (inaVehicle) {
                                UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "get_back_in_car", "Buzzard"), 1000000);
                            }
                        }
                    }

                    // After landing, once the girl is out of every vehicle, she is told once to
                    // run to Bodyguards[3]'s spawn point.
                    if (!setup[9] && setup[8] && !girl.IsInVehicle()) {
                        UI.ShowSubtitle(MoreHeists.locale.getLang("Finale_Mission", "finale_mission_15"), 1000000);

                        if (!setup[1]) {
                            girl.Task.RunTo(new Vector3(1739.089f, 3275.197f, 41.14183f));
                            setup[1] = true;
                        }

                        // Within 3 m she leaves the player's group and loses her blip, and the
                        // father's lines play with blocking waits. She and Bodyguards[3] then
                        // board the two rear seats of BodyguardVehicles[2].
                        if (Utils.DistanceBetween(girl, new Vector3(1739.089f, 3275.197f, 41.14183f)) < 3f) {
                            int group = Function.Call < int > (Hash.GET_PLAYER_GROUP, Game.Player.Handle);
                            Function.Call(Hash.REMOVE_PED_FROM_GROUP, girl.Handle, group);
                            girl.CurrentBlip.Remove();

                            UI.ShowSubtitle("Father - '" + MoreHeists.locale.getLang("Finale_Mission", "finale_mission_father_line_1") + "'", 100000);
                            Script.Wait(3000);
                            UI.ShowSubtitle("Father - '" + MoreHeists.locale.getLang("Finale_Mission", "finale_mission_father_line_2") + "'", 100000);
                            Script.Wait(3500);
                            UI.ShowSubtitle("Father - '" + MoreHeists.locale.getLang("Finale_Mission", "finale_mission_father_line_3") + "'", 100000);

                            girl.Task.EnterVehicle(BodyguardVehicles[2], VehicleSeat.LeftRear);

                            Bodyguards[3].Task.EnterVehicle(BodyguardVehicles[2], VehicleSeat.RightRear);

                            Script.Wait(3000);
                            UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "leave_the_area"), 1000000);

                            setup[9] = true;
                        }
                    }
                    // The mission is complete once the player is more than 100 m from the handover
                    // point after the handover. Stop runs before progress is saved and 2475000 is
                    // added. Because Stop clears InMission, this block does not run again.
                    if (setup[9] && Utils.DistanceBetween(Game.Player.Character, new Vector3(1748.923f, 3263.783f, 41.28841f)) > 100f) {
                        RespawnHandler.FakeHeistSuccess("Finale: Daddy's Little Girl");
                        Stop();
                        Utils.SaveHeistProgress(1, 6);
                        Game.Player.Money += 2475000;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles the key presses the stages wait for; each branch applies only while this finale is
    /// running and has not failed.
    /// </summary>
    private void onKeyUp(object sender, KeyEventArgs e) {
        if (e.KeyCode == Keys.E && MoreHeists.InMission && !MoreHeists.IsDeadOrFailed && MoreHeists.CurrentSetup == 5) {
            // E before setup[1], within 2 m of the crate: the screen fades out for 1000 ms and
            // weapons are handed out. The player's and crew's outfits and helmets are changed
            // while the screen is dark. The blip is then removed, the player unfrozen and the
            // screen faded back in, and setup[1] lets stage 2 continue.
            if (!setup[1]) {
                if (Utils.DistanceBetween(Game.Player.Character, new Vector3(702.4237f, -983.5818f, 24.10025f)) < 2f) {
                    Function.Call(Hash.DO_SCREEN_FADE_OUT, 1000);
                    Script.Wait(1000);

                    Game.Player.Character.Weapons.Give(WeaponHash.Minigun, 5000, true, true);
                    franklin.Weapons.Give(WeaponHash.AssaultShotgun, 2000, true, true);
                    trevor.Weapons.Give(WeaponHash.AssaultShotgun, 2000, true, true);

                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character, 8, 5, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character, 3, 5, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character, 4, 5, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character, 5, 1, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character, 2, 1, 0, 0);
                    Function.Call(Hash.SET_PED_HELMET_PROP_INDEX, Game.Player.Character, 26);
                    Function.Call(Hash.GIVE_PED_HELMET, Game.Player.Character, true, 512, -1);

                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, trevor, 8, 2, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, trevor, 3, 2, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, trevor, 4, 2, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, trevor, 5, 1, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, trevor, 2, 1, 0, 0);
                    Function.Call(Hash.SET_PED_HELMET_PROP_INDEX, trevor, 24);
                    Function.Call(Hash.GIVE_PED_HELMET, trevor, true, 512, -1);

                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, franklin, 9, 3, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, franklin, 3, 16, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, franklin, 4, 4, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, franklin, 2, 5, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, franklin, 5, 1, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, franklin, 8, 3, 0, 0);
                    Function.Call(Hash.SET_PED_COMPONENT_VARIATION, franklin, 6, 1, 0, 0);

                    Script.Wait(1000);
                    GoToBlip.Remove();

                    Game.Player.Character.FreezePosition = false;
                    Function.Call(Hash.DO_SCREEN_FADE_IN, 250);

                    setup[1] = true;
                }
            }
            // E during stage 3 after setup[5], within 4 m of the container: behind a fade, the
            // girl spawns untargetable and invincible, with vehicle-hit damage applied. She joins
            // the player's relationship group and player group so she follows the player, and
            // stage 4 begins.
            if (setup[5] && stage == 3 && Utils.DistanceBetween(Game.Player.Character, new Vector3(14.39966f, -2785.734f, 2.525951f)) < 4f) {
                Function.Call(Hash.DO_SCREEN_FADE_OUT, 1000);
                Script.Wait(1000);
                girl = Utils.SpawnPed(808859815, new Vector3(11.39966f, -2782.734f, 2.525951f), 100.0247f, true);
                girl.CanBeTargetted = false;
                girl.IsInvincible = true;
                Function.Call(Hash.APPLY_PED_DAMAGE_PACK, girl, "BigHitByVehicle", 0, 1);
                girl.RelationshipGroup = playerRelationgroup;

                int group = Function.Call < int > (Hash.GET_PLAYER_GROUP, Game.Player.Handle);
                Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, girl.Handle, group);
                Script.Wait(1000);

                Game.Player.Character.FreezePosition = false;
                Function.Call(Hash.DO_SCREEN_FADE_IN, 250);

                stage = 4;
            }
        }
        // NumPad2 clears both crew members' tasks at once.
        if (e.KeyCode == Keys.NumPad2 && MoreHeists.InMission && !MoreHeists.IsDeadOrFailed && MoreHeists.CurrentSetup == 5) {
            trevor.Task.ClearAllImmediately();
            franklin.Task.ClearAllImmediately();
        }
        // The mask key works only in stage 3; it applies again the helmet props 26 and 24 used at
        // the gear-up.
        if (e.KeyCode == MoreHeists.HotKeys[2] && MoreHeists.InMission && !MoreHeists.IsDeadOrFailed && MoreHeists.CurrentSetup == 5 && stage == 3) {
            Function.Call(Hash.SET_PED_HELMET_PROP_INDEX, Game.Player.Character, 26);
            Function.Call(Hash.GIVE_PED_HELMET, Game.Player.Character, true, 512, -1);
            Function.Call(Hash.SET_PED_HELMET_PROP_INDEX, trevor, 24);
            Function.Call(Hash.GIVE_PED_HELMET, trevor, true, 512, -1);
        }
    }

    /// <summary>
    /// Sets stage back to 1 and allocates a fresh flag array; other fields such as policeIgnore,
    /// hasBeenWanted and inaVehicle keep their old values.
    /// </summary>
    public static void Start() {
        stage = 1;

        setup = new bool[11];
    }

    /// <summary>
    /// Ends the mission and deletes the entities and blips in each list before clearing it. Single
    /// props and peds are deleted only if they still exist. The gang relation goes back to Neutral
    /// and the player's default outfit is restored. The flags are reset, but stage is not.
    /// </summary>
    public static void Stop() {
        Game.MissionFlag = false;
        MoreHeists.InMission = false;

        foreach(var item in GangVehicles)
            item.Delete();
        GangVehicles.Clear();
        foreach(var item in OwnVehicles)
            item.Delete();
        OwnVehicles.Clear();
        foreach(var item in GangMembers)
            item.Delete();
        GangMembers.Clear();
        foreach(var item in BodyguardVehicles)
            item.Delete();
        BodyguardVehicles.Clear();
        foreach(var item in Bodyguards)
            item.Delete();
        Bodyguards.Clear();
        foreach(var item in PossibleLocs)
            item.Remove();
        PossibleLocs.Clear();
        if (crate != null && crate.Exists())
            crate.Delete();
        if (cage != null && cage.Exists())
            cage.Delete();
        if (girl != null && girl.Exists())
            girl.Delete();
        if (paige != null && paige.Exists())
            paige.Delete();
        if (GoToBlip != null && GoToBlip.Exists())
            GoToBlip.Remove();

        World.SetRelationshipBetweenGroups(Relationship.Neutral, playerRelationgroup, relationgroup);

        Function.Call(Hash.REMOVE_PED_HELMET, Game.Player.Character, true);
        Function.Call(Hash.SET_PED_DEFAULT_COMPONENT_VARIATION, Game.Player.Character);

        // The crew and Franklin's car are deleted without an existence check, unlike the props and
        // peds above.
        FranklinCar.Delete();
        franklin.Delete();
        trevor.Delete();

        setup = new bool[11];
    }

}
