/*
 * Plays KidsInTrain over two trains. A number clip plays, and the wagon holding that many shown
 * kids must be tapped. Three wagons each hold three kid sequences of twelve looks, and a level
 * shows one, two and three kids in its wagons. The first find of the first level taps a wrong
 * wagon, then uses relisten, which must replay the same clip. After two finds all wagons are
 * colored, and the first train leaves to the right before the second level.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class KidsInTrainTest : GameTest
{
    [Fact]
    public void FindsTheWagonWithTheHeardNumberOfChildrenOnTwoTrains()
    {
        KidsInTrain game = new GameObject("game").AddComponent<KidsInTrain>();
        game._clips = Clips("number", 3);
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game.goodEffect = Effect("good");
        game.endGameEffect = Effect("end");
        game.train = Obj("train").transform;
        game.wheels = new[] { Obj("wheel", game.train).transform, Obj("wheel", game.train).transform };
        game.vagons = Enumerable.Range(0, 3).Select(i => Obj("vagon" + i, game.train, 4f * i - 4f)).ToArray();
        game.coloredVagons = game.vagons.Select(v => Obj("colored", v.transform)).ToArray();
        game.coloredVagons.ToList().ForEach(c => c.SetActive(false));
        game.persons = game.vagons.Select(v => new MultiDimensionalSpriteArray
        {
            elements = Enumerable.Range(0, 3).Select(j => Seq("kid", v.transform, 12)).ToArray()
        }).ToArray();
        game.relistenButton = Obj("relisten");

        // After one second the wheels have turned.
        Host.Run(1f);
        Assert.NotEqual(Quaternion.identity, game.wheels[0].rotation);
        for (int level = 0; level < 2; level++)
        {
            Until(() => Heard(game._clips) >= 0);
            // At each prompt the train stands at x 0.
            Assert.Equal(0f, game.train.position.x);
            // GetComponentsInChildren skips inactive objects here, so this counts each wagon's
            // shown kids.
            int[] kids = game.vagons.Select(v => v.GetComponentsInChildren<ObjectSequence>().Length).ToArray();
            Assert.Equal(new[] { 1, 2, 3 }, kids.OrderBy(k => k));
            string[] looks = game.persons.SelectMany(p => p.elements).Where(p => Shown(p.gameObject)).Select(p => p.CurrentChild.name).ToArray();
            // The six shown kids must all look different.
            Assert.Equal(6, looks.Distinct().Count());
            // Looks are named "kid0" to "kid11", and Substring(3) gives the number: level 0 uses 0
            // to 5, level 1 uses 6 to 11, so "kid7" is only allowed in level 1.
            Assert.All(looks, name => Assert.Equal(level == 0, int.Parse(name.Substring(3)) < 6));
            for (int find = 0; find < 2; find++)
            {
                int heard = Heard(game._clips);
                // Clip i asks for i + 1 kids: hearing clip 1 means the wagon with two kids.
                int right = System.Array.IndexOf(kids, heard + 1);
                if (level == 0 && find == 0)
                {
                    // The next wagon along is wrong because all three counts differ.
                    Host.Tap(game.vagons[(right + 1) % 3]);
                    Assert.Equal("Bad click!", log.Last());
                    // Waits for the voice to end so that relisten is seen to start it again.
                    Until(() => Heard(game._clips) < 0);
                    Host.Tap(game.relistenButton);
                    Assert.Equal(heard, Heard(game._clips));
                }
                Host.Tap(game.vagons[right]);
                Assert.True(Shown(game.coloredVagons[right]));
                Assert.Equal(1, Clones("good"));
                Until(() => Clones("good") == 0);
            }
            Assert.All(game.coloredVagons, c => Assert.True(Shown(c)));
            if (level == 0)
            {
                // The first train moves right before the second level starts.
                Until(() => game.train.position.x > 0f);
            }
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
