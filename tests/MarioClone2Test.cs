/*
 * Drives MarioClone2's car with held left and right buttons through a scene of box colliders. A
 * platform moving between x 4 and 10 carries the car, and an obstacle at x 20 moving up to y 3
 * makes it crash. Respawn triggers sit at x 0 and 14, and an end trigger at x 30. The test checks
 * riding and leaving the platform, then the crash, respawn and blinking, then the speed, the
 * camera following the car, and the end.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MarioClone2Test : GameTest
{
    [Fact]
    public void DrivesRidesAPlatformBlinksAfterACrashAndReachesTheEnd()
    {
        // The game component sits on the car itself, which is tagged "human".
        GameObject car = Box("car", 0f, 0f, false, "human");
        car.AddComponent<Rigidbody2D>();
        MarioClone2 game = car.AddComponent<MarioClone2>();
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game.goodEffect = Effect("good");
        game.badEffect = Effect("bad");
        // The bad effect loops, with an auto-stop component; later the test waits for its clone to
        // vanish within a second.
        game.badEffect.GetComponent<ParticleSystem>().loop = true;
        game.badEffect.gameObject.AddComponent<CFX_AutoStopLoopedEffect>();
        game.endGameEffect = Effect("end");
        game.car = car;
        game.carTransform = car.transform;
        game.carAnimator = car.AddComponent<Animator>();
        game.carRenderers = new[] { "body", "wheel0", "wheel1" }.Select(n => Obj(n, car.transform).GetComponent<SpriteRenderer>()).ToArray();
        game.buttons = new[] { Obj("buttonLeft", null, -6f, -4f), Obj("buttonRight", null, 6f, -4f) };
        game.buttonsPushed = game.buttons.Select(b => Obj(b.name + "Pushed", b.transform)).ToArray();
        game.buttonsPushed.ToList().ForEach(b => b.SetActive(false));
        game.respawnPoints = new[] { Box("respawn0", 0f, 0f, true), Box("respawn1", 14f, 0f, true) };
        game.bgTransform = Obj("bg").transform;
        FollowHuman2 camera = new GameObject("camera").AddComponent<FollowHuman2>();
        camera.humanTransform = car.transform;
        camera.bgTransform = game.bgTransform;
        PlatformMoverX2 platform = Box("platform", 4f, -0.8f, false).AddComponent<PlatformMoverX2>();
        platform.GetComponent<BoxCollider2D>().size = new Vector2(4f, 1f);
        platform.leftX = 4f;
        platform.rightX = 10f;
        platform.moveTime = 8f;
        PlatformMoverY2 obstacle = Box("obstacle", 20f, 0f, true, "badObstacle").AddComponent<PlatformMoverY2>();
        obstacle.upY = 3f;
        obstacle.moveTime = 8f;
        Box("end", 30f, 0f, true, "finalDestination");

        Host.Frame();
        // Holding right for 0.8 s lands the car on the platform, which becomes its parent.
        Host.Hold(game.buttons[1], 0.8f);
        Assert.Equal(platform.transform, car.transform.parent);
        // The car's offset from the platform must stay the same when the platform reaches x 10.
        float x = car.transform.position.x - platform.transform.position.x;
        Until(() => platform.transform.position.x == 10f);
        Assert.Equal(10f + x, car.transform.position.x, 3);
        // Driving left for 1.2 s takes the car off the platform and unparents it.
        Host.Hold(game.buttons[0], 1.2f);
        Assert.Null(car.transform.parent);
        // Waits for the obstacle to be down at y 0, in the way, then drives right into it.
        Until(() => obstacle.transform.position.y == 0f);
        Host.Hold(game.buttons[1], 1.5f);
        Assert.Equal(1, Clones("bad"));
        // The body renderer must turn off and back on, each within 0.3 s.
        Until(() => !game.carRenderers[0].enabled, 0.3f);
        Until(() => game.carRenderers[0].enabled, 0.3f);
        // The car is put back at the last respawn trigger passed, at (14, 0).
        Assert.Equal(new Vector3(14f, 0f), car.transform.position);
        Host.Run(2f);
        Assert.True(game.carRenderers.All(r => r.enabled));
        Assert.Equal(new Vector3(14f, 0f), car.transform.position);
        Until(() => Clones("bad") == 0, 1f);
        // Waits until the obstacle is above y 2.5 before driving under it.
        Until(() => obstacle.transform.position.y > 2.5f);
        Host.Hold(game.buttons[1], 0.48f); // it drives on the press frame too: half a second at maxspeed
        // Worked: 0.48 s held plus the press frame is half a second, so x = 14 + maxspeed * 0.5.
        Assert.Equal(14f + game.maxspeed * 0.5f, car.transform.position.x, 3);
        Host.Hold(game.buttons[1], 4f);
        Assert.Equal(1, Clones("good"));
        // The camera ends at the car's position.
        Assert.Equal(car.transform.position, camera.transform.position);
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
