/*
 * Drives an AnimalHomes game through three rounds in which each of three animals (dog, cat, bird)
 * is paired with the home whose name ends the same way. The fixture sets clips and effects, fills
 * the per-animal highlight, smiley and home-highlight arrays with hidden objects, and puts each
 * animal and its home at the same x (0, 3, 6). Each round waits for the pieces to settle, pairs
 * them in both tap orders, and checks that a paired animal ends up shrunk inside its home. The
 * game must destroy itself after the third round and log the good ending.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class AnimalHomesTest : GameTest
{
    [Fact]
    public void LeadsEachAnimalHomeInEitherOrderForThreeRounds()
    {
        AnimalHomes game = new GameObject("game").AddComponent<AnimalHomes>();
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game._clickFXClip = Clip("click");
        game.goodEffect = Effect("good");
        game.endGameEffect = Effect("end");
        game.animalStartYPos = -3f;
        game.holeStartYPos = 2f;
        string[] kinds = { "dog", "cat", "bird" };
        game.animals = Enumerable.Range(0, 3).Select(i => Seq("animal_" + kinds[i], null, 3)).ToArray();
        game.holes = Enumerable.Range(0, 3).Select(i => Seq("home_" + kinds[i], null, 3)).ToArray();
        for (int i = 0; i < 3; i++)
        {
            game.animals[i].transform.position = game.holes[i].transform.position = new Vector3(i * 3f, 0f);
        }
        MultiDimensionalGameObjectArray[] Rows(string name) =>
            Enumerable.Range(0, 3).Select(i => Row(Enumerable.Range(0, 3).Select(j => Hidden(name)).ToArray())).ToArray();
        game.animalHighlights = Rows("highlight");
        game.animalSmileys = Rows("smiley");
        game.holeHighlights = Rows("homeHighlight");
        // One go-in marker per child of each home, created with that home's x and a y of 1.
        game.holeGoInPosition = game.holes.Select(h => Row(h.children.Select(c => Obj("goIn", c.transform, h.transform.position.x, 1f)).ToArray())).ToArray();
        game.animalAnimators = Enumerable.Range(0, 3).Select(i => new MultiDimensionalAnimatorArray(3)
            { elements = Enumerable.Range(0, 3).Select(j => new GameObject("animator").AddComponent<Animator>()).ToArray() }).ToArray();

        // A first frame runs before the rounds start, so the game can begin its setup.
        Host.Frame();
        for (int round = 0; round < 3; round++)
        {
            // Round two is played while the animals and homes still slide in.
            Until(() => round == 1 ? game.animals.All(a => a.transform.parent == null)
                : game.animals.All(a => a.transform.position.y == -3f) && game.holes.All(h => h.transform.position.y == 2f));
            // All three animals must show the same variant index within a round.
            Assert.Single(game.animals.Select(a => a.CurrentChildIndex).Distinct());
            for (int i = 0; i < 3; i++)
            {
                ObjectSequence animal = game.animals[i];
                // Pairs on the text after the underscore, so animal_cat pairs with home_cat.
                ObjectSequence home = game.holes.Single(h => h.name.Split('_')[1] == animal.name.Split('_')[1]);
                if (i == 0)
                {
                    // Home first, then a wrong animal: the mistap is logged, yet tapping the right
                    // animal still completes the pair, so the selected home must survive a bad
                    // tap.
                    Host.Tap(home.gameObject);
                    Host.Tap(game.animals[1].gameObject);
                    Assert.Equal("Bad click!", log.Last());
                    Host.Tap(animal.gameObject);
                }
                else
                {
                    Host.Tap(animal.gameObject);
                    Host.Tap(home.gameObject);
                }
                Assert.Equal(1, Clones("good"));
                // After 2.1 seconds the move has finished: the animal is scaled to 0.3, is a child
                // of the home and sits 1 above the home's y, to three decimals.
                Host.Run(2.1f);
                Assert.Equal(0.3f, animal.transform.localScale.x);
                Assert.Equal(home.transform, animal.transform.parent);
                Assert.Equal(home.transform.position.y + 1f, animal.transform.position.y, 3);
                if (round == 0 && i == 0)
                {
                    // The animal at home and its home tapped again: it is not led home twice.
                    Host.Tap(animal.gameObject);
                    Host.Tap(home.gameObject);
                    // The good-effect clone count stays 0, so the seated animal is not led home a
                    // second time.
                    Assert.Equal(0, Clones("good"));
                    Host.Tap(home.gameObject);
                }
            }
        }
        // Unity's overloaded equality makes a destroyed component compare equal to null, so this
        // waits for the game to remove itself.
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }

}
