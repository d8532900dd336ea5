// The start: the host's (Unity's) part and no more. It loads a scene of Scenes.List, reads typed commands from
// standard input, one a line, runs frames of the engine stand-in with the keys held, and prints the screen as text.
using System;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? int.Parse(args[0]) : 0);
        Console.Write(Screen());
        for (string line; !Application.quit && (line = Console.ReadLine()) != null;)
            if (Run(line)) Console.Write(Screen());
    }

    public static void Start(int scene)
    {
        SceneManager.scenes = Scenes.List;
        SceneManager.LoadScene(scene);
        Engine.EndFrame();
    }

    // `N KEY...`: N frames of 1/60 s with those keys held; `mouse X Y`: the mouse at that pixel; `click NAME`: a button.
    public static bool Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 3 && words[0] == "mouse" && float.TryParse(words[1], out var x) && float.TryParse(words[2], out var y))
            Input.mousePosition = new Vector3(x, y, 0f);
        else if (words.Length == 2 && words[0] == "click")
        {
            var button = GameObject.Find(words[1])?.GetComponent<Button>();
            if (button == null)
            {
                Console.WriteLine($"no button {words[1]} on the screen");
                return false;
            }
            button.onClick();
            Engine.EndFrame();
        }
        else if (words.Length > 0 && int.TryParse(words[0], out var frames) && words.Skip(1).All(w => Enum.IsDefined(typeof(KeyCode), w)))
        {
            var keys = words.Skip(1).Select(Enum.Parse<KeyCode>).ToArray();
            for (int i = 0; i < frames && !Application.quit; i++)
            {
                Input.Hold(keys);
                Engine.Frame(1f / 60f);
            }
        }
        else
        {
            Console.WriteLine($"can't read: {line}");
            return false;
        }
        return true;
    }

    // The scene, the frame and the time scale, then a line for each active object: name, x, z and what it shows.
    public static string Screen()
    {
        var screen = new StringBuilder($"scene {SceneManager.current} frame {Time.frameCount} timeScale {Time.timeScale:0.00}\n");
        foreach (var g in Engine.objects.Where(g => g.activeInHierarchy))
        {
            var p = g.transform.position;
            screen.Append($"{g.name} x={p.x:0.00} z={p.z:0.00}");
            if (g.GetComponent<TextMeshProUGUI>() is { } text) screen.Append($" \"{text.text?.Replace("\n", " / ")}\"");
            if (g.GetComponent<Animator>() is { } animator) screen.Append(string.Concat(animator.bools.Where(b => b.Value).Select(b => " " + b.Key)));
            foreach (var value in g.GetComponent<Renderer>()?.material?.values ?? new())
                screen.Append($" {value.Key}={(value.Value is float f ? f.ToString("0.000") : value.Value)}");
            if (g.GetComponent<LineRenderer>() is { positionCount: > 0 } line)
                screen.Append($" points={line.positionCount} from {line.GetPosition(0)} to {line.GetPosition(line.positionCount - 1)}");
            if (g.GetComponent<Light>() is { } light) screen.Append($" light={light.intensity:0.00}");
            if (g.GetComponent<Canvas>() is { } canvas) screen.Append(canvas.enabled ? " shown" : " hidden");
            if (g.GetComponent<swordEntity>() is { } sword) screen.Append($" speeds={sword.rotatespeed},{sword.followspeed}");
            screen.AppendLine();
        }
        return screen.ToString();
    }
}
