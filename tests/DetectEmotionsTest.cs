/*
 * Runs DetectEmotions with six or three pictures, each carrying an EmotionsList of two emotion
 * indices, and four faces. The left pair of faces (x -4) answers a picture's first emotion and the
 * right pair (x 4) answers its second. For three pictures, the test taps the face in each pair
 * that shows the wanted emotion. That face must end at y 0, while the other face ends at x -12 on
 * the left or 12 on the right.
 */
using System.Linq;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class DetectEmotionsTest : GameTest
{
    [Theory]
    [InlineData(6)]
    [InlineData(3)]
    public void FindsBothEmotionsOfThreePicturesWhileAWrongFaceSlidesAway(int pictures)
    {
        DetectEmotions game = new GameObject("game").AddComponent<DetectEmotions>();
        game._goodFXClip = Clip("good");
        game._endGameFXClip = Clip("end");
        game._badFXClip = Clip("bad");
        game.goodEffect = Effect("good");
        game.endGameEffect = Effect("end");
        string[] emotions = { "sad", "angry", "scared", "calm", "happy", "proud" };
        game.faces = Enumerable.Range(0, 4).Select(i => Seq("face" + i, null, emotions)).ToArray();
        game.picture = Seq("picture", null, pictures);
        int[][] pairs = { new[] { 0, 4 }, new[] { 1, 2 }, new[] { 3, 5 }, new[] { 4, 0 }, new[] { 5, 3 }, new[] { 2, 1 } };
        game.emotionsList = game.picture.children.Select((p, i) => p.AddComponent<EmotionsList>()).ToArray();
        for (int i = 0; i < 6; i++)
        {
            // With three pictures, i % pictures wraps, so pairs 3 to 5 overwrite the first three
            // lists: picture 0 ends with 4 and 0, picture 1 with 5 and 3, and picture 2 with 2 and
            // 1.
            game.emotionsList[i % pictures].emotion1Index = pairs[i][0];
            game.emotionsList[i % pictures].emotion2Index = pairs[i][1];
            // Faces 0 and 1 sit at x -4 and faces 2 and 3 at x 4; odd-numbered faces are at y 2
            // and even-numbered ones at y 0.
            game.faces[i % 4].transform.position = new Vector3(i % 4 < 2 ? -4f : 4f, i % 2 * 2f);
        }

        Host.Frame();
        for (int asked = 0; asked < 3; asked++)
        {
            // A picture is ready when it is at full scale and face 3 is at x 4.
            Until(() => game.picture.transform.localScale.x == 1f && game.faces[3].transform.position.x == 4f);
            EmotionsList shown = game.picture.CurrentChild.GetComponent<EmotionsList>();
            for (int side = 0; side < 2; side++)
            {
                string emotion = emotions[side == 0 ? shown.emotion1Index : shown.emotion2Index];
                ObjectSequence[] pair = game.faces.Skip(side * 2).Take(2).ToArray();
                // Single requires exactly one face of the pair to show the wanted emotion.
                ObjectSequence good = pair.Single(f => f.CurrentChild.name == emotion);
                ObjectSequence other = pair.Single(f => f != good);
                // Only on the second picture's right side, the other face is tapped first; it must
                // log Bad click! and reach x 12.
                if (asked == 1 && side == 1)
                {
                    Host.Tap(other.gameObject);
                    Assert.Equal("Bad click!", log.Last());
                    Until(() => other.transform.position.x == 12f);
                }
                Host.Tap(good.gameObject);
                Assert.Equal("Good click!", log.Last());
                Until(() => Clones("good") == 1);
                Assert.Equal(0f, good.transform.position.y);
                Assert.Equal(side == 0 ? -12f : 12f, other.transform.position.x);
                // Waiting for the good clone to disappear keeps the next side's check for one
                // clone exact.
                Until(() => Clones("good") == 0);
            }
            if (asked < 2)
            {
                // Between pictures the picture's scale must drop to zero.
                Until(() => game.picture.transform.localScale.x == 0f);
            }
        }
        Until(() => game == null);
        Assert.Equal("END GAME GOOD!", log.Last());
    }
}
