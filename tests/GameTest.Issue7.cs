using System;
using System.Linq;
using EduUtils.Visual;
using UnityEngine;

public abstract partial class GameTest
{
    // Makes an object of a prefab an ObjectSequence of new children named after the given names.
    protected static ObjectSequence SeqOf(GameObject go, params string[] children)
    {
        ObjectSequence seq = go.AddComponent<ObjectSequence>();
        seq.children = children.Select(c => Obj(c, go.transform)).ToArray();
        return seq;
    }

    // A shown copy of the named prefab that matches, or null.
    protected static GameObject ShownClone(string name, Func<GameObject, bool> match) =>
        UnityEngine.Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name + "(Clone)" && Shown(g) && match(g));

    // The name of the child a sequence shows.
    protected static string Showing(GameObject go) => go.GetComponent<ObjectSequence>().children.First(Shown).name;

    // An object with a box collider, tagged.
    protected static GameObject Box(string name, float x, float y, bool trigger, string tag = "Untagged")
    {
        GameObject go = Obj(name, null, x, y);
        go.tag = tag;
        go.AddComponent<BoxCollider2D>().isTrigger = trigger;
        return go;
    }
}
