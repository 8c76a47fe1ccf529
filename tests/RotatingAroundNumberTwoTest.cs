/*
 * Repeats the circling-groups flow for the number 2 with four groups that must show zero, one, two
 * and three apples. The test waits for every group to settle at scale 0.7 and start moving, then
 * taps the group with two apples through TapGroup. The first ask is flagged. The asks repeat until
 * the fill's y scale reaches 0.75.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class RotatingAroundNumberTwoTest : GameTest
{
    [Fact]
    public void TapsTheCirclingGroupOfTheNumberInTheMiddleUntilItFills()
    {
        RotatingAroundNumberTwo game = new GameObject("game").AddComponent<RotatingAroundNumberTwo>();
        game.numberInCenter = 2;
        game._goodFXClip = Clip("good");
        game._popFXClip = Clip("pop");
        game._endGameFXClip = Clip("end");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        game.numberTransform = Obj("2").transform;
        game.fill = Obj("fill").transform;
        game.fill.localScale = new Vector3(1f, 0f, 1f);
        game.elements = new[] { Obj("group", null, 0f, 3f), Obj("group", null, 3f, 0f), Obj("group", null, 0f, -3f), Obj("group", null, -3f, 0f) };
        game.elementRotationControllers = game.elements.Select(e => e.AddComponent<RotationCopntroller>()).ToArray();
        game.elementRotationControllers.ToList().ForEach(r => r.rotationPoint = game.numberTransform);
        game.elementObjects = game.elements.Select(e => new MultiDimensionalGameObjectArray
        {
            elements = Enumerable.Range(0, 3).Select(j => Obj("apple", e.transform)).ToArray()
        }).ToArray();

        Host.Frame();
        // ask only tells TapGroup which pass is the first.
        for (int ask = 0; game.fill.localScale.y < 0.75f; ask++)
        {
            Until(() => game.elements.All(e => e.transform.localScale == Vector3.one * 0.7f));
            Vector3 start = game.elements[0].transform.position;
            Until(() => game.elements[0].transform.position != start, 1f);
            Assert.Equal(3f, Vector3.Distance(game.elements[0].transform.position, Vector3.zero), 3);
            // Inactive apples are not returned by default, so the counts reflect only the apples
            // shown in each group.
            int[] counts = game.elements.Select(e => e.GetComponentsInChildren<SpriteRenderer>().Length - 1).ToArray();
            Assert.Equal(new[] { 0, 1, 2, 3 }, counts.OrderBy(c => c));
            // The group with two apples matches numberInCenter, set to 2 above.
            GameObject right = game.elements[System.Array.IndexOf(counts, 2)];
            TapGroup(game.elements, right, game.fill, ask == 0);
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
