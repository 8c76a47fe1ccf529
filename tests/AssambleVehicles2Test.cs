/*
 * Plays an AssambleVehicles2 game through three levels (sky, water, road), each built by tapping
 * the coloured half that matches the shown white half. Ten vehicle names are split into level
 * sets: the first three, the next four and the last three. Every level waits for the halves to
 * slide to x 0, checks the background and that all offered halves come from that level's set, then
 * taps the match. A good tap hides the two halves and the orange backgrounds and fades in the full
 * vehicle. On level 1 a wrong half is tapped first.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class AssambleVehicles2Test : GameTest
{
    [Fact]
    public void AssemblesASkyAWaterAndARoadVehicleFromTheirHalves()
    {
        AssambleVehicles2 game = new GameObject("game").AddComponent<AssambleVehicles2>();
        game._goodFXClip = Clip("good");
        game._endGameFXClip = Clip("end");
        game._badFXClip = Clip("bad");
        game.goodEffect = Effect("good");
        game.endGameEffect = Effect("end");
        string[] vehicles = { "plane", "copter", "balloon", "boat", "ship", "sub", "raft", "car", "bus", "truck" };
        game.fullVehicle = Seq("full", null, vehicles);
        game.whiteHalfVehicle = Nest("white", null, vehicles, "White");
        // Three coloured-half slots, each holding every vehicle; the test later expects exactly
        // one of them to show the white half's vehicle.
        game.coloredHalfVehicles = Enumerable.Range(0, 3).Select(i => Nest("colored" + i, null, vehicles, "Colored")).ToArray();
        game.orangeBgs = new[] { Obj("orange0"), Obj("orange1") };
        game.bg = Seq("bg", null, "sky", "water", "road");
        // C# ranges: indices 0–2, 3–6 and 7–9, so sky has three vehicles, water four and road
        // three.
        string[][] levels = { vehicles[..3], vehicles[3..7], vehicles[7..] };

        Host.Frame();
        for (int level = 0; level < 3; level++)
        {
            // Slot 2 is checked as the last coloured half to arrive.
            Until(() => game.whiteHalfVehicle.transform.position.x == 0f && game.coloredHalfVehicles[2].transform.position.x == 0f);
            Assert.Equal(new[] { "sky", "water", "road" }[level], game.bg.CurrentChild.name);
            Assert.False(Shown(game.fullVehicle.gameObject));
            Assert.All(game.orangeBgs, o => Assert.True(Shown(o)));
            string vehicle = game.whiteHalfVehicle.CurrentChild.name;
            Assert.Contains(vehicle, levels[level]);
            Assert.All(game.coloredHalfVehicles, c => Assert.Contains(c.CurrentChild.name, levels[level]));
            ObjectSequence good = game.coloredHalfVehicles.Single(c => c.CurrentChild.name == vehicle);
            if (level == 1)
            {
                ObjectSequence wrong = game.coloredHalfVehicles.First(c => c != good);
                Host.Tap(wrong.gameObject);
                Assert.Equal("Bad click!", log.Last());
                // A rejected half leaves the play area and must reach x 12.
                Until(() => wrong.transform.position.x == 12f);
            }
            // Both halves draw through the first child of the chosen vehicle, while the full
            // vehicle draws on the vehicle object itself.
            SpriteRenderer white = game.whiteHalfVehicle.CurrentChild.transform.GetChild(0).GetComponent<SpriteRenderer>();
            SpriteRenderer colored = good.CurrentChild.transform.GetChild(0).GetComponent<SpriteRenderer>();
            SpriteRenderer full = game.fullVehicle.CurrentChild.GetComponent<SpriteRenderer>();
            Assert.Equal(vehicle, full.name);
            Assert.Equal(0f, full.color.a);
            Host.Tap(good.gameObject);
            Assert.Equal("Good click!", log.Last());
            Assert.All(game.orangeBgs, o => Assert.False(Shown(o)));
            // The halves are faded and the full vehicle is fully opaque by the time the good
            // effect has one clone.
            Until(() => Clones("good") == 1);
            Assert.Equal(0f, white.color.a);
            Assert.Equal(0f, colored.color.a);
            Assert.True(Shown(full.gameObject));
            Assert.Equal(1f, full.color.a);
            if (level < 2)
            {
                // Before the next level the full vehicle fades back to transparent; the last level
                // skips this because the game ends.
                Until(() => full.color.a == 0f);
            }
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
