/*
 * Plays FindTheAnimals with two sets of eight uppercase animals and eight shadows, all inactive at
 * the start, plus three right-side sequences at x 6. After the first frame exactly one set is
 * shown, with six of its shadows. Each of six rounds reads the heard clip index and checks that
 * the matching shadow goes to fadeColor and then back to white. It then taps the one right-side
 * animal with that name, which must show that set's animal and hide the right-side one.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class FindTheAnimalsTest : GameTest
{
    [Fact]
    public void FindsSixHeardAnimalsWhileTheirShadowsBlink()
    {
        string[] names = { "cat", "dog", "cow", "pig", "duck", "horse", "sheep", "goat" };
        FindTheAnimals game = new GameObject("game").AddComponent<FindTheAnimals>();
        game._clips = names.Select(n => Clip(n)).ToArray();
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game.goodFirstEffect = Effect("first");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        game.sets = new[] { Obj("set0"), Obj("set1") };
        game.animals = game.sets.Select(s => new MultiDimensionalGameObjectArray
        {
            elements = names.Select((n, i) => Obj(n.ToUpper(), s.transform, i - 4f)).ToArray()
        }).ToArray();
        game.animalShadows = game.sets.Select(s => new MultiDimensionalGameObjectArray
        {
            elements = names.Select((n, i) => Obj("shadow", s.transform, i - 4f)).ToArray()
        }).ToArray();
        game.animals.Concat(game.animalShadows).SelectMany(a => a.elements).Concat(game.sets).ToList().ForEach(o => o.SetActive(false));
        game.rightSideAnimals = Enumerable.Range(0, 3).Select(i => Seq("right", null, names)).ToArray();
        for (int i = 0; i < 3; i++)
        {
            game.rightSideAnimals[i].transform.position = new Vector3(6f, 2f * i);
        }
        game.rightSideAnimalsOutsidePosX = 12f;
        game.fadeColor = new Color(1f, 1f, 1f, 0.5f);
        game.relistenButton = Obj("relisten");

        Host.Frame();
        // The shown set is whichever one the game activated; the other must stay hidden.
        int set = Shown(game.sets[0]) ? 0 : 1;
        Assert.False(Shown(game.sets[1 - set]));
        Assert.Equal(6, game.animalShadows[set].elements.Count(Shown));
        for (int ask = 0; ask < 6; ask++)
        {
            Until(() => Heard(game._clips) >= 0);
            int heard = Heard(game._clips);
            // The heard clip index selects the shadow, so clip order and element order must both
            // follow names.
            SpriteRenderer shadow = game.animalShadows[set][heard].GetComponent<SpriteRenderer>();
            Assert.True(Shown(shadow.gameObject));
            // The shadow must reach fadeColor (alpha 0.5) and then white before the right side is
            // checked.
            Until(() => shadow.color == game.fadeColor, 1f);
            Until(() => shadow.color == Color.white, 1f);
            // Only right-side animals at x 6 count; they must show three different animals, one of
            // them the heard one.
            ObjectSequence[] shown = game.rightSideAnimals.Where(r => r.transform.position.x == 6f).ToArray();
            Assert.Equal(3, shown.Select(r => r.CurrentChild.name).Distinct().Count());
            ObjectSequence right = shown.Single(r => r.CurrentChild.name == names[heard]);
            if (ask == 0)
            {
                ObjectSequence wrong = shown.First(r => r != right);
                Host.Tap(wrong.gameObject);
                Assert.Equal("Bad click!", log.Last());
                Assert.False(Shown(wrong.gameObject));
                // Relisten is tapped only after the clip ends, and it must replay the same clip
                // index.
                Until(() => Heard(game._clips) < 0);
                Host.Tap(game.relistenButton);
                Assert.Equal(heard, Heard(game._clips));
            }
            Host.Tap(right.gameObject);
            Assert.Equal("Good click!", log.Last());
            Until(() => Shown(game.animals[set][heard]));
            Assert.False(Shown(right.gameObject));
            // After the good tap the shadow must stay white.
            Assert.Equal(Color.white, shadow.color);
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
