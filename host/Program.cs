// The start of the table game: does Unity's part. It loads the title scene, then reads one
// command a line from standard input until `quit` or the end of the input.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--data") Application.persistentDataPath = args[i + 1];
            if (args[i] == "--seed") UnityEngine.Random.InitState(int.Parse(args[i + 1]));
        }
        bool qQuit = false;
        Application.quitting += () => qQuit = true;

        Table.start();
        string line;
        while (!qQuit && (line = Console.ReadLine()) != null)
            Table.command(line);
        return 0;
    }
}
