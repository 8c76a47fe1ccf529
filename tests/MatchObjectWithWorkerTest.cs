/*
 * Plays four rounds in which a worker is shown and three object groups must be searched for the
 * one that belongs to that worker. Each group is a sequence by worker name, and the shown worker
 * child has Tool and Hat children with exactly one of them visible. In round two a wrong group is
 * tapped first and must slide away to x 12. The right group is then tapped, only it stays shown,
 * and the worker leaves to x -13.5 before the next round.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class MatchObjectWithWorkerTest : GameTest
{
    [Fact]
    public void MatchesEachWorkerWithTheirObjectWhileAWrongOneSlidesAway()
    {
        MatchObjectWithWorker game = new GameObject("game").AddComponent<MatchObjectWithWorker>();
        game._goodFXClip = Clip("good");
        game._endGameFXClip = Clip("end");
        game._badFXClip = Clip("bad");
        game.goodEffect = Effect("good");
        game.endGameEffect = Effect("end");
        string[] workers = { "cook", "doctor", "farmer", "painter" };
        game.worker = Seq("worker", null, workers);
        game.workerObjects = Enumerable.Range(0, 3).Select(i => Nest("objects" + i, null, workers, "Tool", "Hat")).ToArray();
        for (int i = 0; i < 3; i++)
        {
            // Groups sit at x 0, 2 and 4. A round starts once the last group is back at x 4 and
            // the worker is at x 0.
            game.workerObjects[i].transform.position = new Vector3(2f * i, -3f);
        }

        Host.Frame();
        string[] asked = new string[4];
        for (int round = 0; round < 4; round++)
        {
            Until(() => game.worker.transform.position.x == 0f && game.workerObjects[2].transform.position.x == 4f);
            asked[round] = game.worker.CurrentChild.name;
            ObjectSequence[] shown = game.workerObjects.Where(o => Shown(o.gameObject)).ToArray();
            // The three shown groups show three different workers, so at most one can be right.
            Assert.Equal(3, shown.Select(o => o.CurrentChild.name).Distinct().Count());
            Assert.All(shown, o => Assert.Single(o.CurrentChild.GetComponent<ObjectSequence>().children, Shown));
            // Single fails if no shown group, or more than one, matches the asked worker.
            ObjectSequence good = shown.Single(o => o.CurrentChild.name == asked[round]);
            if (round == 1)
            {
                ObjectSequence wrong = shown.First(o => o != good);
                Host.Tap(wrong.gameObject);
                Assert.Equal("Bad click!", log.Last());
                Until(() => wrong.transform.position.x == 12f);
            }
            Host.Tap(good.gameObject);
            Assert.Equal("Good click!", log.Last());
            Assert.Equal(1, Clones("good"));
            // After the good tap only one group may remain shown.
            Assert.Single(game.workerObjects, o => Shown(o.gameObject));
            if (round < 3)
            {
                Until(() => game.worker.transform.position.x == -13.5f);
            }
        }
        // Sorting both lists checks that the four rounds asked all four workers with no repeats,
        // in any order.
        Assert.Equal(workers.OrderBy(w => w), asked.OrderBy(w => w));
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
