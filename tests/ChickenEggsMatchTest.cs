/*
 * Drives a ChickenEggsMatch component through two levels of three chickens each, after filling its
 * fields through Set or by direct assignment. Each egg holds one ObjectSequence per colour. Each
 * colour sequence has three parts, and every part gets a shape child. For every chicken, the test
 * finds the single egg whose colour and shape match the chicken's second child, taps the chicken
 * and then that egg, and checks the log, the stars clone and the egg's full part. After both
 * levels the component must be gone and the end message logged.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class ChickenEggsMatchTest : GameTest
{
    [Fact]
    public void JoinsEachChickensHalfWithItsEggOnTwoLevels()
    {
        ChickenEggsMatch game = new GameObject("game").AddComponent<ChickenEggsMatch>();
        string[] colors = { "red", "blue", "green" };
        string[] shapes = { "star", "moon", "heart" };
        // Builds one sprite per name with the given prefix, so shape sprites such as "up_moon" can
        // be split on '_' by Shape below, while egg colour sprites keep the bare colour name.
        Sprite[] Sprites(string[] names, string prefix) => names.Select(s => Host.MakeSprite(prefix + s)).ToArray();
        Sprite[] eggSprites = Sprites(colors, "");
        Sprite[] shapesUp = Sprites(shapes, "up_");
        Set(game, "goodSFX", Clip("good"));
        Set(game, "badSFX", Clip("bad"));
        game._endGameFXClip = Clip("end");
        Set(game, "starsFX", Effect("stars"));
        game.endGameEffect = Effect("end");
        Set(game, "eggSprites", eggSprites);
        Set(game, "shapesUp", shapesUp);
        Set(game, "shapesDown", Sprites(shapes, "down_"));
        Set(game, "shapesFull", Sprites(shapes, "full_"));
        GameObject half = Obj("half", prefabs.transform);
        // The prefab half gets a shape child at index 0, which is where Shape looks on the chicken
        // half that the loop reads.
        Obj("shape", half.transform).GetComponent<SpriteRenderer>().sprite = shapesUp[0];
        Set(game, "chickenHalfEggPrefab", half);
        GameObject[] chickens = Enumerable.Range(0, 3).Select(i => Obj("chicken" + i)).ToArray();
        Egg[] eggs = new Egg[3];
        for (int i = 0; i < 3; i++)
        {
            // Each chicken's first child is the hidden selection marker, so the loop reads the
            // chicken half at child index 1.
            Hidden("selected", chickens[i].transform);
            eggs[i] = Obj("egg" + i).AddComponent<Egg>();
            Set(eggs[i], "select", Obj("select", eggs[i].transform));
            eggs[i].children = colors.Select(c => Seq(c, eggs[i].transform, "full", "top", "bottom").gameObject).ToArray();
            for (int c = 0; c < 3; c++)
            {
                ObjectSequence color = eggs[i].children[c].GetComponent<ObjectSequence>();
                // Only part 1 of each colour gets the colour sprite, so a sprite named "red" lines
                // up with the egg colour child also named "red".
                color.children[1].GetComponent<SpriteRenderer>().sprite = eggSprites[c];
                color.children.ToList().ForEach(part => Obj("shape", part.transform));
            }
        }
        Set(game, "chickens", chickens);
        Set(game, "eggs", eggs);
        // Shape returns the text after '_' in the first child's sprite name, e.g. "down_star"
        // gives "star", or an empty string when that child is hidden.
        string Shape(Transform t) => Shown(t.GetChild(0).gameObject) ? t.GetChild(0).GetComponent<SpriteRenderer>().sprite.name.Split('_')[1] : "";
        string Look(Egg e) => e.CurrentChild.name + Shape(e.CurrentChild.GetComponent<ObjectSequence>().CurrentChild.transform);

        Host.Frame();
        for (int level = 1; level <= 2; level++)
        {
            for (int i = 0; i < 3; i++)
            {
                Transform chickenHalf = chickens[i].transform.GetChild(1);
                // Single fails unless exactly one egg matches: a half with sprite "blue" and shape
                // "up_star" needs one egg whose current colour and part read "bluestar".
                Egg egg = eggs.Single(e => Look(e) == chickenHalf.GetComponent<SpriteRenderer>().sprite.name + Shape(chickenHalf));
                if (i == 0)
                {
                    // On the first chicken only, a non-matching egg is tapped before the chicken,
                    // which must log Bad! and leave the selection marker off.
                    Host.Tap(eggs.First(e => e != egg).gameObject);
                    Host.Tap(chickens[i]);
                    Assert.Equal("Bad!", log.Last());
                    Assert.False(chickens[i].transform.GetChild(0).gameObject.activeSelf);
                }
                // A chicken tap on its own must turn its selection marker on.
                Host.Tap(chickens[i]);
                Assert.True(chickens[i].transform.GetChild(0).gameObject.activeSelf);
                Host.Tap(egg.gameObject);
                Assert.Equal("Good!", log.Last());
                // After 0.6 s exactly one stars clone must exist, and the egg's colour sequence
                // must show its full part; the extra second gives time before the next chicken.
                Host.Run(0.6f);
                Assert.Equal(1, Clones("stars"));
                Assert.Equal("full", egg.CurrentChild.GetComponent<ObjectSequence>().CurrentChild.name);
                Host.Run(1f);
            }
            if (level == 1)
            {
                // FadeInOut runs only between level 1 and level 2.
                FadeInOut();
            }
        }
        // The game object is expected to destroy itself after level two.
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
