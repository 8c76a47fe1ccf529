/*
 * Plays DiscoverJobs for three heard jobs, using one-second clips, three human sequences with
 * animated job children, and three tool circles. Each round records the playing clip and replays
 * it with relisten. It then taps the human with the matching job and the circle showing that job's
 * tool; the tool must shrink to zero scale at the human's position. The first round also checks
 * idle animations and a wrong human tap. The three heard clips must cover the three jobs, each
 * once.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class DiscoverJobsTest : GameTest
{
    [Fact]
    public void FindsTheWorkerAndTheToolOfEachHeardJob()
    {
        DiscoverJobs game = new GameObject("game").AddComponent<DiscoverJobs>();
        string[] jobs = { "cook", "doctor", "farmer" };
        game._clips = jobs.Select(j => Clip(j, 1f)).ToArray();
        game._goodFXClip = Clip("good");
        game._goodTwoFXClip = Clip("goodTwo");
        game._endGameFXClip = Clip("end");
        game._badFXClip = Clip("bad");
        game.goodEffect = Effect("good");
        game.bigGoodEffect = Effect("bigGood");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        game.jobHumans = Enumerable.Range(0, 3).Select(i => Seq("human" + i, null, jobs)).ToArray();
        game.jobCircles = Enumerable.Range(0, 3).Select(i => Seq("circle" + i, null, jobs.Select(j => j + "Tool").ToArray())).ToArray();
        foreach (GameObject human in game.jobHumans.SelectMany(h => h.children))
        {
            human.AddComponent<Animator>();
            human.AddComponent<JobHumanAnimController>();
        }
        game.humanAnimators = game.jobHumans.Select(h => new MultiDimensionalAnimatorArray(0)
        {
            elements = h.children.Select(c => c.GetComponent<Animator>()).ToArray()
        }).ToArray();
        for (int i = 0; i < 3; i++)
        {
            // Human i and circle i share the same start, x -3, 0 or 3.
            game.jobHumans[i].transform.position = game.jobCircles[i].transform.position = new Vector3(3f * i - 3f, 0f);
        }
        game.relistenButton = Obj("relisten");

        Host.Frame();
        string[] heard = new string[3];
        for (int ask = 0; ask < 3; ask++)
        {
            // heard[ask] keeps the name reported while the job clip plays; it is used to find the
            // matching human and tool.
            Until(() => (heard[ask] = Playing(game._clips)) != null);
            if (ask == 0)
            {
                Until(() => game.jobHumans.All(h => State(h, "idle")));
            }
            // Relisten is tapped only after the clip has ended, and it must start the same clip
            // again.
            Until(() => Playing(game._clips) == null);
            Host.Tap(game.relistenButton);
            Assert.Equal(heard[ask], Playing(game._clips));
            ObjectSequence good = game.jobHumans.Single(h => h.CurrentChild.name == heard[ask]);
            if (ask == 0)
            {
                ObjectSequence wrong = game.jobHumans.First(h => h != good);
                // The wrong tap must log Bad click!, hide that human, make one bad clone and
                // switch every human still shown to the angry state.
                Host.Tap(wrong.gameObject);
                Assert.Equal("Bad click!", log.Last());
                Assert.False(Shown(wrong.gameObject));
                Assert.Equal(1, Clones("bad"));
                Assert.All(game.jobHumans.Where(h => Shown(h.gameObject)), h => Assert.True(State(h, "angry")));
            }
            Host.Tap(good.gameObject);
            Assert.Equal("Good click!", log.Last());
            Assert.True(State(good, "happy"));
            // After the good tap, only the chosen human stays shown.
            Assert.Single(game.jobHumans, h => Shown(h.gameObject));
            Until(() => game.jobCircles.All(c => Shown(c.gameObject) && c.transform.localScale.x == 1f));
            ObjectSequence tool = game.jobCircles.Single(c => c.CurrentChild.name == heard[ask] + "Tool");
            Host.Tap(tool.gameObject);
            Assert.Equal("Good click!", log.Last());
            Until(() => Clones("good") == 1 && tool.transform.localScale.x == 0f);
            Assert.Equal(good.transform.position, tool.transform.position);
        }
        // OrderBy sorts the heard names, which then equal the already sorted jobs array only if
        // each job was asked once.
        Assert.Equal(jobs, heard.OrderBy(j => j));
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }

    /// <summary>
    /// Reads layer 0 of the current child's Animator and compares the current state name.
    /// </summary>
    private static bool State(ObjectSequence human, string state) =>
        human.CurrentChild.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
}
