using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

// The start: the servers' stand-in, the Intro level, and typed lines for clicks, typing and the back key.
public static class Program
{
    public static void Main()
    {
        using (Servers servers = new Servers())
        {
            Scene.Build(servers.Url);
            RunAndShow();
            string line;
            // Ends when a script calls Application.Quit, which sets HasQuit, or when input runs
            // out.
            while (!Player.HasQuit && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // The " = " form is checked before the two-word form. For "Number = abc", equals
                // is 6, so Type gets "Number" and "abc", although Split would give three words.
                int equals = line.IndexOf(" = ");
                string[] words = line.Split(' ');
                if (line == "Escape")
                    Player.Press(KeyCode.Escape);
                else if (equals > 0)
                    Type(line.Substring(0, equals), line.Substring(equals + 3));
                else if (words.Length == 2)
                {
                    GameObject found = Shown(words[0]);
                    if (found != null) found.SendMessage(words[1]);
                }
                else
                    Console.WriteLine("Type '<Object> <Method>', '<Object> = <text>' or 'Escape'.");
                RunAndShow();
            }
        }
    }

    static GameObject Shown(string name)
    {
        GameObject found = GameObject.Find(name);
        if (found == null) Console.WriteLine("No object named " + name + " is shown.");
        return found;
    }

    static void Type(string name, string text)
    {
        GameObject found = Shown(name);
        if (found == null) return;
        InputField field = found.GetComponent<InputField>();
        Text label = found.GetComponent<Text>();
        if (field != null) field.text = text;
        else if (label != null) label.text = text;
        else Console.WriteLine(name + " takes no text.");
    }

    // Runs frames until no coroutine waits any more (at most about 10 s), then prints the screen.
    static void RunAndShow()
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        do
        {
            Player.Frame();
            Thread.Sleep(10);
        } while (Player.Waiting && DateTime.Now < end);

        Console.WriteLine("---- " + Application.loadedLevelName + " ----");
        foreach (GameObject o in Player.Objects)
        {
            if (!o.activeInHierarchy) continue;
            string indent = "";
            for (GameObject p = o.parent; p != null; p = p.parent) indent += "  ";
            InputField field = o.GetComponent<InputField>();
            Text label = o.GetComponent<Text>();
            string text = field != null ? ": " + field.text : label != null ? ": " + label.text : "";
            Console.WriteLine(indent + o.name + text);
        }
    }
}
