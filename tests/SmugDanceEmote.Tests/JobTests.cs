// Each test plays the game program (stubs/Game) as a player does: its own process in a fresh working folder, commands on standard input.
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Plays the game as a separate dotnet process for each run, and each test asserts on the text that
/// run printed. PlayIn starts Game.dll from the test's output folder in a given working folder,
/// writes each command as its own line, closes input and returns everything printed. After and
/// Waits pull values out of printed lines. Config reads the options file the game saves under
/// BepInEx/config in that working folder. Tests that check what outlives a run call PlayIn twice on
/// one folder; the rest use Play, which gives every run a new empty folder.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Each call uses a fresh temporary folder, so no config file from an earlier run is found and
    /// the game starts from its default options.
    /// </summary>
    static string Play(params string[] commands) => PlayIn(Directory.CreateTempSubdirectory().FullName, commands);

    static string PlayIn(string folder, params string[] commands)
    {
        // The working folder decides where the game writes BepInEx/config, which is what lets
        // Config and a second PlayIn on the same folder see the saved options.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Game.dll")) { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
        using var game = Process.Start(start)!;
        // A command that contains "\n", such as "stage\nwait 0.1", becomes two input lines here.
        game.StandardInput.Write(string.Join("\n", commands) + "\n");
        // Closing input marks the end of commands, so the game can finish reading and exit;
        // without it ReadToEnd would wait forever.
        game.StandardInput.Close();
        // Output is read to the end before WaitForExit, so a full output pipe cannot block the
        // game while the test waits for it to exit.
        var output = game.StandardOutput.ReadToEnd();
        game.WaitForExit();
        return output;
    }

    // What follows the prefix on each line that starts with it.
    static string[] After(string output, string prefix) => output.Split('\n').Where(l => l.StartsWith(prefix)).Select(l => l[prefix.Length..]).ToArray();

    // The lines that `wait` prints: emote, intensity, screen and depth texture mode.
    static Match[] Waits(string output) => Regex.Matches(output, @"^emote (.*), intensity (.*), screen (.*), depth (.*)$", RegexOptions.Multiline).ToArray();

    /// <summary>
    /// Throws if the game did not write the file, so a missing config fails the test at this call.
    /// </summary>
    static string Config(string folder) => File.ReadAllText(Path.Combine(folder, "BepInEx", "config", "TheMysticSword-SmugDanceEmote.cfg"));

    [Fact]
    public void Load_writes_the_options_registers_the_emote_and_keeps_a_changed_option()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var output = PlayIn(folder, "set Retro Badge = true");
        Assert.Contains("Loading [SmugDanceEmote 1.0.0]", output);
        Assert.Contains("emote registered: Smug Dance", output);
        Assert.Contains("SmugDanceEmote (com.obteren.smugdanceemote): You don't have to prove yourself to anyone [icon SmugDanceEmoteModIcon]", output);
        Assert.StartsWith("[Options]", Config(folder));
        // Only option lines contain " = ", which drops the section header and any other lines; the
        // order of the four options is part of the check.
        Assert.Equal(new[] { "Enable Screen Filter = true", "Retro Badge = true", "REDtro VR Badge = false", "Death Wish = false" }, Config(folder).Split('\n').Where(l => l.Contains(" = ")));
        // The second run gets no set command, so the screen passing through matRetroBadge shows
        // that the first run's change was saved and read back at load.
        Assert.Equal("the stage through matRetroBadge", Waits(PlayIn(folder, "wait 0.1"))[0].Groups[3].Value);
    }

    [Fact]
    public void Smug_Dance_fades_in_over_8_seconds_and_out_six_times_as_fast_and_no_other_emote_starts_it()
    {
        var output = Play("emote Dance", "wait 1", "emote Smug Dance", "wait 4", "wait 4", "emote none", "wait 0.5", "wait 1");
        Assert.Contains("no emote named Dance", output);
        // Trace: the unknown emote leaves 0.000. Then 4 of 8 seconds give 0.500, and 4 more give
        // 1.000. Fading out at six times the rate, 0.5 s removes 0.5 × 6 / 8 = 0.375, leaving
        // 0.625. The last second would go below zero and shows 0.000.
        Assert.Equal(new[] { "0.000", "0.500", "1.000", "0.625", "0.000" }, Waits(output).Select(w => w.Groups[2].Value));
    }

    [Fact]
    public void Moving_faster_than_4_units_a_second_or_pressing_a_button_cancels_the_dance()
    {
        var output = Play("emote Smug Dance", "move 4", "ally Smug Dance", "wait 1", "move 5", "wait 0.02", "move 0", "emote Smug Dance", "wait 1", "press", "wait 0.02");
        // Moving at exactly 4 keeps the dance, seen at the first wait; 5 cancels it by the next
        // wait. A new emote then starts it again, and a button press cancels it.
        Assert.Equal(new[] { "Smug Dance", "none", "Smug Dance", "none" }, Waits(output).Select(w => w.Groups[1].Value));
    }

    [Fact]
    public void The_dancing_players_screen_is_distorted_by_the_intensity_unless_the_filter_is_off()
    {
        var output = Play("wait 0.1", "emote Smug Dance", "wait 2", "set Enable Screen Filter = false", "wait 0.1");
        // At 2 of 8 seconds the intensity is 0.25, passed to the cloned material as
        // _DistortionPower. Turning the filter off gives the plain stage again while the dance
        // goes on.
        Assert.Equal(new[] { "the stage", "the stage through matPeaceAndTranquility(Clone) _DistortionPower=0.25", "the stage" }, Waits(output).Select(w => w.Groups[3].Value));
    }

    [Fact]
    public void The_first_badge_switched_on_draws_the_screen_with_depth_normals_and_each_stage_shuffles_the_list()
    {
        // Each repeated string is split into a stage command and a wait by PlayIn, so this gives
        // 20 stages, each followed by a wait.
        var output = Play(new[] { "set REDtro VR Badge = true", "wait 0.1", "set Retro Badge = true", "wait 0.1" }.Concat(Enumerable.Repeat("stage\nwait 0.1", 20)).ToArray());
        var waits = Waits(output);
        Assert.Equal(new[] { "the stage through matREDtroVRBadge", "the stage through matRetroBadge" }, waits.Take(2).Select(w => w.Groups[3].Value));
        // All waits, including the first one after only one badge is on, must report DepthNormals.
        Assert.All(waits, w => Assert.Equal("DepthNormals", w.Groups[4].Value));
        var lists = After(output, "screen filters: ");
        // After each stage, the screen goes through the first material of the list that stage
        // printed.
        Assert.Equal(lists.Select(l => "the stage through " + l.Split(", ")[0]), waits.Skip(2).Select(w => w.Groups[3].Value));
        // Two badges allow only two orders, so a count of 2 means both were seen across the 20
        // stages.
        Assert.Equal(2, lists.Distinct().Count());
    }

    [Fact]
    public void Death_Wish_from_the_config_file_shows_the_EX_overlay_on_Mithrix_and_changes_his_attacks()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var off = PlayIn(folder, "mithrix WeaponSlam", "wait 0.1", "show");
        Assert.DoesNotContain("takes force", off);
        // With the default config, Mithrix's slam pushes nothing, and both model lines list no
        // overlays.
        Assert.Equal(new[] { "", "" }, After(off, "mdl").Select(l => l.Split("overlays: ")[1]));
        // The option is switched on in the saved file, not by command, so the second run must read
        // it at load.
        File.WriteAllText(Path.Combine(folder, "BepInEx", "config", "TheMysticSword-SmugDanceEmote.cfg"), Config(folder).Replace("Death Wish = false", "Death Wish = true"));
        var on = PlayIn(folder, "mithrix WeaponSlam", "wait 0.1", "show", "set Death Wish = false", "mithrix WeaponSlam", "wait 0.1", "set Death Wish = true", "mithrix WeaponSlam", "wait 0.1");
        // Three slams are run with Death Wish on, off, then on again; two force lines prove the
        // option is read each time it changes.
        Assert.Equal(2, After(on, "CommandoBody takes force").Length);
        Assert.Equal(new[] { "Commando overlays: ", "Brother overlays: matEXBoss" }, After(on, "mdl"));
    }

    [Fact]
    public void Death_Wish_fight_shows_its_objectives_until_it_ends_and_fails_each_bonus()
    {
        var output = Play("set Death Wish = true", "boss PreEncounter", "show", "boss Phase1", "show", "equipment", "hurt 0.2", "show", "hurt 0.1", "show",
            "boss PreEncounter", "show", "run", "show", "boss Phase1", "boss EncounterFinished", "show", "set Death Wish = false", "boss Phase1", "show");
        const string fight = "Defeat <color=#AB9AD3>Mithrix EX</color> | ";
        const string bonuses = "<color=#AB9AD3>Bonus:</color> Complete without using Equipment! | <color=#AB9AD3>Bonus:</color> Don't let your HP drop to 10%!";
        // Shows in order: before the fight; fight start; after using equipment; after the HP bonus
        // fails; after returning to PreEncounter, which restores both bonuses; after run; after
        // the fight ends; and with Death Wish off.
        Assert.Equal(new[]
        {
            "",
            fight + bonuses,
            fight + "<color=red>Bonus Failed: Complete without using Equipment!</color> | <color=#AB9AD3>Bonus:</color> Don't let your HP drop to 10%!",
            fight + "<color=red>Bonus Failed: Complete without using Equipment!</color> | <color=red>Bonus Failed: Don't let your HP drop to 10%!</color>",
            fight + bonuses,
            "",
            "",
            "",
        }, After(output, "objectives: "));
    }

    [Fact]
    public void Death_Wish_fight_music_follows_the_boss_phase_state_and_sets_it_back_to_none()
    {
        var output = Play("set Death Wish = true", "music phase2", "boss Phase1", "music phase1", "music phase2", "music phase3", "music phase4", "wait 0.02");
        Assert.Contains("muSong23.. boss", output);
        Assert.Equal(new[] { "muSong23", "muSong16", "muSong23", "muIntroCutscene" }, After(output, "music: "));
        // The chat lines are compared as printed text, the first and last of them as numbers.
        Assert.Equal(new[] { "3630028971", "muSong13", "phase 1!" }, After(output, "chat: ").Take(3));
        Assert.Equal(new[] { "748895195", "muIntroCutscene" }, After(output, "chat: ").TakeLast(2));
    }

    [Fact]
    public void Sprint_bash_under_Death_Wish_scraps_one_item_and_other_damage_takes_none()
    {
        var output = Play("set Death Wish = true", "hurt 0.5", "show", "mithrix SprintBash", "wait 0.5", "show");
        var items = After(output, "items: ");
        Assert.Equal("Syringe x1, Hoof x1, Crowbar x1", items[0]);
        var scrapped = Assert.Single(After(output, "notification for CommandoMaster: "));
        Assert.Matches("^(Syringe|Hoof|Crowbar) became ScrapWhite \\(ContagiousVoid\\)$", scrapped);
        // Removes the scrapped item's entry from the first list, whether first or in the middle
        // ("X x1, ") or last (", X x1"), and appends the scrap. For example, Hoof scrapped gives
        // "Syringe x1, Crowbar x1, ScrapWhite x1".
        Assert.Equal(items[0].Replace(scrapped.Split(' ')[0] + " x1, ", "").Replace(", " + scrapped.Split(' ')[0] + " x1", "") + ", ScrapWhite x1", items[1]);
    }

    [Fact]
    public void Weapon_slam_under_Death_Wish_knocks_the_grounded_player_up_toward_Mithrix_once()
    {
        var output = Play("set Death Wish = true", "mithrix WeaponSlam", "wait 0.5", "show");
        // A single force line despite 0.5 s of waiting shows the knock-up happens once.
        Assert.Equal("(0.00, 1500.00, 200.00)", Assert.Single(After(output, "CommandoBody takes force ")));
        Assert.Contains("jump count 0", output);
    }

    [Fact]
    public void Sky_leap_under_Death_Wish_holds_Mithrix_above_where_he_stood_then_moves_him_toward_the_player()
    {
        var output = Play("set Death Wish = true", "mithrix HoldSkyLeap", "show", "wait 3", "show");
        // The prefix also requires the player to stay at the origin with jump count 1 in both
        // shows.
        var places = After(output, "player at (0.00, 0.00, 0.00), jump count 1; Mithrix at ");
        Assert.Equal("(0.00, 30.00, 30.00)", places[0]);
        // The backreference requires y and z to be the same text, each from 10.00 to 19.99.
        Assert.Matches(@"^\(0\.00, (1\d\.\d\d), \1\)$", places[1]);
    }

    [Fact]
    public void Ultimate_wave_under_Death_Wish_fires_a_ring_and_drops_meteors_around_the_player_on_the_ground()
    {
        // The player moves for one second at 3 units a second and then stops, so the meteors are
        // aimed around where the player stopped.
        var output = Play("set Death Wish = true", "move 3", "wait 1", "move 0", "mithrix UltChannelState", "wait 1.9", "show", "wait 0.1");
        // Output up to the first objectives line, printed by show, covers everything before the
        // meteors land.
        var beforeImpact = output[..output.IndexOf("objectives")];
        Assert.Equal(12, After(output, "projectile BrotherSunderWave at (0.00, 0.00, 30.00) toward ").Distinct().Count());
        var warnings = After(beforeImpact, "effect MeteorStrikePredictionEffect at ").Select(w => w.Replace(" scale 8", "")).ToArray();
        Assert.Equal(3, warnings.Length);
        foreach (var xyz in warnings.Select(w => w.Trim('(', ')').Split(", ").Select(float.Parse).ToArray()))
            Assert.True(xyz[1] == 0f && Math.Pow(xyz[0] - 3f, 2) + Math.Pow(xyz[2], 2) <= 400);
        Assert.DoesNotContain("takes force", beforeImpact);
        Assert.Single(After(output, "CommandoBody takes force "));
        // Blasts match the warnings in place and order, each with radius 8, damage 16 and no crit.
        Assert.Equal(warnings.Select(w => w + " radius 8 damage 16 crit False"), After(output, "blast attack at "));
    }
}
