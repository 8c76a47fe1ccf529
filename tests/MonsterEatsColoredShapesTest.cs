/*
 * Feeds a monster that must take on a new color every eight eaten forms until 24 good taps are
 * made. In each block of eight, the first five forms wanted are colored and the last three grey.
 * The test waits for a form with the wanted look that has passed x 8. It taps the form if its
 * color matches the monster and checks that the monster's fill grows by one eighth. A mismatched
 * form is tapped once to see a bad log and the form gone next frame. Later mismatches are skipped
 * a frame at a time.
 */
using System.Collections.Generic;
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class MonsterEatsColoredShapesTest : GameTest
{
    [Fact]
    public void FeedsEachMonsterFiveColoredAndThreeGreyShapesWithAWrongOneBursting()
    {
        MonsterEatsColoredShapes game = new GameObject("game").AddComponent<MonsterEatsColoredShapes>();
        game._clips = Clips("voice", 1);
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game._eatingFXClip = Clip("eating");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        string[] colors = { "red", "green", "blue" };
        game.monster = Seq("monster", null, colors);
        game.monster.transform.position = new Vector3(0f, -2f);
        game.monsterFills = colors.Select(c => Obj(c + "Fill", game.monster.transform).transform).ToArray();
        game.monsterFills.ToList().ForEach(f => f.localScale = new Vector3(1f, 0f, 1f));
        game.monsterAnimators = game.monster.children.Select(m => m.AddComponent<Animator>()).ToArray();
        game.formSpawnPoint = Obj("spawn", null, 11f, 2f).transform;
        game.formPrefab = Seq("form", prefabs.transform, colors);
        game.formPrefab.children.ToList().ForEach(c => SeqOf(c, "colored", "grey"));

        HashSet<string> fed = new HashSet<string>();
        bool badTapped = false;
        for (int eaten = 0; eaten < 24;)
        {
            ObjectSequence form = null;
            // Counts 0 to 4 within a block want colored and 5 to 7 want grey. For example, eaten
            // 13 gives 13 % 8 = 5, which is grey.
            string look = eaten % 8 < 5 ? "colored" : "grey";
            Until(() => game.monster.transform.position.y == -2f && (form = ShownClone("form", f => f.transform.position.x < 8f
                && f.GetComponentsInChildren<Transform>().Any(t => t.name == look))?.GetComponent<ObjectSequence>()) != null);
            string monster = Showing(game.monster.gameObject);
            fed.Add(monster);
            // Colors seen must grow by one per eight eaten. At eaten 8 the set holds two colors.
            Assert.Equal(eaten / 8 + 1, fed.Count);
            bool good = Showing(form.gameObject) == monster;
            if (!good && badTapped)
            {
                Host.Frame();
                continue;
            }
            // The fills line up with the colors array, so the monster's shown color name picks its
            // fill.
            Transform fill = game.monsterFills[System.Array.IndexOf(colors, monster)];
            Host.Tap(form.gameObject);
            Assert.Equal(good ? "Good click!" : "Bad click!", log.Last());
            Assert.Equal(1, Clones(good ? "good" : "bad"));
            if (good)
            {
                Until(() => form == null);
                // The fill grows an eighth per form and wraps for each monster. The 11th form
                // gives 11 % 8 / 8 = 0.375, and the 8th gives 0, which matches a full scale of 1 %
                // 1.
                Assert.Equal(++eaten % 8 / 8f, fill.localScale.y % 1f, 3);
                // Waits for the good effect clone to go so the next check counts from zero.
                Until(() => Clones("good") == 0);
            }
            else
            {
                Host.Frame();
                // A destroyed form compares equal to null one frame after the wrong tap.
                Assert.True(form == null);
                badTapped = true;
            }
        }
        Assert.True(badTapped);
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
