/*
 * Builds a side-scrolling scene by hand, fills the fields the MarioClone component reads, and then
 * drives it with held button presses. The human rides a moving platform and keeps its offset while
 * parented, steps off, and runs into the obstacle while it is low. The ghost shows until the human
 * reappears at the second respawn point. The human then passes under the raised obstacle and runs
 * on to the car. The test ends when the game object is destroyed and the last log line is the good
 * ending.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class MarioCloneTest : GameTest
{
    [Fact]
    public void RunsRidesAPlatformComesBackAsAGhostAndReachesTheCar()
    {
        GameObject human = Box("human", 0f, 0f, false, "human");
        human.AddComponent<Rigidbody2D>();
        MarioClone game = human.AddComponent<MarioClone>();
        game._clips = Clips("voice", 1);
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        game.endGameEffect = Effect("end");
        game.humanTransform = human.transform;
        // Both sequences use the same child order, so the first frame's pick of boy or girl can be
        // compared by index.
        game.humanSequence = SeqOf(human, "boy", "girl");
        game.humanAnimators = game.humanSequence.children.Select(c => c.AddComponent<Animator>()).ToArray();
        game.carSequence = SeqOf(Box("car", 30f, 0f, true, "car"), "boyCar", "girlCar");
        game.buttons = new[] { Obj("buttonLeft", null, -6f, -4f), Obj("buttonRight", null, 6f, -4f) };
        game.buttonsPushed = game.buttons.Select(b => Obj(b.name + "Pushed", b.transform)).ToArray();
        game.buttonsPushed.ToList().ForEach(b => b.SetActive(false));
        game.ghost = Obj("ghost");
        game.ghost.SetActive(false);
        game.respawnPoints = new[] { Box("respawn0", 0f, 0f, true), Box("respawn1", 14f, 0f, true) };
        game.bgTransform = Obj("bg").transform;
        FollowHuman camera = new GameObject("camera").AddComponent<FollowHuman>();
        camera.humanTransform = human.transform;
        camera.bgTransform = game.bgTransform;
        // The platform starts at x 4, just below the human, and moves between x 4 and 10, so a
        // short run to the right lands on it.
        PlatformMoverX platform = Box("platform", 4f, -0.8f, false).AddComponent<PlatformMoverX>();
        platform.GetComponent<BoxCollider2D>().size = new Vector2(4f, 1f);
        platform.leftX = 4f;
        platform.rightX = 10f;
        platform.moveTime = 8f;
        PlatformMoverY obstacle = Box("obstacle", 20f, 0f, true, "badObstacle").AddComponent<PlatformMoverY>();
        obstacle.upY = 3f;
        obstacle.moveTime = 8f;

        Host.Frame();
        Assert.Equal(game.carSequence.CurrentChildIndex, game.humanSequence.CurrentChildIndex);
        Host.Hold(game.buttons[1], 0.8f);
        Assert.Equal(platform.transform, human.transform.parent);
        // The offset from the platform is kept so that, once the platform stops at x 10, the human
        // must be at 10 plus that offset, which shows it was carried.
        float x = human.transform.position.x - platform.transform.position.x;
        Until(() => platform.transform.position.x == 10f);
        Assert.Equal(10f + x, human.transform.position.x, 3);
        Host.Hold(game.buttons[0], 1.2f);
        Assert.Null(human.transform.parent);
        // This run is timed for the obstacle at its lowest point, y 0, so the human hits it and
        // becomes the ghost.
        Until(() => obstacle.transform.position.y == 0f);
        Host.Hold(game.buttons[1], 1.5f);
        Assert.True(Shown(game.ghost) && !Shown(human));
        Assert.Equal(1, Clones("bad"));
        Until(() => Shown(human));
        Assert.False(Shown(game.ghost));
        // The ghost must end at y 6.5, and the human must be placed on respawn1 at x 14.
        Assert.Equal(6.5f, game.ghost.transform.position.y);
        Assert.Equal(new Vector3(14f, 0f), human.transform.position);
        // This time the run starts with the obstacle above 2.5, so the human gets past it.
        Until(() => obstacle.transform.position.y > 2.5f);
        Host.Hold(game.buttons[1], 0.48f); // it runs on the press frame too: half a second at maxspeed
        Assert.Equal(14f + game.maxspeed * 0.5f, human.transform.position.x, 3);
        Host.Hold(game.buttons[1], 4f);
        Assert.Equal(1, Clones("good"));
        // The camera sits exactly on the human's position once the car is reached.
        Assert.Equal(human.transform.position, camera.transform.position);
        Vector3 atCar = human.transform.position;
        // Half a second with no input must leave the human where it stopped at the car.
        Host.Run(0.5f);
        Assert.Equal(atCar, human.transform.position);
        // A destroyed Unity component compares equal to null, so this waits for the game to end
        // itself.
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
