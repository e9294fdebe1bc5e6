using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Turns the player's typed commands into input for the game and prints the screen.
    /// </summary>
    public class Commands
    {
        private readonly TextWriter _out;

        public Commands(TextWriter output)
        {
            _out = output;
        }

        /// <summary>Runs one command line; false when the player quits.</summary>
        public bool Run(string line)
        {
            string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return true;
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0])
                {
                    case "quit": return false;
                    case "look": _out.Write(Screen()); break;
                    case "wait": Engine.RunFor(Number(rest)); break;
                    case "click": Act.Click(Find(rest)); break;
                    case "rclick": Act.Click(Find(rest), PointerEventData.InputButton.Right); break;
                    case "hover": Act.Hover(Find(rest)); break;
                    case "type":
                        string[] typed = rest.Split(' ', 2);
                        Act.Type(Find(typed[0]), typed.Length > 1 ? typed[1] : "");
                        break;
                    case "submit": Act.Submit(Find(rest)); break;
                    case "select": Act.Select(Find(Before(rest)), (int)Number(After(rest))); break;
                    case "slide": Act.Slide(Find(Before(rest)), (float)Number(After(rest))); break;
                    case "drag": Act.Drag(Find(Before(rest)), Find(After(rest))); break;
                    case "tap": Tap(rest, 0); break;
                    case "rtap": Tap(rest, 1); break;
                    case "key": Act.PressKey(Enum.Parse<Key>(rest, true)); break;
                    case "set":
                        string[] setting = rest.Split(' ', 2);
                        Inspector.Set(setting[0], setting.Length > 1 ? setting[1] : "");
                        break;
                    default: _out.WriteLine($"unknown command: {parts[0]}"); break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                _out.WriteLine(e.Message);
            }
            return true;
        }

        private static string Before(string s) => s.Substring(0, s.LastIndexOf(' ')).Trim();
        private static string After(string s) => s.Substring(s.LastIndexOf(' ') + 1);
        private static double Number(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// A click on world tile (x, y), through the camera like a real click. A character on tile
        /// (x, y) stands at (x, y), and its tile reaches half a tile to each side; the click goes a
        /// quarter tile above the feet, inside the hero's own click box too.
        /// </summary>
        private void Tap(string rest, int button)
        {
            string[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Vector3 world = new Vector3(int.Parse(xy[0]), int.Parse(xy[1]) + 0.25f, 0);
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            Act.PressMouse(new Vector2(screen.x, screen.y), button);
        }

        /// <summary>
        /// The active object with that name, or the one whose path ends with "A/B/C". A name may
        /// also be the picture an object shows (e.g. an item slot's "Bread").
        /// </summary>
        public static GameObject Find(string path)
        {
            string[] wanted = path.Split('/');
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
            {
                Transform t = go.transform;
                if (!Visible(t)) continue;
                Transform node = t;
                int i = wanted.Length - 1;
                while (i >= 0 && node != null && (node.name == wanted[i] || Picture(node) == wanted[i]))
                {
                    node = node.parent;
                    i--;
                }
                if (i < 0) return t.gameObject;
            }
            throw new ArgumentException($"nothing on screen is called {path}");
        }

        private static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }

        /// <summary>The path with each sibling's place, so that objects of one name stay apart, each with its children.</summary>
        private static string OrderOf(Transform t)
        {
            string own = t.name;
            if (t.parent == null) return own;
            for (int i = 0; i < t.parent.childCount; i++)
                if (t.parent.GetChild(i) == t) own += "\u0001" + i.ToString("D4");
            return OrderOf(t.parent) + "/" + own;
        }

        /// <summary>The name of the picture an Image shows, or null.</summary>
        private static string Picture(Transform t)
        {
            Image image = t.GetComponent<Image>();
            return image != null && image.sprite != null ? image.sprite.name : null;
        }

        /// <summary>Active and not inside a faded-out CanvasGroup.</summary>
        private static bool Visible(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) return false;
            for (Transform node = t; node != null; node = node.parent)
            {
                CanvasGroup group = node.GetComponent<CanvasGroup>();
                if (group != null && group.alpha <= 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Every visible UI object that shows text or takes input, then the world around the hero.
        /// </summary>
        public string Screen()
        {
            StringBuilder sb = new StringBuilder();
            List<Transform> all = Object.FindObjectsOfType<GameObject>().Select(go => go.transform)
                .Where(t => t is RectTransform && Visible(t))
                .OrderBy(OrderOf, StringComparer.Ordinal).ToList();
            foreach (Transform t in all)
            {
                string shown = Describe(t);
                if (shown != null) sb.AppendLine(PathOf(t) + "  " + shown);
            }

            GameObject hero = GameObject.FindWithTag("Player");
            if (hero != null)
            {
                World world = GameObject.FindWithTag("World")?.GetComponent<World>();
                sb.AppendLine($"-- world: {world?.GetWorldName() ?? SceneManagerName()} --");
                HeroFullData data = HeroStats.Instance.GetData();
                sb.AppendLine($"hero {HeroStats.Instance.GetName()} at {Tile(hero.transform)}, {hero.GetComponent<Hero>().GetState()}, " +
                    $"health {data.health}, stamina {data.stamina}, gold {data.gold}");
                Surroundings(sb);
                foreach (HeroDynamic other in Object.FindObjectsOfType<HeroDynamic>())
                    sb.AppendLine($"other hero {other.GetText()} at {Tile(other.transform)}, {other.GetState()}");
                // NPCs out of sight (killed, or inside a building) are not listed.
                foreach (Character npc in Object.FindObjectsOfType<Character>().Where(c => !(c is Hero) && !(c is HeroDynamic)))
                {
                    if (npc.spriteRenderer == null || npc.spriteRenderer.enabled)
                        sb.AppendLine($"{(npc is MonstrumDynamic ? "monstrum" : "npc")} {npc.name} at {Tile(npc.transform)}, {npc.GetState()}");
                }
                foreach (Location location in Object.FindObjectsOfType<Location>())
                    sb.AppendLine($"{location.type.ToString().ToLowerInvariant()} {location.name} at {Tile(location.transform)}");
                foreach (Ore ore in Object.FindObjectsOfType<Ore>())
                    sb.AppendLine($"ore {ore.name} at {Tile(ore.transform)}");
                QuestSigns(sb);
            }
            return sb.ToString();
        }

        /// <summary>What is heard and lit around the hero: the music, the light and the minimap's hero marker.</summary>
        private static void Surroundings(StringBuilder sb)
        {
            if (Object.FindObjectOfType<WorldMusic>()?.GetComponent<AudioSource>() is AudioSource song)
                sb.AppendLine($"music {song.clip?.name ?? "none"} {(song.isPlaying ? "playing" : "stopped")} at volume {Decimal(song.volume)}");
            if (Object.FindObjectOfType<DayNight>() is DayNight dayNight
                && dayNight.GetComponent<Volume>().profile.TryGet(out Vignette vignette))
                sb.AppendLine($"light {Decimal(dayNight.GetComponent<Light2D>().intensity)}, vignette {Decimal(vignette.intensity.value)}");
            if (GameObject.Find("Hero Marker") is GameObject marker)
                sb.AppendLine($"minimap hero marker at ({Decimal(marker.transform.localPosition.x)},{Decimal(marker.transform.localPosition.y)})");
        }

        /// <summary>
        /// What quests put in the world: the items to pick up, the marker over a place or an item
        /// and the icon over an NPC, and the minimap's quest marker (an arrow at its edge when the
        /// place is farther).
        /// </summary>
        private static void QuestSigns(StringBuilder sb)
        {
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
            {
                if (go.name.StartsWith("QuestItem_"))
                    sb.AppendLine($"quest item {go.name.Substring("QuestItem_".Length)} at {Tile(go.transform)}");
                else if (go.name.StartsWith("QuestMarker") || go.name == "QuestDialogIcon")
                {
                    Transform over = go.transform.parent;
                    string name = over.GetComponent<NPCdynamic>()?.GetNPCSO()?.name ?? over.name.Replace("QuestItem_", "");
                    sb.AppendLine($"quest marker over {name} at {Tile(over)}");
                }
            }
            if (GameObject.Find("Quest Marker") is GameObject pointer)
                sb.AppendLine($"minimap quest {(pointer.GetComponent<Image>().sprite?.name == "QuestArrow" ? "arrow" : "marker")} at " +
                    $"({Decimal(pointer.transform.localPosition.x)},{Decimal(pointer.transform.localPosition.y)})");
        }

        // Adding 0 turns -0 into 0.
        private static string Decimal(float value) => (value + 0f).ToString("0.##", CultureInfo.InvariantCulture);

        private static string SceneManagerName() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        private static string Tile(Transform t)
        {
            return $"({Mathf.RoundToInt(t.position.x)},{Mathf.RoundToInt(t.position.y)})";
        }

        /// <summary>What the object shows, led by its picture if it has one.</summary>
        private static string Describe(Transform t)
        {
            string shown = Shows(t);
            string picture = Picture(t);
            if (picture == null) return shown;
            return $"[image {picture}]" + (shown != null ? " " + shown : "");
        }

        private static string Shows(Transform t)
        {
            GameObject go = t.gameObject;
            if (go.GetComponent<Button>() is Button button)
                return $"[button{(button.interactable ? "" : ", disabled")}] {Label(go)}";
            if (go.GetComponent<TMP_InputField>() is TMP_InputField field)
                return $"[input] \"{field.text}\"";
            if (go.GetComponent<Toggle>() is Toggle toggle)
                return $"[toggle {(toggle.isOn ? "on" : "off")}] {Label(go)}";
            if (go.GetComponent<Slider>() is Slider slider)
                return $"[slider {slider.value.ToString("0.##", CultureInfo.InvariantCulture)}]";
            if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
                return $"[dropdown {dropdown.value}] " + string.Join(" | ", dropdown.options.Select(o => o.text));
            TMP_Text text = go.GetComponent<TMP_Text>();
            if (text == null || string.IsNullOrWhiteSpace(text.text)) return null;
            // Labels of buttons and input fields are printed with their control.
            Transform parent = t.parent;
            if (parent != null && (parent.GetComponent<Button>() != null || parent.GetComponent<TMP_InputField>() != null
                || parent.GetComponent<Toggle>() != null || parent.GetComponent<TMP_Dropdown>() != null)) return null;
            return "\"" + text.text + "\"";
        }

        private static string Label(GameObject go)
        {
            TMP_Text text = go.GetComponentInChildren<TMP_Text>();
            return text != null ? "\"" + text.text + "\"" : "";
        }
    }
}
