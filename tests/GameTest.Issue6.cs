using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public abstract partial class GameTest
{
    // The index of the clip that an AudioSource is playing now, or -1.
    protected static int Heard(AudioClip[] clips) =>
        Array.FindIndex(clips, c => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip == c));

    // Sets a field the Inspector sets, public or [SerializeField] private.
    protected static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
