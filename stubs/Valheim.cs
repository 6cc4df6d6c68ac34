// Stand-in for the Valheim members that IAmClanka and its host's part use; the game itself is not rebuilt.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class Player : MonoBehaviour
{
    public EffectList m_jumpEffects = new EffectList();
    public EffectList m_dodgeEffects = new EffectList();
}

public class FootStep : MonoBehaviour
{
    public enum MotionType
    {
        Walk,
        Run,
        Climbing,
        Land
    }

    public class StepEffect
    {
        public MotionType m_motionType;
        public GameObject[] m_effectPrefabs = new GameObject[0];
    }

    public List<StepEffect> m_effects = new List<StepEffect>();
}

public class EffectList
{
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];
}

public class VisEquipment : MonoBehaviour
{
    public bool m_isPlayer;
    public int m_currentChestItemHash;
    public int m_currentLegItemHash;

    public bool SetChestEquiped(int hash)
    {
        if (m_currentChestItemHash == hash) return false;
        m_currentChestItemHash = hash;
        return true;
    }

    public bool SetLegEquiped(int hash)
    {
        if (m_currentLegItemHash == hash) return false;
        m_currentLegItemHash = hash;
        return true;
    }
}

public class ZNetScene : MonoBehaviour
{
    public List<GameObject> m_prefabs = new List<GameObject>();

    /// <summary>
    /// Empty here, while Valheim's ZNetScene builds its lookup of m_prefabs by name in Awake.
    /// </summary>
    public void Awake()
    {
    }
}

public class AudioMan : MonoBehaviour
{
    public AudioMixerGroup m_ambientMixer;

    public void Awake()
    {
    }
}

public static class StringExtensionMethods
{
    // FNV-1a over the UTF-16 code units: the same number for the same name on every run and machine.
    public static int GetStableHashCode(this string str)
    {
        uint hash = 2166136261;
        foreach (char c in str)
        {
            hash = (hash ^ c) * 16777619;
        }
        return (int)hash;
    }
}
