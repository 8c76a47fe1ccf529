/*
 * Plays a one-picture FindTheDifferences game with five images per side, two of them red/blue
 * sequences, and finds its three differences. The first find comes after a wrong tap on the right
 * side. Taps start only once the set has moved to y 0. The test ends when the game object is
 * destroyed and the good end is logged.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FindTheDifferencesTest : GameTest
{
    [Fact]
    public void FindsEveryDifferenceOnEitherSideWithAWrongTapShaken()
    {
        FindTheDifferences game = new GameObject("game").AddComponent<FindTheDifferences>();
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        game.circles = Enumerable.Range(0, 3).Select(i => Obj("circle" + i, null, i, 4f)).ToArray();
        game.circleHighlights = game.circles.Select(c => Obj("highlight", c.transform)).ToArray();
        game.set = Seq("set", null, "picture");
        string[] names = { "sun", "ball_color", "tree", "cat", "hat_color" };
        // Both sides hang their images under the single picture child, each from its own Image
        // calls.
        Transform picture = game.set.children[0].transform;
        GameObject Image(string name) => name.Contains("color") ? Seq(name, picture, "red", "blue").gameObject : Obj(name, picture);
        game.leftSideImages = new[] { Row(names.Select(Image).ToArray()) };
        game.rightSideImages = new[] { Row(names.Select(Image).ToArray()) };
        GameObject[] left = game.leftSideImages[0].elements;
        GameObject[] right = game.rightSideImages[0].elements;

        Host.Frame();
        // Waits until the set's y is exactly 0, then one more frame, before any tap is made.
        Until(() => game.set.transform.position.y == 0f);
        Host.Frame();
        for (int found = 0; found < 3; found++)
        {
            // Only the first find gets a wrong tap, and here it goes on the right side.
            TapDifference(left, right, game.circleHighlights[found], found == 0 ? right : null);
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
