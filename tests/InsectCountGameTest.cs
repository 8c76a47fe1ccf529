/*
 * Sets up InsectCountGame with three rows of three squares, each row showing one insect kind, and
 * spawns insects at air and ground points. Ticking as many squares in each row as there are
 * spawned insects of that row's kind must end the game. Private fields are filled by reflection
 * through Set. A row with fewer than three insects first tests that a spare square toggles on and
 * off and hides its border.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class InsectCountGameTest : GameTest
{
    [Fact]
    public void ChecksAsManySquaresAsInsectsOfEachKind()
    {
        InsectCountGame game = new GameObject("game").AddComponent<InsectCountGame>();
        game.clickSFX = Clip("click");
        game._endGameFXClip = Clip("end");
        game.endGameEffect = Effect("end");
        Sprite off = Host.MakeSprite("off");
        Sprite on = Host.MakeSprite("on");
        ObjectSequence[] rows = new ObjectSequence[3];
        SpriteRenderer[][] squares = new SpriteRenderer[3][];
        InsectGroupHandler[] handlers = new InsectGroupHandler[3];
        for (int i = 0; i < 3; i++)
        {
            handlers[i] = new GameObject("row" + i).AddComponent<InsectGroupHandler>();
            // Each row has three squares, and each square gets a border child.
            squares[i] = Enumerable.Range(0, 3).Select(j => Obj("square", handlers[i].transform).GetComponent<SpriteRenderer>()).ToArray();
            squares[i].ToList().ForEach(s => Obj("border", s.transform));
            Set(handlers[i], "squares", squares[i]);
            Set(handlers[i], "insectSequence", rows[i] = Insects(handlers[i].transform));
            Set(handlers[i], "squareDefaultSprite", off);
            Set(handlers[i], "squareSelectSprite", on);
        }
        Set(game, "groupHandlers", handlers);
        Set(game, "airPoints", Enumerable.Range(0, 5).Select(i => Obj("air", null, i, 4f).transform).ToArray());
        Set(game, "groundPoints", Enumerable.Range(0, 5).Select(i => Obj("ground", null, i, -4f).transform).ToArray());
        // The prefab uses the same two-level insect sequence, placed under the inactive prefab
        // holder.
        Set(game, "insectPrefab", Insects(prefabs.transform));
        // Reads the name the inner sequence of the shown outer child displays, such as "air0" or
        // "ground3".
        string Kind(ObjectSequence s) => s.CurrentChild.GetComponent<ObjectSequence>().CurrentChild.name;

        Host.Frame();
        // Spawned insects are the clones named "insects(Clone)".
        string[] shown = Object.FindObjectsOfType<ObjectSequence>().Where(s => s.name == "insects(Clone)").Select(Kind).ToArray();
        int[] counts = rows.Select(r => shown.Count(n => n == Kind(r))).ToArray();
        // Every spawned insect must match one of the three row kinds.
        Assert.Equal(shown.Length, counts.Sum());
        // The three rows must show three different kinds.
        Assert.Equal(3, rows.Select(Kind).Distinct().Count());
        // The counts must not all be equal.
        Assert.NotEqual(1, counts.Distinct().Count());
        // Takes the first row with fewer than three insects; its third square is never needed, so
        // it can be toggled freely.
        int extra = System.Array.FindIndex(counts, c => c < 3);
        Seen border = squares[extra][2].transform.GetChild(0).gameObject.AddComponent<Seen>();
        Host.Tap(squares[extra][2].gameObject);
        Assert.Equal(on, squares[extra][2].sprite);
        // The border was on screen during the tap and is hidden afterward.
        Assert.True(border.seen && !border.gameObject.activeSelf);
        Host.Tap(squares[extra][2].gameObject);
        // A second tap puts the square back to its default sprite.
        Assert.Equal(off, squares[extra][2].sprite);
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < counts[i]; j++)
            {
                Host.Tap(squares[i][j].gameObject);
                Assert.Equal(on, squares[i][j].sprite);
            }
        }
        // The end is logged as soon as the last needed square is ticked, before the game object is
        // gone.
        Assert.Equal("END GAME GOOD!", log.Last());
        Until(() => game == null);
    }

    // Air and ground insects: each place shows one of its kinds.
    private static ObjectSequence Insects(Transform parent)
    {
        // The outer sequence holds "air" and "ground". Each of these gets an InsectType from its
        // index and its own inner sequence.
        ObjectSequence seq = Seq("insects", parent, "air", "ground");
        for (int k = 0; k < 2; k++)
        {
            seq.children[k].AddComponent<InsectType>().type = (InsectMapType)k;
            ObjectSequence kind = seq.children[k].AddComponent<ObjectSequence>();
            // Worked: k 0 gives five children air0 to air4, and k 1 gives seven, ground0 to
            // ground6.
            kind.children = Enumerable.Range(0, 5 + k * 2).Select(n => Obj(seq.children[k].name + n, kind.transform)).ToArray();
            kind.setCurrentChildIndex(0);
        }
        return seq;
    }
}
