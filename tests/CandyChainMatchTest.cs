/*
 * Plays a CandyChainMatch game through two chains of six candies. In each chain the player colours
 * candies 3 to 5 by tapping the circle that shows the colour of the candy two places earlier.
 * Private fields are filled through Set, and each of the three circles gets six children coloured
 * in candyColors order plus a hidden border. Fireworks must be active after each chain, and the
 * first chain is followed by a fade before the second.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class CandyChainMatchTest : GameTest
{
    [Fact]
    public void FinishesAChainOfEachCandyKindByTappingTheNextColor()
    {
        CandyChainMatch game = new GameObject("game").AddComponent<CandyChainMatch>();
        Color[] colors = { Color.red, Color.green, Color.blue, Color.black, new Color(1f, 1f, 0f), new Color(1f, 0f, 1f) };
        Set(game, "goodSFX", Clip("good"));
        Set(game, "badSFX", Clip("bad"));
        game._endGameFXClip = Clip("end");
        Set(game, "starsFX", Effect("stars"));
        game.endGameEffect = Effect("end");
        GameObject fireworks = Hidden("fireworks");
        Set(game, "fireworks", fireworks);
        Set(game, "candyColors", colors);
        Set(game, "candyPrefab", Seq("candy", prefabs.transform, "lollipop", "bonbon"));
        ObjectSequence[] places = Enumerable.Range(0, 6).Select(i => Seq("place" + i, null, "lollipop", "bonbon")).ToArray();
        // The six placeholders start inactive.
        places.ToList().ForEach(p => p.gameObject.SetActive(false));
        Set(game, "candies", places);
        ObjectSequence[] circles = Enumerable.Range(0, 3).Select(i => Seq("circle" + i, null, 6)).ToArray();
        foreach (ObjectSequence circle in circles)
        {
            Hidden("border", circle.transform);
            // A circle's child at index k takes colour k, so the child a circle is showing decides
            // which colour it offers.
            circle.children.ToList().ForEach(c => c.GetComponent<SpriteRenderer>().color = colors[circle.children.ToList().IndexOf(c)]);
        }
        Set(game, "circles", circles);

        Host.Frame();
        for (int chain = 0; chain < 2; chain++)
        {
            // The candies in play are the clones of candyPrefab, and each chain must have exactly
            // six.
            ObjectSequence[] candies = Object.FindObjectsOfType<ObjectSequence>().Where(s => s.name == "candy(Clone)").ToArray();
            Assert.Equal(6, candies.Length);
            for (int i = 3; i < 6; i++)
            {
                Host.Run(0.3f);
                // After 0.3 seconds the candy waiting to be coloured is not yet at full scale.
                Assert.NotEqual(1f, candies[i].transform.localScale.x);
                // For example, candy 3 must take candy 1's colour and candy 5 candy 3's.
                Color next = candies[i - 2].CurrentChild.GetComponent<SpriteRenderer>().color;
                ObjectSequence right = circles.Single(c => c.CurrentChild.GetComponent<SpriteRenderer>().color == next);
                if (i == 3)
                {
                    ObjectSequence wrong = circles.First(c => c != right);
                    // Seen records whether the border was ever shown, so the test can check that
                    // the wrong circle's border flashed and was hidden again.
                    Seen border = wrong.transform.Find("border").gameObject.AddComponent<Seen>();
                    Host.Tap(wrong.gameObject);
                    Assert.Equal("Bad!", log.Last());
                    Assert.True(border.seen && !border.gameObject.activeSelf);
                }
                int seen = log.Count;
                Host.Tap(right.gameObject);
                // The log is read at the index right after the tap, since further entries may
                // follow the good one.
                Assert.Equal("Good!", log[seen]);
                Assert.Equal(1f, candies[i].transform.localScale.x);
                Assert.Equal(next, candies[i].CurrentChild.GetComponent<SpriteRenderer>().color);
            }
            Assert.True(fireworks.activeSelf);
            if (chain == 0)
            {
                // FadeInOut sits between the two chains.
                FadeInOut();
            }
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
