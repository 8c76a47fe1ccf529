/*
 * Plays a BusSudoku game over two levels, each a 3×3 grid of buses in six colours where every row
 * has one bus with a hidden sprite. The player fills a gap by tapping the gap and the side bus of
 * the same colour, in either order. Row 0 tests side-first with a wrong grid tap in between, and
 * the other rows test gap-first, which lights and then clears the grid square under the gap.
 * Across both levels the gap columns must cover all three positions.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class BusSudokuTest : GameTest
{
    [Fact]
    public void FillsEachRowsGapInEitherOrderForTwoLevels()
    {
        BusSudoku game = new GameObject("game").AddComponent<BusSudoku>();
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game._clickFXClip = Clip("click");
        game.goodEffect = Effect("good");
        game.endGameEffect = Effect("end");
        string[] kinds = { "red", "blue", "green", "yellow", "white", "black" };
        game.rightBusses = Enumerable.Range(0, 3).Select(i => Seq("right" + i, null, kinds)).ToArray();
        game.sudokuBusses = Enumerable.Range(0, 9).Select(i => Seq("bus" + i, null, kinds)).ToArray();
        game.busSquares = Enumerable.Range(0, 9).Select(i => Seq("square" + i, null, "off", "on")).ToArray();

        Host.Frame();
        var gaps = new System.Collections.Generic.HashSet<int>();
        for (int level = 0; level < 2; level++)
        {
            // Waits for the last side bus to reach this exact x before the rows are played.
            Until(() => game.rightBusses[2].transform.position.x == 7.075979f);
            for (int row = 0; row < 3; row++)
            {
                // Row r takes grid slots 3r, 3r+1 and 3r+2; for example, row 2 uses 6, 7 and 8.
                ObjectSequence[] buses = game.sudokuBusses.Skip(row * 3).Take(3).ToArray();
                // The gap is the one bus in the row whose current sprite renderer is disabled.
                ObjectSequence gap = buses.Single(b => !b.CurrentChild.GetComponent<SpriteRenderer>().enabled);
                ObjectSequence right = game.rightBusses.Single(r => r.CurrentChild.name == gap.CurrentChild.name);
                SpriteRenderer hole = gap.CurrentChild.GetComponent<SpriteRenderer>();
                // Records the gap's column (0–2) for the coverage check after both levels.
                gaps.Add(System.Array.IndexOf(buses, gap));
                if (row == 0)
                {
                    Host.Tap(right.gameObject);
                    // A selected side bus is drawn at half alpha and goes back to 1 once it fills
                    // the gap.
                    Assert.Equal(0.5f, right.CurrentChild.GetComponent<SpriteRenderer>().color.a);
                    Host.Tap(buses.First(b => b != gap).gameObject);
                    Assert.Equal("Bad click!", log.Last());
                    Host.Tap(gap.gameObject);
                    Assert.Equal(1f, right.CurrentChild.GetComponent<SpriteRenderer>().color.a);
                }
                else
                {
                    Host.Tap(gap.gameObject);
                    int square = System.Array.IndexOf(game.sudokuBusses, gap);
                    // Tapping the gap first turns on the square at the same grid index, and
                    // completing the pair turns it off again.
                    Assert.Equal("on", game.busSquares[square].CurrentChild.name);
                    Host.Tap(right.gameObject);
                    Assert.Equal("off", game.busSquares[square].CurrentChild.name);
                }
                Assert.True(hole.enabled);
                Assert.Equal(1, Clones("good"));
                // Waits 1.1 seconds so the good effect from this row no longer counts toward the
                // next row's check.
                Host.Run(1.1f);
            }
        }
        Assert.Equal(3, gaps.Count);
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
