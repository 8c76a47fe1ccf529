/*
 * Drives five rounds of lowering the bananas above the visible monkeys and then tapping the
 * scissors to cut them down. In round two the test also lowers a banana with no monkey under it. A
 * scissors tap must then fail and turn the shown monkeys angry, and a second tap on that banana
 * raises it back to y 4 before the real cut. A round ends when the hands-with-bananas object of
 * every shown monkey appears and its falling banana is hidden.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MonkeyCatchBananaTest : GameTest
{
    [Fact]
    public void LowersTheBananasAboveTheMonkeysAndCutsThemForFiveRounds()
    {
        MonkeyCatchBanana game = new GameObject("game").AddComponent<MonkeyCatchBanana>();
        game._clips = Clips("voice", 1);
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game._clickFXClip = Clip("click");
        game._monkeyFXClip = Clip("monkey");
        game._scrissorFXClip = Clip("scrissor");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        // i times 3 minus 4.5 places the four sets at x -4.5, -1.5, 1.5 and 4.5, and the monkeys
        // are put directly below them.
        game.bananaSets = Enumerable.Range(0, 4).Select(i => Obj("bananas" + i, null, i * 3f - 4.5f, 4f)).ToArray();
        game.bananasFalling = game.bananaSets.Select(s => Obj("banana", s.transform, s.transform.position.x, 3f)).ToArray();
        game.bananaControllers = game.bananasFalling.Select(b => b.AddComponent<BananaController>()).ToArray();
        game.monkeys = game.bananaSets.Select(s => Obj("monkey", null, s.transform.position.x, -3f)).ToArray();
        game.monkeyHandsWithBananas = game.monkeys.Select(m => Obj("hands", m.transform, m.transform.position.x, -3f)).ToArray();
        game.monkeyAnimators = game.monkeys.Select(m => m.AddComponent<Animator>()).ToArray();
        game.scrissor = Obj("scrissor", null, 0f, 6f);
        game.scrissorAnimator = game.scrissor.AddComponent<Animator>();
        game.scrissorEndPosX = 8f;
        game.bananaFallToMonkeyPosY = -6f;
        game.bananasOutOfScreenPosY = 10f;
        game.monkeysOutOfScreenPosY = -10f;
        game.scrissorOutOfScreenPosX = -12f;

        // The number of shown monkeys expected in rounds 0 to 4.
        int[] monkeys = { 1, 1, 2, 3, 4 };
        Host.Frame();
        for (int round = 0; round < 5; round++)
        {
            Until(() => game.scrissor.transform.position.x == 0f);
            int[] shown = Enumerable.Range(0, 4).Where(i => Shown(game.monkeys[i])).ToArray();
            Assert.Equal(monkeys[round], shown.Length);
            Assert.All(shown, i => Assert.True(Shown(game.bananaSets[i]) && !Shown(game.monkeyHandsWithBananas[i])));
            int[] lower = shown;
            if (round == 1)
            {
                // The extra banana is the first set that is still shown but has no monkey under
                // it.
                lower = lower.Append(Enumerable.Range(0, 4).First(i => Shown(game.bananaSets[i]) && !shown.Contains(i))).ToArray();
            }
            foreach (int i in lower)
            {
                Host.Tap(game.bananasFalling[i]);
                // The lowered height is read from bananaDownPosX and compared against the set's y
                // position.
                Until(() => game.bananaSets[i].transform.position.y == game.bananaDownPosX);
            }
            if (round == 1)
            {
                Host.Tap(game.scrissor);
                Assert.Equal("Bad click!", log.Last());
                Assert.All(shown, i => Assert.True(game.monkeyAnimators[i].GetCurrentAnimatorStateInfo(0).IsName("monkey_angry")));
                Host.Run(0.5f);
                // Tapping the lowered extra banana again sends its set back up to y 4.
                Host.Tap(game.bananasFalling[lower.Last()]);
                Until(() => game.bananaSets[lower.Last()].transform.position.y == 4f);
            }
            Host.Tap(game.scrissor);
            Until(() => shown.All(i => Shown(game.monkeyHandsWithBananas[i])));
            // One good effect is expected for each monkey fed.
            Assert.Equal(shown.Length, Clones("good"));
            Assert.All(shown, i => Assert.False(Shown(game.bananasFalling[i])));
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
