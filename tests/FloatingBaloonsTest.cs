/*
 * Plays FloatingBaloons until fifteen right balloons are popped, five for each asked face. Each
 * block of five brings a new face, so three distinct faces are asked in all. Balloons are clones
 * of a prefab whose child 0 is a color sequence and child 1 a face sequence, and the test reads
 * them to tell right from wrong. One wrong tap must pop the balloon with the effect named after
 * its color. The fifth pop taps two matching balloons at once and checks that the face changes
 * only once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FloatingBaloonsTest : GameTest
{
    [Fact]
    public void PopsFiveBalloonsOfEachAskedFaceAndAWrongOneWithItsColor()
    {
        FloatingBaloons game = new GameObject("game").AddComponent<FloatingBaloons>();
        game._clips = Clips("voice", 1);
        game._goodFXClip = Clip("good");
        game._good2FXClip = Clip("good2");
        game._endGameFXClip = Clip("end");
        game._popFXClip = Clip("pop");
        game.goodEffect = Effect("good");
        game.bigGoodEffect = Effect("bigGood");
        game.endGameEffect = Effect("end");
        // Balloons come from two points below the screen, at x -4 and 4 on y -7.
        game.spawnPoints = new[] { Obj("left", null, -4f, -7f).transform, Obj("right", null, 4f, -7f).transform };
        game.askedFace = Seq("askedFace", null, "happy", "sad", "angry");
        game.baloonPrefab = Obj("baloon", prefabs.transform);
        SeqOf(Obj("colors", game.baloonPrefab.transform), "red", "green", "blue");
        SeqOf(Obj("faces", game.baloonPrefab.transform), "happy", "sad", "angry");
        game.baloonPopEffects = new[] { Effect("redPop").gameObject, Effect("greenPop").gameObject, Effect("bluePop").gameObject };

        HashSet<string> asked = new HashSet<string>();
        bool badTapped = false;
        // popped grows only on right pops, so skipped and wrong balloons do not count toward the
        // fifteen.
        for (int popped = 0; popped < 15;)
        {
            if (popped == 4)
            {
                // The fifth right balloon and another tapped at once: the face changes once.
                GameObject[] two = null;
                // Collects shown clones below y 5 whose face matches the asked one, waiting until
                // at least two exist.
                Until(() => (two = Object.FindObjectsOfType<GameObject>().Where(b => b.name == "baloon(Clone)" && Shown(b) && b.transform.position.y < 5f
                    && Showing(b.transform.GetChild(1).gameObject) == Showing(game.askedFace.gameObject)).ToArray()).Length > 1);
                two.ToList().ForEach(Host.Tap);
                Until(() => two.All(b => b == null));
                // A single bigGood clone shows that two right taps in the same frame gave one face
                // change.
                Assert.Equal(1, Clones("bigGood"));
                popped++;
                continue;
            }
            GameObject baloon = null;
            // Waits for the asked face at full scale and for no good effect to remain, then takes
            // any shown balloon still below y 0.
            Until(() => game.askedFace.transform.localScale.x == 1f && Clones("good") + Clones("bigGood") == 0
                && (baloon = ShownClone("baloon", b => b.transform.position.y < 0f)) != null);
            string face = Showing(game.askedFace.gameObject);
            asked.Add(face);
            // The distinct faces seen must equal popped / 5 + 1: popped 0 to 3 gives 1, 5 to 9
            // gives 2, 10 to 14 gives 3.
            Assert.Equal(popped / 5 + 1, asked.Count);
            bool good = Showing(baloon.transform.GetChild(1).gameObject) == face;
            // Only one wrong tap is made; later wrong balloons are passed over for a frame and
            // another is picked.
            if (!good && badTapped)
            {
                Host.Frame();
                continue;
            }
            string color = Showing(baloon.transform.GetChild(0).gameObject);
            Host.Tap(baloon);
            if (good)
            {
                Assert.Equal("Good click!", log.Last());
                Assert.Equal(1, Clones("good"));
                Until(() => baloon == null);
                popped++;
            }
            else
            {
                Assert.Equal("Bad click!", log.Last());
                // The wrong balloon's color picks the pop effect, so a red balloon must leave one
                // "redPop" clone.
                Assert.Equal(1, Clones(color + "Pop"));
                Host.Frame();
                // The wrong balloon is gone one frame after the tap.
                Assert.True(baloon == null);
                badTapped = true;
            }
        }
        Assert.True(badTapped);
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
