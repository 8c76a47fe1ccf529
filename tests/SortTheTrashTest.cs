/*
 * Sorts ten trashes by tapping the wheel until it points at the pipe whose arrow is blinking.
 * Before that, one trash is sent on purpose to a wrong pipe. Each ask waits for a shown arrow,
 * checks that the trash sits above it, and turns the wheel. It then waits for a new log line: Bad
 * with a bad effect, or Good click with the trash moved over the matching can.
 */
using System;
using System.Linq;
using Assets.Scripts;
using UnityEngine;
using Xunit;

public class SortTheTrashTest : GameTest
{
    [Fact]
    public void TurnsTheWheelToTheBlinkingPipeForTenTrashesAfterAWrongOne()
    {
        SortTheTrash game = new GameObject("game").AddComponent<SortTheTrash>();
        game._clips = Clips("voice", 1);
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game._clickFXClip = Clip("click");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        game.trash = Seq("trash", null, "bottle", "paper", "can");
        game.blinkingArrows = new[] { Obj("arrow0", null, -4f, 4f), Obj("arrow1", null, 0f, 4f), Obj("arrow2", null, 4f, 4f) };
        game.trashCans = game.blinkingArrows.Select(a => Obj("can", null, a.transform.position.x, -5f).transform).ToArray();
        game.rotateWheelAngles = new[] { 45f, 0f, -45f };
        game.rotateWheel = Obj("wheel", null, 0f, -1f);
        // Finds the wheel angle within 1 degree of the wheel's z rotation by wrapping the
        // difference into -180 to 180. For a = -45 and z = 315 the sum is -180, Repeat gives 180,
        // and minus 180 gives 0.
        Func<int> pointed = () => Array.FindIndex(game.rotateWheelAngles,
            a => Mathf.Abs(Mathf.Repeat(a - game.rotateWheel.transform.eulerAngles.z + 180f, 360f) - 180f) < 1f);

        bool badSeen = false;
        Host.Frame();
        for (int ask = 0; ask < 10;)
        {
            int arrow = -1;
            Until(() => (arrow = Array.FindIndex(game.blinkingArrows, Shown)) >= 0);
            Assert.True(Shown(game.trash.gameObject));
            Assert.Equal(game.blinkingArrows[arrow].transform.position.x, game.trash.transform.position.x);
            // Only the first ask aims at a wrong pipe, and after the bad result the rest aim
            // right.
            bool wrong = !badSeen;
            // Taps until the pointed index matches the arrow, or on the wrong ask until it does
            // not. No tap happens if the wheel already satisfies this.
            while ((pointed() == arrow) == wrong)
            {
                Host.Tap(game.rotateWheel);
            }
            // The log length is noted so the wait ends only on an entry written after the turn.
            int logs = log.Count;
            Until(() => log.Count > logs);
            if (wrong)
            {
                Assert.Equal("Bad!", log.Last());
                Assert.Equal(1, Clones("bad"));
                badSeen = true;
            }
            else
            {
                Assert.Equal("Good click!", log.Last());
                Assert.Equal(game.trashCans[arrow].position.x, game.trash.transform.position.x);
                Assert.Equal(1, Clones("good"));
                ask++;
            }
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
