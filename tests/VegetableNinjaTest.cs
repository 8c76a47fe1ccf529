/*
 * Plays a VegetableNinja game to its end by tapping spawned elements until fifteen good ones are
 * scored, with one bad tap mixed in. Each good tap must log, spawn the matching FX clone and raise
 * the salad fill from its 0.2 start; the game must then destroy itself, log its good ending once
 * and leave the fill at full height.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using UnityEngine;
using Xunit;

public class VegetableNinjaTest : GameTest
{
    [Fact]
    public void FillsTheBowlWithFifteenVegetablesAndBurstsABadOne()
    {
        VegetableNinja game = new GameObject("game").AddComponent<VegetableNinja>();
        game._clips = Clips("voice", 1);
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        game.elementEffects = new[] { Effect("carrotFX"), Effect("tomatoFX"), Effect("cucumberFX") };
        // Child 0 of the element prefab holds the good looks and child 1 the bad ones, and the
        // look lookup inside the loop relies on that order.
        game.elementPrefab = Seq("element", prefabs.transform, "good", "bad");
        SeqOf(game.elementPrefab.children[0], "carrot", "tomato", "cucumber");
        SeqOf(game.elementPrefab.children[1], "shoe", "can", "bone", "bottle");
        game.elementSpawnPoints = new[] { Obj("left", null, -8f, -5f).transform, Obj("right", null, 8f, -5f).transform };
        game.saladFillTransform = Obj("fill").transform;
        game.saladFillTransform.localScale = new Vector3(1f, 0.2f, 1f);
        game.bowlMiddlePosition = Obj("bowl", null, 0f, -4f).transform;

        HashSet<GameObject> tapped = new HashSet<GameObject>();
        bool badTapped = false;
        for (int good = 0; good < 15;)
        {
            GameObject element = null, second = null;
            // Waits until no vegetable FX clone is alive, then picks an untapped shown element;
            // bad ones qualify only until one bad tap has been made, so at most one bad element is
            // ever tapped. On the fifteenth good tap a second good element must also be on screen.
            Until(() => game.elementEffects.All(e => Clones(e.name) == 0)
                && (element = ShownClone("element", e => !tapped.Contains(e) && (Showing(e) == "good" || !badTapped))) != null
                && (good < 14 || (second = ShownClone("element", e => e != element && Showing(e) == "good")) != null));
            tapped.Add(element);
            bool isGood = Showing(element) == "good";
            // The shown child's name, such as carrot, gives the FX clone name carrotFX that is
            // counted after a good tap.
            string look = Showing(element.transform.GetChild(isGood ? 0 : 1).gameObject);
            Host.Tap(element);
            if (isGood)
            {
                Assert.Equal("Good click!", log.Last());
                Assert.Equal(1, Clones(look + "FX"));
                if (good == 14)
                {
                    // Tapping another good element right after the fifteenth checks that an extra
                    // tap cannot start a second ending, which the single end log entry asserts
                    // later.
                    Host.Tap(second);
                }
                float fill = game.saladFillTransform.localScale.y;
                Until(() => element == null);
                Assert.True(game.saladFillTransform.localScale.y > fill);
                good++;
            }
            else
            {
                Assert.Equal("Bad click!", log.Last());
                Assert.Equal(1, Clones("bad"));
                Host.Frame();
                Assert.True(element == null);
                badTapped = true;
            }
        }
        Assert.True(badTapped);
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
        Host.Run(1f);
        Assert.Single(log, "END GAME GOOD!");
        Assert.Equal(1f, game.saladFillTransform.localScale.y, 3);
    }
}
