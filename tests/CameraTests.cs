/*
 * Checks that a follow camera finds its target, either an object named Bot or the object holding a
 * SeatManager, and then keeps a fixed offset above and behind it while limiting how fast it turns.
 * Each case clears the static world list and builds a fresh world before making the camera, so
 * objects from an earlier case can't become the target.
 */
using Jankenbots.Prototype;
using UnityEngine;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// The camera is built as an object named Main Camera carrying FollowCamera. No target is set,
    /// so it must find one on its own during a frame.
    /// </summary>
    static FollowCamera Camera()
    {
        return new GameObject("Main Camera").AddComponent<FollowCamera>();
    }

    [Fact]
    public void ChaseCameraTrailsItsTargetAndRateLimitsItsTurn()
    {
        World.All.Clear();
        new World("camera");
        var bot = new GameObject("Bot");
        bot.transform.position = new Vector3(3f, 0f, 4f);
        FollowCamera camera = Camera();
        World.Frame();
        // (3, 8, -8) is the bot's (3, 0, 4) plus an offset of (0, 8, -12). After its first frame
        // the camera is already there, aimed at the point 1 above the bot.
        Play.Near(new Vector3(3f, 8f, -8f), camera.transform.position);
        Play.Near((new Vector3(3f, 1f, 4f) - camera.transform.position).normalized, camera.transform.forward);

        bot.transform.position = new Vector3(13f, 0f, 4f);
        Quaternion before = camera.transform.rotation;
        World.Frame();
        // The bot jumps 10 along x. One frame later the camera has moved only part of the way: it
        // has left x 3 but not reached x 13.
        Assert.InRange(camera.transform.position.x, 3.01f, 12.9f);
        // The upper bound is a turn of 180 degrees per second over one 0.02-second frame, 3.6
        // degrees, plus a little slack. The lower bound shows the camera did turn.
        Assert.InRange(Quaternion.Angle(before, camera.transform.rotation), 0.1f, 180f * 0.02f + 0.01f);

        // No object by the fallback name: the SeatManager's object is taken.
        World.All.Clear();
        new World("seat only");
        var other = new GameObject("Other");
        other.AddComponent<SeatManager>();
        other.transform.position = new Vector3(-5f, 0f, 0f);
        camera = Camera();
        World.Frame();
        // (-5, 8, -12) is the SeatManager object's (-5, 0, 0) plus the same (0, 8, -12) offset.
        Play.Near(new Vector3(-5f, 8f, -12f), camera.transform.position);

        // Neither yet: the camera waits, then takes the target once it appears.
        World.All.Clear();
        new World("empty");
        camera = Camera();
        Play.Frames(3);
        // With no candidate in the world, three frames pass with no target and no error.
        Assert.Null(camera.target);
        var late = new GameObject("Bot");
        before = camera.transform.rotation;
        World.Frame();
        Assert.Same(late.transform, camera.target);
        // The first turn toward the late target obeys the same per-frame limit as before.
        Assert.InRange(Quaternion.Angle(before, camera.transform.rotation), 0.1f, 180f * 0.02f + 0.01f);
    }
}
