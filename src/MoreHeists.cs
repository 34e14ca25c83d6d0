/*
 * Runs a story-mode heist add-on as a game script. The constructor hooks the per-frame and key
 * events and loads saved state from an ini file, and onEnable spawns Lester, his car and a map
 * blip at a fixed house. Each tick, while the mod is enabled and the opening text has been sent,
 * it respawns Lester or the car when needed, shows heist prompts near Lester, locks the house door
 * and draws the pass, fail and setup banners. Key releases pick, start, continue or reset a heist
 * and hand the mission flow to MissionHandler. Progress lives in static fields that Save and Load
 * mirror to the ini Savings section.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using IniHandler;

public class MoreHeists : Script
{
	/// <summary>
	/// When true, the continue prompt and the Return handler ignore the five-setup limit, and the L
	/// key calls ContinueHeist directly.
	/// </summary>
	public static bool debug = false;
	
	// Ini settings handlers.
	public static IniFile settings = new IniFile("scripts/StoryModeHeistsData.ini");
	/// <summary>
	/// Its locale ini is only attached in onEnable, so getLang lookups depend on onEnable having
	/// run first.
	/// </summary>
	public static LocaleHandler locale = new LocaleHandler();
	
	// General mod settings.
	public static bool dataLoaded = false;
	/// <summary>
	/// Gates all per-tick work; it is set only when both ini files exist, and cleared by onDisable
	/// or a missing file.
	/// </summary>
	public static bool ModEnabled = false;
	public static bool InMission = false;
	public static bool IsDeadOrFailed = false;
	public static bool MissionPassed = false;
	/// <summary>
	/// Set when Return starts or continues a heist. Both Return branches require it to be false, so
	/// one press cannot trigger both, and later presses do nothing until it is cleared.
	/// </summary>
	public static bool PressedOnce = false;
	/// <summary>
	/// While true, the setup banner is drawn every tick until MissionStartTick reaches 400.
	/// </summary>
	public static bool MissionStart = false;
	public static bool EnableConversations = true;
	
	public static string FailReason = "";
	public static int MissionStartTick = 0;
	
	/// <summary>
	/// Filled by Load in a fixed order: index 0 toggles the mod, 1 cancels a mission (with Shift)
	/// and 2 is the mask key. The key handlers index this list directly, so Load must have filled
	/// it.
	/// </summary>
	public static List<Keys> HotKeys = new List<Keys>();
	
	// Lester mod settings.
	public static Ped Lester;
	public static Vehicle LesterCar;
	public static Blip HideoutBlip;
	
	// Savings.
	public static bool GotMessage = false;
	/// <summary>
	/// Selects Lester's heading in spawnLester and gates the heist prompts and the door lock in
	/// onTick.
	/// </summary>
	public static bool DoneTutorial = false;
	public static Vector3 LesterHomeDoor = new Vector3(1274.726f, -1721.002f, 54.68082f);
	/// <summary>
	/// Set to 1 by the E key. Starting a heist with Return requires it to be 1.
	/// </summary>
	public static int PickedHeist = 0;
	/// <summary>
	/// 0 means no heist is running; 1 is the only heist the handlers start or continue.
	/// </summary>
	public static int StartedHeist = 0;
	/// <summary>
	/// Setups 1 to 5 can be played. Any value above 5 shows the completion notices, and the C key
	/// resets progress only at exactly 6. Setups 2 and 3 move Lester and the blip to a second spot.
	/// </summary>
	public static int CurrentSetup = 0;
	
	// Other.
	public static bool NearLester = false;
	/// <summary>
	/// Latch that makes the door native run once on each approach within 100 units. It is cleared
	/// again once the player is 100 or more units away.
	/// </summary>
	public static bool DoorLocked = false;
	public static List<Ped> BodyguardList = new List<Ped>();
	
	public MoreHeists()
	{
		Tick += onTick;
		KeyUp += onKeyUp;
		KeyDown += onKeyDown;
		// Runs on construction, so the hotkeys and saved progress exist before any key event can
		// read HotKeys.
		Load();
	}
	
	/*
	* The main mod Tick event.
	* Will run code every tick for each frame.
	*/
	private void onTick(object sender, EventArgs e)
	{
		if (ModEnabled == true && GotMessage == true)
		{	
			// Measured once per tick against the Lester present at the start of the tick, before
			// any respawn below.
			float dis = Utils.DistanceBetween(Game.Player.Character, Lester);
			
			// If Lester runs, respawn him.
			if (Lester.IsInjured || Lester.IsRunning || Lester.IsSprinting)
			{
				Lester.Delete();
				spawnLester();
				UI.Notify(locale.getLang("Lester_Hurt", "lester_hurt"));
			}
			
			// If Lester dies, he texts about the hospital bill and the player pays it.
			if (Lester.IsDead)
			{
				Utils.SendText("CHAR_LESTER", "Lester", "Hospital", locale.getLang("Lester_Hurt", "lester_hurt_text_message"));
				Game.Player.Money -= 5000;
			}
			
			// Keep Lester in place once he is close to the ground.
			if (Lester.HeightAboveGround < 1f)
			{
				Lester.FreezePosition = true;
			}
			
			// Respawn his car if he blows it up.
			if (LesterCar.IsDead)
			{
				LesterCar.Delete();
				// Script.Wait pauses this script, so nothing else in the tick runs during these
				// seven seconds.
				Script.Wait(2000);
				spawnLesterCar();
				Script.Wait(5000);
				Utils.SendText("CHAR_LESTER", "Lester", "Car", locale.getLang("Lester_Car", "lester_car_detroyed"));
			}

			if (!InMission && DoneTutorial == true)
			{
				// The heists can only be started when playing as Michael.
				if (dis < 3f)
				{
					// NearLester makes the notices fire once per visit within 3 units instead of
					// every frame. Moving away resets it.
					if (NearLester == false)
					{
						if (Game.Player.Character.Model == PedHash.Michael)
						{
							if (StartedHeist == 0)
							{
								UI.Notify("~g~Available heists:~w~\n\n~b~Daddy's Little Girl~w~ - [E]");
							}
							else if (StartedHeist == 1)
							{
								// A saved CurrentSetup of 6 falls through to the completion
								// notices, which mention the C reset key handled in onKeyUp.
								if (CurrentSetup <= 5 || debug == true)
								{
									string heist = Utils.GetHeistTitle(StartedHeist);
									string setup = Utils.GetSetupTitle(StartedHeist, CurrentSetup);
									UI.Notify("~g~Continue heist:~w~\n\n~b~" + heist + "~w~\nSetup: ~b~" + setup + "\n\n~w~Press [Enter]");
								}
								else
								{
									UI.Notify("~y~StoryModeHeists~w~\n\nThanks for playing my ~b~Story Mode Heists~w~ mod.");
									UI.Notify("If you enjoyed this mod, please make sure to give it a ~g~like~w~ over at the mod page.");
									UI.Notify("To replay the heist and reset the .ini save data, press [C]\n\n- dratezo\n ~b~ obvenor.nl");
								}
							}
							NearLester = true;
						}
						else
						{
							UI.Notify("~r~An error occured:~w~\nYou need to be ~b~Michael~w~ to play this mod.");
							NearLester = true;
						}
					}
				}
				else if (NearLester == true)
				{
					NearLester = false;
				}
			}
			
			// Locks the door when in the area.
			if (dis < 100f && DoorLocked == false && DoneTutorial == true)
			{
				DoorLocked = true;
				// Locks the door to Lester's house.
				Function.Call(Hash.SET_STATE_OF_CLOSEST_DOOR_OF_TYPE, 1145337974, 1274.725f,-1720.712f,54.68078f, false, 0, false);
			}
			else if (dis >= 100f && DoorLocked == true)
			{
				DoorLocked = false;
			}
			
			// Displays information when passing or failing a mission.
			if (InMission == true)
			{
				// Half the UI width, so the centred text sits in the middle of the screen.
				int sw = (int)Math.Round(UI.WIDTH * 0.5); // screen width
				
				int txtHeight = (int)Math.Round(UI.HEIGHT * 0.25); // text top  position
				int txtHeight1 = (int)Math.Round(UI.HEIGHT * 0.41); // text top  position
				// For a UI height of 720, the title sits at 180 - 25 = 155 and the reason line at
				// 295 - 25 = 270. Both fall inside the dark band, which spans 0.15 to 0.45 of the
				// screen height.
				int txtOffset = (int)(UI.HEIGHT * 0.035); // text y offset
				
				if (IsDeadOrFailed == true)
				{
					// Darkened background.
					Function.Call(Hash.DRAW_RECT, 0.5, 0.3, 1.0, 0.3, 0, 0, 0, 150);
					
					new UIText("HEIST FAILED", new Point(sw, txtHeight - txtOffset),3.0f, Color.FromArgb(218, 92, 93),GTA.Font.Pricedown,true).Draw();
					new UIText(FailReason, new Point(sw, txtHeight1 - txtOffset), 0.6f, Color.White, GTA.Font.ChaletLondon, true).Draw();
				}
					
				if (MissionPassed == true)
				{
					// Darkened background.
					Function.Call(Hash.DRAW_RECT, 0.5, 0.3, 1.0, 0.3, 0, 0, 0, 150);

					new UIText("HEIST PASSED", new Point(sw, txtHeight - txtOffset),3.0f, Color.FromArgb(246, 199, 83),GTA.Font.Pricedown,true).Draw();
					new UIText("Heist Setup - " + Utils.GetSetupTitle(StartedHeist, CurrentSetup), new Point(sw, txtHeight1 - txtOffset),0.6f,Color.White,GTA.Font.ChaletLondon,true).Draw();
				}
			}
			
			// Shows that a new heist mission has started.
			if (MissionStart == true)
			{
				int sw = (int)Math.Round(UI.WIDTH * 0.1); // screen width for small text
				int sw1 = (int)Math.Round(UI.WIDTH * 0.25); // screen width for big text
				
				int txtHeight0 = (int)Math.Round(UI.HEIGHT * 0.85); // text upper top  position for small text
				int txtHeight3 = (int)Math.Round(UI.HEIGHT * 0.93); // text lower top  position for big text
				int txtOffset = (int)(UI.HEIGHT * 0.035); // text y offset
				
				Function.Call(Hash.DRAW_RECT, 0.5, 0.9, 1.0, 0.2, 0, 0, 0, 200); // Makes a semi-black rectagle to make the text more visible.
				new UIText("SETUP", new Point(sw, txtHeight0 - txtOffset),1.7f, Color.FromArgb(200,255,255,255),GTA.Font.Pricedown,true).Draw();
				new UIText(Utils.GetHeistTitle(StartedHeist) + " - " + Utils.GetSetupTitle(StartedHeist, CurrentSetup), new Point(sw1, txtHeight3 - txtOffset),1.5f,Color.White,GTA.Font.HouseScript,true).Draw();
				// Counts frames rather than time, so how long the banner stays depends on frame
				// rate. At 60 ticks a second, 400 ticks is about 6.7 seconds.
				MissionStartTick++;
				
				if (MissionStartTick == 400) // shows text for a few seconds, higher for more time.
				{
					MissionStart = false;
					MissionStartTick = 0;
				}
			}
			
			// Called every tick while the mod is active.
			Utils.FirstRun();
		}
		
		// Starts the mod, will load the contact only the first time.
		if (ModEnabled == true && GotMessage == false && Game.Player.Character.Model == PedHash.Michael)
		{
			Script.Wait(10000);
			Utils.SendText("CHAR_LESTER", "Lester", "Heists", locale.getLang("Lester_Beginning", "lester_begin_text_message"));
			Script.Wait(5000);
			UI.Notify(locale.getLang("Lester_Beginning", "lester_begin_popup"));
			addHeistBlip();
			HideoutBlip.IsFlashing = true;
			Script.Wait(5000);
			HideoutBlip.IsFlashing = false;
			GotMessage = true;
			// Persists GotMessage at once so the opening text is not sent again after a reload.
			Save();
		}
	}
	
	/*
	* The main mod KeyUp event.
	* Will run code each time a key gets released.
	*/
	private void onKeyUp(object sender, KeyEventArgs e)
	{
		// Main enable/disable hotkey.
		if (e.KeyCode == HotKeys[0])
		{
			if (ModEnabled == true)
			{
				onDisable();
			}
			else
			{
				onEnable();
			}
		}
		
		// Lists the available heists.
		if (e.KeyCode == Keys.E && Utils.DistanceBetween(Game.Player.Character, Lester) < 3f && StartedHeist == 0)
		{
			PickedHeist = 1;
			UI.Notify("~g~Daddy's Little Girl~w~\nPress [Enter] to accept.");
			UI.Notify("Reward: ~g~$4500000\n~w~Your cut: 55% - ~g~$2475000\n~w~Setup Cost: ~g~$100000");
			UI.Notify("~b~Information~w~\nA multi-millionair's daughter has been kidnapped. Get her back in 1 piece, alive.");
		}
		
		// Starts the Daddy's Little Girl heist.
		if (e.KeyCode == Keys.Return && StartedHeist == 0 && Utils.DistanceBetween(Game.Player.Character, Lester) < 3f && PickedHeist != 0 && Game.Player.Character.Model == PedHash.Michael && InMission == false && PressedOnce == false && PickedHeist == 1)
		{
			// The $100000 setup cost must be affordable; otherwise nothing changes and only an
			// error is shown.
			if (Game.Player.Money >= 100000)
			{
				Game.Player.Money -= 100000;
				StartedHeist = 1;
				CurrentSetup = 1;
			
				PressedOnce = true;
				if (EnableConversations == true)
				{
					MissionHandler.MissionConversation();
				}
				MissionStart = true;
				MissionHandler.StartHeist();
			}
			else
			{
				UI.Notify("~r~Error:~w~\nYou do not have ~g~$100000~w~ available to start this heist.");
			}
		}
		
		// Continues the heist.
		if (e.KeyCode == Keys.Return && StartedHeist > 0 && Utils.DistanceBetween(Game.Player.Character, Lester) < 3f && Game.Player.Character.Model == PedHash.Michael && InMission == false && PressedOnce == false)
		{
			// Once CurrentSetup passes 5, Return does nothing outside debug mode, and the player
			// is left with the C reset.
			if (CurrentSetup <= 5 || debug == true)
			{
				PressedOnce = true;
				if (EnableConversations == true)
				{
					MissionHandler.MissionConversation();
				}
				MissionStart = true;
				MissionHandler.ContinueHeist();
			}
		}
		
		// When visiting Lester when the heist has ended, resets the heist progress so you can do it all over again.
		if (e.KeyCode == Keys.C && Utils.DistanceBetween(Game.Player.Character, Lester) < 3f && CurrentSetup == 6)
		{			
			StartedHeist = 0;
			CurrentSetup = 0;
			
			// Writes the zeros to the ini straight away, so the reset holds even without a later
			// Save.
			Utils.SaveHeistProgress(0,0);
			UI.Notify("~y~StoryModeHeists~w~\n\nProgress has been successfully cleared!");
		}
		
		// For Debugging.
		if (debug == true)
		{
			if (e.KeyCode == Keys.L)
			{
				MissionHandler.ContinueHeist();
			}
		}
		
		// For map making purposes only.
		// Creates a specified text file with the player position copied into it to build maps.
		if (e.KeyCode == Keys.B)
		{ 
			string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
			
			try
			{
				String text = Game.GetUserInput("Enter Details", 200);
				
				// Opened in append mode, so each press adds a blank line, the typed note and the
				// position line to the file.
				System.IO.StreamWriter writer = new System.IO.StreamWriter(baseDirectory + "/CoordReport.txt", true);
				string myCoordinateString = "new Vector3(" + Game.Player.Character.Position.X + "f, " + Game.Player.Character.Position.Y + "f, " + Game.Player.Character.Position.Z + "f) Heading = " +Game.Player.Character.Heading + "f";
				writer.WriteLine();
				writer.WriteLine(text);
				writer.WriteLine(myCoordinateString);
				writer.Close();
				UI.ShowSubtitle(myCoordinateString);
			}
			catch (Exception exc)
			{
				UI.ShowSubtitle(exc.Message);
			}
		}
	}
	
	/*
	* Another mod KeyDown event.
	* Will run code each time a key gets pressed down.
	*/
	private void onKeyDown(object sender, KeyEventArgs e)
	{
		// Cancel mission.
		if (e.KeyCode == HotKeys[1]  && e.Modifiers == Keys.Shift && InMission == true)
		{
			MissionHandler.EndHeist();
			UI.ShowSubtitle("The heist mission has been ~r~cancelled~w~.");
		}
	}
	
	public static void onEnable()
	{
		// onDisable clears dataLoaded, so each re-enable reads the ini again.
		if (dataLoaded == false)
		{
			Load();
		}
		
		// Lester, his car and the blip are created only when both ini files are present.
		if (File.Exists("scripts/StoryModeHeistsData.ini") && File.Exists("scripts/StoryModeHeistsLocale.ini"))
		{
			spawnLester();
			spawnLesterCar();

			// Before the opening text has been sent, onTick adds the blip itself when it sends it.
			if (GotMessage == true)
			{
				addHeistBlip();
			}
			
			UI.ShowSubtitle("~y~StoryModeHeists~w~ has been ~g~enabled~w~!", 2000);
			
			// Loads and unloads the map parts of the building.
			Function.Call(Hash.REQUEST_IPL, "id2_14_pre_no_int");
			Function.Call(Hash.REMOVE_IPL, "id2_14_post_no_int");
			ModEnabled = true;
		}
		else if (!File.Exists("scripts/StoryModeHeistsData.ini"))
		{
			ModEnabled = false;
			UI.ShowSubtitle("~r~Error: ~w~ The ~b~StoryModeHeistsData.ini~w~ file is missing!", 1000000);
		}
		
		// Runs even after a successful enable, so the locale file is attached after Lester has
		// been spawned.
		if (File.Exists("scripts/StoryModeHeistsLocale.ini"))
		{
			locale.locale  = new IniFile("scripts/StoryModeHeistsLocale.ini");
		}
		else
		{
			ModEnabled = false;
			UI.ShowSubtitle("~r~Error: ~w~ The ~b~StoryModeHeistsLocale.ini~w~ file is missing!", 1000000);
			return;
		}
	}
	
	public static void onDisable()
	{
		// Saving first keeps progress even if removing an entity fails afterwards.
		Save();
		LesterCar.Delete();
		Lester.Delete();
		if (HideoutBlip != null)
		{
			HideoutBlip.Remove();
		}
		NearLester = false;
		
		// Clearing the mission flag lets the game's own missions start again.
		if (Game.MissionFlag == true) // Makes the current mission appear again in the Mission Selector.
		{
			Game.MissionFlag = false;
		}
		
		// Unlock the door to Lester's house.
		Function.Call(Hash.SET_STATE_OF_CLOSEST_DOOR_OF_TYPE, 1145337974, 1274.725f,-1720.712f,54.68078f, true, 0, true);
		
		if (InMission == true)
		{
			// A running mission is ended before ModEnabled is cleared.
			MissionHandler.EndHeist();
		}
		
		ModEnabled = false;
		// Forces onEnable to reload the ini next time.
		dataLoaded = false;
		UI.ShowSubtitle("~y~StoryModeHeists~w~ has been ~r~disabled~w~!", 2000);
	}
	
	public static void addHeistBlip()
	{
		// Setups 2 and 3 use the second spot, the same rule spawnLester uses, so the blip matches
		// where Lester stands.
		if (CurrentSetup == 2 || CurrentSetup == 3)
		{
			HideoutBlip = World.CreateBlip(new Vector3(1272.497f, -1711.669f, 54.77145f));
		}
		else
		{
			HideoutBlip = World.CreateBlip(new Vector3(1275.508f, -1710.588f, 54.77149f));
		}
		
		HideoutBlip.Sprite = BlipSprite.Heist;
		HideoutBlip.Color = BlipColor.Green;
	}
	
	public static void spawnLester()
	{
		if (CurrentSetup == 2 || CurrentSetup == 3)
		{
			Lester = World.CreatePed(PedHash.Lester, new Vector3(1272.497f, -1711.669f, 54.77145f));
		}
		else
		{
			Lester = World.CreatePed(PedHash.Lester, new Vector3(1275.508f, -1710.588f, 54.77149f));
		}
		
		// Before the first run, Lester faces 294.0831 at the normal spot. After it, his heading
		// depends on which of the two spots he is at.
		if (DoneTutorial == true)
		{
			if (CurrentSetup == 2 || CurrentSetup == 3)
			{
				Lester.Heading = 263.9737f;
			}
			else
			{
				Lester.Heading = 119.7864f;
			}
		}
		else
		{
			Lester.Heading = 294.0831f;
		}
		
		Lester.CanBeTargetted = false;
		// Invincibility, no targeting and ignoring non-temporary events keep him standing in
		// place. onTick also freezes him once he is near the ground.
		Lester.IsInvincible = true;
		Function.Call(Hash.SET_PED_PROP_INDEX, Lester, 1, 0, 0, 0);
		Function.Call(Hash.SET_BLOCKING_OF_NON_TEMPORARY_EVENTS, Lester, true);
	}
	
	public static void spawnLesterCar()
	{
		LesterCar = World.CreateVehicle(new Model(-1809822327), new Vector3(1282.819f, -1728.854f, 52.75023f));
		LesterCar.Heading = 112.3357f;
		LesterCar.CanTiresBurst = false;
		LesterCar.PrimaryColor = VehicleColor.MetallicBlue;
		LesterCar.PearlescentColor = VehicleColor.MetallicBlue;
		LesterCar.NumberPlate = "L3ST3R";
		// The car is set as undriveable, and onTick brings it back if it is destroyed.
		Function.Call(Hash.SET_VEHICLE_UNDRIVEABLE, LesterCar, true);
		LesterCar.PlaceOnGround();
	}
	
	public static void Load()
	{
		if (File.Exists("scripts/StoryModeHeistsData.ini"))
		{
			// Cleared first so repeated loads do not add more keys, which would shift the fixed
			// indexes.
			HotKeys.Clear();
			string enable_disable_conv = settings.Read("Settings", "enable_conversations_between_m_and_l");
			string put_on_mask_hotkey = settings.Read("Settings", "put_on_mask_hotkey");
			string no_longer_init = settings.Read("Savings", "crew_member_number_four");
			
			// An ini missing the conversation or mask setting, or still holding the
			// crew_member_number_four key, is treated as outdated and rebuilt from the embedded
			// default.
			if (enable_disable_conv == "" || put_on_mask_hotkey == "" || no_longer_init != "")
			{
				ConvertIni();
				
				// Check if progress exists and note it.
				StartedHeist = Convert.ToInt32(settings.Read("Savings", "heist_started_by_player"));
				CurrentSetup = Convert.ToInt32(settings.Read("Savings", "current_heist_setup_mission"));

				// Saves
				GotMessage = Convert.ToBoolean(settings.Read("Savings", "has_received_text_message"));
				DoneTutorial = Convert.ToBoolean(settings.Read("Savings", "has_completed_first_time_run"));

				// Settings
				enable_disable_conv = settings.Read("Settings", "enable_conversations_between_m_and_l");
				EnableConversations = Convert.ToBoolean(enable_disable_conv);
				
				// Int32Converter parses the stored number, which is cast to a Keys value. The add
				// order fixes the meaning of each HotKeys index.
				HotKeys.Add((Keys)(new System.ComponentModel.Int32Converter().ConvertFromString(settings.Read("Settings", "enable_disable_hotkey"))));
				HotKeys.Add((Keys)(new System.ComponentModel.Int32Converter().ConvertFromString(settings.Read("Settings", "cancel_mission_no_shift_hotkey"))));
				HotKeys.Add((Keys)(new System.ComponentModel.Int32Converter().ConvertFromString(settings.Read("Settings", "put_on_mask_hotkey"))));
				
				dataLoaded = true;
			}
			else
			{
				// Check if progress exists and note it.
				StartedHeist = Convert.ToInt32(settings.Read("Savings", "heist_started_by_player"));
				CurrentSetup = Convert.ToInt32(settings.Read("Savings", "current_heist_setup_mission"));

				// Saves
				GotMessage = Convert.ToBoolean(settings.Read("Savings", "has_received_text_message"));
				DoneTutorial = Convert.ToBoolean(settings.Read("Savings", "has_completed_first_time_run"));

				// Settings
				EnableConversations = Convert.ToBoolean(enable_disable_conv);
				
				HotKeys.Add((Keys)(new System.ComponentModel.Int32Converter().ConvertFromString(settings.Read("Settings", "enable_disable_hotkey"))));
				HotKeys.Add((Keys)(new System.ComponentModel.Int32Converter().ConvertFromString(settings.Read("Settings", "cancel_mission_no_shift_hotkey"))));
				HotKeys.Add((Keys)(new System.ComponentModel.Int32Converter().ConvertFromString(settings.Read("Settings", "put_on_mask_hotkey"))));
				
				dataLoaded = true;
			}
		}
		else
		{
			// No ini on disk: the embedded default is copied out byte by byte, then Load runs
			// again to read it. FileMode.CreateNew fails if the file already exists.
			Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("StoryModeHeists.Resources.StoryModeHeistsData.ini");
			FileStream myFile = new FileStream("scripts/StoryModeHeistsData.ini", FileMode.CreateNew);
			
			for (int i = 0; i < myStream.Length; i++)
			{
				myFile.WriteByte((byte)myStream.ReadByte());
			}
			
			myFile.Close();
			Load();
			return;
		}
	}
	
	public static void Save()
	{
		// Only the four Savings values are written; settings and hotkeys are never saved back.
		if (File.Exists("scripts/StoryModeHeistsData.ini"))
		{
			settings.Write("Savings", "heist_started_by_player", Convert.ToString(StartedHeist));
			settings.Write("Savings", "current_heist_setup_mission", Convert.ToString(CurrentSetup));
			settings.Write("Savings", "has_received_text_message", Convert.ToString(GotMessage));
			settings.Write("Savings", "has_completed_first_time_run", Convert.ToString(DoneTutorial));
		}
	}
	
	/*
	* Rebuilds an outdated .ini file from the embedded default, keeping the saved progress and settings.
	*/
	public static void ConvertIni()
	{
		// Check if progress exists and note it.
		StartedHeist = Convert.ToInt32(settings.Read("Savings", "heist_started_by_player"));
		CurrentSetup = Convert.ToInt32(settings.Read("Savings", "current_heist_setup_mission"));

		// Saves
		GotMessage = Convert.ToBoolean(settings.Read("Savings", "has_received_text_message"));
		DoneTutorial = Convert.ToBoolean(settings.Read("Savings", "has_completed_first_time_run"));

		// Settings
		string en_di_hotkey = "";
		bool conv = true;
		// Old hotkey and conversation settings are carried over only when the old file had an
		// enable/disable hotkey. A missing conversation value then counts as true.
		if (settings.Read("Settings", "enable_disable_hotkey") != "")
		{
			en_di_hotkey = settings.Read("Settings", "enable_disable_hotkey");
			conv = settings.Read("Settings", "enable_conversations_between_m_and_l") == "" || Convert.ToBoolean(settings.Read("Settings", "enable_conversations_between_m_and_l"));
		}
		
		// The old file is removed before the embedded default is written, because CreateNew below
		// fails on an existing file.
		File.Delete("scripts/StoryModeHeistsData.ini");
		
		Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("StoryModeHeists.Resources.StoryModeHeistsData.ini");
		FileStream myFile = new FileStream("scripts/StoryModeHeistsData.ini", FileMode.CreateNew);
		
		for (int i = 0; i < myStream.Length; i++)
		{
			myFile.WriteByte((byte)myStream.ReadByte());
		}
		myFile.Close();
		
		// Progress read at the top is written into the fresh file, so a rebuild keeps the player's
		// place in the heist.
		settings.Write("Savings", "heist_started_by_player", Convert.ToString(StartedHeist));
		settings.Write("Savings", "current_heist_setup_mission", Convert.ToString(CurrentSetup));
		settings.Write("Savings", "has_received_text_message", Convert.ToString(GotMessage));
		settings.Write("Savings", "has_completed_first_time_run", Convert.ToString(DoneTutorial));
		
		if (en_di_hotkey != "")
		{
			settings.Write("Settings", "enable_disable_hotkey", en_di_hotkey);
			settings.Write("Settings", "enable_conversations_between_m_and_l", Convert.ToString(conv));
		}
	}

	/* 
	* Cleans-up the mod.
	*/
	protected override void Dispose(bool disposing)
	{
		// Cleans up only when disposing while enabled, so entities and progress are handled the
		// same way as a manual disable.
		if (disposing == true && ModEnabled == true)
		{
			onDisable();
		}
	}
}
