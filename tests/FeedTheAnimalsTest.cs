/*
 * Plays FeedTheAnimals through twelve requests with three animals and three bubbles. Each bubble
 * is a sequence of foods, and each food's children are level0 and level1 variants holding three
 * item children. The one bubble at full scale is the request. Its food index picks the button to
 * tap, and its variant's active renderer count, less one, gives the number of taps. Requests 0 to
 * 5 use level0 and requests 6 to 11 use level1.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class FeedTheAnimalsTest : GameTest
{
    [Fact]
    public void FeedsEachAnimalTheFoodItsBubbleAsksForOverTwoLevels()
    {
        string[] foods = { "banana", "carrot", "honey" };
        FeedTheAnimals game = new GameObject("game").AddComponent<FeedTheAnimals>();
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game._eatingFXClip = Clip("eat");
        game.goodEffect = Effect("good");
        game.bigEffect = Effect("big");
        game.endGameEffect = Effect("end");
        game.animals = new ObjectSequence[3];
        game.bubbles = new ObjectSequence[3];
        for (int i = 0; i < 3; i++)
        {
            game.animals[i] = Seq("animal", null, "monkey", "rabbit", "bear", "bee");
            game.animals[i].transform.position = new Vector3(4f * i - 4f, 0f);
            game.animals[i].children.ToList().ForEach(a => a.AddComponent<Animator>());
            game.bubbles[i] = Obj("bubble", null, 4f * i - 4f, 3f).AddComponent<ObjectSequence>();
            // Bubbles start at zero scale, so a scale of one marks the active request.
            game.bubbles[i].transform.localScale = Vector3.zero;
            game.bubbles[i].children = foods.Select(f => Seq(f, game.bubbles[i].transform, "level0", "level1").gameObject).ToArray();
            game.bubbles[i].children.SelectMany(f => f.GetComponent<ObjectSequence>().children).ToList().ForEach(v =>
                Enumerable.Range(0, 3).ToList().ForEach(k => Obj("item", v.transform)));
        }
        game.foodButtons = foods.Select((f, k) => Obj(f.ToUpper(), null, 2f * k - 2f, -4f)).ToArray();
        game.flyingFoods = foods.Select((f, k) => Obj(f, null, 2f * k - 2f, -3f).transform).ToArray();

        for (int ask = 0; ask < 12; ask++)
        {
            Until(() => game.bubbles.Any(b => b.transform.localScale == Vector3.one));
            // Before each request, every flying food must be shown at its start height, y -3.
            Assert.All(game.flyingFoods, f => Assert.True(Shown(f.gameObject) && f.position.y == -3f));
            ObjectSequence bubble = game.bubbles.Single(b => b.transform.localScale == Vector3.one);
            ObjectSequence animal = game.animals[System.Array.IndexOf(game.bubbles, bubble)];
            int food = System.Array.IndexOf(foods, bubble.CurrentChild.name);
            GameObject asked = bubble.CurrentChild.GetComponent<ObjectSequence>().CurrentChild;
            Assert.Equal(ask < 6 ? "level0" : "level1", asked.name);
            // GetComponentsInChildren counts renderers on active objects only, so the tap count
            // follows what the game left shown, less one.
            int count = asked.GetComponentsInChildren<SpriteRenderer>().Length - 1;
            if (ask == 0)
            {
                // On the first request only, the next food, (food + 1) % 3, is tapped wrongly; it
                // must log Bad click! and make no big effect.
                Host.Tap(game.foodButtons[(food + 1) % 3]);
                Assert.Equal("Bad click!", log.Last());
                Assert.Equal(0, Clones("big"));
            }
            for (int n = 0; n < count; n++)
            {
                Host.Tap(game.foodButtons[food]);
                Assert.Equal("Good click!", log.Last());
                // Each good tap must hide the flying food and set the animal's animator to its eat
                // state before the next tap.
                Until(() => !Shown(game.flyingFoods[food].gameObject));
                Assert.True(animal.CurrentChild.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("eat"));
            }
            // The bubble must shrink back to zero before the next request is searched for.
            Until(() => bubble.transform.localScale == Vector3.zero);
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
