using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>The engine's part: boots the first scene, runs frames, and delivers typed input.</summary>
    public static class Engine
    {
        public static Action<string> Output = Console.WriteLine;

        /// <summary>Starts at the main menu and runs frames until its loading screen is gone (at most <paramref name="maxFrames"/>).</summary>
        public static void Boot(int maxFrames = 3000)
        {
            EngineLoop.Reset();
            WelmeraThreadDispatcher.Clear(); // a new program: no job left from an earlier boot in this process
            Scenes.Register();
            SceneManager.LoadScene(SceneNames.MainMenu);
            int n = 0;
            while (n < maxFrames && !EngineLoop.QuitRequested && Object.FindObjectOfType<LoadingScreenController>() != null) { EngineLoop.Step(); n++; }
            Output($"[host] main menu {(Object.FindObjectOfType<LoadingScreenController>() == null ? "finished loading" : "still loading")} after {n} frames");
        }

        /// <summary>Runs one typed command; false once the program should end.</summary>
        public static bool Run(string line)
        {
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
            try
            {
                switch (parts[0])
                {
                    case "frames":
                        int n = int.Parse(parts[1]), i = 0;
                        for (; i < n && !EngineLoop.QuitRequested; i++) EngineLoop.Step();
                        var loading = Object.FindObjectOfType<LoadingScreenController>();
                        Output($"[host] ran {i} frames; frame {Time.frameCount}, scene {Scene()}{(loading != null ? $"; loading screen shows '{loading.textLoading?.text}'" : "")}{Settlers()}");
                        break;
                    case "key":
                        foreach (var k in parts[1].Split('+')) Input.Press(k); // A+B: keys held together (e.g. LeftShift+ScreenPosition1)
                        EngineLoop.Step();
                        Output($"[host] key {parts[1]} pressed for one frame; scene {Scene()}");
                        break;
                    case "point":
                        float px = float.Parse(parts[1], CultureInfo.InvariantCulture), pz = float.Parse(parts[2], CultureInfo.InvariantCulture);
                        Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(px, 0.1f, pz)); // the ground plane the game's cursor reads
                        Output($"[host] mouse over ({px}, {pz}); scene {Scene()}");
                        break;
                    case "drag": // drag X1 Z1 X2 Z2 [KEY]: the left button (or a KEY Mouse1, Mouse2 instead) pressed over the ground at (X1, Z1), held while the mouse moves to (X2, Z2), released there; KEY (e.g. LeftControl) held throughout
                        var v = parts.Skip(1).Take(4).Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                        var button = parts.Skip(5).LastOrDefault(k => k.StartsWith("Mouse", StringComparison.OrdinalIgnoreCase)) ?? "Mouse0";
                        var held = parts.Skip(5).Where(k => k != button).ToList();
                        for (int f = 0; f < 26; f++) // the cursor settles on the start, the button goes down, the mouse moves, the button comes up
                        {
                            var at = Camera.main.WorldToScreenPoint(f < 13 ? new Vector3(v[0], 0.1f, v[1]) : new Vector3(v[2], 0.1f, v[3]));
                            Input.SetAxis("Mouse X", (at.x - Input.mousePosition.x) * 0.1f); // the mouse's move this frame, at the engine's axis sensitivity
                            Input.mousePosition = at;
                            foreach (var k in f >= 5 && f < 25 ? held.Append(button) : held) Input.Press(k);
                            EngineLoop.Step();
                        }
                        Output($"[host] dragged from ({v[0]}, {v[1]}) to ({v[2]}, {v[3]}){(parts.Length > 5 ? " holding " + string.Join(" ", parts.Skip(5)) : "")}; scene {Scene()}");
                        break;
                    case "type": // type LABEL TEXT: the player types TEXT into the input field whose placeholder reads LABEL, then leaves the field
                        var field = Object.FindObjectsOfType<TMPro.TMP_InputField>().FirstOrDefault(x => x.transform.Find("Text Area/Placeholder")?.GetComponent<TMPro.TextMeshProUGUI>()?.text == parts[1])
                                    ?? throw new ArgumentException("no input field " + parts[1]);
                        field.text = string.Join(" ", parts.Skip(2));
                        field.onEndEdit.Invoke(field.text);
                        Output($"[host] typed '{field.text}' into {parts[1]}; scene {Scene()}");
                        break;
                    case "click": // click LABEL [Mouse1]: the left button (or Mouse1, the right; Mouse2, the middle) pressed on it
                        var mouse = parts.Length > 2 && parts[^1].StartsWith("Mouse", StringComparison.OrdinalIgnoreCase) ? parts[^1] : null;
                        var label = line.Trim().Substring(6);
                        Output($"[host] {Click((mouse != null ? label.Substring(0, label.Length - mouse.Length).TrimEnd() : label).Split('/'), mouse ?? "Mouse0")}; scene {Scene()}");
                        break;
                    case "invoke":
                        Output($"[host] {Invoke(parts[1], parts.Skip(2).ToArray())}");
                        break;
                    case "quit":
                        Application.Quit();
                        break;
                    default:
                        Output($"[host] unknown command '{parts[0]}' (frames N, key NAME, point X Z, drag X1 Z1 X2 Z2 [KEY], invoke Type.Method [args], click LABEL [Mouse1], type LABEL TEXT, quit)");
                        break;
                }
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Output($"[host] {line}: {e.GetType().Name}: {e.Message}"); Debug.LogException(e);
            }
            if (EngineLoop.QuitRequested) Output("[host] Application.Quit: the program ends");
            return !EngineLoop.QuitRequested;
        }

        /// <summary>Calls Type.Method on the scene's component of that type, as a button's onClick does.</summary>
        static string Invoke(string target, string[] args)
        {
            int dot = target.LastIndexOf('.');
            string typeName = target.Substring(0, dot), method = target.Substring(dot + 1);
            var type = typeof(SceneNames).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName || t.FullName == typeName)
                       ?? throw new ArgumentException("no type " + typeName);
            var obj = Object.FindObjectsOfType(type, true).FirstOrDefault() ?? throw new ArgumentException("no " + typeName + " in the scene");
            var m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Count(p => !p.IsOptional) <= args.Length && x.GetParameters().Length >= args.Length)
                    ?? throw new ArgumentException("no method " + target + " taking " + args.Length + " arguments");
            var ps = m.GetParameters().Select((p, i) => i < args.Length
                ? (p.ParameterType == typeof(ObjectType) ? Object.FindObjectOfType<Zenject.SceneContext>().Container.Resolve<ObjectTypeRepo>().Get(args[i]) : p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i]) : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture))
                : p.DefaultValue).ToArray();
            var r = m.Invoke(obj, ps);
            return $"invoked {typeName}.{method}({string.Join(", ", args)}){(r != null ? " = " + r : "")}; scene {Scene()}";
        }

        /// <summary>
        /// Clicks the first active button whose label is the last part of the path, else whose label or object name holds it,
        /// each earlier part held by an ancestor (e.g. "Music/ImageRight": the right arrow of the Music row), as the player's
        /// click does; else the button holding a plain text that holds it.
        /// </summary>
        static string Click(string[] path, string mouse)
        {
            bool Has(Transform t, string part) => t.name.Contains(part, StringComparison.OrdinalIgnoreCase) || (t.GetComponent<TMPro.TextMeshProUGUI>()?.text?.Contains(part, StringComparison.OrdinalIgnoreCase) ?? false);
            bool Under(Transform t, int i) => i < 0 || (t != null && (Has(t, path[i]) ? Under(t.parent, i - 1) : Under(t.parent, i)));
            bool Is(Transform t) => string.Equals(t.GetComponent<TMPro.TextMeshProUGUI>()?.text, path[^1], StringComparison.OrdinalIgnoreCase); // the label exactly
            var b = Object.FindObjectsOfType<WelmeraButton>().FirstOrDefault(x => Is(x.transform) && Under(x.transform.parent, path.Length - 2))
                    ?? Object.FindObjectsOfType<WelmeraButton>().FirstOrDefault(x => Has(x.transform, path[^1]) && Under(x.transform.parent, path.Length - 2))
                    ?? Object.FindObjectsOfType<TMPro.TextMeshProUGUI>().Where(x => x.GetComponent<WelmeraButton>() == null && Has(x.transform, path[^1]) && Under(x.transform.parent, path.Length - 2))
                        .Select(x => x.GetComponentInParent<WelmeraButton>()).FirstOrDefault(x => x != null) // a plain text inside a button: the click goes to the button
                    ?? throw new ArgumentException("no active button " + string.Join("/", path));
            Input.Press(mouse); // the button is down while the object's pointer-down handlers take the press, as the event system hands it on
            var press = new UnityEngine.EventSystems.PointerEventData { button = (UnityEngine.EventSystems.PointerEventData.InputButton)(mouse[^1] - '0') };
            try { foreach (var h in b.GetComponents<UnityEngine.EventSystems.IPointerDownHandler>()) h.OnPointerDown(press); } finally { Input.Release(mouse); }
            return $"clicked {(b.transform.parent != null ? b.transform.parent.name + "/" : "")}{b.name} '{b.GetComponent<TMPro.TextMeshProUGUI>()?.text}'";
        }

        static string Scene()
        {
            var path = SceneManager.GetActiveScene().name;
            return typeof(SceneNames).GetFields().FirstOrDefault(f => (string)f.GetValue(null) == path)?.Name ?? path;
        }

        /// <summary>The settlers' positions, so their walking shows in the output.</summary>
        static string Settlers()
        {
            var actors = Object.FindObjectsOfType<ActorCC>();
            if (actors.Length == 0) return "";
            return "; settlers at " + string.Join(" ", actors.Take(8).Select(a => $"({a.transform.position.x:0.0},{a.transform.position.z:0.0})"));
        }
    }
}
