/*
 * Runs CountAnimals for five levels with three animals. Each animal is an outer sequence of kinds,
 * and each kind's children are a plain look and a Happy look. Each level waits for the number to
 * reach y 0, reads the asked count from its current child name, and taps that many animals. Every
 * tapped animal must switch to its Happy look, and the shown kind must change from one level to
 * the next.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class CountAnimalsTest : GameTest
{
    [Fact]
    public void CountsFiveLevelsTurningEachTappedAnimal()
    {
        CountAnimals game = new GameObject("game").AddComponent<CountAnimals>();
        game._goodFXClip = Clip("good");
        game._endGameFXClip = Clip("end");
        game._clickFXClip = Clip("click");
        game.goodEffect = Effect("good");
        game.endGameEffect = Effect("end");
        game.number = Seq("number", null, "1", "2", "3");
        string[] kinds = { "cat", "dog", "cow" };
        game.animals = Enumerable.Range(0, 3).Select(i => Nest("animal" + i, null, kinds, "", "Happy")).ToArray();

        Host.Frame();
        string last = null;
        for (int level = 0; level < 5; level++)
        {
            Until(() => game.number.transform.position.y == 0f);
            int asked = int.Parse(game.number.CurrentChild.name);
            // Level 0 asks 1, levels 1 and 2 ask 2, and levels 3 and 4 ask 3.
            Assert.Equal(level < 1 ? 1 : level < 3 ? 2 : 3, asked);
            string kind = game.animals[0].CurrentChild.name;
            Assert.NotEqual(last, kind);
            Assert.All(game.animals, a => Assert.Equal(kind, a.CurrentChild.name));
            Assert.All(game.animals, a => Assert.True(Shown(a.CurrentChild.transform.GetChild(0).gameObject)));
            last = kind;
            for (int i = 0; i < asked; i++)
            {
                ObjectSequence looks = game.animals[i].CurrentChild.GetComponent<ObjectSequence>();
                Host.Tap(game.animals[i].gameObject);
                Assert.Equal(kind + "Happy", looks.CurrentChild.name);
                // Tapping the first animal a second time must not finish the level: no good clone
                // may appear before the rest are tapped.
                if (i == 0 && asked > 1)
                {
                    Host.Tap(game.animals[i].gameObject);
                    Assert.Equal(0, Clones("good"));
                }
            }
            // The last level shows the end effect instead of the good one. Earlier levels then
            // wait for the number to move to y 7.
            Assert.Equal(1, Clones(level < 4 ? "good" : "end"));
            if (level < 4)
            {
                Until(() => game.number.transform.position.y == 7f);
            }
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
