/*
 * Plays FindTheAnimals2 with seven animals, their shadows, and three right-side sequences at x 5.
 * After the first frame, six shadows must be shown. Each round finds the single shadow whose alpha
 * is below 1 and taps the right-side animal of that kind. A correct tap must hide that right-side
 * animal at the shadow's position and show the real animal. In round 2 a wrong tap comes first and
 * must log Bad click!, hide that animal and make one bad clone.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class FindTheAnimals2Test : GameTest
{
    [Fact]
    public void FindsTheAnimalOfEachBlinkingShadowWhileAWrongOneDropsOut()
    {
        FindTheAnimals2 game = new GameObject("game").AddComponent<FindTheAnimals2>();
        game._goodFXClip = Clip("good");
        game._endGameFXClip = Clip("end");
        game._badFXClip = Clip("bad");
        game.goodFirstEffect = Effect("goodFirst");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        string[] kinds = { "cat", "dog", "cow", "pig", "duck", "hen", "fox" };
        game.animals = kinds.Select((k, i) => Obj(k, null, -6f, i - 3f)).ToArray();
        game.animalShadows = kinds.Select((k, i) => Obj(k + "Shadow", null, -6f, i - 3f)).ToArray();
        // Animals and shadows start inactive, so Shown reports only what the game turns on.
        game.animals.Concat(game.animalShadows).ToList().ForEach(a => a.SetActive(false));
        game.rightSideAnimals = Enumerable.Range(0, 3).Select(i => Seq("right" + i, null, kinds)).ToArray();
        for (int i = 0; i < 3; i++)
        {
            game.rightSideAnimals[i].transform.position = new Vector3(5f, 2f * i - 2f);
        }
        game.rightSideAnimalsOutsidePosX = 12f;
        game.fadeColor = new Color(1f, 1f, 1f, 0.3f);

        Host.Frame();
        Assert.Equal(6, game.animalShadows.Count(Shown));
        for (int ask = 0; ask < 6; ask++)
        {
            Until(() => game.rightSideAnimals[2].transform.position.x == 5f);
            Until(() => game.animalShadows.Any(s => s.GetComponent<SpriteRenderer>().color.a < 1f));
            // Single requires exactly one shadow below full alpha; 0.2 s later its alpha must be
            // back at 1.
            GameObject shadow = game.animalShadows.Single(s => s.GetComponent<SpriteRenderer>().color.a < 1f);
            Host.Run(0.2f);
            Assert.Equal(1f, shadow.GetComponent<SpriteRenderer>().color.a);
            // Removing "Shadow" turns e.g. "catShadow" into "cat", the name of both the real
            // animal and the right-side child.
            string kind = shadow.name.Replace("Shadow", "");
            Assert.False(Shown(game.animals.Single(a => a.name == kind)));
            ObjectSequence good = game.rightSideAnimals.Single(r => r.CurrentChild.name == kind);
            if (ask == 2)
            {
                ObjectSequence wrong = game.rightSideAnimals.First(r => r != good);
                Host.Tap(wrong.gameObject);
                Assert.Equal("Bad click!", log.Last());
                Assert.False(Shown(wrong.gameObject));
                Assert.Equal(1, Clones("bad"));
            }
            Host.Tap(good.gameObject);
            Assert.Equal("Good click!", log.Last());
            Until(() => !Shown(good.gameObject));
            // The right-side animal must end exactly at the shadow's position.
            Assert.Equal(shadow.transform.position, good.transform.position);
            Assert.True(Shown(game.animals.Single(a => a.name == kind)));
            if (ask < 5)
            {
                // Between rounds the right side moves to rightSideAnimalsOutsidePosX, which is 12.
                Until(() => game.rightSideAnimals[2].transform.position.x == 12f);
            }
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
