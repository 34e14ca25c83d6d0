/*
 * xUnit tests that play the heist setups and the finale through the stubbed Script Hook V .NET
 * host. Every test opens a Play with Play.Continue at a setup number and disposes it through
 * using. It then moves the player and other entities, presses keys and lets frames pass, and
 * checks the lines the host showed and fields of the mission classes. Stage helpers are chained in
 * order, each starting from the state the one before left, so a test that restarts a setup calls
 * them again from the first. Passed and Failed hold the checks shared by the passing and failing
 * tests.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Xunit;

public class HeistTests
{
    /// <summary>
    /// A pass needs both pass texts drawn, the saved setup counter raised to progress, and no
    /// mission running. The counter is compared as a string with progress.ToString(), so passing
    /// setup 2 must save "3".
    /// </summary>
    static void Passed(Play play, string setup, int progress)
    {
        string[] shown = play.Shown();
        Assert.Contains("text: HEIST PASSED", shown);
        Assert.Contains("text: Heist Setup - " + setup, shown);
        Assert.Equal(progress.ToString(), play.Saved("current_heist_setup_mission"));
        Assert.False(MoreHeists.InMission);
    }

    /// <summary>
    /// Positions are compared through Vector3.ToString, which rounds to two decimals, so a player
    /// at 347.4372 matches a checkpoint printed as 347.44. IsDeadOrFailed must already be false
    /// again when this runs.
    /// </summary>
    static void Failed(Play play, string reason, Vector3 checkpoint)
    {
        string[] shown = play.Shown();
        Assert.Contains("text: HEIST FAILED", shown);
        Assert.Contains("text: " + reason, shown);
        Assert.Equal(checkpoint.ToString(), Play.Player.Position.ToString());
        Assert.False(MoreHeists.IsDeadOrFailed);
    }

    // Setup 1 up to following the gang member in his car.
    static void FollowTheGangMember(Play play)
    {
        play.GoTo(DaddysLittleGirl_S1.GangMemberLoc);
        play.Frames();
        Assert.True(DaddysLittleGirl_S1.GangMember.IsInVehicle());
    }

    // On behind his car until the deal is set up near the lookout.
    static Vehicle ToTheDeal(Play play)
    {
        Vehicle car = DaddysLittleGirl_S1.GangMemberCar;
        // The car goes 100 units along Y from EndLoc and the player 60 further, since + adds per
        // component, so the player ends 160 from EndLoc and 60 from the car.
        car.Position = DaddysLittleGirl_S1.EndLoc + new Vector3(0, 100, 0);
        play.GoTo(car.Position + new Vector3(0, 60, 0));
        Assert.True(DaddysLittleGirl_S1.DrugsTruck.Exists());
        // Exactly three gang members must exist once the deal is set up; Exists turns false only
        // after Delete.
        Assert.Equal(3, DaddysLittleGirl_S1.GangMembers.Count(p => p.Exists()));
        return car;
    }

    [Fact]
    public void Setup1ObserveIsPassedAtLesterAfterTheDeal()
    {
        using (var play = Play.Continue(1))
        {
            FollowTheGangMember(play);
            Vehicle car = ToTheDeal(play);
            car.Position = DaddysLittleGirl_S1.EndLoc;
            play.GoTo(DaddysLittleGirl_S1.ParkEndLoc);
            Assert.Contains("subtitle: Press [Z] to observe the deal.", play.Shown());
            play.Key(Keys.Z);
            play.Frames();
            Assert.Contains("subtitle: Go back to ~y~Lester~w~.", play.Shown());
            play.GoTo(MoreHeists.Lester.Position);
            Passed(play, "Observe", 2);
        }
    }

    [Fact]
    public void Setup1sDealIsSetUpAgainAfterAFail()
    {
        using (var play = Play.Continue(1))
        {
            FollowTheGangMember(play);
            Vehicle car = ToTheDeal(play);
            Vehicle truck = DaddysLittleGirl_S1.DrugsTruck;
            // Moving 200 units away from the car must fail the follow and delete the truck, and
            // the two stages must then play again from the start.
            play.GoTo(car.Position + new Vector3(0, 200, 0));
            Failed(play, "The gang member got away.", new Vector3(347.4372f, -1740.857f, 28.90214f));
            Assert.False(truck.Exists());
            FollowTheGangMember(play);
            ToTheDeal(play);
        }
    }

    [Fact]
    public void Setup2SwatIsPassedWhenTheTruckIsDelivered()
    {
        using (var play = Play.Continue(2))
        {
            Vehicle truck = DaddysLittleGirl_S2.ConvoyCars[0];
            // The wanted level is raised to 3 before the truck is taken and cleared to 0 once the
            // crew sits in it; the WantedLevel setter shows a line only when the value changes.
            Game.Player.WantedLevel = 3;
            play.GoTo(truck.Position + new Vector3(10, 0, 0));
            Assert.Contains("subtitle: Take the ~b~NOOSE truck~w~.", play.Shown());
            Play.Seat(truck, Play.Player, DaddysLittleGirl_S2.franklin, DaddysLittleGirl_S2.trevor);
            play.Frames(2);
            Game.Player.WantedLevel = 0;
            play.GoTo(DaddysLittleGirl_S2.FactoryLoc + new Vector3(0, 150, 0));
            play.Frames();
            play.GoTo(DaddysLittleGirl_S2.FactoryLoc);
            Assert.Contains("subtitle: Leave the area.", play.Shown());
            play.Leave(DaddysLittleGirl_S2.FactoryLoc);
            Passed(play, "SWAT", 3);
        }
    }

    // Setup 3 up to the Insurgent, with the Merryweather guards alerted by a shot guard, and not before.
    static void TakeTheInsurgent(Play play, int wanted = 2)
    {
        play.GoTo(DaddysLittleGirl_S3.ParkNearLoc);
        play.Frames(2);
        string[] shown = play.Shown();
        Assert.Contains("notification: You missed Lester's call: the meeting was a trap.", shown);
        // The Insurgent prompt must not appear before a guard is shot.
        Assert.DoesNotContain("subtitle: Get in the ~b~Insurgent~w~.", shown);
        // 1000 damage takes a guard from the default 200 health to 0, since Damage clamps at 0,
        // and leaves the player as its last damager.
        DaddysLittleGirl_S3.ShootingGuys[0].Damage(1000, Play.Player);
        // The default wanted level is 2; the test that leaves the lab without cops passes 0.
        Game.Player.WantedLevel = wanted;
        play.Frames();
        Play.Seat(DaddysLittleGirl_S3.LabVehicles[0], Play.Player, DaddysLittleGirl_S3.franklin, DaddysLittleGirl_S3.trevor);
        play.Frames(2);
    }

    // On from the Insurgent to the last stage, close to the factory.
    static void EscapeToTheFactory(Play play)
    {
        play.GoTo(new Vector3(3420.245f, 3758.642f, 30.56065f));
        play.Frames();
        Game.Player.WantedLevel = 0;
        play.Frames();
        play.GoTo(DaddysLittleGirl_S3.FactoryLoc + new Vector3(0, 150, 0));
        Assert.Equal(5, DaddysLittleGirl_S3.stage);
    }

    // The two-minute timer run out: sixteen reinforcements of this run's own.
    static void TheReinforcementsArrive(Play play)
    {
        DaddysLittleGirl_S3.total = 1;
        int seen = play.Host.Seen.Count;
        var clock = Stopwatch.StartNew();
        // The wait is bounded by 5 seconds of real time, not game time. Only lines added after
        // seen are searched, so the notification from a run before a cancel does not count.
        while (!play.Host.Seen.Skip(seen).Contains("notification: Merryweather reinforcements have arrived.") && clock.ElapsedMilliseconds < 5000)
        {
            play.Frames();
        }
        // Sixteen reinforcements, all still existing, are expected every time, including the
        // second run after a cancel.
        Assert.Equal(16, DaddysLittleGirl_S3.Reinforcements.Count);
        Assert.All(DaddysLittleGirl_S3.Reinforcements, p => Assert.True(p.Exists()));
    }

    static void DeliverTheInsurgent(Play play)
    {
        play.GoTo(DaddysLittleGirl_S3.FactoryLoc);
        play.Leave(DaddysLittleGirl_S3.FactoryLoc);
        Passed(play, "Insurgent", 4);
    }

    [Fact]
    public void Setup3InsurgentRunsItsTimerAndIsPassedAtTheFactory()
    {
        using (var play = Play.Continue(3))
        {
            TakeTheInsurgent(play);
            // The timer text is matched by its start only, so any value after it passes.
            Assert.Contains(play.Shown(), l => l.StartsWith("text: Time        0"));
            TheReinforcementsArrive(play);
            EscapeToTheFactory(play);
            DeliverTheInsurgent(play);
        }
    }

    [Fact]
    public void Setup3IsAlsoPassedWhenTheLabIsLeftWithoutCops()
    {
        using (var play = Play.Continue(3))
        {
            TakeTheInsurgent(play, wanted: 0);
            EscapeToTheFactory(play);
            Assert.Contains("subtitle: Deliver the Insurgent to the ~y~factory~w~.", play.Shown());
            Assert.True(DaddysLittleGirl_S3.FactoryBlip.Exists());
            DeliverTheInsurgent(play);
        }
    }

    [Fact]
    public void Setup3IsPlayedAgainAfterACancelWithItsOwnGuardsAndReinforcements()
    {
        using (var play = Play.Continue(3))
        {
            TakeTheInsurgent(play);
            TheReinforcementsArrive(play);
            // Delete with Shift is one press: the host sends KeyDown and then KeyUp with the
            // combined value to every script.
            play.Key(Keys.Delete | Keys.Shift);
            Assert.Contains("subtitle: The heist mission has been ~r~cancelled~w~.", play.Shown());
            Game.Player.WantedLevel = 0;
            play.GoTo(MoreHeists.Lester.Position);
            // Return at Lester's position is how the test starts the setup anew; the stages after
            // it must then pass as on a first run.
            play.Key(Keys.Return);
            TakeTheInsurgent(play);
            TheReinforcementsArrive(play);
        }
    }

    // Setup 4 up to the farm, where the rednecks wait for the first shot.
    static void ToTheFarm(Play play)
    {
        play.GoTo(DaddysLittleGirl_S4.ParkNearLoc);
        play.Frames(2);
        // Task lines read "ped #N Hillbilly01AMM task: fight hated targets", built from
        // Ped.ToString and Tasks.Record. This finds any hillbilly given the fight task before the
        // first shot.
        Assert.DoesNotContain(play.Shown(), l => l.Contains(" Hillbilly") && l.EndsWith("task: fight hated targets"));
    }

    [Fact]
    public void Setup4BuzzardIsPassedOnTheHelipad()
    {
        using (var play = Play.Continue(4))
        {
            ToTheFarm(play);
            foreach (Ped redneck in DaddysLittleGirl_S4.Rednecks)
            {
                redneck.Damage(1000, Play.Player);
            }
            play.Frames();
            Assert.Contains("subtitle: Get in the ~b~Buzzard~w~.", play.Shown());
            Vehicle buzzard = DaddysLittleGirl_S4.Vehicles[0];
            Play.Seat(buzzard, Play.Player, DaddysLittleGirl_S4.franklin, DaddysLittleGirl_S4.trevor);
            play.Frames(2);
            // Boarding the Buzzard is expected to raise the wanted level to 4; the flight then
            // moves 500 units away and clears it before the helipad.
            Assert.Equal(4, Game.Player.WantedLevel);
            play.GoTo(buzzard.Position + new Vector3(0, 500, 0));
            Game.Player.WantedLevel = 0;
            play.GoTo(DaddysLittleGirl_S4.HelipadLoc + new Vector3(0, 150, 0));
            play.GoTo(DaddysLittleGirl_S4.HelipadLoc);
            Assert.Contains("subtitle: Leave the area.", play.Shown());
            play.Leave(DaddysLittleGirl_S4.HelipadLoc);
            Passed(play, "Buzzard", 5);
        }
    }

    [Fact]
    public void Setup4IsPlayedAgainAfterACancelWithItsOwnRednecks()
    {
        using (var play = Play.Continue(4))
        {
            ToTheFarm(play);
            DaddysLittleGirl_S4.Rednecks[0].Damage(1000, Play.Player);
            play.Frames();
            Assert.Contains(play.Shown(), l => l.EndsWith("task: fight hated targets"));
            play.Key(Keys.Delete | Keys.Shift);
            play.GoTo(MoreHeists.Lester.Position);
            play.Key(Keys.Return);
            ToTheFarm(play);
        }
    }

    // The finale up to the docks' gang, in the Insurgent with the crew.
    static void ToTheDocks(Play play)
    {
        var crate = new Vector3(702.4237f, -983.5818f, 24.10025f);
        play.GoTo(crate);
        play.Frames();
        play.Key(Keys.E);
        play.Frames();
        Play.Seat(DaddysLittleGirl_Finale.OwnVehicles[0], Play.Player, DaddysLittleGirl_Finale.franklin, DaddysLittleGirl_Finale.trevor);
        play.Frames(2);
        play.GoTo(new Vector3(123.8413f, -2593.596f, 6.030312f));
        play.Frames();
        Assert.Contains("subtitle: Attack the ~r~gang~w~.", play.Shown());
    }

    // On from the docks: the girl freed and driven to the Buzzard.
    static void FreeTheGirl(Play play)
    {
        // LeaveVehicle drops the player at the vehicle's position and frees the seat before the
        // walk to the container.
        Play.Player.LeaveVehicle();
        play.GoTo(new Vector3(59.6089f, -2633.157f, 6.038398f));
        play.GoTo(new Vector3(14.39966f, -2785.734f, 2.525951f));
        Assert.Contains("subtitle: Press [E] to open the container.", play.Shown());
        play.Key(Keys.E);
        play.Frames();
        Play.Seat(DaddysLittleGirl_Finale.OwnVehicles[0], Play.Player, DaddysLittleGirl_Finale.girl);
        play.Frames();
        play.GoTo(new Vector3(-721.7401f, -1473.036f, 5.000523f));
    }

    // Into the Buzzard with the crew and the girl, and to her father.
    static void FlyToTheFather(Play play)
    {
        Ped girl = DaddysLittleGirl_Finale.girl;
        Play.Seat(DaddysLittleGirl_Finale.OwnVehicles[1], Play.Player, girl, DaddysLittleGirl_Finale.franklin, DaddysLittleGirl_Finale.trevor);
        play.Frames();
        Assert.Contains("subtitle: Fly to the ~y~father~w~.", play.Shown());
        play.GoTo(new Vector3(1748.923f, 3263.783f, 41.28841f));
        // LeaveVehicle puts the girl where the Buzzard is, and the Position setter then moves her
        // to her father.
        girl.LeaveVehicle();
        play.Frames();
        girl.Position = new Vector3(1739.089f, 3275.197f, 41.14183f);
        play.Frames();
        Assert.Contains("subtitle: Father - 'My little girl! You're safe!'", play.Shown());
        // The money is read just before leaving, so the check covers the payout alone: 2,475,000
        // more than before.
        int money = Game.Player.Money;
        play.Leave(new Vector3(1748.923f, 3263.783f, 41.28841f));
        Assert.Equal(money + 2475000, Game.Player.Money);
        Passed(play, "Finale", 6);
    }

    [Fact]
    public void TheFinaleFreesTheGirlAndPaysOut()
    {
        using (var play = Play.Continue(5))
        {
            ToTheDocks(play);
            play.Key(Keys.X);
            // ped #1 Michael is the player's character, the first object World.Reset creates after
            // setting the next handle to 1.
            Assert.Contains("native GIVE_PED_HELMET(ped #1 Michael, True, 512, -1)", play.Shown());
            FreeTheGirl(play);
            FlyToTheFather(play);
        }
    }

    [Fact]
    public void TheFinaleIsPlayedAgainAfterACancelAtTheDocks()
    {
        using (var play = Play.Continue(5))
        {
            ToTheDocks(play);
            Play.Player.LeaveVehicle();
            play.GoTo(new Vector3(59.6089f, -2633.157f, 6.038398f));
            play.Key(Keys.Delete | Keys.Shift);
            play.GoTo(MoreHeists.Lester.Position);
            play.Key(Keys.Return);
            ToTheDocks(play);
            FreeTheGirl(play);
        }
    }

    [Fact]
    public void TheFinaleIsPassedAfterARespawnOnTheWayToTheFather()
    {
        using (var play = Play.Continue(5))
        {
            ToTheDocks(play);
            FreeTheGirl(play);
            Play.Seat(DaddysLittleGirl_Finale.OwnVehicles[1], Play.Player, DaddysLittleGirl_Finale.girl, DaddysLittleGirl_Finale.franklin, DaddysLittleGirl_Finale.trevor);
            play.Frames();
            // 1000 damage with no damager takes the player from 200 to 0 health, which counts as
            // dead.
            Play.Player.Damage(1000, null);
            play.Frames();
            Failed(play, "You died.", new Vector3(-682.2125f, -1354.601f, 9.071173f));
            play.Frames();
            FlyToTheFather(play);
        }
    }

    [Fact]
    public void DyingFailsTheHeistAndRespawnsAtTheStagesCheckpoint()
    {
        using (var play = Play.Continue(3))
        {
            TakeTheInsurgent(play);
            EscapeToTheFactory(play);
            Play.Player.Damage(1000, null);
            play.Frames();
            Failed(play, "You died.", new Vector3(740.7856f, -981.6956f, 24.73232f));
            play.Frames();
            Play.Seat(DaddysLittleGirl_S3.LabVehicles[0], Play.Player);
            DeliverTheInsurgent(play);
        }
    }

    [Fact]
    public void ADestroyedMissionVehicleFailsTheHeistAndTheSetupStartsOver()
    {
        using (var play = Play.Continue(2))
        {
            // 5000 damage takes the NOOSE truck to 0 health. After the fail and one frame, the
            // setup must start over with a truck that exists again.
            DaddysLittleGirl_S2.ConvoyCars[0].Damage(5000, Play.Player);
            play.Frames();
            Failed(play, "The NOOSE truck was destroyed.", new Vector3(1276.933f, -1725.531f, 54.65f));
            play.Frames();
            Assert.Contains("subtitle: Intercept the ~b~NOOSE convoy~w~.", play.Shown());
            Assert.True(DaddysLittleGirl_S2.ConvoyCars[0].Exists());
        }
    }

    /// <summary>
    /// There are three ways to fail: honking at 20 units, falling back to 200 units, and coming
    /// within 6 units. All three respawn at the same checkpoint.
    /// </summary>
    [Theory]
    [InlineData(20, true, "The gang member got away.")]
    [InlineData(200, false, "The gang member got away.")]
    [InlineData(6, false, "You got too close to the gang member.")]
    public void BeingSpottedOrLosingTheGangMemberFailsSetup1(float distance, bool horn, string reason)
    {
        using (var play = Play.Continue(1))
        {
            FollowTheGangMember(play);
            Ped first = DaddysLittleGirl_S1.GangMember;
            // horn is set directly on the player, and World.EndFrame clears it at the end of a
            // frame, so it holds for the first frame only.
            Game.Player.horn = horn;
            play.GoTo(first.Position + new Vector3(0, distance, 0));
            Failed(play, reason, new Vector3(347.4372f, -1740.857f, 28.90214f));
            play.GoTo(DaddysLittleGirl_S1.GangMemberLoc);
            // The gang member from the failed run must be deleted, and a new one must exist after
            // returning to the start.
            Assert.False(first.Exists());
            Assert.True(DaddysLittleGirl_S1.GangMember.Exists());
        }
    }

    [Fact]
    public void BustedDuringAMissionStopsItAndLesterTexts()
    {
        using (var play = Play.Continue(2))
        {
            Vehicle truck = DaddysLittleGirl_S2.ConvoyCars[0];
            // arrested lasts one frame before World.EndFrame clears it, so the mod gets a single
            // frame to see the arrest.
            Game.Player.arrested = true;
            play.Frames();
            Assert.False(MoreHeists.InMission || truck.Exists() || DaddysLittleGirl_S2.franklin.Exists());
            Assert.Contains(play.Shown(), l => l.StartsWith("text message from Lester (Setup Failed): "));
        }
    }

    // X is the default mask key (the finale's test); here the data file names M.
    [Theory]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    public void TheMaskHotkeyPutsTheMasksOnInSetups2To4AndTheHelmetsInTheFinale(int setup)
    {
        using (var play = Play.Continue(setup, mask: Keys.M))
        {
            if (setup == 5)
            {
                ToTheDocks(play);
            }
            else if (setup > 2)
            {
                play.GoTo(setup == 3 ? DaddysLittleGirl_S3.ParkNearLoc : DaddysLittleGirl_S4.ParkNearLoc);
                play.Frames();
            }
            play.Shown();
            play.Key(Keys.X);
            Assert.DoesNotContain(play.Shown(), l => l.StartsWith("native") || l.Contains("task: animation"));
            play.Key(Keys.M);
            string[] shown = play.Shown();
            if (setup == 5)
            {
                Assert.Contains("native GIVE_PED_HELMET(ped #1 Michael, True, 512, -1)", shown);
                return;
            }
            // Exactly three put_on_mask animation tasks are expected, plus a component change on
            // the player's ped #1.
            Assert.Equal(3, shown.Count(l => l.EndsWith("task: animation mp_masks@on_foot/put_on_mask")));
            Assert.Contains("native SET_PED_COMPONENT_VARIATION(ped #1 Michael, 8, 23, 0, 0)", shown);
        }
    }
}
