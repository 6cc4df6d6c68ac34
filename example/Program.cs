/*
 * Plays the host's part around the plugin: it wakes the plugin, then AudioMan and ZNetScene, and
 * prints the scene's prefabs and each plugin sound's mixer group. It then spawns one player,
 * applies each argument to it as an armour change, and prints the player's sounds after each
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IAmClanka;
using UnityEngine;
using UnityEngine.Audio;

// Does the host's part: BepInEx loads the plugin, Valheim wakes its scene and equips a player's armour.
public static class Host
{
    /// <summary>
    /// Builds a new array from the plugin's static fields on every read. The tests compare against
    /// this order.
    /// </summary>
    public static GameObject[] PluginSounds => new[]
    {
        ChaosClanka.prefabStep, ChaosClanka.prefabRun, ChaosClanka.prefabJump, ChaosClanka.prefabDodge,
        ChaosClanka.prefabLand, ChaosClanka.prefabBootStep, ChaosClanka.prefabBootRun
    };

    public static void Main(string[] args)
    {
        Wake<ChaosClanka>();
        WakeAudioMan();
        // The stub scene starts with no prefabs and its Awake does nothing, so every name printed
        // here was added while the scene woke.
        Console.WriteLine("ZNetScene prefabs: " + string.Join(", ", Wake<ZNetScene>().m_prefabs.Select(prefab => prefab.name)));
        foreach (GameObject sound in PluginSounds)
        {
            Console.WriteLine($"{sound.name} plays on {sound.GetComponent<AudioSource>().outputAudioMixerGroup?.name ?? "no group"}");
        }

        Player player = SpawnPlayer();
        // Every argument changes the same player in turn, so each change builds on the one before.
        foreach (string piece in args)
        {
            Console.WriteLine($"{piece}: changed {Equip(player, piece)}");
            foreach (KeyValuePair<string, GameObject[]> sounds in Sounds(player))
            {
                Console.WriteLine($"  {sounds.Key}: {string.Join(", ", sounds.Value.Select(prefab => prefab.name))}");
            }
        }
    }

    // Unity wakes a component after the scene has set its fields.
    public static T Wake<T>(Action<T> setFields = null) where T : Component, new()
    {
        GameObject gameObject = new GameObject(typeof(T).Name);
        T component = gameObject.AddComponent<T>();
        setFields?.Invoke(component);
        // Awake runs only after setFields, so it sees the fields a scene would have set.
        gameObject.SendMessage("Awake");
        return component;
    }

    // Valheim's AudioMan plays ambience on one group of the mixer that also holds the SFX group; returns that SFX group.
    public static AudioMixerGroup WakeAudioMan()
    {
        AudioMixer mixer = new AudioMixer();
        // The SFX group is made before AudioMan wakes, so the mixer already holds it when AudioMan
        // wakes; AudioMan itself is handed only the ambient group.
        AudioMixerGroup sfx = new AudioMixerGroup(mixer, "Master/Effects/SFX");
        Wake<AudioMan>(audioMan => audioMan.m_ambientMixer = new AudioMixerGroup(mixer, "Master/Ambient"));
        return sfx;
    }

    public static Player SpawnPlayer()
    {
        GameObject gameObject = new GameObject("Player");
        FootStep footStep = gameObject.AddComponent<FootStep>();
        foreach (FootStep.MotionType motion in Enum.GetValues(typeof(FootStep.MotionType)))
        {
            footStep.m_effects.Add(new FootStep.StepEffect { m_motionType = motion });
        }
        gameObject.AddComponent<VisEquipment>().m_isPlayer = true;
        return gameObject.AddComponent<Player>();
    }

    // piece is chest:NAME or legs:NAME; an empty NAME takes the piece off.
    public static bool Equip(Player player, string piece)
    {
        // The name is the text after the first colon: "chest:" gives an empty name, and a piece
        // with no colon keeps the whole string, since IndexOf gives -1 and adding one makes 0.
        string name = piece.Substring(piece.IndexOf(':') + 1);
        int hash = name.Length == 0 ? 0 : name.GetStableHashCode();
        VisEquipment equipment = player.GetComponent<VisEquipment>();
        // Anything not starting with "chest:" goes to the legs. The result is false when the slot
        // already held that hash.
        return piece.StartsWith("chest:") ? equipment.SetChestEquiped(hash) : equipment.SetLegEquiped(hash);
    }

    public static Dictionary<string, GameObject[]> Sounds(Player player)
    {
        // The values are the effects' own arrays. SpawnPlayer adds each motion type once, so
        // ToDictionary meets no repeated key.
        Dictionary<string, GameObject[]> sounds = player.GetComponent<FootStep>().m_effects
            .ToDictionary(effect => effect.m_motionType.ToString(), effect => effect.m_effectPrefabs);
        sounds["Jump"] = player.m_jumpEffects.m_effectPrefabs.Select(effect => effect.m_prefab).ToArray();
        sounds["Dodge"] = player.m_dodgeEffects.m_effectPrefabs.Select(effect => effect.m_prefab).ToArray();
        return sounds;
    }
}
