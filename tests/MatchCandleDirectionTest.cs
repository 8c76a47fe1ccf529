/*
 * Builds three squares and three number sequences, where the digit each number shows selects the
 * candle wanted in that slot. For two levels the test sorts the candles by swapping. It finds the
 * leftmost slot whose candle is wrong, taps that square and then the square holding the wanted
 * candle, and expects the partner to slide into the slot with its border hidden. Active fireworks
 * end a level. The first level must want ascending order and the second descending.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class MatchCandleDirectionTest : GameTest
{
    [Fact]
    public void SwapsCandlesIntoTheShownOrderAscendingThenDescending()
    {
        MatchCandleDirection game = new GameObject("game").AddComponent<MatchCandleDirection>();
        Set(game, "goodSFX", Clip("good"));
        game._endGameFXClip = Clip("end");
        game.endGameEffect = Effect("end");
        GameObject fireworks = Hidden("fireworks");
        Set(game, "fireworks", fireworks);
        Set(game, "candlePrefab", Seq("candle", prefabs.transform, "small", "middle", "tall"));
        ObjectSequence[] numbers = Enumerable.Range(0, 3).Select(i => Seq("number" + i, null, "1", "2", "3")).ToArray();
        Set(game, "numbers", numbers);
        GameObject[] squares = Enumerable.Range(0, 3).Select(i => Seq("square" + i, null, "plain").gameObject).ToArray();
        for (int i = 0; i < 3; i++)
        {
            squares[i].transform.position = new Vector3(i * 3f, 0f);
            // The hidden border child is what the test reads to tell whether a square is selected.
            Hidden("border", squares[i].transform);
        }
        Set(game, "squares", squares);

        Host.Frame();
        for (int level = 0; level < 2; level++)
        {
            // The digits 1, 2 and 3 index small, middle and tall. For example, shown digits 3, 2,
            // 1 give tall, middle, small.
            string[] wanted = numbers.Select(n => new[] { "small", "middle", "tall" }[int.Parse(n.CurrentChild.name) - 1]).ToArray();
            Assert.Equal(level == 0 ? "small" : "tall", wanted[0]);
            while (!fireworks.activeSelf)
            {
                GameObject[] slots = squares.OrderBy(s => s.transform.position.x).ToArray();
                // Index 1 is used because GetComponentsInChildren returns the square's own
                // sequence first, so the second result is the candle inside it.
                string Candle(GameObject s) => s.GetComponentsInChildren<ObjectSequence>()[1].CurrentChild.name;
                int slot = Enumerable.Range(0, 3).First(i => Candle(slots[i]) != wanted[i]);
                GameObject other = slots.First(s => Candle(s) == wanted[slot]);
                Host.Tap(slots[slot]);
                if (level == 0)
                {
                    // On the first level the square is tapped twice and must still show its
                    // border, so a repeated tap keeps the selection.
                    Host.Tap(slots[slot]);
                    Assert.True(slots[slot].transform.Find("border").gameObject.activeSelf);
                }
                Host.Tap(other);
                Host.Run(0.8f);
                // Squares are spaced 3 apart, so slot 2 is at x 6.
                Assert.Equal(slot * 3f, other.transform.position.x);
                Assert.False(other.transform.Find("border").gameObject.activeSelf);
            }
            Assert.Equal(wanted, squares.OrderBy(s => s.transform.position.x).Select(s => s.GetComponentsInChildren<ObjectSequence>()[1].CurrentChild.name));
            if (level == 0)
            {
                FadeInOut();
            }
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
