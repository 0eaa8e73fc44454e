// Stand-in for the player's user at the screen: prints the open windows and taps, types and drags on them by path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using FairyGUI;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The player's screen, tap, type and drag commands, shared with the tests. A path is
    /// Window/child/child: the window by its view name (the component name), then child names; a
    /// number picks a child by index, so Window/list/2/button is a button in the list's third item.
    /// </summary>
    public static class ScreenCommands
    {
        /// <summary>
        /// Frames run after a tap, a typed text or the end of a drag, so the reaction happens.
        /// </summary>
        public const int FramesAfterAction = 3;

        /// <summary>
        /// Steps of a drag's move.
        /// </summary>
        public const int DragSteps = 10;

        /// <summary>
        /// The shown windows, top first (highest sortingOrder first; among equals, the later one on
        /// top).
        /// </summary>
        public static List<Window> Windows()
        {
            var windows = new List<Window>();
            GRoot root = GRoot.inst;
            for (int i = 0; i < root.numChildren; i++)
            {
                Window window = root.GetChildAt(i) as Window;
                if (window != null && window.isShowing)
                {
                    windows.Add(window);
                }
            }
            var order = new List<Window>(windows);
            windows.Sort((a, b) => a.sortingOrder != b.sortingOrder
                ? b.sortingOrder.CompareTo(a.sortingOrder)
                : order.IndexOf(b).CompareTo(order.IndexOf(a)));
            return windows;
        }

        /// <summary>
        /// The open windows, top first, each with its shown children as an indented tree.
        /// </summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            List<Window> windows = Windows();
            if (windows.Count == 0)
            {
                sb.AppendLine("(no window open)");
            }
            foreach (Window window in windows)
            {
                sb.Append(window.name).Append(" [window ").Append(window.GetType().Name)
                    .Append(", order ").Append(window.sortingOrder.ToString(CultureInfo.InvariantCulture)).Append(']');
                if (!window.visible)
                {
                    sb.AppendLine(" hidden");
                    continue;
                }
                GComponent pane = window.contentPane;
                if (pane != null)
                {
                    AppendControllers(sb, pane);
                }
                sb.AppendLine();
                if (pane != null)
                {
                    AppendChildren(sb, pane, "  ");
                }
            }
            return sb.ToString();
        }

        private static void AppendChildren(StringBuilder sb, GComponent com, string indent)
        {
            bool isList = com is GList;
            for (int i = 0; i < com.numChildren; i++)
            {
                GObject child = com.GetChildAt(i);
                if (child == null || !child.effectiveVisible)
                {
                    continue;
                }
                sb.Append(indent);
                if (isList)
                {
                    sb.Append(i.ToString(CultureInfo.InvariantCulture)).Append(": ");
                }
                AppendObject(sb, child);
                GComponent childCom = child as GComponent;
                if (childCom != null)
                {
                    AppendControllers(sb, childCom);
                }
                sb.AppendLine();
                if (childCom != null)
                {
                    AppendChildren(sb, childCom, indent + "  ");
                }
            }
        }

        private static void AppendObject(StringBuilder sb, GObject obj)
        {
            sb.Append(string.IsNullOrEmpty(obj.name) ? "(unnamed)" : obj.name).Append(' ').Append(TypeName(obj));
            GButton button = obj as GButton;
            GTextField textField = obj as GTextField;
            GLoader loader = obj as GLoader;
            GList list = obj as GList;
            GProgressBar progress = obj as GProgressBar;
            if (button != null)
            {
                AppendText(sb, button.title);
                if (button.selected)
                {
                    sb.Append(" selected");
                }
            }
            if (textField != null)
            {
                AppendText(sb, textField.parsedText);
            }
            if (loader != null && !string.IsNullOrEmpty(loader.url))
            {
                sb.Append(" url=").Append(loader.url);
            }
            if (progress != null)
            {
                sb.Append(" value=").Append(progress.value.ToString(CultureInfo.InvariantCulture));
            }
            if (list != null)
            {
                sb.Append(" items=").Append(list.numItems.ToString(CultureInfo.InvariantCulture));
            }
            if (obj.grayed)
            {
                sb.Append(" grayed");
            }
            if (!obj.touchable)
            {
                sb.Append(" untouchable");
            }
        }

        private static void AppendText(StringBuilder sb, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            }
        }

        /// <summary>
        /// The component's controllers as " name=page", on its line.
        /// </summary>
        private static void AppendControllers(StringBuilder sb, GComponent com)
        {
            foreach (Controller controller in com.Controllers)
            {
                sb.Append(' ').Append(controller.name).Append('=').Append(controller.selectedPage);
            }
        }

        private static string TypeName(GObject obj)
        {
            if (obj is GButton) return "button";
            if (obj is GList) return "list";
            if (obj is GProgressBar) return "progress";
            if (obj is GTextInput) return "input";
            if (obj is GRichTextField) return "richtext";
            if (obj is GTextField) return "text";
            if (obj is GLoader) return "loader";
            if (obj is GGraph) return "graph";
            if (obj is GGroup) return "group";
            if (obj is GImage) return "image";
            if (obj is GMovieClip) return "movieclip";
            if (obj is GComponent) return "component";
            return obj.GetType().Name;
        }

        /// <summary>
        /// The object at path (Window/child/child, a number picks a child by index). Throws when a
        /// segment does not resolve.
        /// </summary>
        public static GObject Resolve(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("empty path");
            }
            string[] segments = path.Trim().Trim('/').Split('/');
            Window window = FindWindow(segments[0]);
            if (window == null)
            {
                var names = new List<string>();
                foreach (Window w in Windows())
                {
                    names.Add(w.name);
                }
                throw new ArgumentException("no open window \"" + segments[0] + "\" (open: " + string.Join(", ", names) + ")");
            }
            GObject current = window.contentPane;
            for (int i = 1; i < segments.Length; i++)
            {
                GComponent com = current as GComponent;
                if (com == null)
                {
                    throw new ArgumentException("\"" + string.Join("/", segments, 0, i) + "\" is a " + TypeName(current) + ", not a component: cannot resolve \"" + path + "\"");
                }
                GObject child = com.GetChild(segments[i]);
                int index;
                if (child == null && int.TryParse(segments[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out index)
                    && index >= 0 && index < com.numChildren)
                {
                    child = com.GetChildAt(index);
                }
                if (child == null)
                {
                    throw new ArgumentException("no child \"" + segments[i] + "\" in \"" + string.Join("/", segments, 0, i) + "\" (children: " + ChildNames(com) + ")");
                }
                current = child;
            }
            return current;
        }

        private static Window FindWindow(string name)
        {
            GUIBase view = GUIManager.GetView(name);
            if (view != null && view.isShowing)
            {
                return view;
            }
            foreach (Window window in Windows())
            {
                if (window.name == name)
                {
                    return window;
                }
            }
            return null;
        }

        private static string ChildNames(GComponent com)
        {
            var names = new List<string>();
            for (int i = 0; i < com.numChildren; i++)
            {
                names.Add(com.GetChildAt(i).name);
            }
            return string.Join(", ", names);
        }

        /// <summary>
        /// Clicks the object at path as the user would, then runs a few frames.
        /// </summary>
        public static void Tap(string path)
        {
            if (!Resolve(path).Click())
            {
                throw new InvalidOperationException(path + " is not shown or not touchable");
            }
            RunFrames(FramesAfterAction);
        }

        /// <summary>
        /// Sets the text of the input at path and raises its change event, then runs a few frames.
        /// </summary>
        public static void Type(string path, string text)
        {
            GTextInput input = Resolve(path) as GTextInput;
            if (input == null)
            {
                throw new ArgumentException("\"" + path + "\" is not an input");
            }
            input.text = text;
            input.onChanged.Call();
            RunFrames(FramesAfterAction);
        }

        /// <summary>
        /// Presses on the object at (x1, y1), moves the pointer to (x2, y2) in DragSteps steps with a
        /// frame each, lets go, then runs a few frames.
        /// </summary>
        public static void Drag(string path, float x1, float y1, float x2, float y2)
        {
            GObject obj = Resolve(path);
            Input.SetMouse(new Vector3(x1, y1, 0f), true);
            obj.TouchBegin(new Vector2(x1, y1));
            RunFrames(1);
            for (int i = 1; i <= DragSteps; i++)
            {
                float t = (float)i / DragSteps;
                var position = new Vector2(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t);
                Input.SetMouse(new Vector3(position.x, position.y, 0f), true);
                obj.TouchMove(position);
                RunFrames(1);
            }
            Input.SetMouse(new Vector3(x2, y2, 0f), false);
            obj.TouchEnd(new Vector2(x2, y2));
            RunFrames(FramesAfterAction);
        }

        private static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Tick();
            }
        }
    }
}
