/*
 * Adds metallic clank sounds to the local player's footsteps, landing, jumps and dodges while
 * configured armor is worn. The plugin's Awake loads the sound prefabs from an asset bundle
 * embedded in the assembly, reads the clanky armor list from a config file, and then applies the
 * nested Harmony patches. The equip postfixes check the new piece and the currently worn chest and
 * legs against two hash sets, then add or remove the sounds on the player. The other two patches
 * register the same prefabs with the scene and route their audio to the game's sound-effects mixer
 * group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Audio;

namespace IAmClanka
{
    [BepInPlugin("ZensaTo.IAmClanka", "IAmClanka", "0.0.13")]
    public class ChaosClanka : BaseUnityPlugin
    {
        /// <summary>
        /// Comma-separated list of armor prefab names; its value is read only once, in Awake.
        /// </summary>
        private ConfigEntry<string> clankyPrefabList;

        /// <summary>
        /// Bundle loaded from the embedded resource; every prefab below comes from it.
        /// </summary>
        public static AssetBundle assetBundle;
        /// <summary>
        /// Sound prefabs injected into the player's FootStep effects per motion type.
        /// </summary>
        public static GameObject prefabStep;
        public static GameObject prefabRun;
        public static GameObject prefabJump;
        public static GameObject prefabDodge;
        public static GameObject prefabLand;
        
        /// <summary>
        /// Boot layers added alongside the clank sounds: the walk sound for plain steps, the run
        /// sound for running, climbing and landing.
        /// </summary>
        public static GameObject prefabBootStep;
        public static GameObject prefabBootRun;

        /// <summary>
        /// Single shared instances, so UnclankPlayer removes the same object that MakePlayerClanky
        /// added to the jump and dodge lists.
        /// </summary>
        private static EffectList.EffectData jumpData;
        private static EffectList.EffectData dodgeData;

        /// <summary>
        /// Hashed armor names that turn the sounds on. Any match in the second set vetoes them,
        /// even when a clanky piece is also worn.
        /// </summary>
        private static HashSet<int> clankyPrefabNames = new HashSet<int>();
        private static HashSet<int> antiClankyPrefabNames = new HashSet<int>();

        /// <summary>
        /// These ten names feed only the veto set; they are not part of the configurable list.
        /// </summary>
        private const string T0Chest = "T0ChaosPlateArmor";
        private const string T1Chest = "T1ChaosPlateArmor";
        private const string T2Chest = "T2ChaosPlateArmor";
        private const string T3Chest = "ChaosPlateArmorBody";
        private const string T4Chest = "EliteChaosPlateArmor";

        private const string T0Legs = "T0ChaosPlateLegs";
        private const string T1Legs = "T1ChaosPlateLegs";
        private const string T2Legs = "T2ChaosPlateLegs";
        private const string T3Legs = "ChaosPlateLegs";
        private const string T4Legs = "EliteChaosPlateLegs";

        // Awake is called when your plugin is created. Use this to set up your mod.
        void Awake()
        {
            Assembly exe = Assembly.GetExecutingAssembly();
            // Picks the first manifest resource whose name ends in "footstepclank", whatever
            // namespace prefix it carries.
            var resourceName = exe.GetManifestResourceNames().FirstOrDefault(str => str.EndsWith("footstepclank"));

            using (Stream stream = exe.GetManifestResourceStream(resourceName))
            {
                assetBundle = AssetBundle.LoadFromStream(stream);
            }

            // Uses its own file under the BepInEx config folder rather than the plugin's default
            // Config.
            ConfigFile config = new ConfigFile(Path.Combine(Paths.ConfigPath, "ZensaTo.IAmClanka.cfg"), true);
            clankyPrefabList = config.Bind("General", "ClankyPrefabList",
                "knightchest,knightlegs,bearlegs,bearchest,svenchest, svenlegs,ArmorMistlandsLegs,ArmorMistlandsChest,ArmorDragonslayerLegs,ArmorDragonslayerChest,ArmorPlateIronLegsJD,ArmorPlateIronChestJD,lagichest,lagipants,skogchest,skoglegs,ArmorSerpentChest,ArmorSerpentLegs",
                "List of chest and leg armor prefabs which, if equipped, will cause the player to go clank-clank.");
            // Each entry is trimmed before hashing, so the default's " svenlegs" with a leading
            // space still matches. Entries are compared as hashes, never as strings.
            foreach (string prefab in clankyPrefabList.Value.Split(','))
            {
                clankyPrefabNames.Add(prefab.Trim().GetStableHashCode());
            }
            
            // Stored as hashes so they can be compared directly with the int item hashes that
            // VisEquipment passes and stores.
            antiClankyPrefabNames.Add(T0Chest.GetStableHashCode());
            antiClankyPrefabNames.Add(T1Chest.GetStableHashCode());
            antiClankyPrefabNames.Add(T2Chest.GetStableHashCode());
            antiClankyPrefabNames.Add(T3Chest.GetStableHashCode());
            antiClankyPrefabNames.Add(T4Chest.GetStableHashCode());
            antiClankyPrefabNames.Add(T0Legs.GetStableHashCode());
            antiClankyPrefabNames.Add(T1Legs.GetStableHashCode());
            antiClankyPrefabNames.Add(T2Legs.GetStableHashCode());
            antiClankyPrefabNames.Add(T3Legs.GetStableHashCode());
            antiClankyPrefabNames.Add(T4Legs.GetStableHashCode());

            // Asset names must match the bundle exactly; the patches below assume all seven
            // loaded.
            prefabStep = assetBundle.LoadAsset<GameObject>("sfx_galdania_footstepClank");
            prefabRun = assetBundle.LoadAsset<GameObject>("sfx_galdania_footstepClank2");
            prefabDodge = assetBundle.LoadAsset<GameObject>("sfx_galdania_dodge");
            prefabLand = assetBundle.LoadAsset<GameObject>("sfx_galdania_land");
            prefabJump = assetBundle.LoadAsset<GameObject>("sfx_galdania_jumpClank");
            prefabBootStep = assetBundle.LoadAsset<GameObject>("sfx_galdania_footstepBootWalk");
            prefabBootRun = assetBundle.LoadAsset<GameObject>("sfx_galdania_footstepBootRun");

            jumpData = new EffectList.EffectData()
            {
                m_enabled = true,
                m_prefab = prefabJump
            };

            dodgeData = new EffectList.EffectData()
            {
                m_enabled = true,
                m_prefab = prefabDodge
            };
            
            // Scans this assembly for [HarmonyPatch] classes, which applies all three nested patch
            // classes below.
            new Harmony("ZensaTo.IAmClanka").PatchAll(exe);
        }
        

        [HarmonyPatch]
        public static class VisEquipmentPatch
        {
            /// <summary>
            /// Does nothing unless the player has a FootStep component and both jump and dodge
            /// effect lists. Calling it again changes nothing, because set Add skips prefabs
            /// already present.
            /// </summary>
            private static void MakePlayerClanky(Player player)
            {
                FootStep footStep = player.GetComponent<FootStep>();
                if (footStep != null && player.m_jumpEffects != null && player.m_dodgeEffects != null)
                {
                    foreach (FootStep.StepEffect effect in footStep.m_effects)
                    {
                        // Copying into a set lets Add report whether the prefab was new. The array
                        // is rebuilt only when something changed, so an untouched array keeps its
                        // order and any duplicates.
                        HashSet<GameObject> stepPrefabs = new HashSet<GameObject>(effect.m_effectPrefabs);

                        bool changed = false;
                        switch (effect.m_motionType)
                        {
                            case FootStep.MotionType.Land:
                                // The non-short-circuit | makes both Adds run. With || the boot
                                // prefab would be skipped whenever the first Add returned true.
                                changed = stepPrefabs.Add(prefabLand) | stepPrefabs.Add(prefabBootRun);
                                break;
                            case FootStep.MotionType.Run:
                            case FootStep.MotionType.Climbing:
                                changed = stepPrefabs.Add(prefabRun) | stepPrefabs.Add(prefabBootRun);
                                break;
                            // Every other motion type, such as walking, gets the plain step and
                            // boot walk sounds.
                            default:
                                changed = stepPrefabs.Add(prefabStep) | stepPrefabs.Add(prefabBootStep);
                                break;
                        }

                        if (changed) effect.m_effectPrefabs = stepPrefabs.ToArray();
                    }

                    var jumpEffects = new HashSet<EffectList.EffectData>(player.m_jumpEffects.m_effectPrefabs);
                    var jumpChanged = jumpEffects.Add(jumpData);
                    var dodgeEffects = new HashSet<EffectList.EffectData>(player.m_dodgeEffects.m_effectPrefabs);
                    var dodgeChanged = dodgeEffects.Add(dodgeData);

                    if (jumpChanged) player.m_jumpEffects.m_effectPrefabs = jumpEffects.ToArray();
                    if (dodgeChanged) player.m_dodgeEffects.m_effectPrefabs = dodgeEffects.ToArray();
                }
            }

            /// <summary>
            /// Mirror of MakePlayerClanky. It removes exactly the prefabs added there, using the
            /// same motion-type mapping, and leaves the game's own effects in place.
            /// </summary>
            private static void UnclankPlayer(Player player)
            {
                FootStep footStep = player.GetComponent<FootStep>();
                if (footStep != null && player.m_jumpEffects != null && player.m_dodgeEffects != null)
                {
                    foreach (FootStep.StepEffect effect in footStep.m_effects)
                    {
                        HashSet<GameObject> stepPrefabs = new HashSet<GameObject>(effect.m_effectPrefabs);

                        bool changed = false;
                        switch (effect.m_motionType)
                        {
                            case FootStep.MotionType.Land:
                                // | again forces both Removes to run. Otherwise a removed land
                                // sound would leave the boot layer behind.
                                changed = stepPrefabs.Remove(prefabLand) | stepPrefabs.Remove(prefabBootRun);
                                break;
                            case FootStep.MotionType.Run:
                            case FootStep.MotionType.Climbing:
                                changed = stepPrefabs.Remove(prefabRun) | stepPrefabs.Remove(prefabBootRun);
                                break;
                            default:
                                changed = stepPrefabs.Remove(prefabStep) | stepPrefabs.Remove(prefabBootStep);
                                break;
                        }

                        if (changed) effect.m_effectPrefabs = stepPrefabs.ToArray();
                    }

                    var jumpEffects = new HashSet<EffectList.EffectData>(player.m_jumpEffects.m_effectPrefabs);
                    // Succeeds only for the shared jumpData instance; other entries in the list
                    // are untouched.
                    var jumpChanged = jumpEffects.Remove(jumpData);
                    var dodgeEffects = new HashSet<EffectList.EffectData>(player.m_dodgeEffects.m_effectPrefabs);
                    var dodgeChanged = dodgeEffects.Remove(dodgeData);

                    if (jumpChanged) player.m_jumpEffects.m_effectPrefabs = jumpEffects.ToArray();
                    if (dodgeChanged) player.m_dodgeEffects.m_effectPrefabs = dodgeEffects.ToArray();
                }
            }

            [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.SetChestEquiped))]
            [HarmonyPostfix]
            private static void SetChestPatch(VisEquipment __instance, bool __result, int hash)
            {
                // Acts only when the original method reported a change and the equipment belongs
                // to a player object.
                if (__result && __instance.m_isPlayer)
                {
                    Player player = __instance.GetComponent<Player>();
                    if (player == null) return;

                    // Checks the incoming hash as well as the stored chest and leg hashes, so the
                    // decision covers the new piece even if the stored fields are not yet updated.
                    var isAntiClanky = antiClankyPrefabNames.Contains(hash) ||
                                       antiClankyPrefabNames.Contains(__instance.m_currentChestItemHash) ||
                                       antiClankyPrefabNames.Contains(__instance.m_currentLegItemHash);

                    // Example: equipping knightchest with ordinary legs turns the sounds on. With
                    // T0ChaosPlateLegs worn, the veto makes it fall through to unclanking.
                    if (!isAntiClanky 
                        && (clankyPrefabNames.Contains(hash) || clankyPrefabNames.Contains(__instance.m_currentChestItemHash) || clankyPrefabNames.Contains(__instance.m_currentLegItemHash)))
                    {
                        MakePlayerClanky(player);
                    }
                    else if (isAntiClanky || !(clankyPrefabNames.Contains(__instance.m_currentChestItemHash) || clankyPrefabNames.Contains(__instance.m_currentLegItemHash)))
                    {
                        UnclankPlayer(player);
                    }
                }
            }

            [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.SetLegEquiped))]
            [HarmonyPostfix]
            private static void SetLegPatch(VisEquipment __instance, bool __result, int hash)
            {
                if (__result && __instance.m_isPlayer)
                {
                    Player player = __instance.GetComponent<Player>();
                    if (player == null) return;

                    var isAntiClanky = antiClankyPrefabNames.Contains(hash) ||
                                       antiClankyPrefabNames.Contains(__instance.m_currentChestItemHash) ||
                                       antiClankyPrefabNames.Contains(__instance.m_currentLegItemHash);

                    if (!isAntiClanky && (clankyPrefabNames.Contains(hash) ||
                                          clankyPrefabNames.Contains(__instance.m_currentChestItemHash) ||
                                          clankyPrefabNames.Contains(__instance.m_currentLegItemHash)))
                    {
                        MakePlayerClanky(player);
                    }
                    else if (isAntiClanky || !(clankyPrefabNames.Contains(__instance.m_currentChestItemHash) ||
                                               clankyPrefabNames.Contains(__instance.m_currentLegItemHash)))
                    {
                        UnclankPlayer(player);
                    }
                }
            }
        }

        [HarmonyPatch]
        public static class ZNetScenePatch
        {
            /// <summary>
            /// Priority.Last lets this postfix run after other mods' ZNetScene.Awake postfixes.
            /// </summary>
            [HarmonyPatch(typeof(ZNetScene), "Awake")]
            [HarmonyPostfix]
            [HarmonyPriority(Priority.Last)]
            public static void Patch_ZNetSceneAwake(ZNetScene __instance)
            {
                // Adds the seven sound prefabs to the scene's prefab list alongside the game's own
                // prefabs.
                __instance.m_prefabs.Add(prefabStep);
                __instance.m_prefabs.Add(prefabRun);
                __instance.m_prefabs.Add(prefabJump);
                __instance.m_prefabs.Add(prefabDodge);
                __instance.m_prefabs.Add(prefabLand);
                __instance.m_prefabs.Add(prefabBootStep);
                __instance.m_prefabs.Add(prefabBootRun);
            }
        }

        [HarmonyPatch]
        public static class AudioManPatch
        {
            /// <summary>
            /// Precondition: the prefab's root must carry an AudioSource, since the result of
            /// GetComponent is used without a check.
            /// </summary>
            private static void SetAudioMixerGroup(GameObject prefab, AudioMixerGroup group)
            {
                AudioSource effect = prefab.GetComponent<AudioSource>();
                effect.outputAudioMixerGroup = group;
            }
            
            [HarmonyPatch(typeof(AudioMan), nameof(AudioMan.Awake))]
            [HarmonyPostfix]
            public static void Patch_AudioManAwake(AudioMan __instance)
            {
                // Looks up the "Effects/SFX" group in the mixer behind the ambient mixer group.
                // FirstOrDefault yields null when no group matches, and that null is then assigned
                // to every prefab.
                AudioMixerGroup SFX =
                    __instance.m_ambientMixer.audioMixer.FindMatchingGroups("Effects/SFX").FirstOrDefault();
                
                // Changes the prefab assets, so every instance spawned afterwards plays through
                // the sound-effects group.
                SetAudioMixerGroup(prefabStep, SFX);
                SetAudioMixerGroup(prefabRun, SFX);
                SetAudioMixerGroup(prefabDodge, SFX);
                SetAudioMixerGroup(prefabLand, SFX);
                SetAudioMixerGroup(prefabJump, SFX);
                SetAudioMixerGroup(prefabBootRun, SFX);
                SetAudioMixerGroup(prefabBootStep, SFX);
            }
        }
    }
}
