// Typed input as a person's hands on the screen: click, type, set, down, up, drag, show, wait, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
    /// <summary>
    /// Turns one line of text into simulated UI input, sending events with ExecuteEvents straight
    /// to the object found by path, without any raycast. Listings and error messages go to the
    /// writer.
    /// </summary>
    public class Commands
    {
        private readonly TextWriter m_Out;

        public Commands(TextWriter output)
        {
            m_Out = output;
        }

        /// <summary>Runs one command line; returns the seconds to wait before the next one, or -1 to quit.</summary>
        public double Run(string line)
        {
            // The line splits into at most three words: verb, path and the rest kept whole, so
            // "type Form/Field hello world" gives the text "hello world".
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 1 && words[1].StartsWith("\""))
            {
                // a PATH holding spaces is written in quotes: click "List/NoticeItem 1"
                string rest = line.Trim().Substring(words[0].Length).TrimStart();
                // For click "List/NoticeItem 1", rest is the quoted path, the closing quote is at
                // 18, and the words become click and List/NoticeItem 1 once the empty tail is
                // dropped. Without a closing quote the plain split stands.
                int close = rest.IndexOf('"', 1);
                words = close < 0 ? words : new[] { words[0], rest.Substring(1, close - 1), rest.Substring(close + 1).Trim() }.Where(w => w.Length > 0).ToArray();
            }
            // Blank lines and lines starting with # do nothing and cost no time.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return 0;
            }
            // Only argument, format, index and invalid-operation errors are printed, after which
            // the script goes on; other exceptions reach the caller.
            try
            {
                switch (words[0])
                {
                    case "quit":
                        return -1;
                    case "wait":
                        // The time is an invariant-culture number such as 0.5; a missing value is
                        // an index error and is printed.
                        return double.Parse(words[1], CultureInfo.InvariantCulture);
                    case "show":
                        Show(words.Length > 1 ? Find(words[1]) : null);
                        return 0;
                }
                // The path is resolved before the verb is checked, so every other verb, even an
                // unknown one, needs an existing object as its second word.
                GameObject target = Find(words[1]);
                string rest = words.Length > 2 ? words[2] : string.Empty;
                switch (words[0])
                {
                    // A click sends down, up and click in that order, sharing one event data.
                    case "click": Pointer(target, ExecuteEvents.pointerDownHandler, ExecuteEvents.pointerUpHandler, ExecuteEvents.pointerClickHandler); break;
                    // down and up record the press in m_Held, so a drag between them leaves the
                    // pointer pressed.
                    case "down": m_Held.Add(target); Pointer(target, ExecuteEvents.pointerDownHandler); break;
                    case "up": m_Held.Remove(target); Pointer(target, ExecuteEvents.pointerUpHandler); break;
                    case "drag": Drag(target, rest); break;
                    case "type": Type(target, rest); break;
                    case "set": Set(target, rest); break;
                    default: m_Out.WriteLine("unknown command: " + words[0]); break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is InvalidOperationException)
            {
                m_Out.WriteLine(e.Message);
            }
            return 0;
        }

        /// <summary>Finds a GameObject by names joined with '/'; the first name may stand at any depth.
        /// A name may end with [N] to take the N-th object of that name (from 0), where several share it.</summary>
        public static GameObject Find(string path)
        {
            // Every object under EngineLoop.Roots, active or not, can match the first name.
            string[] names = path.Split('/');
            var found = new List<GameObject>();
            string first = NameAndIndex(names[0], out int firstIndex);
            foreach (GameObject root in EngineLoop.Roots)
            {
                Collect(root.transform, first, found);
            }
            // OrderBy is stable, so active matches come before inactive ones, each kept in
            // hierarchy order; the first candidate under which the whole path resolves wins.
            IEnumerable<GameObject> starts = found.OrderBy(go => go.activeInHierarchy ? 0 : 1);
            // With an index on the first name, only active matches count and only the N-th is
            // tried: Item[1] takes the second active Item.
            if (firstIndex >= 0)
            {
                starts = found.Where(go => go.activeInHierarchy).Skip(firstIndex).Take(1);
            }
            foreach (GameObject start in starts)
            {
                Transform current = start.transform;
                for (int i = 1; i < names.Length && current != null; i++)
                {
                    string name = NameAndIndex(names[i], out int index);
                    // Later names match direct children only: Button[2] takes the third child
                    // named Button, and a plain name takes the first.
                    current = Enumerable.Range(0, current.childCount).Select(current.GetChild)
                        .Where(child => child.name == name).Skip(Math.Max(index, 0)).FirstOrDefault();
                }
                if (current != null)
                {
                    return current.gameObject;
                }
            }
            throw new ArgumentException("no object at " + path);
        }

        private static string NameAndIndex(string name, out int index)
        {
            index = -1;
            int open = name.LastIndexOf('[');
            // The bracket needs at least one character before it, and its content must parse as an
            // int: Item[12] gives open 4 and Substring(5, 2) = "12", so the name is Item.
            if (open > 0 && name.EndsWith("]") && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out index))
            {
                return name.Substring(0, open);
            }
            return name;
        }

        private static void Collect(Transform transform, string name, List<GameObject> found)
        {
            if (transform.name == name)
            {
                found.Add(transform.gameObject);
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                Collect(transform.GetChild(i), name, found);
            }
        }

        /// <summary>
        /// Objects pressed by down and not yet released by up; as a set, it stores a repeated down
        /// only once.
        /// </summary>
        private readonly HashSet<GameObject> m_Held = new HashSet<GameObject>();

        private static PointerEventData NewPointer(GameObject target)
        {
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            data.pointerPressRaycast = data.pointerCurrentRaycast = new RaycastResult { gameObject = target };
            // With no camera, the world position's x and y are taken as the screen point, which
            // fits a screen-space overlay canvas.
            data.position = RectTransformUtility.WorldToScreenPoint(null, target.transform.position);
            return data;
        }

        /// <summary>
        /// Handlers arrive as objects and are told apart by their generic type; ExecuteHierarchy
        /// runs each one on the target or on its nearest ancestor that handles it.
        /// </summary>
        private void Pointer(GameObject target, params object[] handlers)
        {
            // An inactive target is reported rather than thrown, so the script continues.
            if (!target.activeInHierarchy)
            {
                m_Out.WriteLine(target.name + " is not active");
                return;
            }
            PointerEventData data = NewPointer(target);
            foreach (object handler in handlers)
            {
                if (handler is ExecuteEvents.EventFunction<IPointerDownHandler> down)
                {
                    data.pointerPress = ExecuteEvents.ExecuteHierarchy(target, data, down);
                }
                else if (handler is ExecuteEvents.EventFunction<IPointerUpHandler> up)
                {
                    ExecuteEvents.ExecuteHierarchy(target, data, up);
                }
                else if (handler is ExecuteEvents.EventFunction<IPointerClickHandler> click)
                {
                    ExecuteEvents.ExecuteHierarchy(target, data, click);
                }
            }
        }

        private void Drag(GameObject target, string rest)
        {
            // rest holds two invariant-culture numbers split on single spaces; a missing number is
            // an index error and a bad one a format error.
            string[] parts = rest.Split(' ');
            var delta = new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
            PointerEventData data = NewPointer(target);
            // a pointer held down (down PATH) stays down after the drag, until up PATH
            bool held = m_Held.Contains(target);
            if (!held) ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.initializePotentialDrag);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.beginDragHandler);
            // A single drag step moves the pointer by the whole delta: a target at (100, 200)
            // dragged by 40 -20 ends at (140, 180).
            data.delta = delta;
            data.position += delta;
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.dragHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.endDragHandler);
            if (!held) ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
        }

        private void Type(GameObject target, string text)
        {
            InputField field = target.GetComponent<InputField>() ?? throw new ArgumentException(target.name + " has no InputField");
            field.ActivateInputField();
            field.text = text;
            field.DeactivateInputField();
        }

        private void Set(GameObject target, string value)
        {
            // Components are checked in this order: Slider takes a float, Toggle takes true or
            // false in any letter case, and Dropdown takes an option index. The first component
            // found decides.
            if (target.GetComponent<Slider>() is Slider slider)
            {
                slider.value = float.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (target.GetComponent<Toggle>() is Toggle toggle)
            {
                toggle.isOn = bool.Parse(value);
            }
            else if (target.GetComponent<Dropdown>() is Dropdown dropdown)
            {
                dropdown.value = int.Parse(value, CultureInfo.InvariantCulture);
            }
            else
            {
                throw new ArgumentException(target.name + " has no Slider, Toggle or Dropdown");
            }
        }

        private void Show(GameObject only)
        {
            if (only != null)
            {
                Print(only.transform, only.name);
                return;
            }
            // Each open form gets a [name] header line, followed by its visible contents.
            foreach (GameObject form in Launcher.OpenForms())
            {
                m_Out.WriteLine("[" + form.name + "]");
                Print(form.transform, form.name);
            }
        }

        /// <summary>
        /// Prints one line per readable control, prefixed by its slash-joined path from the printed
        /// root, then recurses into the children; an inactive object hides its whole subtree.
        /// </summary>
        private void Print(Transform root, string path)
        {
            if (!root.gameObject.activeInHierarchy)
            {
                return;
            }
            // An input field prints its text in quotes and stops there, so the texts of its own
            // children are not listed again.
            if (root.GetComponent<InputField>() is InputField field)
            {
                m_Out.WriteLine("  " + path + " = \"" + field.text + "\"");
                return;
            }
            else if (root.GetComponent<Text>() is Text text && !string.IsNullOrEmpty(text.text))
            {
                m_Out.WriteLine("  " + path + ": " + text.text);
            }
            if (root.GetComponent<Toggle>() is Toggle toggle)
            {
                m_Out.WriteLine("  " + path + " [" + (toggle.isOn ? "x" : " ") + "]");
            }
            if (root.GetComponent<Slider>() is Slider slider)
            {
                m_Out.WriteLine("  " + path + " = " + slider.value.ToString(CultureInfo.InvariantCulture));
            }
            if (root.GetComponent<Image>() is Image image && image.overrideSprite != null)
            {
                m_Out.WriteLine("  " + path + " <" + image.overrideSprite.name + ">");
            }
            // Only unnamed textures are listed, by size, for example <640x360 picture>.
            if (root.GetComponent<RawImage>() is RawImage raw && raw.texture is Texture2D picture && string.IsNullOrEmpty(picture.name))
            {
                m_Out.WriteLine("  " + path + " <" + picture.width + "x" + picture.height + " picture>");
            }
            // Objects carrying a drag handler from outside the UnityEngine namespaces print their
            // anchored position, which shows where a drag moved them.
            if (root.GetComponents<MonoBehaviour>().Any(c => c is IDragHandler && !c.GetType().Namespace.StartsWith("UnityEngine")) && root.transform is RectTransform rect)
            {
                m_Out.WriteLine("  " + path + " at " + rect.anchoredPosition);
            }
            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                Print(child, path + "/" + child.name);
            }
        }
    }
}
