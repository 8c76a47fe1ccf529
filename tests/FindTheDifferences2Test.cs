/*
 * Plays a FindTheDifferences2 game over two levels and checks that three differences are found in
 * each before the game destroys itself and logs the good end. Each level shows one child of a
 * two-child set, park or room. Both sides get their own five images under that child, and images
 * whose names contain "color" are red/blue sequences, so a difference can be a missing image or a
 * changed color. TapDifference from GameTest does every tap and its checks.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FindTheDifferences2Test : GameTest
{
    [Fact]
    public void FindsEveryDifferenceInTwoSetsWithAWrongTapShaken()
    {
        FindTheDifferences2 game = new GameObject("game").AddComponent<FindTheDifferences2>();
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        // Three circles sit at x 0, 1 and 2 on y 4, each with a highlight child that must stay
        // hidden until its difference is found.
        game.circles = Enumerable.Range(0, 3).Select(i => Obj("circle" + i, null, i, 4f)).ToArray();
        game.circleHighlights = game.circles.Select(c => Obj("highlight", c.transform)).ToArray();
        // Two frames with the same two looks; the check in the loop requires both to show the same
        // look.
        game.cadre = new[] { Seq("frameLeft", null, "wood", "gold"), Seq("frameRight", null, "wood", "gold") };
        game.set = Seq("set", null, "park", "room");
        string[] names = { "sun", "ball_color", "tree", "cat", "hat_color" };
        // Builds the five images of set s under that set's own child, so each call makes a
        // separate copy for one side.
        GameObject[] Images(int s) => names.Select(n => n.Contains("color")
            ? Seq(n, game.set.children[s].transform, "red", "blue").gameObject : Obj(n, game.set.children[s].transform)).ToArray();
        game.leftSideImages = new[] { Row(Images(0)), Row(Images(1)) };
        game.rightSideImages = new[] { Row(Images(0)), Row(Images(1)) };

        Host.Frame();
        int set = -1;
        for (int level = 0; level < 2; level++)
        {
            // The shown set must change between levels; starting from -1 lets level 0 accept
            // either set.
            Assert.NotEqual(set, (int)game.set.CurrentChildIndex);
            set = (int)game.set.CurrentChildIndex;
            Assert.Single(game.cadre.Select(c => c.CurrentChild.name).Distinct());
            GameObject[] left = game.leftSideImages[set].elements;
            GameObject[] right = game.rightSideImages[set].elements;
            // After 1.1 seconds, no highlight may be shown yet.
            Host.Run(1.1f);
            Assert.All(game.circleHighlights, h => Assert.False(h.activeSelf));
            for (int found = 0; found < 3; found++)
            {
                // Only the first find of level 0 makes a wrong tap, on the left side; found picks
                // the highlight that must turn on.
                TapDifference(left, right, game.circleHighlights[found], level == 0 && found == 0 ? left : null);
            }
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
