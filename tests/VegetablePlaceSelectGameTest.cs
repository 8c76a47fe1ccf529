/*
 * Plays two levels of VegetablePlaceSelectGame, two asks each, tapping the vegetable that the
 * heard clip names in the place it names, inside or beside the basket. The first ask also taps the
 * same kind in the wrong place, which must log a bad result and destroy it, and then replays the
 * clip through the relisten button. Between asks the fade screen must go opaque and clear again
 * before the next vegetables are inspected.
 */
using System.Linq;
using EduUtils.Visual;
using EduUtils.Visual.FadeScreen;
using UnityEngine;
using Xunit;

public class VegetablePlaceSelectGameTest : GameTest
{
    [Fact]
    public void TapsTheHeardVegetableInOrBesideTheBasketOnTwoLevels()
    {
        string[] kinds = { "carrot", "tomato", "potato", "onion" };
        VegetablePlaceSelectGame game = new GameObject("game").AddComponent<VegetablePlaceSelectGame>();
        // Each level gets eight clips in kind order, beside then in, so a clip index divided by
        // two gives the kind and an odd index means inside.
        AudioClip[][] clips = Enumerable.Range(0, 2).Select(l => kinds.SelectMany(k => new[] { Clip(k + " beside"), Clip(k + " in") }).ToArray()).ToArray();
        Set(game, "_vegetablesClips", clips.Select(c => new MultiDimensionalAudioClipArray { elements = c }).ToArray());
        Set(game, "_goodFXClip", Clip("good"));
        Set(game, "_badFXClip", Clip("bad"));
        Set(game, "_goodEffect", Effect("good"));
        Set(game, "_badEffect", Effect("bad"));
        Set(game, "_fullEffect", Effect("full"));
        VegetableLevel[] levels = { Obj("level0", prefabs.transform).AddComponent<VegetableLevel>(), Obj("level1", prefabs.transform).AddComponent<VegetableLevel>() };
        levels[0].InsideBoxTransforms = new[] { Obj("in", levels[0].transform).transform };
        levels[1].InsideBoxTransforms = new[] { Obj("in", levels[1].transform, 0f, 1f).transform, Obj("in", levels[1].transform, 0f, -1f).transform };
        levels.ToList().ForEach(l => l.OutsideBoxTransforms = new[] { Obj("out", l.transform, -3f).transform, Obj("out", l.transform, 3f).transform });
        Set(game, "_vegetableLevels", levels);
        ObjectSequence vegetable = Seq("vegetable", prefabs.transform, kinds);
        vegetable.gameObject.AddComponent<VegetableType>();
        Set(game, "_vegetablePrefab", vegetable);
        GameObject relisten = Obj("relisten");
        Set(game, "_relistenButton", relisten);
        // Two asks per level give four asks in all, and the ask number divided by two gives the
        // level.
        Set(game, "_maxAsks", 2);

        Host.Frame();
        SpriteRenderer screen = Object.FindObjectsOfType<FadeScreen>().Single().GetComponent<SpriteRenderer>();
        for (int ask = 0; ask < 4; ask++)
        {
            int level = ask / 2;
            Until(() => Heard(clips[level]) >= 0);
            int heard = Heard(clips[level]);
            Until(() => screen.color.a == 0f);
            ObjectSequence[] shown = Object.FindObjectsOfType<VegetableType>().Where(v => Shown(v.gameObject)).Select(v => v.GetComponent<ObjectSequence>()).ToArray();
            // Level 0 has one inside and two outside spots and level 1 has two inside and two
            // outside, so three and then four vegetables are shown.
            Assert.Equal(level + 3, shown.Length);
            ObjectSequence[] asked = shown.Where(v => v.CurrentChild.name == kinds[heard / 2]).ToArray();
            // Inside spots sit at x 0 and outside spots at x -3 and 3; for heard index 3 the kind
            // is tomato and the place is inside, so the tomato at x 0 is the right one.
            ObjectSequence right = asked.Single(v => (v.transform.position.x == 0f) == (heard % 2 == 1));
            if (ask == 0)
            {
                // The first ask expects exactly one other vegetable of the heard kind, placed
                // where the clip did not say.
                ObjectSequence wrong = asked.Single(v => v != right);
                Host.Tap(wrong.CurrentChild);
                Assert.Equal("Bad!", log.Last());
                Assert.True(wrong == null);
                Until(() => Heard(clips[0]) < 0);
                Host.Tap(relisten);
                Assert.Equal(heard, Heard(clips[0]));
            }
            Host.Tap(right.CurrentChild);
            Assert.Equal("Good!", log.Last());
            Assert.Equal(1, Clones("good"));
            if (ask < 3)
            {
                Until(() => screen.color.a == 1f);
            }
        }
        Until(() => game == null);
        Assert.Equal("End game good!", log.Last());
    }
}
