/*
 * Plays a few networked scenes frame by frame and checks how players move. A capsule is pushed by
 * the server from its owner's keys and capped in speed. An avatar is moved by its owner, with the
 * Speed animation value matching in the host's copy. A chassis is driven by its treads only while
 * a seated pilot, or the tread's debug auto-drive, pushes it. Keys are pressed per world, and
 * positions are compared between the host's and the client's copies of one player.
 */
using Jankenbots.Prototype;
using UnityEngine;
using Xunit;

public class MovementTests
{
    [Fact]
    public void CapsuleIsPushedByTheServerFromItsOwnersKeysOnly()
    {
        World[] worlds = Play.Joined("capsule", 2);
        var onHost = Play.PlayerOf(worlds[0], 1).GetComponent<Rigidbody>();
        var onClient = Play.PlayerOf(worlds[1], 1).GetComponent<Rigidbody>();

        // The host's D must not steer client 1's capsule, so the x velocity is checked to be
        // exactly 0 below.
        worlds[0].Keyboard.dKey.isPressed = true;
        worlds[1].Keyboard.wKey.isPressed = true;
        Play.Frames(100);
        Vector3 capped = onHost.linearVelocity;
        // The cap is applied before the step's own force is integrated: 8 m/s plus 40 N / 1 kg × 0.02 s.
        Assert.InRange(capped.z, 7.99f, 8.81f);
        Assert.Equal(0f, capped.x);
        Play.Frames(20);
        // The velocity is unchanged after 20 more frames, so it is held at the cap rather than
        // still growing.
        Assert.Equal(capped, onHost.linearVelocity);
        // Only the host simulates this body. The client's copy is kinematic, and its position
        // still matches the host's.
        Assert.True(onClient.isKinematic);
        Assert.False(onHost.isKinematic);
        Play.Near(onHost.transform.position, onClient.transform.position);

        worlds[1].Keyboard.wKey.isPressed = false;
        Play.Frames(120);
        // Once W is released the capsule comes fully to rest within 120 frames.
        Assert.Equal(Vector3.zero, onHost.linearVelocity);
    }

    [Fact]
    public void AvatarIsMovedByItsOwnerAndAnimatedInEveryWorld()
    {
        World[] worlds = Play.Joined("avatar", 2);
        GameObject mine = Play.PlayerOf(worlds[1], 1), onHost = Play.PlayerOf(worlds[0], 1);
        Animator hostAnimator = onHost.GetComponent<PlayerAvatar>().GetComponentInChildren<Animator>();
        Play.Frames(60);
        // Client 1 spawns on a circle of radius 3 at 1.3 radians: (3 cos 1.3, 0, 3 sin 1.3), about
        // (0.80, 0, 2.89).
        Play.Near(new Vector3(3f * Mathf.Cos(1.3f), 0f, 3f * Mathf.Sin(1.3f)), mine.transform.position);
        Assert.InRange(hostAnimator.GetFloat("Speed"), 0f, 0.1f);

        Vector3 start = mine.transform.position;
        worlds[1].Keyboard.wKey.isPressed = true;
        Play.Frames(30);
        Vector3 moved = mine.transform.position - start;
        // The upper bound is 5 m/s for 30 frames of 0.02 s, that is 3 m. The lower bound leaves
        // room for speeding up.
        Assert.InRange(moved.z, 2.7f, 5f * 30 * 0.02f);
        Assert.Equal(0f, moved.x);
        Play.Near(mine.transform.position, onHost.transform.position);
        // The host's copy reports a Speed near 5, although only the owner's world reads the keys.
        Assert.InRange(hostAnimator.GetFloat("Speed"), 4.5f, 5.01f);

        worlds[1].Keyboard.wKey.isPressed = false;
        worlds[1].Keyboard.dKey.isPressed = true;
        Play.Frames(30);
        // Holding D alone turns the avatar to face +x, and the host's copy faces the same way.
        Play.Near(new Vector3(1f, 0f, 0f), mine.transform.forward);
        Play.Near(mine.transform.forward, onHost.transform.forward);

        worlds[1].Keyboard.dKey.isPressed = false;
        Play.Frames(60);
        Assert.InRange(hostAnimator.GetFloat("Speed"), 0f, 0.1f);
    }

    [Fact]
    public void TreadPushesTheChassisOnlyForItsSeatedPilot()
    {
        World[] worlds = Play.Joined("capsule", 3);
        var chassis = Play.Get<Rigidbody>(worlds[0], "Bot");
        // The first claim takes the Left seat, so world 1 pilots LeftTread.
        Play.Click(worlds[1], "Claim");
        World.Frame();

        worlds[2].Keyboard.wKey.isPressed = true;
        Play.Frames(10);
        // World 2 holds no seat, so its W moves nothing.
        Assert.Equal(Vector3.zero, chassis.linearVelocity);

        worlds[1].Keyboard.wKey.isPressed = true;
        Play.Frames(10);
        Assert.True(chassis.linearVelocity.z > 0.5f);
        // Only the left seat is filled, so one tread pushes and the chassis yaws as well as moves.
        Assert.True(chassis.angularVelocity.y > 0.1f);

        Vector3 v = chassis.linearVelocity, w = chassis.angularVelocity;
        worlds[1].Keyboard.leftShiftKey.isPressed = true;
        Play.Frames(10);
        // Holding Shift lowers both the linear and the angular speed over the next 10 frames.
        Assert.True(chassis.linearVelocity.magnitude < v.magnitude && chassis.angularVelocity.magnitude < w.magnitude);

        worlds[1].Keyboard.leftShiftKey.isPressed = worlds[1].Keyboard.wKey.isPressed = false;
        worlds[1].Keyboard.aKey.isPressed = true;
        World.Frame();
        w = chassis.angularVelocity;
        Vector3 forward = Play.Get<Transform>(worlds[0], "LeftTread").forward;
        Play.Frames(10);
        Vector3 lean = chassis.angularVelocity - w;
        // Over 10 frames, A alone adds an angular velocity of 800/300 × 0.2, about 0.53, about the
        // tread's backward axis. The check allows 0.05 of error.
        Play.Near(forward * -(800f / 300f * 0.2f), lean, 0.05f);

        worlds[1].Keyboard.aKey.isPressed = false;
        worlds[1].Keyboard.wKey.isPressed = true;
        World.Frame();
        Play.Click(worlds[1], "Leave");
        World.Frame();
        v = chassis.linearVelocity;
        Play.Frames(10);
        // After Leave, the still-held W no longer pushes, and the velocity stays exactly as it
        // was.
        Assert.Equal(v, chassis.linearVelocity);

        Play.Get<TreadPart>(worlds[0], "LeftTread").debugAutoDriveFull = true;
        Play.Frames(10);
        // The auto-drive flag pushes the chassis with no pilot seated.
        Assert.True(chassis.linearVelocity.magnitude > v.magnitude + 0.5f);
    }
}
