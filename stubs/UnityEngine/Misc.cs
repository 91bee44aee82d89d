// Stand-in for the Unity engine (not Unity): time, sound, animation, saved preferences, coroutine
// waits and inspector attributes, only the members that the game's scripts and their host call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => Scene.step;
        public static float fixedDeltaTime => Scene.step;
    }

    public class AudioClip : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        // Every clip played with PlayOneShot, so the host can hear what was played.
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            oneShots.Add(clip);
        }
    }

    public class Animator : Behaviour
    {
        // The parameters as they were set; a trigger counts how often it was set.
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public void SetTrigger(string name)
        {
            parameters[name] = GetFloat(name) + 1;
        }

        public void SetFloat(string name, float value)
        {
            parameters[name] = value;
        }

        public void SetInteger(string name, int value)
        {
            parameters[name] = value;
        }

        public float GetFloat(string name)
        {
            return parameters.TryGetValue(name, out float value) ? value : 0;
        }
    }

    // Kept in memory for the life of the process, across scenes.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key) => values.TryGetValue(key, out object value) ? (int)value : 0;
        public static string GetString(string key) => values.TryGetValue(key, out object value) ? (string)value : "";
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForFixedUpdate
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
}
