/*
 * Checks that a CloudController on a three-look cloud stays at x 5 for the first frame and starts
 * moving left within about three seconds. It must reach between -15 and -14, then reappear at x 5
 * at the same height and show a different look.
 */
using Assets.Scripts;
using EduUtils.Visual;
using UnityEngine;
using Xunit;

public class CloudControllerTest : GameTest
{
    [Fact]
    public void WaitsDriftsLeftOffTheSkyAndComesBackWithAnotherLook()
    {
        ObjectSequence cloud = Seq("cloud", null, "small", "big", "long");
        cloud.transform.position = new Vector3(5f, 3f);
        cloud.gameObject.AddComponent<CloudController>();
        string look = Showing(cloud.gameObject);

        Host.Frame();
        Assert.Equal(5f, cloud.transform.position.x);
        Until(() => cloud.transform.position.x < 5f);
        Assert.InRange(Time.time, 0f, 3.1f);
        float left = 5f;
        // left keeps the smallest x seen. The wait ends once the cloud has been below zero and is
        // back at exactly 5.
        Until(() => (left = System.Math.Min(left, cloud.transform.position.x)) < 0f && cloud.transform.position.x == 5f);
        Assert.InRange(left, -15f, -14f);
        Assert.Equal(3f, cloud.transform.position.y);
        Assert.NotEqual(look, Showing(cloud.gameObject));
    }
}
