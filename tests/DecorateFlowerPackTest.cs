/*
 * Plays DecorateFlowerPack in two phases: first three heard flowers are picked from four uppercase
 * buttons, then a paper and a decor are chosen. Flowers and question marks start at zero scale
 * under the leaves. After each correct tap, the matching flower must reach full scale, and each
 * round one fewer question mark is at scale one. The buttons come from the three answer sequence
 * children: the first holds the flower names and the others hold a, b and c.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class DecorateFlowerPackTest : GameTest
{
    [Fact]
    public void FillsThePackWithTheHeardFlowersThenPicksPaperAndDecor()
    {
        string[] names = { "rose", "tulip", "daisy", "lily" };
        DecorateFlowerPack game = new GameObject("game").AddComponent<DecorateFlowerPack>();
        game._clips = names.Select(n => Clip(n)).ToArray();
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        game.leaves = Obj("leaves", null, -3f).transform;
        game.flowers = Enumerable.Range(0, 3).Select(i => Seq("flower", game.leaves, names)).ToArray();
        game.questionMarks = game.flowers.Select(f => Obj("?", game.leaves)).ToArray();
        // Flowers and question marks start at zero scale, so the later checks for scale one show
        // only what the game has grown.
        game.flowers.Select(f => f.transform).Concat(game.questionMarks.Select(q => q.transform)).ToList().ForEach(t => t.localScale = Vector3.zero);
        game.papers = new[] { Seq("paper", null, 3) };
        game.decor = Seq("decor", null, 3);
        // Paper and decor start inactive; each must be shown after its button is tapped.
        game.papers.Append(game.decor).ToList().ForEach(s => s.gameObject.SetActive(false));
        game.levelsParent = Obj("levels", null, 3f).transform;
        game.answerSequence = Seq("answers", game.levelsParent, "flowers", "papers", "decors");
        game.answerButtons = game.answerSequence.children.Select((a, i) => new MultiDimensionalGameObjectArray
        {
            elements = (i == 0 ? names.Select(n => n.ToUpper()) : new[] { "a", "b", "c" }).Select(n => Obj(n, a.transform)).ToArray()
        }).ToArray();
        game.relistenButton = Obj("relisten");

        for (int f = 0; f < 3; f++)
        {
            Until(() => Heard(game._clips) >= 0);
            int heard = Heard(game._clips);
            // Round 0 expects 3 question marks at scale one, round 1 expects 2 and round 2 expects
            // 1.
            Assert.Equal(3 - f, game.questionMarks.Count(q => q.transform.localScale == Vector3.one));
            GameObject[] buttons = game.answerButtons[0].elements.Where(Shown).ToArray();
            Assert.Equal(4, buttons.Length);
            if (f == 0)
            {
                // In the first round only, a wrong flower button is tapped. It must log Bad click!
                // and hide, and once the clip has stopped, relisten must replay the same clip
                // index.
                GameObject wrong = buttons.First(b => b.name != names[heard].ToUpper());
                Host.Tap(wrong);
                Assert.Equal("Bad click!", log.Last());
                Assert.False(Shown(wrong));
                Until(() => Heard(game._clips) < 0);
                Host.Tap(game.relistenButton);
                Assert.Equal(heard, Heard(game._clips));
            }
            Host.Tap(buttons.Single(b => b.name == names[heard].ToUpper()));
            Assert.Equal("Good click!", log.Last());
            Transform flower = game.flowers.Single(s => s.CurrentChild.name == names[heard]).transform;
            Until(() => flower.localScale == Vector3.one);
        }
        // The choice phase starts once the end effect has one clone and the relisten button is
        // hidden.
        Until(() => Clones("end") == 1 && !Shown(game.relistenButton));
        for (int level = 1; level < 3; level++)
        {
            GameObject[] buttons = game.answerButtons[level].elements;
            // Each choice level waits for its first button to be shown and the levels parent to be
            // at x 3. buttons[level] picks index 1 for the paper and index 2 for the decor, and
            // the shown sequence must sit on that index.
            Until(() => Shown(buttons[0]) && game.levelsParent.position.x == 3f);
            Host.Tap(buttons[level]);
            Assert.Equal("Good click!", log.Last());
            ObjectSequence chosen = level == 1 ? game.papers[0] : game.decor;
            Assert.True(Shown(chosen.gameObject));
            Assert.Equal(level, (int)chosen.CurrentChildIndex);
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
