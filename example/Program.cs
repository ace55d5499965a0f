using System.Threading;
using UnityEngine;

// The start: builds the Intro level and runs its first frames.
public static class Program
{
    public static void Main()
    {
        Scene.Build("http://127.0.0.1:1");
        for (int i = 0; i < 10; i++)
        {
            Player.Frame();
            Thread.Sleep(10);
        }
    }
}
