using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

// The engine stand-in's worlds are static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the panels as a user does, in worlds built by the example's scene.</summary>
static class Play
{
    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) World.Frame();
    }

    public static void Click(World world, string label)
    {
        world.Clicks.Add(label);
        World.Frame();
    }

    /// <summary>Clicks Host in the world and returns the join code its share box shows.</summary>
    public static string Host(World world)
    {
        Click(world, "Host");
        World.Frame();
        return world.Screen.Single(line => line.StartsWith("field: ")).Substring("field: ".Length);
    }

    public static void Join(World world, string code)
    {
        world.TypedText = code;
        Click(world, "Join");
        World.Frame();
    }

    /// <summary>Worlds built by the example's scene, the first hosting and the rest joined to it.</summary>
    public static World[] Joined(string player, int players)
    {
        World[] worlds = Scene.Build(player, players);
        string code = Host(worlds[0]);
        for (int i = 1; i < players; i++) Join(worlds[i], code);
        return worlds;
    }

    public static T Get<T>(World world, string name)
    {
        World.Current = world;
        return GameObject.Find(name).GetComponent<T>();
    }

    /// <summary>The world's copy of the player object that the client owns.</summary>
    public static GameObject PlayerOf(World world, ulong owner) =>
        world.Objects.Single(o => o.name == "Player" && o.GetComponent<NetworkObject>().OwnerClientId == owner);

    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True((expected - actual).magnitude <= tolerance, $"expected {expected}, got {actual}");
}
