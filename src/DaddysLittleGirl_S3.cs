/*
 * Runs one heist setup mission as a state machine that advances every frame. onTick is active only
 * while MoreHeists reports setup 3 in progress. It moves the static stage from 1 to 5 as the
 * player reaches the meeting point, fights the guards around the Insurgent (LabVehicles[0]),
 * drives it with franklin and trevor aboard, loses any wanted level and parks it at the factory
 * point. The bool array setup records one-time actions inside stages, so each spawn or message
 * happens once even though onTick runs every frame. Start must run before the first tick to create
 * that array, and Stop deletes spawned entities and resets shared state. A one-second timer counts
 * total down from 120 during the fight, and at zero onTick calls spawnReinforcements once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using GTA.Math;
using System.Timers;

/// <summary>
/// Every field is static, so state lasts between runs of the mission and is shared with any code
/// that reads it; Start and Stop are what reset it.
/// </summary>
public class DaddysLittleGirl_S3 : Script
{
	// Setup Mission Insurgent
	public static int				stage				=	1;

	// Variables
	public static List<Ped>			ShootingGuys		=	new List<Ped>();
	/// <summary>
	/// Filled only by spawnReinforcements, four peds per entry of ReinforcementsVehicles in spawn
	/// order.
	/// </summary>
	public static List<Ped>			Reinforcements		=	new List<Ped>();
	public static List<Vehicle>		ReinforcementsVehicles	=	new List<Vehicle>();
	/// <summary>
	/// Index 0 is the Insurgent: its destruction fails the mission, the player must drive it, and
	/// its position decides the win in stage 5.
	/// </summary>
	public static List<Vehicle>		LabVehicles			=	new List<Vehicle>();
	public static Blip				ParkNearLocBlip;
	public static Blip				ToInsurgentLocBlip;
	public static Blip				FactoryBlip;
	public static Ped				franklin;
	public static Ped				trevor;
	public static Ped				paige;
	public static Vehicle			FranklinCar;
	/// <summary>
	/// Meeting point: coming within 250 units ends stage 1, and within 5 units starts the radio
	/// talk in stage 2.
	/// </summary>
	public static Vector3			ParkNearLoc			=	new Vector3(3381.244f, 3697.328f, 36.75204f);
	public static Vector3			ToInsurgentLoc		=	new Vector3(3584.803f, 3667.934f, 33.88862f);
	/// <summary>
	/// Drop-off point: blipped, marked within 100 units, and reached when LabVehicles[0] is within
	/// 2 units.
	/// </summary>
	public static Vector3			FactoryLoc			=	new Vector3(692.8708f, -1011.795f, 22.73364f);
	/// <summary>
	/// One-time flags indexed 0 to 6; null until Start allocates seven entries, so Start must come
	/// before the first setup 3 tick or key press.
	/// </summary>
	public static bool[]			setup;
	/// <summary>
	/// Set while the player is wanted, and on reaching the stage 4 point, so that the next unwanted
	/// tick shows the current objective again once.
	/// </summary>
	public static bool				hasBeenWanted		=	false;
	/// <summary>
	/// Created once at static init; every guard and reinforcement joins this group.
	/// </summary>
	public static int relationgroup	= World.AddRelationshipGroup("MerryWeather");
	/// <summary>
	/// Read once from the player's ped when the class is first used; the constructor, stage 3 and
	/// Stop set relationships against this stored value.
	/// </summary>
	public static int playerRelationgroup = Game.Player.Character.RelationshipGroup;
	/// <summary>
	/// Raises onTimerElapsed every 1000 ms once started; only the stage 3 fight trigger and the
	/// stage 4 setup block start it.
	/// </summary>
	public static System.Timers.Timer _timer = new System.Timers.Timer(1000);
	/// <summary>
	/// Seconds left on the countdown; 120 shows as 02:00, and Stop restores it.
	/// </summary>
	public static int total			= 120;
	/// <summary>
	/// Keeps spawnReinforcements to one call per run, since total stays 0 on every later tick.
	/// </summary>
	public static bool hasBeenSpawned = false;

	// Setup
	public DaddysLittleGirl_S3()
	{
		Tick				+=	onTick;
		KeyUp				+=	onKeyUp;
		_timer.Elapsed		+=	new ElapsedEventHandler(onTimerElapsed);
		// Members of the guards' group respect each other and the player's group members are
		// companions, so guards do not fight one another.
		World.SetRelationshipBetweenGroups(Relationship.Respect, relationgroup, relationgroup);
		World.SetRelationshipBetweenGroups(Relationship.Companion, playerRelationgroup, playerRelationgroup);
	}

	// Check player proximity and distance between player and locations etc..
	private void onTick( object sender, EventArgs e )
	{
		// Nothing runs outside a mission or once a failure has been flagged.
		if(!MoreHeists.InMission || MoreHeists.IsDeadOrFailed)
		{
			return;
		}


		// Checked for every mission, but only setup 3 reacts: Stop ends the mission before the
		// arrest is reported, which also makes later ticks exit at the guard above.
		bool busted = Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, Game.Player, true);
		if(busted && MoreHeists.CurrentSetup == 3)
		{
			Stop();
			Utils.WasBusted();
		}

		if(MoreHeists.CurrentSetup == 3 && !busted)
		{
			// Destroying the Insurgent fails the run; the Count check protects the index until
			// stage 2 fills the list.
			if(LabVehicles.Count > 0 && LabVehicles[0].IsDead)
			{
				MoreHeists.IsDeadOrFailed = true;
				RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_Mission_Global", "the_vehicle_was_destroyed", "Insurgent"));
				return;
			}

			if(Game.Player.Character.IsDead)
			{
				// Guards are deleted before RespawnHandler is told of the death; the list itself
				// is not cleared here.
				foreach(Ped pedz in ShootingGuys)
				{
					pedz.Delete();
				}

				RespawnHandler.PreventDeath();
				RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_Mission_Global", "you_died"), true);
				return;
			}

			if(stage == 1)
			{
				// Spawn Franklin and Trevor
				if(!setup[0])
				{
					FranklinCar				=	Utils.SpawnCar(VehicleHash.Buffalo2, new Vector3(1277.794f, -1735.354f, 52.18415f), 298.4238f);
					FranklinCar.PrimaryColor	=	VehicleColor.MetallicWhite;
					franklin				=	Utils.BodyguardSpawner(PedHash.Franklin, new Vector3(1278.532f, -1733.003f, 52.41243f), 329.2124f, true, WeaponHash.CarbineRifle, WeaponHash.APPistol);
					trevor					=	Utils.BodyguardSpawner(PedHash.Trevor, new Vector3(1280.116f, -1732.723f, 52.54506f), 7.441258f, true, WeaponHash.AssaultRifle, WeaponHash.APPistol);
					setup[0]				=	true;
				}


				// Objective text and a yellow blip on ParkNearLoc, shown once after the spawn.
				if(!setup[1] && setup[0])
				{
					UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_1"), 1000000);							// Go to the meeting point
					ParkNearLocBlip			=	Utils.SpawnBlip(ParkNearLoc, BlipColor.Yellow, true);
					setup[1]				=	true;
				}

				if(setup[1])
				{
					
					// A wanted level within 50 units of the meeting point fails the mission;
					// farther out it only asks the player to lose the police. Every wanted tick
					// sets hasBeenWanted.
					if(Game.Player.WantedLevel > 0)
					{
						if(Utils.DistanceBetween(Game.Player.Character, ParkNearLoc) < 50)
						{
							MoreHeists.IsDeadOrFailed = true;
							RespawnHandler.Heist1(MoreHeists.CurrentSetup, stage, MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_2"));
						}
						else
						{
							UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"));
						}
						hasBeenWanted		=	true;
					}
					else
					{
						// After the wanted level clears, the objective subtitle is shown again
						// once.
						if(hasBeenWanted)
						{
							UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_1"), 1000000);							// Go to the meeting point
							hasBeenWanted		=	false;
						}

						// Coming within 250 units while unwanted moves on; the 5-unit parking
						// check belongs to stage 2.
						if(Utils.DistanceBetween(Game.Player.Character, ParkNearLoc) < 250)
						{
							
							stage				=	2;
						}
					}
				}
			}
			else if(stage == 2)
			{
				// Repeats stage 1's objective and blip in case stage 2 is entered with setup[1]
				// still false.
				if(!setup[1])
				{
					UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_1"), 1000000);							// Go to the meeting point
					ParkNearLocBlip		=	Utils.SpawnBlip(ParkNearLoc, BlipColor.Yellow, true);
					setup[1]			=	true;
				}

				if(!setup[2])
				{
					// Reaching 5 units locks the player's vehicle so it cannot be driven off
					// during the radio talk; until then a marker is drawn there each tick.
					if(Utils.DistanceBetween(Game.Player.Character, ParkNearLoc) < 5)
					{
						if(Game.Player.Character.IsInVehicle())
						{
							Game.Player.Character.CurrentVehicle.IsDriveable = false;
						}
						ParkNearLocBlip.Remove();
						setup[2]		=	true;
					}
					else
					{
						Function.Call(Hash.DRAW_MARKER, 2, ParkNearLoc.X, ParkNearLoc.Y, ParkNearLoc.Z, 0.0f, 0.0f, 0.0f, 180.0f, 0.0f, 0.0f, 0.5f, 0.5f, 0.5f, 204, 204, 1, 100, false, true, 1, false, false, false, false);
					}
				}

				// Runs in the same tick that setup[2] is set.
				if(!setup[3] && setup[2])
				{
					// Spawn ambush at Insurgent during meeting audio
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3425.244f, 3765.844f, 30.48005f), 115.1099f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3435.344f, 3761.906f, 30.49261f), 114.5922f));

					// Conversation between Lester and player
					if (MoreHeists.EnableConversations)
					{
						UI.ShowSubtitle("Lester # radio # - '" + MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_line_1_part_1"), 100000);
						Script.Wait(4000);
						UI.ShowSubtitle("Lester # radio # - " + MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_line_1_part_2") + "'", 100000);
						Script.Wait(2800);

						UI.ShowSubtitle("Lester # radio # - '" + MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_line_2") + "'", 100000);
						Script.Wait(3800);

						UI.ShowSubtitle("Lester # radio # - '" + MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_line_3") + "'", 100000);
						Script.Wait(3800);

						UI.ShowSubtitle("Lester # radio # - '" + MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_line_4_part_1"), 100000);
						Script.Wait(3800);
						UI.ShowSubtitle("Lester # radio # - " + MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_line_4_part_2") + "'", 100000);
						Script.Wait(3000);

						UI.ShowSubtitle("Lester # radio # - '" + MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_line_5_part_1"), 100000);
						Script.Wait(3600);
						UI.ShowSubtitle("Lester # radio # - " + MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_line_5_part_2"), 100000);
						Script.Wait(3600);
						UI.ShowSubtitle("Lester # radio # - " + MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_line_5_part_3"), 100000);
						Script.Wait(3500);
						UI.ShowSubtitle("Lester # radio # - " + MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_line_5_part_4") + "'", 100000);
						Script.Wait(3200);

						UI.ShowSubtitle("Lester # radio # - '" + MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_line_6_part_1"), 100000);
						Script.Wait(3500);
						UI.ShowSubtitle("Lester # radio # - " + MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_line_6_part_2") + "'", 2000);
						Script.Wait(3100);


					}
					else
					{
						UI.Notify(MoreHeists.locale.getLang("Setup_Mission_Global", "missed_conversation"));
						Script.Wait(1500);										// Give player a chance to finish the conversation before he can exit the vehicle EG: If he was in a helicopter
					}


					if(Game.Player.Character.IsInVehicle())
					{
						Game.Player.Character.CurrentVehicle.IsDriveable	=	true;		// Re-enable it to prevent the player from walking away with a non-driveable vehicle
					}
					// Only the ambush pair is blipped now; the lab guards get blips when the fight
					// starts.
					ShootingGuys[0].AddBlip();
					ShootingGuys[0].CurrentBlip.Scale	=	0.7f;
					ShootingGuys[1].AddBlip();
					ShootingGuys[1].CurrentBlip.Scale	=	0.7f;

					UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_3"), 1000000);
					// The mask hotkey is announced here because onKeyUp acts only once setup[3] is
					// true.
					UI.Notify(MoreHeists.locale.getLang("Setup_Mission_Global", "put_mask_on", MoreHeists.HotKeys[2].ToString()));
					setup[3]			=	true;
				}

				// Runs in the same tick as the block above, and only once, because it ends by
				// moving to stage 3.
				if(setup[3])
				{
					// Spawn vehicles and peds at Passing Lab entrance
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3464.123f, 3712.46f, 36.64268f), 120.6986f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops01SMY, new Vector3(3462.417f, 3712.705f, 36.64268f), 218.0142f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3452.764f, 3726.079f, 36.64268f), 69.84857f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops01SMY, new Vector3(3508.076f, 3710.465f, 36.64268f), 266.8994f));
					// Short waits between batches spread the spawning over several frames.
					Script.Wait(10);
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3525.832f, 3720.772f, 36.64268f), 345.0172f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops01SMY, new Vector3(3553.935f, 3707.927f, 36.64263f), 317.6414f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3555.323f, 3708.699f, 36.64268f), 125.1711f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3569.246f, 3677.561f, 41.00184f), 111.2934f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops01SMY, new Vector3(3579.284f, 3650.667f, 33.88994f), 29.73445f));
					Script.Wait(10);
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops02SMY, new Vector3(3577.148f, 3650.28f, 33.88862f), 11.03149f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops02SMY, new Vector3(3577.022f, 3652.362f, 33.89257f), 206.3398f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3503.749f, 3672.635f, 33.91674f), 279.2025f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops02SMY, new Vector3(3435.411f, 3676.953f, 41.33628f), 347.1669f));
					Script.Wait(10);
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops02SMY, new Vector3(3472.709f, 3663.872f, 41.34025f), 304.1273f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3474.232f, 3663.601f, 41.34025f), 14.79183f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops01SMY, new Vector3(3523.348f, 3654.696f, 41.34028f), 296.4253f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3564.009f, 3648.265f, 41.34031f), 36.42829f));
					Script.Wait(10);


					// The Insurgent must be added first, since every later check uses
					// LabVehicles[0].
					LabVehicles.Add(Utils.SpawnCar(VehicleHash.Insurgent, new Vector3(3596.73f, 3661.643f, 33.87176f), 75.35436f));
					LabVehicles.Add(Utils.SpawnCar(VehicleHash.Savage, new Vector3(3462.886f, 3695.703f, 32.72597f), 51.11189f));
					LabVehicles.Add(Utils.SpawnCar(VehicleHash.Mesa3, new Vector3(3549.704f, 3667.86f, 33.92676f), 349.6047f));
					LabVehicles[0].PrimaryColor	=	VehicleColor.MatteBlack;
					LabVehicles[0].SecondaryColor	=	VehicleColor.MatteBlack;
					LabVehicles[1].PrimaryColor	=	VehicleColor.MatteGreen;
					LabVehicles[2].PrimaryColor	=	VehicleColor.MatteBlack;




					// counter starts at 1 and runs over the whole list, the ambush pair included,
					// so counters 9 and 16 are ShootingGuys[8] and [15], which get sniper rifles;
					// all others get carbine rifles. All join relationgroup but stay idle until
					// stage 3 tasks them.
					int counter					=	1;
					foreach (Ped pedz in ShootingGuys)
					{
						pedz.Weapons.RemoveAll();
						if(counter == 9 || counter == 16)
						{
							pedz.Weapons.Give(WeaponHash.SniperRifle, 3000, true, true);
						}
						else
						{
							pedz.Weapons.Give(WeaponHash.CarbineRifle, 3000, true, true);
						}
						pedz.RelationshipGroup		=	relationgroup;
						Function.Call(unchecked((Hash)0xC8A9481A01E63C28), pedz, true);
						pedz.Accuracy				=	30;
						counter++;
					}
					stage						=	3;
				}
			}
			else if(stage == 3)
			{
				// The fight starts once either ambush guard is injured or the player gets a wanted
				// level; until then the guards stand still.
				if(!setup[4])
				{
					if(ShootingGuys[0].IsInjured || ShootingGuys[1].IsInjured || Game.Player.WantedLevel > 0)
					{
						// Dead guards are still tasked, but only living ones get blips.
						foreach (Ped pedz in ShootingGuys)
						{
							pedz.Task.FightAgainst(Game.Player.Character);
							if(pedz.IsAlive)
							{
								pedz.AddBlip();
								pedz.CurrentBlip.Scale			=	0.7f;
								pedz.CurrentBlip.IsFlashing		=	false;
							}
						}

						// The player's group now hates the guards' group, and the countdown
						// starts.
						World.SetRelationshipBetweenGroups(Relationship.Hate, playerRelationgroup, relationgroup);
						_timer.Start();
						_timer.Enabled							=	true;

						UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_4"), 1000000);
						LabVehicles[0].AddBlip();
						LabVehicles[0].CurrentBlip.Color		=	BlipColor.Blue;
						setup[4]								=	true;
					}
				}

				// Driving the Insurgent moves to stage 4; because setup[4] is required, stage 4's
				// spawn block is skipped on this path.
				if(setup[4] && Game.Player.Character.IsSittingInVehicle() && LabVehicles[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character)
				{
					stage										=	4;
				}



				// Blips of dead guards are removed on each stage 3 tick.
				foreach (Ped pedz in ShootingGuys)
				{
					if(pedz.IsDead && pedz.CurrentBlip != null && pedz.CurrentBlip.Exists())
					{
						pedz.CurrentBlip.Remove();
					}
				}
			}
			else if(stage == 4)
			{
				// The stage 3 move to stage 4 needs setup[4], so this block runs only when stage
				// is 4 with setup[4] false. It then starts the countdown and spawns and arms a
				// full guard set that is fighting the player from the start.
				if(!setup[4])
				{
					_timer.Start();
					_timer.Enabled				=	true;

					UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_4"), 1000000);
					LabVehicles[0].AddBlip();
					LabVehicles[0].CurrentBlip.Color = BlipColor.Blue;

					// Spawn vehicles and peds at Passing Lab entrance
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3464.123f, 3712.46f, 36.64268f), 120.6986f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops02SMY, new Vector3(3462.417f, 3712.705f, 36.64268f), 218.0142f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops01SMY, new Vector3(3452.764f, 3726.079f, 36.64268f), 69.84857f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3508.076f, 3710.465f, 36.64268f), 266.8994f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops02SMY, new Vector3(3509.718f, 3710.451f, 36.64268f), 90.99998f));
					Script.Wait(10);
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3525.832f, 3720.772f, 36.64268f), 345.0172f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops02SMY, new Vector3(3553.935f, 3707.927f, 36.64263f), 317.6414f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3555.323f, 3708.699f, 36.64268f), 125.1711f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops01SMY, new Vector3(3569.246f, 3677.561f, 41.00184f), 111.2934f));
					Script.Wait(10);
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops02SMY, new Vector3(3505.468f, 3672.265f, 33.91674f), 86.82446f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3503.749f, 3672.635f, 33.91674f), 279.2025f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3435.411f, 3676.953f, 41.33628f), 347.1669f));
					Script.Wait(10);
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops02SMY, new Vector3(3472.709f, 3663.872f, 41.34025f), 304.1273f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3474.232f, 3663.601f, 41.34025f), 14.79183f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops02SMY, new Vector3(3523.348f, 3654.696f, 41.34028f), 296.4253f));
					ShootingGuys.Add(Utils.SpawnPed(PedHash.Blackops01SMY, new Vector3(3564.009f, 3648.265f, 41.34031f), 36.42829f));

					// With counter starting at 1, the sixth and thirteenth entries of ShootingGuys
					// get sniper rifles; if the list was empty, these are the sixth and thirteenth
					// peds spawned just above.
					int counter					=	1;
					foreach (Ped pedz in ShootingGuys)
					{
						pedz.Weapons.RemoveAll();
						if(counter == 6 || counter == 13)
						{
							pedz.Weapons.Give(WeaponHash.SniperRifle, 3000, true, true);
						}
						else
						{
							pedz.Weapons.Give(WeaponHash.CarbineRifle, 3000, true, true);
						}
						pedz.RelationshipGroup		=	relationgroup;
						Function.Call(unchecked((Hash)0xC8A9481A01E63C28), pedz, true);
						pedz.Task.FightAgainst(Game.Player.Character);
						pedz.Accuracy				=	30;
						counter++;
					}
					setup[4]					=	true;
				}

				// Each later step needs the player driving LabVehicles[0] with franklin and trevor
				// inside; otherwise a reminder is shown instead.
				if(Game.Player.Character.IsSittingInVehicle() && LabVehicles[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character)
				{
					if(franklin.IsInVehicle(LabVehicles[0]) && trevor.IsInVehicle(LabVehicles[0]))
					{
						// Coming within 20 units of this point ends the fight. The countdown
						// stops, so reinforcements never come if total is still above zero, and
						// guard blips go. hasBeenWanted is set so the next unwanted tick shows the
						// factory objective and blip.
						if(Utils.DistanceBetween(Game.Player.Character, new Vector3(3420.245f, 3758.642f, 30.56065f)) < 20 && !setup[5])
						{
							_timer.Stop();
							_timer.Enabled			=	false;


							// Remove all blips
							foreach (Ped pedz in ShootingGuys)
							{
								if(pedz.CurrentBlip != null && pedz.CurrentBlip.Exists())
								{
									pedz.CurrentBlip.Remove();
								}
							}
							hasBeenWanted			=	true;
							setup[5]				=	true;
						}
						else if(!setup[5])
						{
							UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_5"), 1000000);
						}
						else if(Game.Player.WantedLevel > 0)
						{
							hasBeenWanted			=	true;
							UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"), 1000000);
						}
						else
						{
							if(hasBeenWanted)
							{
								UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_6"), 1000000);
								FactoryBlip					=	Utils.SpawnBlip(FactoryLoc, BlipColor.Yellow, true);
								hasBeenWanted				=	false;
							}
							// Within 200 units of the factory, the paige ped is spawned and stage
							// 5 begins.
							if(Utils.DistanceBetween(Game.Player.Character, FactoryLoc) < 200)
							{
								// Spawn Paige and get them to the next stage
								paige					=	Utils.SpawnPaige();
								stage					=	5;
							}
						}

					}
					else
					{
						UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "trevor_franklin_in_vehicle", "Insurgent"), 1000000);
					}
				}
				else
				{
					UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "get_back_in_car", "Insurgent"), 1000000);
				}
			}
			else if(stage == 5)
			{
	
				// While wanted, the message depends on who is in the vehicle, and the factory blip
				// is removed on every such tick.
				if(Game.Player.WantedLevel > 0)
				{

					if(Game.Player.Character.IsSittingInVehicle() && LabVehicles[0].GetPedOnSeat(VehicleSeat.Driver) == Game.Player.Character)
					{
						if(franklin.IsInVehicle(LabVehicles[0]) && trevor.IsInVehicle(LabVehicles[0]))
						{
							UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "lose_the_cops"), 1000000);
						}
						else
						{
							UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "trevor_franklin_in_vehicle", "Insurgent"), 1000000);
						}
					}
					else
					{
						UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "get_back_in_car", "Insurgent"), 1000000);
					}
					hasBeenWanted		=	true;
					FactoryBlip.Remove();
				}
				else
				{
		
					// The objective and a new factory blip come back once the wanted level clears.
					if(hasBeenWanted || !setup[5])
					{
						UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_6"), 1000000);
						FactoryBlip			=	Utils.SpawnBlip(FactoryLoc, BlipColor.Yellow, true);
						hasBeenWanted		=	false;
						setup[5]			=	true;
					}


					if(Utils.DistanceBetween(Game.Player.Character, FactoryLoc) < 100 && !setup[6])
					{

						Function.Call(Hash.DRAW_MARKER, 2, FactoryLoc.X, FactoryLoc.Y, FactoryLoc.Z, 0.0f, 0.0f, 0.0f, 180.0f, 0.0f, 0.0f, 0.5f, 0.5f, 0.5f, 204, 204, 1, 100, false, true, 1, false, false, false, false);
					}

					// Win
					if(World.GetDistance(LabVehicles[0].Position, FactoryLoc) < 2 && !setup[6])
					{
		
						UI.ShowSubtitle(MoreHeists.locale.getLang("Setup_Mission_Global", "leave_the_area"), 1000000);
						FactoryBlip.Remove();
						LabVehicles[0].Speed	=	0.0f;
						setup[6]				=	true;
					}
					// Moving more than 100 units away after the drop-off completes the run:
					// success is shown, Stop cleans up, and progress is saved.
					if(Utils.DistanceBetween(Game.Player.Character, FactoryLoc) > 100 && setup[6])
					{
						RespawnHandler.FakeHeistSuccess("Setup: Insurgent");
						Stop();
						Utils.SaveHeistProgress(1, 4);
					}
				}
			}
			// While the countdown runs, a dark box and the time are drawn every tick. For example,
			// total 75 gives 00:01:15, shown as 01:15. If UI.HEIGHT is 720, y is 629 and y_line is
			// 25, so the text sits at 604.
			if(_timer.Enabled)
			{
				int x					=	(int)Math.Round(UI.WIDTH * 0.93);
				int y					=	(int)Math.Round(UI.HEIGHT * 0.874);
				int y_line				=	(int)(UI.HEIGHT * 0.035);

				TimeSpan t				=	TimeSpan.FromSeconds(total);
				string timeString		=	t.ToString(@"mm\:ss");
				Function.Call(Hash.DRAW_RECT, 0.93, 0.865, 0.12, 0.05, 0, 0, 0, 150);
				new UIText("Time        " + timeString, new Point(x, y - y_line), 0.8f, Color.White, GTA.Font.ChaletComprimeCologne, true).Draw();
			}

			// Checked in every stage once the countdown reaches zero; hasBeenSpawned keeps this to
			// one spawn.
			if(total == 0 && !hasBeenSpawned)
			{
				spawnReinforcements();
				hasBeenSpawned				=	true;
			}
		}
	}

	// Timer
	private void onTimerElapsed(object sender, EventArgs e)
	{
		// Counts down one second per elapse and stops the timer when it reaches zero.
		total--;
		if(total == 0)
		{
			_timer.Stop();
			_timer.Enabled					=	false;
		}
	}


	/// <summary>
	/// Spawns four vehicles and sixteen guards, four per vehicle in spawn order: i 1 to 4 go into
	/// vehicle 0, 5 to 8 into vehicle 1, and so on, with the first of each group in the driver
	/// seat. Guards 5 and 10 get miniguns, the rest assault shotguns, and all target the player.
	/// </summary>
	private void spawnReinforcements()
	{
		UI.Notify(MoreHeists.locale.getLang("Setup_3_Mission", "setup_3_mission_7"));

		// Spawn Reinforcements
		ReinforcementsVehicles.Add(Utils.SpawnCar(VehicleHash.Mesa3, new Vector3(3384.132f, 3715.52f, 34.36316f), 320.4041f));
		ReinforcementsVehicles.Add(Utils.SpawnCar(VehicleHash.Mesa3, new Vector3(3379.563f, 3709.983f, 35.36119f), 320.3514f));
		Script.Wait(100);
		ReinforcementsVehicles.Add(Utils.SpawnCar(VehicleHash.Mesa3, new Vector3(3375.432f, 3703.415f, 36.35553f), 329.3731f));
		ReinforcementsVehicles.Add(Utils.SpawnCar(VehicleHash.Mesa3, new Vector3(3369.946f, 3695.905f, 37.51857f), 322.3334f));
		Script.Wait(100);
		for(int i = 1; i <= 16; i++)
		{
			Ped npc = Utils.SpawnPed(PedHash.MerryWeatherCutscene, new Vector3(3367.608f, 3713.367f, 35.73814f), 69.36925f);
			npc.AddBlip();
			npc.CurrentBlip.Scale				=	0.7f;
			if(i == 5 || i == 10)
			{
				npc.Weapons.Give(WeaponHash.Minigun, 9000, true, true);
			}
			else
			{
				npc.Weapons.Give(WeaponHash.AssaultShotgun, 3000, true, true);
			}

			// Seat -1 is the driver seat, which the GetPedOnSeat(VehicleSeat.Driver) calls below
			// rely on; the other guards use -2.
			if(i > 0 && i <= 4)
			{
				if(i == 1)
				{
					Function.Call(Hash.SET_PED_INTO_VEHICLE, npc, ReinforcementsVehicles[0], -1);
				}
				else
				{
					Function.Call(Hash.SET_PED_INTO_VEHICLE, npc, ReinforcementsVehicles[0], -2);
				}
			}

			else if(i >4 && i <= 8)
			{
				if(i == 5)
				{
					Function.Call(Hash.SET_PED_INTO_VEHICLE, npc, ReinforcementsVehicles[1], -1);
				}
				else
				{
					Function.Call(Hash.SET_PED_INTO_VEHICLE, npc, ReinforcementsVehicles[1], -2);
				}
			}

			else if(i > 8 && i <= 12)
			{
				
				if(i == 9)
				{
					Function.Call(Hash.SET_PED_INTO_VEHICLE, npc, ReinforcementsVehicles[2], -1);
				}
				else
				{
					Function.Call(Hash.SET_PED_INTO_VEHICLE, npc, ReinforcementsVehicles[2], -2);
				}
			}
			else
			{
				
				if(i == 13)
				{
					Function.Call(Hash.SET_PED_INTO_VEHICLE, npc, ReinforcementsVehicles[3], -1);
				}
				else
				{
					Function.Call(Hash.SET_PED_INTO_VEHICLE, npc, ReinforcementsVehicles[3], -2);
				}
			}
			npc.Task.FightAgainst(Game.Player.Character);
			npc.RelationshipGroup				=	relationgroup;
			Reinforcements.Add(npc);
		}
		// The drivers placed on seat -1 above are read back to give each vehicle a drive target
		// near the meeting point or the ambush spot.
		Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE, ReinforcementsVehicles[0].GetPedOnSeat(VehicleSeat.Driver), ReinforcementsVehicles[0], 3372.837f, 3708.919f, 36.18739f, 15f, 1074528293);
		Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE, ReinforcementsVehicles[1].GetPedOnSeat(VehicleSeat.Driver), ReinforcementsVehicles[1], 3378.474f, 3705.392f, 36.1395f, 15f, 1074528293);
		Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE, ReinforcementsVehicles[2].GetPedOnSeat(VehicleSeat.Driver), ReinforcementsVehicles[2], 3451.962f, 3765.958f, 30.48384f, 15f, 1074528293);
		Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE, ReinforcementsVehicles[3].GetPedOnSeat(VehicleSeat.Driver), ReinforcementsVehicles[3], 3440.54f, 3767.044f, 30.51813f, 15f, 1074528293);
	}

	private void onKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		// The mask hotkey acts only during setup 3, and only after setup[3] has been reached.
		if(e.KeyCode == MoreHeists.HotKeys[2])
		{
			if(MoreHeists.InMission && !MoreHeists.IsDeadOrFailed)
			{
				if(MoreHeists.CurrentSetup == 3 && setup[3])
				{
					Utils.PutMasksOn(trevor, franklin);
				}
			}
		}
	}

	/// <summary>
	/// Must run before the mission's first tick: it allocates the seven setup flags and resets
	/// stage to 1.
	/// </summary>
	public static void Start()
	{
		stage		=	1;
		setup		=	new bool[7];
	}

	/// <summary>
	/// Ends the mission and removes every tracked entity; it is called on arrest and on success.
	/// </summary>
	public static void Stop()
	{
		// Remove objects and peds
		Game.MissionFlag = false;
		MoreHeists.InMission	=	false;

		foreach (Ped pedz in ShootingGuys)
		{
			pedz.Delete();
		}
		ShootingGuys.Clear();
		foreach (Ped npc in Reinforcements)
		{
			npc.Delete();
		}
		Reinforcements.Clear();
		foreach (Vehicle veh in LabVehicles)
		{
			veh.Delete();
		}
		LabVehicles.Clear();
		foreach (Vehicle veh in ReinforcementsVehicles)
		{
			veh.Delete();
		}
		ReinforcementsVehicles.Clear();
		if(ParkNearLocBlip != null && ParkNearLocBlip.Exists())
		{
			ParkNearLocBlip.Remove();
		}
		if(paige != null && paige.Exists())
		{
			paige.Delete();
		}
		if(FactoryBlip != null && FactoryBlip.Exists())
		{
			FactoryBlip.Remove();
		}
		// Once setup[3] was reached, component slot 8 of the player's ped is reset to variation 0.
		if(setup[3])
		{
			Function.Call(Hash.SET_PED_COMPONENT_VARIATION, Game.Player.Character, 8, 0, 0, 0);
		}
		// The guards' group goes back to neutral toward the player's group.
		World.SetRelationshipBetweenGroups(Relationship.Neutral, playerRelationgroup, relationgroup);
		FranklinCar.Delete();
		franklin.Delete();
		trevor.Delete();
		_timer.Stop();
		// Countdown and reinforcement guard are reset for the next run; stage and hasBeenWanted
		// are left as they are.
		total		=	120;
		hasBeenSpawned	=	false;
		setup		=	new bool[7];
	}
}
