/*
 * Plays a ButterflyWithFlower game through seven butterflies, each of which must be landed by
 * tapping the flower of its colour. The first three butterflies use the first three flowers, and
 * the last four use the rest. A butterfly is the single visible object carrying a DOTweenPath,
 * spawned from the prefab, which follows a four-second path with three waypoints. The first
 * butterfly is allowed to fly off unanswered before a wrong and a right tap are tested on the next
 * one.
 */
using System.Linq;
using DG.Tweening;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class ButterflyWithFlowerTest : GameTest
{
    [Fact]
    public void LandsEachButterflyOnTheFlowerOfItsColorThreeThenFourTimes()
    {
        string[] colors = { "red", "yellow", "blue", "pink", "orange", "purple", "white" };
        ButterflyWithFlower game = new GameObject("game").AddComponent<ButterflyWithFlower>();
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        // Flowers 0–2 sit at x −4, 0, 4 and flowers 3–6 at x −6, −2, 2, 6, all at y −2.
        game.flowers = colors.Select((c, i) => Obj(c, null, i < 3 ? 4f * i - 4f : 4f * i - 18f, -2f)).ToArray();
        game.butterflyPrefab = Seq("butterfly", prefabs.transform, colors);
        game.butterflyPrefab.children.ToList().ForEach(c => c.AddComponent<Animator>());
        DOTweenPath path = game.butterflyPrefab.gameObject.AddComponent<DOTweenPath>();
        path.duration = 4f;
        path.wayPoints.AddRange(new[] { new Vector3(-4f, 4f), new Vector3(4f, 3f), new Vector3(9f, 4f) });
        game.butterflySpawnPoint = Obj("spawn", null, -9f, 3f).transform;
        // Finds the one visible path object; the prefab template is excluded by the visibility
        // filter.
        ObjectSequence Flying() => Object.FindObjectsOfType<DOTweenPath>().SingleOrDefault(p => Shown(p.gameObject))?.GetComponent<ObjectSequence>();

        ObjectSequence butterfly = null;
        for (int ask = 0; ask < 7; ask++)
        {
            // A destroyed butterfly compares equal to null in Unity, so this waits for the
            // previous butterfly to be gone and a new one to be flying.
            Until(() => butterfly == null && Flying() != null);
            butterfly = Flying();
            // Only flowers resting at y −2 count as offered.
            GameObject[] shown = game.flowers.Where(f => f.transform.position.y == -2f).ToArray();
            Assert.Equal(ask < 3 ? colors.Take(3) : colors.Skip(3), shown.Select(f => f.name));
            GameObject flower = shown.Single(f => f.name == butterfly.CurrentChild.name);
            if (ask == 0)
            {
                // The first butterfly is left to fly away, and its replacement must ask for the
                // same colour.
                Until(() => butterfly == null);
                Assert.Equal(flower.name, Flying().CurrentChild.name);
                butterfly = Flying();
                Host.Run(1f);
                Assert.Equal(4f, butterfly.transform.position.y, 1f);
                GameObject wrong = shown.First(f => f != flower);
                Host.Tap(wrong);
                Assert.Equal("Bad click!", log.Last());
                Assert.NotEqual(-2f, wrong.transform.position.y);
                Host.Run(0.5f);
                // A wrongly tapped flower moves off y −2 and is back within half a second.
                Assert.Equal(-2f, wrong.transform.position.y);
            }
            Host.Tap(flower);
            Assert.Equal("Good click!", log.Last());
            // The butterfly has landed once its current child's Animator is disabled; it is then a
            // child of the flower at local position (0.15, 2.95).
            Until(() => !butterfly.CurrentChild.GetComponent<Animator>().enabled);
            Assert.Equal(flower.transform, butterfly.transform.parent);
            Assert.True(butterfly.transform.localPosition == new Vector3(0.15f, 2.95f));
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
