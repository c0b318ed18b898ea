// Stand-in for the engine (not the engine): the host's UI part (`show`, `click`). Only what the host needs.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static partial void ResetUI() { EventSystem.ResetAll(); Selectable.enabledOnes.Clear(); }
        // Canvases are laid over the screen once per frame, before anything would be drawn.
        static partial void AfterLateUpdateUI() => Canvas.ForceUpdateCanvases();

        // The `show` text: every active, enabled Text under enabled canvases, depth-first in sibling order
        // (roots in creation order), one line each: "path: text", path from the hierarchy root, rich-text tags
        // removed, line breaks written as \n, blank texts left out. Marks after the text: [button] if the
        // Text is on a Button or below one (up to the root canvas), [disabled] if that button is switched
        // off or not interactable (own flag or a CanvasGroup), [selected] if it is the event system's selection.
        public static string Show()
        {
            var sb = new StringBuilder();
            foreach (var t in ScreenOrder())
            {
                var text = t.GetComponent<Text>();
                if (text == null || !text.enabled) continue;
                string shown = Label(text);
                if (shown.Trim().Length == 0) continue;
                sb.Append(PathOf(t)).Append(": ").Append(shown.Replace("\n", "\\n"));
                var button = ButtonOf(t);
                if (button != null)
                {
                    sb.Append(" [button]");
                    if (!Usable(button)) sb.Append(" [disabled]");
                    var system = EventSystem.current;
                    if (system != null && system.currentSelectedGameObject == button.gameObject) sb.Append(" [selected]");
                }
                sb.Append('\n');
            }
            return sb.ToString();
        }

        // A pointer click (enter, down, up, click, exit) on the last button in `show` order (the topmost, as later
        // siblings draw above and take the pointer) whose object name or label text (any active Text on or below
        // it; whitespace and line breaks, also a written "\n", count as one space) is label, preferring a usable one. A button that is switched off or not
        // interactable gets nothing, as on screen. Returns whether such a button was found.
        public static bool Click(string label)
        {
            string want = Norm((label ?? "").Replace("\\n", "\n"));
            Button found = null;
            foreach (var t in ScreenOrder())
            {
                var b = t.GetComponent<Button>();
                if (b == null || !Matches(b, want)) continue;
                if (found == null || Usable(b) || !Usable(found)) found = b;
            }
            if (found == null) return false;
            if (!Usable(found)) return true;
            var pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            var go = found.gameObject;
            ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerClickHandler);
            ExecuteEvents.Execute(go, pointer, ExecuteEvents.pointerExitHandler);
            return true;
        }

        // Active objects under enabled canvases, depth-first in sibling order, roots in creation order.
        static List<Transform> ScreenOrder()
        {
            var list = new List<Transform>();
            void Walk(Transform t, bool canvas)
            {
                if (t.destroyed || !t.go.activeSelf) return;
                foreach (var c in t.GetComponents<Canvas>()) { if (!c.enabled) return; canvas = true; }
                if (canvas) list.Add(t);
                foreach (var ch in t.children.ToArray()) Walk(ch, canvas);
            }
            foreach (var g in gameObjects.ToArray()) if (!g.destroyed && g.tr.parentTr == null) Walk(g.tr, false);
            return list;
        }
        static bool Usable(Button b) => b.enabled && b.IsInteractable();
        static string PathOf(Transform t) => t.parentTr == null ? t.name : PathOf(t.parentTr) + "/" + t.name;
        static string Label(Text text) => TextGenerator.Visible(text.text).Replace("\r\n", "\n");
        static Button ButtonOf(Transform t)
        {
            for (; t != null; t = t.parentTr)
            {
                var b = t.GetComponent<Button>();
                if (b != null) return b;
                var c = t.GetComponent<Canvas>();
                if (c != null && c.isRootCanvas) return null;
            }
            return null;
        }
        static bool Matches(Button b, string want)
        {
            if (Norm(b.name) == want) return true;
            foreach (var text in b.GetComponentsInChildren<Text>()) if (text.enabled && Norm(Label(text)) == want) return true;
            return false;
        }
        static string Norm(string s) => Regex.Replace(s, @"\s+", " ").Trim();
    }
}
