/*
 * Three groups circle the number at distance 3 and hold one, two and three shown object sequences.
 * For each ask, the test waits for the groups to reach full scale and start moving. It checks that
 * each group shows a single kind of object and that the three colors differ, then taps the group
 * holding one object through TapGroup. The asks repeat until the fill's y scale reaches 0.82.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class RotatingAroundNumberTest : GameTest
{
    [Fact]
    public void TapsTheCirclingGroupOfOneUntilTheNumberFills()
    {
        RotatingAroundNumber game = new GameObject("game").AddComponent<RotatingAroundNumber>();
        game._goodFXClip = Clip("good");
        game._popFXClip = Clip("pop");
        game._endGameFXClip = Clip("end");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        game.numberTransform = Obj("1").transform;
        game.fill = Obj("fill").transform;
        game.fill.localScale = new Vector3(1f, 0f, 1f);
        game.elements = new[] { Obj("group", null, 0f, 3f), Obj("group", null, 3f, 0f), Obj("group", null, 0f, -3f) };
        game.elementRotationControllers = game.elements.Select(e => e.AddComponent<RotationCopntroller>()).ToArray();
        game.elementRotationControllers.ToList().ForEach(r => r.rotationPoint = game.numberTransform);
        // Each group gets one color sequence and four object sequences. The game decides how many
        // objects are shown, and the test counts them.
        game.elementColors = game.elements.Select(e => Seq("color", e.transform, "red", "green", "blue")).ToArray();
        game.elementObjects = game.elements.Select(e => new MultiDimensionalSpriteArray
        {
            elements = Enumerable.Range(0, 4).Select(j => Seq("object", e.transform, "star", "moon", "sun")).ToArray()
        }).ToArray();

        Host.Frame();
        for (int ask = 0; game.fill.localScale.y < 0.82f; ask++)
        {
            Until(() => game.elements.All(e => e.transform.localScale == Vector3.one));
            Vector3 start = game.elements[0].transform.position;
            // Waits, with 1 as the time argument, until the first group has moved away from where
            // it stood.
            Until(() => game.elements[0].transform.position != start, 1f);
            Assert.Equal(3f, Vector3.Distance(game.elements[0].transform.position, Vector3.zero), 3);
            // GetComponentsInChildren skips inactive objects by default, so only shown sequences
            // count, and minus 1 drops the color sequence.
            int[] counts = game.elements.Select(e => e.GetComponentsInChildren<ObjectSequence>().Length - 1).ToArray();
            Assert.Equal(new[] { 1, 2, 3 }, counts.OrderBy(c => c));
            Assert.All(game.elementObjects, o => Assert.Single(o.elements.Where(s => Shown(s.gameObject)).Select(s => s.CurrentChild.name).Distinct()));
            Assert.Equal(3, game.elementColors.Select(c => c.CurrentChild.name).Distinct().Count());
            // The group with exactly one object is the right answer for the number 1.
            GameObject right = game.elements[System.Array.IndexOf(counts, 1)];
            TapGroup(game.elements, right, game.fill, ask == 0);
            // Filling must only change y, leaving z at 1.
            Assert.Equal(1f, game.fill.localScale.z);
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
