// Each test plays the game program (stubs/Game) as a player does: its own process in a fresh working folder, commands on standard input.
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

public class JobTests
{
    static string Play(params string[] commands) => PlayIn(Directory.CreateTempSubdirectory().FullName, commands);

    static string PlayIn(string folder, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Game.dll")) { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
        using var game = Process.Start(start)!;
        game.StandardInput.Write(string.Join("\n", commands) + "\n");
        game.StandardInput.Close();
        var output = game.StandardOutput.ReadToEnd();
        game.WaitForExit();
        return output;
    }

    // What follows the prefix on each line that starts with it.
    static string[] After(string output, string prefix) => output.Split('\n').Where(l => l.StartsWith(prefix)).Select(l => l[prefix.Length..]).ToArray();

    // The lines that `wait` prints: emote, intensity, screen and depth texture mode.
    static Match[] Waits(string output) => Regex.Matches(output, @"^emote (.*), intensity (.*), screen (.*), depth (.*)$", RegexOptions.Multiline).ToArray();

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
        Assert.Equal(new[] { "Enable Screen Filter = true", "Retro Badge = true", "REDtro VR Badge = false" }, Config(folder).Split('\n').Where(l => l.Contains(" = ")));
        Assert.Equal("the stage through matRetroBadge", Waits(PlayIn(folder, "wait 0.1"))[0].Groups[3].Value);
    }

    [Fact]
    public void Smug_Dance_fades_in_over_8_seconds_and_out_six_times_as_fast_and_no_other_emote_starts_it()
    {
        var output = Play("emote Dance", "wait 1", "emote Smug Dance", "wait 4", "wait 4", "emote none", "wait 0.5", "wait 1");
        Assert.Contains("no emote named Dance", output);
        Assert.Equal(new[] { "0.000", "0.500", "1.000", "0.625", "0.000" }, Waits(output).Select(w => w.Groups[2].Value));
    }

    [Fact]
    public void Moving_faster_than_4_units_a_second_or_pressing_a_button_cancels_the_dance()
    {
        var output = Play("emote Smug Dance", "move 4", "wait 1", "move 5", "wait 0.02", "move 0", "emote Smug Dance", "wait 1", "press", "wait 0.02");
        Assert.Equal(new[] { "Smug Dance", "none", "Smug Dance", "none" }, Waits(output).Select(w => w.Groups[1].Value));
    }

    [Fact]
    public void The_dancing_players_screen_is_distorted_by_the_intensity_unless_the_filter_is_off()
    {
        var output = Play("wait 0.1", "emote Smug Dance", "wait 2", "set Enable Screen Filter = false", "wait 0.1");
        Assert.Equal(new[] { "the stage", "the stage through matPeaceAndTranquility(Clone) _DistortionPower=0.25", "the stage" }, Waits(output).Select(w => w.Groups[3].Value));
    }

    [Fact]
    public void The_first_badge_switched_on_draws_the_screen_with_depth_normals_and_each_stage_shuffles_the_list()
    {
        var output = Play(new[] { "set REDtro VR Badge = true", "wait 0.1", "set Retro Badge = true", "wait 0.1" }.Concat(Enumerable.Repeat("stage\nwait 0.1", 20)).ToArray());
        var waits = Waits(output);
        Assert.Equal(new[] { "the stage through matREDtroVRBadge", "the stage through matRetroBadge" }, waits.Take(2).Select(w => w.Groups[3].Value));
        Assert.All(waits, w => Assert.Equal("DepthNormals", w.Groups[4].Value));
        var lists = After(output, "screen filters: ");
        Assert.Equal(lists.Select(l => "the stage through " + l.Split(", ")[0]), waits.Skip(2).Select(w => w.Groups[3].Value));
        Assert.Equal(2, lists.Distinct().Count());
    }
}
