// The start: does Unity's part for the two scenes (builds the scene root, runs the frames).
using System;
using UnityEngine;

public static class Player
{
    public static int Main(string[] args)
    {
        Console.Error.WriteLine("usage: Player display -session \"<session string>\" | screenshoter -job <job.json> -outputPath <dir>");
        return 2;
    }
}
