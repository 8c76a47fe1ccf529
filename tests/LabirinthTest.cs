/*
 * Runs Labirinth through two 3 x 3 mazes of CellController cells, tapping arrows and checking the
 * circle's path. The circle keeps moving through the corridors until a choice appears, then stops,
 * and it stops at the end cell. Arrows are shown only for the ways open from the circle's cell.
 * Reaching the end gives a good effect, then shows the second maze, and the game ends after it.
 */
using System.Collections.Generic;
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class LabirinthTest : GameTest
{
    // A 3 x 3 maze: each cell's open ways (u, r, d, l) and e for the end; "-" for a wall.
    private static GridRep Maze(params string[] rows)
    {
        GridRep grid = Obj("maze").AddComponent<GridRep>();
        for (int x = 0; x < 3; x++)
        {
            Transform row = Obj("row", grid.transform).transform;
            string[] cells = rows[x].Split(' ');
            for (int y = 0; y < 3; y++)
            {
                // Column y becomes x and row x becomes -y, so cell20 sits at (0, -2).
                CellController cell = Obj("cell" + x + y, row, y, -x).AddComponent<CellController>();
                cell.canGoUp = cells[y].Contains('u');
                cell.canGoRight = cells[y].Contains('r');
                cell.canGoDown = cells[y].Contains('d');
                cell.canGoLeft = cells[y].Contains('l');
                cell.isEnd = cells[y].Contains('e');
            }
        }
        return grid;
    }

    [Fact]
    public void RunsTheCircleAlongCorridorsToTheEndOfTwoMazes()
    {
        Labirinth game = new GameObject("game").AddComponent<Labirinth>();
        game._goodFXClip = Clip("good");
        game._moveFXClip = Clip("move");
        game.goodEffect = Effect("good");
        game.grids = new[] { Maze("rd rdl le", "ud u -", "ur l -"), Maze("- - de", "- - ud", "r rl lu") };
        game.playerCircle = Obj("circle").transform;
        game.arrows = new[] { Obj("up"), Obj("right"), Obj("down"), Obj("left") };
        string[] Arrows() => game.arrows.Where(Shown).Select(a => a.name).ToArray();

        Host.Frame();
        Assert.False(Shown(game.grids[1].gameObject));
        // The circle starts in cell20, bottom left, whose code "ur" shows only the up and right
        // arrows.
        Assert.Equal("cell20", game.playerCircle.parent.name);
        Assert.Equal(new[] { "up", "right" }, Arrows());
        // The up arrow sits one unit above the circle, at (0, -1).
        Assert.Equal(new Vector3(0f, -1f), game.arrows[0].transform.position);
        List<string> path = new List<string>();
        Host.Tap(game.arrows[0]);
        // Records each cell passed while no arrow shows: up through cell10 to cell00, whose "rd"
        // turns it right, stopping in cell01, where right, down and left are open.
        Until(() =>
        {
            path.Add(game.playerCircle.parent.name);
            return Arrows().Any();
        });
        Assert.Equal(new[] { "cell10", "cell00", "cell01" }, path.Distinct());
        Assert.Equal(new Vector3(1f, 0f), game.playerCircle.position);
        Assert.Equal(new[] { "right", "down", "left" }, Arrows());
        // Right from cell01 enters cell02, marked as the end.
        Host.Tap(game.arrows[1]);
        Until(() => Clones("good") == 1);
        Assert.Equal("cell02", game.playerCircle.parent.name);

        Until(() => Arrows().Any());
        // The second maze replaces the first, and the circle shows again at the start.
        Assert.False(Shown(game.grids[0].gameObject));
        Assert.True(Shown(game.playerCircle.gameObject));
        Assert.Equal(new Vector3(0f, -2f), game.playerCircle.position);
        Assert.Equal(new[] { "right" }, Arrows());
        // From cell20 "r", one tap runs through cell21, cell22, cell12 and into cell02 "de", at
        // (2, 0).
        Host.Tap(game.arrows[1]);
        Until(() => Clones("good") == 1);
        Assert.Equal(new Vector3(2f, 0f), game.playerCircle.position);
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
