using System.Linq;
using System.Reflection;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using UnityEngine;

public abstract partial class GameTest
{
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
        SpriteRenderer screen = Object.FindObjectsOfType<FadeScreen>().Single().GetComponent<SpriteRenderer>();
        Until(() => screen.color.a == 1f);
        Until(() => screen.color.a == 0f);
        Host.Frame();
    }

    // Notes that its object was on screen for a frame: a hover border while a finger is on its square.
    protected class Seen : MonoBehaviour
    {
        public bool seen;

        private void Update()
        {
            seen = true;
        }
    }
}
