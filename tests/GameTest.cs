using System;
using System.Collections.Generic;
using System.Linq;
using EduUtils.Events;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A new scene for each test, with what a game's scene holds: objects, sequences of sprites,
// blank art, effect prefabs under an inactive holder. Fails the test on a logged exception.
public abstract partial class GameTest
{
    protected readonly List<string> log = new List<string>();
    protected readonly GameObject prefabs;

    protected GameTest(int seed = 1)
    {
        Host.Reset();
        UnityEngine.Random.InitState(seed);
        Application.logMessageReceived += (message, stack, type) =>
        {
            Assert.True(type != LogType.Exception, message);
            log.Add(message);
        };
        prefabs = new GameObject("prefabs");
        prefabs.SetActive(false);
    }

    protected static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = new Vector3(x, y);
        go.AddComponent<SpriteRenderer>().sprite = Host.MakeSprite(name);
        return go;
    }

    // An ObjectSequence whose children are named after the given names.
    protected static ObjectSequence Seq(string name, Transform parent, params string[] children)
    {
        GameObject go = Obj(name, parent);
        go.SetActive(false);
        ObjectSequence seq = go.AddComponent<ObjectSequence>();
        seq.children = children.Select(c => Obj(c, go.transform)).ToArray();
        go.SetActive(true);
        return seq;
    }

    protected static ObjectSequence Seq(string name, Transform parent, int count) =>
        Seq(name, parent, Enumerable.Range(0, count).Select(i => name + i).ToArray());

    protected static AudioClip Clip(string name, float length = 0.5f) => Host.MakeClip(name, length);

    protected static AudioClip[] Clips(string name, int count) =>
        Enumerable.Range(0, count).Select(i => Clip(name + i)).ToArray();

    // An effect prefab that plays for a second, then is cleaned up.
    protected T Effect<T>(string name = "effect") where T : ParticleSystemEvent
    {
        GameObject go = new GameObject(name);
        go.transform.parent = prefabs.transform;
        go.AddComponent<ParticleSystem>().duration = 1f;
        return go.AddComponent<T>();
    }

    protected ParticleSystemCleaner Effect(string name = "effect") => Effect<ParticleSystemCleaner>(name);

    protected static bool Shown(GameObject go) => go != null && go.activeInHierarchy;

    protected static void Until(Func<bool> condition, float seconds = 30f) =>
        Assert.True(Host.RunUntil(condition, seconds), "timed out");

    protected static int Clones(string name) =>
        UnityEngine.Object.FindObjectsOfType<GameObject>().Count(g => g.name == name + "(Clone)");
}
