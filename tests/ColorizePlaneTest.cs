/*
 * Plays ColorizePlane with six plane parts and four crayons. Each part's target colour is read
 * from the matching leftPlanePartRenderers entry after the game has started. Parts 0 to 4 are
 * coloured by tapping the crayon first and then the part. Part 5 uses the other order, toggles its
 * selection and has a wrong crayon refused. Each part must end in its target colour with one good
 * effect clone, and the component must destroy itself after the last part.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ColorizePlaneTest : GameTest
{
    [Fact]
    public void ColorsEveryPartInEitherOrderWithAWrongPairRefused()
    {
        ColorizePlane game = new GameObject("game").AddComponent<ColorizePlane>();
        game._goodFXClip = Clip("good");
        game._badFXClip = Clip("bad");
        game._endGameFXClip = Clip("end");
        game._clickFXClip = Clip("click");
        game.goodEffect = Effect("good");
        game.endGameEffect = Effect("end");
        game.creyonColors = new[] { Color.red, Color.green, Color.blue, Color.black };
        game.specialColor = new Color(1f, 1f, 0f);
        game.creyons = Enumerable.Range(0, 4).Select(i => Obj("creyon" + i, null, i, -3f)).ToArray();
        game.creyonRenderers = game.creyons.Select(c => c.GetComponent<SpriteRenderer>()).ToArray();
        game.planeParts = Enumerable.Range(0, 6).Select(i => Obj("part" + i, null, i, 1f)).ToArray();
        game.planePartRenderers = game.planeParts.Select(p => p.GetComponent<SpriteRenderer>()).ToArray();
        game.leftPlanePartRenderers = Enumerable.Range(0, 6).Select(i => Obj("left" + i).GetComponent<SpriteRenderer>()).ToArray();
        for (int i = 0; i < 4; i++)
        {
            game.creyonRenderers[i].color = game.creyonColors[i];
        }

        Host.Frame();
        // Taps start only once the last crayon reports y -3, the height all crayons were created
        // at.
        Until(() => game.creyons[3].transform.position.y == -3f);
        for (int part = 0; part < 6; part++)
        {
            Color wanted = game.leftPlanePartRenderers[part].color;
            // The right crayon is the one whose renderer colour equals the wanted colour, so the
            // targets must be among the four crayon colours; wrong is any crayon of another
            // colour.
            GameObject creyon = game.creyons.First(c => c.GetComponent<SpriteRenderer>().color == wanted);
            GameObject wrong = game.creyons.First(c => c.GetComponent<SpriteRenderer>().color != wanted);
            SpriteRenderer shown = game.planePartRenderers[part];
            if (part == 5)
            {
                // The first tap on part 5 must mark it with the special colour at half alpha (1,
                // 1, 0, 0.5). A second tap must clear it to white, and a third selects it again.
                Host.Tap(game.planeParts[5]);
                Assert.Equal(new Color(1f, 1f, 0f, 0.5f), shown.color);
                Host.Tap(game.planeParts[5]);
                Assert.Equal(Color.white, shown.color);
                Host.Tap(game.planeParts[5]);
                // With the part selected, a crayon of another colour must log Bad click!, and the
                // right crayon then completes the pair.
                Host.Tap(wrong);
                Assert.Equal("Bad click!", log.Last());
                Host.Tap(creyon);
            }
            else
            {
                Host.Tap(creyon);
                Host.Tap(game.planeParts[part]);
            }
            Assert.Equal(wanted, shown.color);
            Assert.Equal(1, Clones("good"));
            // Gives the good effect 1.1 s; the next part again expects exactly one good clone.
            Host.Run(1.1f);
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
