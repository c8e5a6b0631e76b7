/*
 * Main registers the code-built scenes, loads "Title", then passes each non-blank input line to
 * Run as words until input ends or a quit is requested. Run either steps frames while Hold turns
 * the remaining words into held Input state, or sends a pointer event or value to an active object
 * found by name. A handled line prints the summary from Status; a failed one prints "?" and the
 * line.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Does Unity's part for the scripts: loads the title, then reads commands from
// standard input, one a line, runs frames at 60 a second and prints a status
// line after each command. The commands are in README.md.
public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        SceneManager.LoadScene("Title");

        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            bool done;
            // Only FormatException, which Number throws on bad text, is caught, and it fails just
            // this line.
            try { done = Run(words); }
            catch (FormatException) { done = false; }
            Console.WriteLine(done ? Status() : $"? {line}");
        }
    }

    static bool Run(string[] words)
    {
        // A leading integer steps that many 1/60 s frames with the inputs held throughout. For "30
        // D Jump", it releases what the last frame command held, holds D and the Jump button, and
        // runs 30 steps, stopping early on a quit.
        if (int.TryParse(words[0], out int frames))
        {
            Input.ReleaseAll();
            foreach (string input in words.Skip(1)) Hold(input);
            for (int i = 0; i < frames && !Application.quitRequested; i++) Engine.Step(1f / 60f);
            return true;
        }

        // Find skips inactive objects, so a hidden overlay or a closed menu can't be targeted.
        GameObject target = words.Length > 1 ? GameObject.Find(words[1]) : null;
        if (target == null) return false;
        var pointer = new PointerEventData();
        switch (words[0])
        {
            case "click":
                // A target without the handler is ignored, but the command still counts as done.
                target.GetComponent<IPointerClickHandler>()?.OnPointerClick(pointer);
                return true;
            case "enter":
                target.GetComponent<IPointerEnterHandler>()?.OnPointerEnter(pointer);
                return true;
            case "exit":
                target.GetComponent<IPointerExitHandler>()?.OnPointerExit(pointer);
                return true;
            // With "set Name 2.9", a slider takes 2.9 and a dropdown takes 2, the value truncated;
            // any other target fails.
            case "set" when words.Length == 3:
                float value = Number(words[2]);
                if (target.GetComponent<Slider>() is Slider slider) slider.value = value;
                else if (target.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) dropdown.value = (int)value;
                else return false;
                return true;
        }
        return false;
    }

    // A KeyCode name, Axis=value, scroll=v, mouse=x,y (a world point), mouseN, or a virtual button.
    static void Hold(string input)
    {
        string[] pair = input.Split('=');
        // The order matters. "mouse=" and "scroll=" are caught before the generic axis case, and
        // "mouse1" becomes KeyCode.Mouse0 + 1 before any name lookup. Since Enum.TryParse accepts
        // numeric text, a word starting with a digit is held as a virtual button.
        if (pair.Length == 2 && pair[0] == "mouse")
        {
            string[] xy = pair[1].Split(',');
            // World units become pixels through the main camera: with the camera at (10, 2), world
            // (10, 2) maps to the screen centre (960, 540).
            Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(Number(xy[0]), Number(xy[1])));
        }
        else if (pair.Length == 2 && pair[0] == "scroll") Input.mouseScrollDelta = new Vector2(0f, Number(pair[1]));
        else if (pair.Length == 2) Input.SetAxis(pair[0], Number(pair[1]));
        else if (input.StartsWith("mouse") && int.TryParse(input.Substring(5), out int button)) Input.Hold(KeyCode.Mouse0 + button);
        else if (Enum.TryParse(input, out KeyCode key) && !char.IsDigit(input[0])) Input.Hold(key);
        else Input.Hold(input);
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static string Status()
    {
        var s = new StringBuilder($"[{SceneManager.GetActiveScene().name}]");
        var player = UnityEngine.Object.FindFirstObjectByType<PlayerControl>();
        if (player != null)
            s.Append($" player {(Vector2)player.transform.position}{(player.IsGrounded ? " grounded" : "")}{(player.IsPushing ? " pushing" : "")} keys {player.CheckKeys()}");
        var spider = UnityEngine.Object.FindFirstObjectByType<SpiderCompanion>();
        if (spider != null)
            s.Append($" | spider {(spider.isUnlocked ? "" : "locked ")}{spider.state} {(Vector2)spider.transform.position}");
        if (GameObject.Find("PromptVisual") is GameObject prompt)
            s.Append($" | prompt \"{prompt.GetComponent<TMP_Text>().text}\"");
        // A banner counts only while its CanvasGroup alpha is above 0, and the first TMP_Text
        // below it is shown.
        foreach (string name in new[] { "TutorialBanner", "RappelBanner", "ObjectiveBanner" })
            if (GameObject.Find(name) is GameObject banner && banner.GetComponent<CanvasGroup>().alpha > 0f)
                s.Append($" | {name} \"{banner.GetComponentInChildren<TMP_Text>().text}\"");
        if (GameObject.Find("MenuPanel") != null) s.Append(" | menu open");
        return s.Append($" | time scale {Time.timeScale}").ToString();
    }
}
