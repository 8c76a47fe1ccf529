/*
 * Plays three asked shapes from clips and taps every robot part that shows the shape just heard.
 * Six parts are sequences of shape names and a seventh is a plain object named patrat. Each shape
 * object has a hidden glow child that a correct tap must show. After a prompt ends, the relisten
 * button must replay the same clip. On the first ask, a part with another shape is tapped first
 * and must give a bad click with no good effect.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class RobotPartsTest : GameTest
{
    [Fact]
    public void FindsEveryPartOfEachHeardShapeAndRelistens()
    {
        RobotParts game = new GameObject("game").AddComponent<RobotParts>();
        game._clips = new[] { Clip("triunghi", 1f), Clip("cerc", 1f), Clip("patrat", 1f) };
        game._goodFXClip = Clip("good");
        game._endGameFXClip = Clip("end");
        game._badFXClip = Clip("bad");
        game.goodEffect = Effect("good");
        game.endGameEffect = Effect("end");
        string[][] shapes = { new[] { "cerc", "patrat" }, new[] { "cerc", "triunghi" }, new[] { "triunghi", "cerc", "patrat" } };
        // Parts 0 to 3 use the first shape set, and parts 4 and 5 use the second and third, since
        // i minus 3 maps 4 to 1 and 5 to 2.
        game.bodyPartSequences = Enumerable.Range(0, 6).Select(i => Seq("part" + i, null, shapes[i < 4 ? 0 : i - 3])).ToArray();
        game.bodyParts = game.bodyPartSequences.Select(s => s.gameObject).Append(Obj("patrat")).ToArray();
        foreach (GameObject shape in game.bodyPartSequences.SelectMany(s => s.children).Append(game.bodyParts[6]))
        {
            Obj("glow", shape.transform).SetActive(false);
        }
        game.relistenButton = Obj("relisten");

        Host.Frame();
        string[] heard = new string[3];
        for (int ask = 0; ask < 3; ask++)
        {
            heard[ask] = Playing(game._clips);
            Until(() => Playing(game._clips) == null);
            Host.Tap(game.relistenButton);
            Assert.Equal(heard[ask], Playing(game._clips));
            // For sequence parts the shown child is compared. For the plain part, the object
            // itself is compared.
            GameObject[] shown = game.bodyParts.Select(p => p.GetComponent<ObjectSequence>()?.CurrentChild ?? p).ToArray();
            if (ask == 0)
            {
                // Taps the first part whose shown shape differs from the heard one.
                Host.Tap(game.bodyParts[shown.ToList().FindIndex(s => s.name != heard[ask])]);
                Assert.Equal("Bad click!", log.Last());
                Assert.Equal(0, Clones("good"));
            }
            for (int i = 0; i < 7; i++)
            {
                if (shown[i].name == heard[ask])
                {
                    Host.Tap(game.bodyParts[i]);
                    Assert.True(Shown(shown[i].transform.Find("glow").gameObject));
                    Assert.Equal(1, Clones("good"));
                    // Waits for the good effect clone to go so the next tap's count starts at
                    // zero.
                    Until(() => Clones("good") == 0);
                }
            }
        }
        // All three clips must have been asked once each, in any order.
        Assert.Equal(game._clips.Select(c => c.name).OrderBy(n => n), heard.OrderBy(n => n));
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
