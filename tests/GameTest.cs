using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EduUtils.Events;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A new scene for each test, with what a game's scene holds: objects, sequences of sprites,
// blank art, effect prefabs under an inactive holder. Fails the test on a logged exception.
public abstract class GameTest
{
    protected readonly List<string> log = new List<string>();
    protected readonly GameObject prefabs;

    /// <summary>
    /// A fixed seed makes the game's random draws the same on every run.
    /// </summary>
    protected GameTest(int seed = 1)
    {
        // Starts a new scene before any object is made.
        Host.Reset();
        UnityEngine.Random.InitState(seed);
        Application.logMessageReceived += (message, stack, type) =>
        {
            // A logged exception fails the test. Every message is kept, so tests check log.Last().
            Assert.True(type != LogType.Exception, message);
            log.Add(message);
        };
        prefabs = new GameObject("prefabs");
        // Prefabs under this inactive holder stay inactive in the hierarchy, so they do nothing
        // until they are copied.
        prefabs.SetActive(false);
    }

    protected static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f)
    {
        GameObject go = new GameObject(name);
        // The parent is set before the position, so x and y are world coordinates.
        go.transform.parent = parent;
        go.transform.position = new Vector3(x, y);
        go.AddComponent<SpriteRenderer>().sprite = Host.MakeSprite(name);
        return go;
    }

    // An ObjectSequence whose children are named after the given names.
    protected static ObjectSequence Seq(string name, Transform parent, params string[] children)
    {
        GameObject go = Obj(name, parent);
        // The object stays inactive while the children are assigned, so ObjectSequence wakes up
        // with them when it is activated.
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
        // Tests wait 1.1 s for an effect clone to be gone.
        go.AddComponent<ParticleSystem>().duration = 1f;
        return go.AddComponent<T>();
    }

    protected ParticleSystemCleaner Effect(string name = "effect") => Effect<ParticleSystemCleaner>(name);

    /// <summary>
    /// A destroyed or null object counts as not shown.
    /// </summary>
    protected static bool Shown(GameObject go) => go != null && go.activeInHierarchy;

    /// <summary>
    /// The time limit is counted in Host time, 30 s by default.
    /// </summary>
    protected static void Until(Func<bool> condition, float seconds = 30f) =>
        Assert.True(Host.RunUntil(condition, seconds), "timed out");

    /// <summary>
    /// Copies made by Instantiate are named "name(Clone)".
    /// </summary>
    protected static int Clones(string name) =>
        UnityEngine.Object.FindObjectsOfType<GameObject>().Count(g => g.name == name + "(Clone)");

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
        Heard(clips) is int i && i >= 0 ? clips[i].name : null;

    // Sets a [SerializeField] private field, as the Inspector does.
    protected static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .SetValue(target, value);

    protected static GameObject Hidden(string name, Transform parent = null)
    {
        GameObject go = Obj(name, parent);
        go.SetActive(false);
        return go;
    }

    // What a child sees differ between two pictures: an image on one side only, or in another color.
    protected static bool Differs(GameObject left, GameObject right) =>
        Shown(left) != Shown(right) || Shown(left) && left.name.Contains("color")
            && left.GetComponent<ObjectSequence>().CurrentChildIndex != right.GetComponent<ObjectSequence>().CurrentChildIndex;

    protected static MultiDimensionalGameObjectArray Row(params GameObject[] elements) =>
        new MultiDimensionalGameObjectArray { elements = elements };

    // Waits while the fade screen covers the game and clears again.
    protected static void FadeInOut()
    {
        // Exactly one fade screen must exist.
        SpriteRenderer screen = UnityEngine.Object.FindObjectsOfType<FadeScreen>().Single().GetComponent<SpriteRenderer>();
        // Alpha is compared exactly, so the fade must end on 1 and 0.
        Until(() => screen.color.a == 1f);
        Until(() => screen.color.a == 0f);
        Host.Frame();
    }

    // Notes that its object was on screen for a frame: a hover border while a finger is on its square.
    protected class Seen : MonoBehaviour
    {
        /// <summary>
        /// Set by Update, which runs only on a frame while the object is active.
        /// </summary>
        public bool seen;

        private void Update()
        {
            seen = true;
        }
    }

    // FindTheDifferences(2): a tap on a same image of wrongSide (if given) shakes and is refused
    // until the next find; then the difference is tapped on the side that shows it.
    protected void TapDifference(GameObject[] left, GameObject[] right, GameObject circle, GameObject[] wrongSide)
    {
        // The first index where the two pictures differ.
        int diff = Enumerable.Range(0, left.Length).First(i => Differs(left[i], right[i]));
        if (wrongSide != null)
        {
            // The image comes from wrongSide, at an index where both sides match.
            GameObject same = wrongSide[Enumerable.Range(0, left.Length).First(i => !Differs(left[i], right[i]))];
            Vector3 at = same.transform.position;
            Host.Tap(same);
            Assert.Equal("Bad click!", log.Last());
            Assert.Equal(1, Clones("bad"));
            // A shake moves the image away from where it stood.
            Assert.NotEqual(at, same.transform.position);
            Host.Tap(same);
            // The second tap logs nothing, so this check holds only when no message was logged
            // before the wrong tap.
            Assert.Single(log);
        }
        // A hidden image cannot be tapped, so the side that shows it is tapped.
        Host.Tap(Shown(right[diff]) ? right[diff] : left[diff]);
        Assert.Equal("Good click!", log.Last());
        Assert.False(Differs(left[diff], right[diff]));
        Assert.True(circle.activeSelf);
        // Each find must leave two good clones. The 1.1 s wait lets them clear before the next
        // find.
        Assert.Equal(2, Clones("good"));
        Host.Run(1.1f);
    }

    // RotatingAroundNumber(Two): a wrong group (if asked) pops; the right one flies into the number, which fills by a sixth.
    protected void TapGroup(GameObject[] groups, GameObject right, Transform fill, bool wrongFirst)
    {
        if (wrongFirst)
        {
            GameObject wrong = groups.First(e => e != right);
            Host.Tap(wrong);
            Assert.Equal("Bad click!", log.Last());
            // A wrong group pops by shrinking to zero scale.
            Assert.Equal(Vector3.zero, wrong.transform.localScale);
            Assert.Equal(1, Clones("bad"));
        }
        float filled = fill.localScale.y;
        Host.Tap(right);
        Assert.Equal(1, Clones("good"));
        Until(() => right.transform.position == Vector3.zero);
        // One sixth more, to four places: from 0.5 the fill reaches 0.6667.
        Assert.Equal(filled + 1f / 6f, fill.localScale.y, 4);
    }

    // The index of the clip that an AudioSource is playing now, or -1.
    protected static int Heard(AudioClip[] clips) =>
        Array.FindIndex(clips, c => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip == c));

    // Makes an object of a prefab an ObjectSequence of new children named after the given names.
    protected static ObjectSequence SeqOf(GameObject go, params string[] children)
    {
        // Unlike Seq, the object stays active here. Under the inactive prefab holder,
        // ObjectSequence still waits for its children until it is copied.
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
