// The start: builds the first scene and plays the commands read from standard input.
using System;

public static class Program
{
    public static void Main()
    {
        GameStart.CreateFirstScene();
        GameStart.Run(Console.In, Console.Out);
    }
}
