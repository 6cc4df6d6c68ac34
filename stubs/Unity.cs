// Stand-in for the Unity engine members that IAmClanka and its host's part use; Unity itself is not rebuilt.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Unity calls Awake as soon as a component is added to an active object, but here nothing
        /// runs until SendMessage is called.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            m_components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return m_components.OfType<T>().FirstOrDefault();
        }

        // The host wakes components this way, after it has set the fields a scene would.
        public void SendMessage(string methodName)
        {
            foreach (Component component in m_components.ToList())
            {
                component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class AudioSource : Component
    {
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
    }

    public class AssetBundle : Object
    {
        private readonly HashSet<string> m_assetNames = new HashSet<string>();

        /// <summary>
        /// Reads one asset name per line of plain text instead of a built Unity bundle.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            using (StreamReader reader = new StreamReader(stream))
            {
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    bundle.m_assetNames.Add(line.Trim());
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!m_assetNames.Contains(name)) return null;
            // Each load makes a new object holding only an AudioSource, whereas Unity returns the
            // asset stored in the bundle.
            GameObject prefab = new GameObject(name);
            prefab.AddComponent<AudioSource>();
            return prefab as T;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return m_groups.Where(group => group.name.Contains(subPath)).ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; }

        // In Unity groups are made in the editor; here the host names each by its path in the mixer.
        public AudioMixerGroup(AudioMixer mixer, string path)
        {
            audioMixer = mixer;
            name = path;
            mixer.m_groups.Add(this);
        }
    }
}
