/*
 * Catches twenty eggs by moving the basket under the laying chicken with the left and right
 * buttons. The first egg is aimed one column off on purpose so it breaks, which must leave one
 * broken egg and one bad effect. After that the basket is steered to the laying chicken's column,
 * and each catch must raise the progress fill by one twentieth.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class No_PagadiTest : GameTest
{
    [Fact]
    public void MovesTheBasketUnderTwentyEggsAfterOneBreaks()
    {
        No_Pagadi game = new GameObject("game").AddComponent<No_Pagadi>();
        game._clips = Clips("cluck", 2);
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        game.spawnPoints = new[] { Obj("spawn0", null, -4f, 3f).transform, Obj("spawn1", null, 0f, 3f).transform, Obj("spawn2", null, 4f, 3f).transform };
        game.chickens = game.spawnPoints.Select(p => Obj("chicken", null, p.position.x, 4f).AddComponent<Animator>()).ToArray();
        game.buttonControllers = new[] { "left", "right" }.Select(n => Seq(n, null, n + "Up", n + "Down").gameObject.AddComponent<ButtonController>()).ToArray();
        game.buttonControllers[1].isRight = true;
        game.eggPrefab = Obj("egg", prefabs.transform);
        game.eggPrefab.tag = "egg";
        game.eggPrefab.AddComponent<Rigidbody2D>();
        game.eggPrefab.AddComponent<BoxCollider2D>();
        game.eggPrefab.AddComponent<EggController>();
        game.brokenEggPrefab = Obj("brokenEgg", prefabs.transform);
        game.basket = Obj("basket", null, 0f, -3f);
        game.basket.AddComponent<BoxCollider2D>();
        game.progressBarFill = Obj("fill").transform;
        game.progressBarFill.localScale = new Vector3(0f, 1f, 1f);
        // Maps a basket x to the spawn column at exactly that x, or -1 if none. The columns are at
        // x -4, 0 and 4.
        Func<float, int> column = x => Array.FindIndex(game.spawnPoints, p => p.position.x == x);

        bool missed = false;
        Host.Frame();
        for (int caught = 0; caught < 20;)
        {
            int chicken = -1;
            // The chicken playing its egg animator state is the one about to drop an egg.
            Until(() => (chicken = Array.FindIndex(game.chickens, c => c.GetCurrentAnimatorStateInfo(0).IsName("egg"))) >= 0);
            // Before the miss the target is the next column, wrapping 2 to 0, so the egg lands
            // beside the basket.
            int target = missed ? chicken : (chicken + 1) % 3;
            // Moves one column per tap and waits for the basket to arrive before tapping again.
            // Going from column 0 to 2 taps right twice.
            for (int at = column(game.basket.transform.position.x); at != target; at += Math.Sign(target - at))
            {
                Host.Tap(game.buttonControllers[target > at ? 1 : 0].gameObject);
                Until(() => column(game.basket.transform.position.x) == at + Math.Sign(target - at));
                Host.Frame();
            }
            // Once the chicken leaves its egg state, the egg must be resolved with no egg clone
            // left.
            Until(() => !game.chickens[chicken].GetCurrentAnimatorStateInfo(0).IsName("egg"));
            Assert.Equal(0, Clones("egg"));
            if (!missed)
            {
                Assert.Equal(1, Clones("brokenEgg"));
                Assert.Equal(1, Clones("bad"));
                missed = true;
                continue;
            }
            Assert.Equal(1, Clones("good"));
            // Fill x tracks caught over 20, so after 5 catches it must be 0.25.
            Assert.Equal(++caught / 20f, game.progressBarFill.localScale.x, 3);
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
