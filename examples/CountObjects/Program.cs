/*
 * Builds a CountObjects scene by hand and plays it as a text loop. Main fills the component's
 * clips, effects, frame, three number tiles and three object slots, then calls Host.Run with
 * moveTime plus half. After that it repeats these steps: list the active slots and the numbers
 * still on screen, read one line, pass a valid number's tile to Host.Tap, and call Host.RunUntil
 * with the game's end and a cap of 3.5. End of input returns from Main at once.
 */
using System;
using System.Linq;
using EduUtils.Visual;
using UnityEngine;

// Does Unity's part for CountObjects: builds the objects its scene holds, runs the frames,
// says what the screen shows and takes the child's taps (the number tapped, one a line).
public static class Program
{
    private static readonly string[] kinds = { "apple", "ball", "car", "duck" };

    public static void Main()
    {
        Host.Reset();
        UnityEngine.Random.InitState(Environment.TickCount);

        GameObject prefabs = new GameObject("prefabs");
        // The effects are parented to this inactive holder, so they are inactive in the hierarchy
        // and their Update does not run while they sit there.
        prefabs.SetActive(false);

        CountObjects game = new GameObject("CountObjects").AddComponent<CountObjects>();
        game._goodFXClip = Host.MakeClip("good", 1f);
        game._badFXClip = Host.MakeClip("bad", 1f);
        game._endGameFXClip = Host.MakeClip("endGame", 2f);
        game.goodEffect = Effect("goodEffect", prefabs.transform);
        game.endGameEffect = Effect("endGameEffect", prefabs.transform);
        game.cadru = Sprite("cadru", 0f, 2f).transform;
        game.numbers = new GameObject[3];
        game.objects = new ObjectSequence[3];
        for (int i = 0; i < 3; i++)
        {
            // Tiles sit at x = 2i - 2, that is -2, 0 and 2, at y -3; the object slots above them
            // share those x values at y 2.
            game.numbers[i] = Sprite("number" + (i + 1), 2f * i - 2f, -3f);
            game.objects[i] = Sprite("object" + i, 2f * i - 2f, 2f).AddComponent<ObjectSequence>();
            // ToArray runs the Select at once, while i still holds this pass's value. Each slot
            // gets one child per kind, all at its local origin.
            game.objects[i].children = kinds.Select(k => Sprite(k, 0f, 0f, game.objects[i].transform)).ToArray();
        }

        Host.Run(game.moveTime + 0.5f);
        // Unity's overloaded == makes game compare equal to null once its object is destroyed,
        // which ends the loop.
        while (game != null)
        {
            GameObject[] shown = game.objects.Where(o => o.gameObject.activeInHierarchy).Select(o => o.gameObject).ToArray();
            // With no slot active the kind is printed as an empty string.
            string kind = shown.Length > 0 ? shown[0].GetComponent<ObjectSequence>().CurrentChild.name : "";
            // A tile whose x has reached 9 or more counts as off screen and is not offered.
            int[] numbers = Enumerable.Range(1, 3).Where(n => game.numbers[n - 1].transform.position.x < 9f).ToArray();
            Console.WriteLine($"The screen shows {shown.Length} x {kind}. Tap a number: {string.Join(" ", numbers)}");
            string line = Console.ReadLine();
            if (line == null)
            {
                return;
            }
            // Anything that does not parse to an offered number is ignored, and frames still run
            // below.
            if (int.TryParse(line.Trim(), out int tapped) && numbers.Contains(tapped))
            {
                Host.Tap(game.numbers[tapped - 1]);
            }
            Host.RunUntil(() => game == null, 3.5f);
        }
        Console.WriteLine("The game has ended.");
    }

    private static GameObject Sprite(string name, float x, float y, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y);
        go.AddComponent<SpriteRenderer>().sprite = Host.MakeSprite(name);
        return go;
    }

    private static ParticleSystemCleaner Effect(string name, Transform holder)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = holder;
        go.AddComponent<ParticleSystem>().duration = 1f;
        return go.AddComponent<ParticleSystemCleaner>();
    }
}
