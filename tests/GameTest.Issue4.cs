using System.Linq;
using EduUtils.Visual;
using UnityEngine;

public abstract partial class GameTest
{
    // An ObjectSequence of ObjectSequences: one per kind, each showing that kind's looks.
    protected static ObjectSequence Nest(string name, Transform parent, string[] kinds, params string[] looks)
    {
        GameObject go = Obj(name, parent);
        go.SetActive(false);
        ObjectSequence seq = go.AddComponent<ObjectSequence>();
        seq.children = kinds.Select(k => Seq(k, go.transform, looks.Select(l => k + l).ToArray()).gameObject).ToArray();
        go.SetActive(true);
        return seq;
    }

    // The name of the clip whose AudioSource is playing, among the given clips.
    protected static string Playing(AudioClip[] clips) =>
        Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && clips.Contains(s.clip)).Select(s => s.clip.name).SingleOrDefault();
}
