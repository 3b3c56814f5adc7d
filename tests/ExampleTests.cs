/*
 * Feeds the example program a script of text commands for the capsule player and checks what it
 * prints and what it changes. The script has a screen dump, a state dump, one unknown command, a
 * field set on a part and keys held in the second world.
 */
using System;
using System.IO;
using Jankenbots.Prototype;
using UnityEngine;
using Xunit;

public class ExampleTests
{
    [Fact]
    public void ExampleReadsCommandsPrintsScreenAndStateAndSkipsBadLines()
    {
        var output = new StringWriter();
        TextWriter console = Console.Out;
        // Console output is captured for the assertions. It is restored in finally so a failing
        // run can't leave later tests writing into this buffer.
        Console.SetOut(output);
        try
        {
            Program.Run(new StringReader("run 1\nscreen 0\nstate 0\nfly 0 away\nset 0 LeftTread debugAutoDriveFull true\nhold 1 w shift\n"), "capsule");
        }
        finally
        {
            Console.SetOut(console);
        }

        string printed = output.ToString();
        Assert.Contains("button: Host", printed);
        // Carriage returns are removed so the empty field line matches with either line ending.
        Assert.Contains("field: \n", printed.Replace("\r", ""));
        Assert.Contains("button: Join", printed);
        Assert.Contains("Main Camera: pos (0.00, 8.00, -12.00)", printed);
        // Split gives two pieces only when "usage:" appears exactly once, which here comes from
        // the single unknown command fly.
        Assert.Equal(2, printed.Split("usage:").Length);
        Assert.True(Play.Get<TreadPart>(World.All[0], "LeftTread").debugAutoDriveFull);
        Assert.True(World.All[1].Keyboard.wKey.isPressed && World.All[1].Keyboard.leftShiftKey.isPressed);
        // Hold reaches only the world it names: world 0's W stays up.
        Assert.False(World.All[0].Keyboard.wKey.isPressed);
    }
}
