/*
 * Runs three levels of the fruit game. In each level, the shown halves are matched by tapping the
 * whole fruits of the same kinds and then pressing OK. Level n shows n plus 2 distinct kinds.
 * Selection is read from sprite alpha, 0.5 when selected and 1 when not. On the first level one
 * right fruit is toggled on and off, a wrong fruit is added, and OK must reject the choice and
 * clear every selection before the correct set is sent.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class MatchFruitsTest : GameTest
{
    [Fact]
    public void MatchesTwoThreeAndFourHalvesWithAWrongChoiceReset()
    {
        MatchFruits game = new GameObject("game").AddComponent<MatchFruits>();
        game._goodFXClip = Clip("good");
        game._endGameFXClip = Clip("end");
        game._badFXClip = Clip("bad");
        game._clickFXClip = Clip("click");
        game.goodEffect = Effect("good");
        game.endGameEffect = Effect("end");
        game.cadru = Obj("cadru").transform;
        game.farfurie = Obj("farfurie").transform;
        game.okButton = Obj("ok");
        string[] kinds = { "apple", "pear", "plum", "kiwi", "lemon", "orange" };
        game.fruits = Enumerable.Range(0, 6).Select(i => Seq("fruit" + i, null, kinds)).ToArray();
        game.halfFruits = Enumerable.Range(0, 4).Select(i => Seq("half" + i, null, kinds.Select(k => k + "Half").ToArray())).ToArray();

        Host.Frame();
        for (int level = 0; level < 3; level++)
        {
            // A level's slide-in is over when both the frame and the plate reach y 0.
            Until(() => game.cadru.position.y == 0f && game.farfurie.position.y == 0f);
            // Half names end in Half, so removing it gives the fruit kind to look for.
            string[] halves = game.halfFruits.Where(h => Shown(h.gameObject)).Select(h => h.CurrentChild.name.Replace("Half", "")).ToArray();
            Assert.Equal(level + 2, halves.Distinct().Count());
            // The right fruits are the whole fruits whose shown kind appears among the halves.
            // Their count must equal the number of shown halves, so every half has exactly one
            // partner.
            SpriteRenderer[] right = game.fruits.Select(f => f.CurrentChild).Where(c => halves.Contains(c.name)).Select(c => c.GetComponent<SpriteRenderer>()).ToArray();
            Assert.Equal(halves.Length, right.Length);
            if (level == 0)
            {
                ObjectSequence wrong = game.fruits.First(f => !halves.Contains(f.CurrentChild.name));
                Host.Tap(right[0].transform.parent.gameObject);
                // The second tap deselects the fruit, so its alpha is back at 1.
                Host.Tap(right[0].transform.parent.gameObject);
                Assert.Equal(1f, right[0].color.a);
                Host.Tap(right[1].transform.parent.gameObject);
                Host.Tap(wrong.gameObject);
                Assert.Equal(0.5f, wrong.CurrentChild.GetComponent<SpriteRenderer>().color.a);
                // With a wrong fruit chosen, OK logs Bad click and resets both the wrong fruit and
                // the still-selected right fruit to full alpha.
                Host.Tap(game.okButton);
                Assert.Equal("Bad click!", log.Last());
                Assert.Equal(1f, wrong.CurrentChild.GetComponent<SpriteRenderer>().color.a);
                Assert.Equal(1f, right[1].color.a);
            }
            foreach (SpriteRenderer fruit in right)
            {
                Host.Tap(fruit.transform.parent.gameObject);
                Assert.Equal(0.5f, fruit.color.a);
            }
            Host.Tap(game.okButton);
            Assert.Equal("Good click!", log.Last());
            Assert.Equal(1, Clones("good"));
            if (level < 2)
            {
                // Between levels the frame slides down to y -7 before the next level comes in.
                Until(() => game.cadru.position.y == -7f);
            }
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
