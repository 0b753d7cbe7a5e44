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
}
