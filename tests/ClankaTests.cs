/*
 * Starts the plugin once against an edited config, then checks through the host helpers which
 * sounds each armour combination gives a player. PluginStart's static constructor points the
 * config folder at a fresh temporary folder, writes the file and wakes the plugin before any test
 * runs. Each test spawns its own players and compares their sorted sound names per motion with
 * Clanking or Silent.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using IAmClanka;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class PluginStart
{
    public static readonly string ConfigFile;

    // The plugin patches and fills static sets, so it starts once, from an edited config, for every test.
    static PluginStart()
    {
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        ConfigFile = Path.Combine(Paths.ConfigPath, "ZensaTo.IAmClanka.cfg");
        Directory.CreateDirectory(Paths.ConfigPath);
        // When the stub reads this file, the value is trimmed to "knightchest,  customlegs", which
        // keeps the inner double space, and the "# edited" line is dropped.
        // StartLoadsTheSevenSoundsAndKeepsTheConfig then looks for that exact value in the
        // rewritten file.
        File.WriteAllText(ConfigFile, "[General]\n# edited\nClankyPrefabList = knightchest,  customlegs \n");
        Host.Wake<ChaosClanka>();
    }
}

public class ClankaTests : IClassFixture<PluginStart>
{
    /// <summary>
    /// The names in each entry are in sorted order because Heard sorts them before joining. Jump
    /// and Dodge come from Sounds; the other keys come from the MotionType names.
    /// </summary>
    private static readonly Dictionary<string, string> Clanking = new Dictionary<string, string>
    {
        ["Walk"] = "sfx_galdania_footstepBootWalk,sfx_galdania_footstepClank",
        ["Run"] = "sfx_galdania_footstepBootRun,sfx_galdania_footstepClank2",
        ["Climbing"] = "sfx_galdania_footstepBootRun,sfx_galdania_footstepClank2",
        ["Land"] = "sfx_galdania_footstepBootRun,sfx_galdania_land",
        ["Jump"] = "sfx_galdania_jumpClank",
        ["Dodge"] = "sfx_galdania_dodge",
    };

    /// <summary>
    /// The same six keys, each with no prefabs, which Heard joins to an empty string.
    /// </summary>
    private static readonly Dictionary<string, string> Silent = Clanking.ToDictionary(sounds => sounds.Key, sounds => "");

    private static Dictionary<string, string> Heard(Player player)
    {
        return Host.Sounds(player).ToDictionary(sounds => sounds.Key, sounds => string.Join(",", sounds.Value.Select(prefab => prefab.name).OrderBy(name => name)));
    }

    private static Player Wearing(params string[] pieces)
    {
        Player player = Host.SpawnPlayer();
        foreach (string piece in pieces)
        {
            // Each piece must change its slot, so wearing the same name twice in one slot fails
            // here.
            Assert.True(Host.Equip(player, piece));
        }
        return player;
    }

    [Fact]
    public void StartLoadsTheSevenSoundsAndKeepsTheConfig()
    {
        // A sound that is null or has no AudioSource shows as null at its place in the order.
        Assert.Equal(new[] { "sfx_galdania_footstepClank", "sfx_galdania_footstepClank2", "sfx_galdania_jumpClank", "sfx_galdania_dodge", "sfx_galdania_land", "sfx_galdania_footstepBootWalk", "sfx_galdania_footstepBootRun" },
            Host.PluginSounds.Select(sound => sound?.GetComponent<AudioSource>() != null ? sound.name : null));
        Assert.Contains("ClankyPrefabList = knightchest,  customlegs", File.ReadAllText(PluginStart.ConfigFile));
    }

    [Fact]
    public void ListedArmourClanksUntilItIsTakenOffOrSwapped()
    {
        // Listed armour clanks in either slot. Taking it off with "chest:" or swapping in unlisted
        // legs silences the player.
        Player player = Wearing("chest:knightchest");
        Assert.Equal(Clanking, Heard(player));
        Host.Equip(player, "chest:");
        Assert.Equal(Silent, Heard(player));
        Host.Equip(player, "legs:knightchest");
        Assert.Equal(Clanking, Heard(player));
        Host.Equip(player, "legs:ArmorLeatherLegs");
        Assert.Equal(Silent, Heard(player));
    }

    [Fact]
    public void ChaosPlateKeepsThePlayerSilent()
    {
        Assert.Equal(Silent, Heard(Wearing("chest:knightchest", "legs:T0ChaosPlateLegs")));
        Assert.Equal(Silent, Heard(Wearing("legs:ChaosPlateLegs", "chest:knightchest")));
        Assert.Equal(Silent, Heard(Wearing("legs:customlegs", "chest:EliteChaosPlateArmor")));
    }

    [Fact]
    public void EditedListRules()
    {
        // customlegs clanks even though the edited file wrote it with spaces around it; bearlegs
        // is not in that list.
        Assert.Equal(Clanking, Heard(Wearing("legs:customlegs")));
        Assert.Equal(Silent, Heard(Wearing("legs:bearlegs")));
    }

    [Fact]
    public void NetSceneRegistersEverySound()
    {
        // The sequences are compared in order and by reference, so the scene must hold the very
        // objects that PluginSounds returns.
        Assert.Equal(Host.PluginSounds, Host.Wake<ZNetScene>().m_prefabs);
    }

    [Fact]
    public void EverySoundPlaysOnTheSfxGroup()
    {
        AudioMixerGroup sfx = Host.WakeAudioMan();
        // Assert.Same asks for the exact group this WakeAudioMan call created, not just one with
        // the same name.
        Assert.All(Host.PluginSounds, sound => Assert.Same(sfx, sound.GetComponent<AudioSource>().outputAudioMixerGroup));
    }

    [Fact]
    public void UnchangedPieceOrNonPlayerChangesNothing()
    {
        Player player = Host.SpawnPlayer();
        player.GetComponent<VisEquipment>().m_currentChestItemHash = "knightchest".GetStableHashCode();
        // The chest already holds that hash, so Equip reports no change and no sound is added.
        Assert.False(Host.Equip(player, "chest:knightchest"));
        Assert.Equal(Silent, Heard(player));

        player = Host.SpawnPlayer();
        player.GetComponent<VisEquipment>().m_isPlayer = false;
        // The hash does change here, but with m_isPlayer cleared the sounds stay silent.
        Host.Equip(player, "chest:knightchest");
        Assert.Equal(Silent, Heard(player));
    }
}
