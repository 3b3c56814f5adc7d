/*
 * Checks the connection panel and seats across worlds. The host gets a six-character join code and
 * is both server and client 0. A join needs a code, fails on an unknown one and connects with the
 * host's code as client 1. Seats go to claimers in order, every world shows the same seat line,
 * and Leave or Disconnect frees the seat.
 */
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class MultiplayerTests
{
    [Fact]
    public void HostShowsJoinCodeAndIsServerAndClientZero()
    {
        World[] worlds = Scene.Build("capsule");
        string code = Play.Host(worlds[0]);

        // The code is six characters, capital letters or digits.
        Assert.Matches("^[A-Z0-9]{6}$", code);
        Assert.Equal(new[] { "label: JANKENBOTS — M1 connectivity", "label: Hosting. Join code: " + code,
            "label: Share this join code:", "field: " + code, "button: Disconnect" }, worlds[0].Screen.GetRange(0, 5));
        var manager = Play.Get<NetworkManager>(worlds[0], "NetworkManager");
        Assert.True(manager.IsHost && manager.IsServer);
        // The host is also client 0.
        Assert.Equal(0UL, manager.LocalClientId);
    }

    [Fact]
    public void JoinNeedsACodeRejectsUnknownOnesAndConnectsWithTheHostsCode()
    {
        World[] worlds = Scene.Build("capsule");
        string code = Play.Host(worlds[0]);
        var manager = Play.Get<NetworkManager>(worlds[1], "NetworkManager");

        // Clicking Join with an empty code field only shows a prompt.
        Play.Click(worlds[1], "Join");
        World.Frame();
        Assert.Contains("label: Enter a join code first.", worlds[1].Screen);

        Play.Join(worlds[1], "NOT0NE");
        // An unknown code shows an error label, and the world does not become a client.
        Assert.Contains("label: Bad code / Relay error — see console.", worlds[1].Screen);
        Assert.False(manager.IsClient);

        Play.Join(worlds[1], code);
        Assert.True(manager.IsClient);
        // The first client to join after the host gets id 1.
        Assert.Equal(1UL, manager.LocalClientId);
        // The joined client's player object exists in both the host's world and its own.
        Assert.NotNull(Play.PlayerOf(worlds[0], 1));
        Assert.NotNull(Play.PlayerOf(worlds[1], 1));
    }

    [Fact]
    public void SeatsAreClaimedLeftFirstSharedByAllAndFreedOnLeaveAndDisconnect()
    {
        World[] worlds = Play.Joined("capsule", 3);

        // Claims are clicked in the order world 1, then world 0, then world 2. World 1 gets Left,
        // world 0 gets Right, and world 2 finds no seat left.
        Play.Click(worlds[1], "Claim");
        Play.Click(worlds[0], "Claim");
        Play.Click(worlds[2], "Claim");
        World.Frame();
        foreach (World world in worlds)
        {
            // Every world shows the same seat line, naming holders by client id.
            Assert.Contains("label: Left: #1   Right: #0", world.Screen);
        }
        Assert.Contains("label: You hold: Left", worlds[1].Screen);
        Assert.Contains("label: You hold: Right", worlds[0].Screen);
        Assert.Contains("label: You hold: none (spectator)", worlds[2].Screen);

        Play.Click(worlds[0], "Leave");
        World.Frame();
        // Leave frees only the leaving client's seat.
        Assert.Contains("label: Left: #1   Right: free", worlds[2].Screen);

        Play.Click(worlds[1], "Disconnect");
        World.Frame();
        // A disconnect frees the seat held by client 1, and both remaining worlds show it free.
        Assert.Contains("label: Left: free   Right: free", worlds[0].Screen);
        Assert.Contains("label: Left: free   Right: free", worlds[2].Screen);
    }
}
