/*
 * Plays five CountObjects levels with three number buttons and three object sequences. The number
 * of shown sequences follows 1, 2, 2, 3, 3, and all shown sequences must display the same object.
 * The right answer is the number button at index count minus one. On level 1 the 3 button is first
 * tapped wrongly and must end at x 12.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class CountObjectsTest : GameTest
{
    [Fact]
    public void CountsFiveLevelsThroughTapsWithAWrongNumberSlidingAway()
    {
        CountObjects game = new GameObject("game").AddComponent<CountObjects>();
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game.goodEffect = Effect("good");
        game.endGameEffect = Effect("end");
        game.cadru = Obj("cadru").transform;
        game.numbers = new[] { Obj("1", null, -2f, -3f), Obj("2", null, 0f, -3f), Obj("3", null, 2f, -3f) };
        game.objects = Enumerable.Range(0, 3).Select(i => Seq("objects" + i, null, "apple", "ball", "car")).ToArray();

        int[] counts = { 1, 2, 2, 3, 3 };
        Host.Frame();
        for (int level = 0; level < 5; level++)
        {
            // A level counts as ready once button 3 is at x 2 and the frame is at x 0.
            Until(() => game.numbers[2].transform.position.x == 2f && game.cadru.position.x == 0f);
            ObjectSequence[] shown = game.objects.Where(o => Shown(o.gameObject)).ToArray();
            Assert.Equal(counts[level], shown.Length);
            Assert.Single(shown.Select(o => o.CurrentChild.name).Distinct());
            if (level == 1)
            {
                Host.Tap(game.numbers[2]);
                Assert.Equal("Bad click!", log.Last());
                Host.Run(1f);
                Assert.Equal(12f, game.numbers[2].transform.position.x);
            }
            // With two sequences shown this taps numbers[1], the button named "2".
            Host.Tap(game.numbers[shown.Length - 1]);
            Assert.Equal("Good click!", log.Last());
            Assert.Equal(1, Clones("good"));
            if (level < 4)
            {
                // Between levels, button 1 reaching x 12 marks the change to the next level.
                Until(() => game.numbers[0].transform.position.x == 12f);
            }
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
