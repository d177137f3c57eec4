// The UI side of the player's commands (not a Unity API): find an object on screen, click it, drag it onto
// another, type into an input field, and describe the screen. Events go through ExecuteEvents as Unity's
// input module sends them for a mouse, with EventSystem.RaycastAll answering from the object under the pointer.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Stubs
{
    public static class UiDriver
    {
        const float DoubleClickTime = 0.3f;
        const int DragSteps = 3;
        static GameObject _lastClicked;
        static float _lastClickTime = -1f;
        static int _clickCount;

        static IEnumerable<GameObject> Roots() => SceneManager.AllSceneData().Where(d => d.isLoaded).SelectMany(d => d.roots.ToList()).Where(r => r != null);

        static IEnumerable<GameObject> ActiveObjects()
        {
            foreach (var root in Roots())
                foreach (var go in Active(root.transform)) yield return go;
        }
        static IEnumerable<GameObject> Active(Transform t)
        {
            if (t == null || !t.gameObject.activeSelf || (t.gameObject.hideFlags & HideFlags.HideInHierarchy) != 0) yield break;
            yield return t.gameObject;
            foreach (Transform c in t)
                foreach (var g in Active(c)) yield return g;
        }

        /// <summary>An active object so named in the loaded scenes; "A/B" names B whose parent is A. When several
        /// match, the most recently created one (the highest instance id) wins, which is the topmost dialog's;
        /// "NAME#N" names the N-th of them in the screen's order.</summary>
        public static GameObject FindActive(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            int nth = 0, hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash);
            var parts = name.Split('/');
            GameObject best = null;
            foreach (var go in ActiveObjects())
            {
                if (go.name != parts[parts.Length - 1] || !PathMatches(go.transform, parts)) continue;
                if (nth > 0) { if (--nth == 0) return go; continue; }
                if (best == null || go.GetInstanceID() > best.GetInstanceID()) best = go;
            }
            return best;
        }
        static bool PathMatches(Transform t, string[] parts)
        {
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.gameObject.name != parts[i]) return false;
            return true;
        }

        // ---- what a pointer can hit ----

        /// <summary>A pointer reaches the object unless a CanvasGroup above blocks raycasts, or it and its children
        /// carry graphics of which none is a raycast target.</summary>
        static bool Reachable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            var graphics = go.GetComponentsInChildren<Graphic>();
            return graphics.Length == 0 || graphics.Any(g => g.isActiveAndEnabled && g.raycastTarget);
        }

        /// <summary>The object taking clicks for go (go or the nearest ancestor with an active click handler),
        /// when a click would do something: the pointer reaches it and a handler is not a non-interactable Selectable.</summary>
        static GameObject ClickTarget(GameObject go)
        {
            var target = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            if (target == null || !Reachable(go)) return null;
            foreach (var c in target.GetComponents<IPointerClickHandler>())
            {
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                if (!(c is Selectable s) || s.IsInteractable()) return target;
            }
            return null;
        }

        static Vector2 ScreenPos(GameObject go) => go == null ? Vector2.zero : RectTransformUtility.WorldToScreenPoint(null, go.transform.position);

        static List<GameObject> Chain(GameObject go)
        {
            var l = new List<GameObject>();
            for (var t = go != null ? go.transform : null; t != null; t = t.parent) l.Add(t.gameObject);
            return l;
        }

        static RaycastResult Hit(GameObject go, Vector2 pos) => new RaycastResult { gameObject = go, screenPosition = pos, worldPosition = go != null ? go.transform.position : Vector3.zero };

        /// <summary>Unity's press: a press elsewhere than the selected object clears the selection first.</summary>
        static void DeselectIfSelectionChanged(EventSystem es, GameObject over, PointerEventData data)
        {
            var selectable = ExecuteEvents.GetEventHandler<ISelectHandler>(over);
            if (selectable != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
        }

        // ---- commands ----

        /// <summary>A mouse click on the object: pointer enter, down, up, click (to the click handler on it or above
        /// it), exit. False, sending nothing, when nothing there is pressable (inactive, not interactable, blocked).</summary>
        public static bool Click(GameObject go)
        {
            var target = ClickTarget(go);
            if (target == null) return false;
            var es = EventSystem.current;
            var pos = ScreenPos(go);
            float now = Time.unscaledTime;
            _clickCount = _lastClicked == target && now - _lastClickTime < DoubleClickTime ? _clickCount + 1 : 1;
            _lastClicked = target; _lastClickTime = now;

            var data = new PointerEventData(es)
            {
                pointerId = -1, button = PointerEventData.InputButton.Left, position = pos, pressPosition = pos,
                pointerCurrentRaycast = Hit(go, pos), pointerPressRaycast = Hit(go, pos), clickTime = now, clickCount = _clickCount,
            };
            var entered = Chain(go);
            EventSystem.PointerOver = go;
            try
            {
                data.pointerEnter = go;
                foreach (var g in entered) { ExecuteEvents.Execute(g, data, ExecuteEvents.pointerEnterHandler); data.hovered.Add(g); }

                DeselectIfSelectionChanged(es, go, data);
                var press = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
                if (press == null) press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
                data.pointerPress = press; data.rawPointerPress = go; data.eligibleForClick = true;

                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                bool clicked = false;
                var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
                if (data.pointerPress == clickHandler && data.eligibleForClick)
                    clicked = ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                data.eligibleForClick = false; data.pointerPress = null; data.rawPointerPress = null;

                foreach (var g in entered) if (g != null) ExecuteEvents.Execute(g, data, ExecuteEvents.pointerExitHandler);
                data.hovered.Clear(); data.pointerEnter = null;
                return clicked;
            }
            finally { EventSystem.PointerOver = null; }
        }

        /// <summary>A mouse drag of the object onto another: press on go, begin drag, a few drag moves toward onto,
        /// release, drop on onto, end drag. While the drag runs the pointer is over onto (EventSystem.RaycastAll
        /// returns onto, then its ancestors). False when nothing on go or above it takes drags.</summary>
        public static bool Drag(GameObject go, GameObject onto)
        {
            if (go == null || !Reachable(go)) return false;
            var dragTarget = ExecuteEvents.GetEventHandler<IDragHandler>(go)
                             ?? ExecuteEvents.GetEventHandler<IBeginDragHandler>(go)
                             ?? ExecuteEvents.GetEventHandler<IEndDragHandler>(go);
            if (dragTarget == null) return false;
            var es = EventSystem.current;
            Vector2 from = ScreenPos(go), to = onto != null ? ScreenPos(onto) : from;
            var data = new PointerEventData(es)
            {
                pointerId = -1, button = PointerEventData.InputButton.Left, position = from, pressPosition = from,
                pointerCurrentRaycast = Hit(go, from), pointerPressRaycast = Hit(go, from), clickTime = Time.unscaledTime, clickCount = 1,
            };
            EventSystem.PointerOver = go;
            try
            {
                DeselectIfSelectionChanged(es, go, data);
                var press = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
                if (press == null) press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
                data.pointerPress = press; data.rawPointerPress = go; data.eligibleForClick = true;
                data.pointerDrag = dragTarget;
                ExecuteEvents.Execute(dragTarget, data, ExecuteEvents.initializePotentialDrag);

                EventSystem.PointerOver = onto;
                data.pointerCurrentRaycast = Hit(onto, from);
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
                // A drag leaves the pressed object unclicked. A begin-drag handler may hand the drag to another
                // object by setting pointerDrag: the later drag events go there.
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.pointerPress = null; data.rawPointerPress = null;
                }
                data.eligibleForClick = false;

                for (int i = 1; i <= DragSteps; i++)
                {
                    var p = Vector2.Lerp(from, to, (float)i / DragSteps);
                    data.delta = p - data.position;
                    data.position = p;
                    data.pointerCurrentRaycast = Hit(onto, p);
                    data.pointerEnter = onto;
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
                }

                data.delta = Vector2.zero;
                if (data.pointerPress != null) ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                if (onto != null) ExecuteEvents.ExecuteHierarchy(onto, data, ExecuteEvents.dropHandler);
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
                data.dragging = false; data.pointerDrag = null; data.pointerPress = null;
                return true;
            }
            finally { EventSystem.PointerOver = null; }
        }

        /// <summary>Types into the input field on go (or above it): focus, the text replaced (onValueChanged when it
        /// changes), Enter (onSubmit, then onEndEdit). On a Dropdown, chooses the option with that text (or index).
        /// False when there is no active, interactable field.</summary>
        public static bool Type(GameObject go, string text)
        {
            if (go == null || !go.activeInHierarchy) return false;
            text = text ?? "";
            var tmp = go.GetComponentInParent<TMP_InputField>();
            if (tmp != null && tmp.isActiveAndEnabled) return tmp.TypeAndSubmit(text);
            var field = go.GetComponentInParent<InputField>();
            if (field != null && field.isActiveAndEnabled) return field.TypeAndSubmit(text);
            var dropdown = go.GetComponentInParent<Dropdown>();
            if (dropdown != null && dropdown.isActiveAndEnabled && dropdown.IsInteractable())
            {
                int i = dropdown.options.FindIndex(o => string.Equals(o.text, text, StringComparison.OrdinalIgnoreCase));
                if (i < 0 && (!int.TryParse(text, out i) || i < 0 || i >= dropdown.options.Count)) return false;
                dropdown.value = i;
                return true;
            }
            var slider = go.GetComponentInParent<Slider>();
            if (slider != null && slider.isActiveAndEnabled && slider.IsInteractable()
                && float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v))
            {
                slider.value = v;
                return true;
            }
            return false;
        }

        /// <summary>The screen as lines: "scene NAME: ROOT, ROOT" for each loaded scene's active roots; then
        /// "text OBJECT: TEXT" for every active text (" (hidden)" when fully transparent); "input OBJECT: TEXT" and
        /// "dropdown OBJECT: OPTION" and "slider OBJECT: VALUE" for the fields; "button OBJECT" / "toggle OBJECT: on|off" for what can be pressed.</summary>
        public static IEnumerable<string> Screen()
        {
            var lines = new List<string>();
            foreach (var d in SceneManager.AllSceneData().Where(d => d.isLoaded))
            {
                var roots = d.roots.Where(r => r != null && r.activeSelf && (r.hideFlags & HideFlags.HideInHierarchy) == 0).Select(r => r.name).ToList();
                if (roots.Count > 0) lines.Add($"scene {d.name}: {string.Join(", ", roots)}");
            }
            var objects = ActiveObjects().ToList();
            foreach (var go in objects)
                foreach (var c in go.GetComponents<Graphic>())
                {
                    if (!c.isActiveAndEnabled) continue;
                    string s = c is TMP_Text t ? t.GetParsedText() : c is Text x ? (x.supportRichText ? RichTags.Replace(x.text ?? "", "") : x.text) : null;
                    if (string.IsNullOrEmpty(s)) continue;
                    lines.Add($"text {go.name}: {OneLine(s)}{(Visible(c) ? "" : " (hidden)")}");
                }
            foreach (var go in objects)
            {
                var tmp = go.GetComponent<TMP_InputField>();
                if (tmp != null && tmp.isActiveAndEnabled) lines.Add($"input {go.name}: {OneLine(tmp.text)}{(tmp.IsInteractable() ? "" : " (disabled)")}");
                var field = go.GetComponent<InputField>();
                if (field != null && field.isActiveAndEnabled) lines.Add($"input {go.name}: {OneLine(field.text)}{(field.IsInteractable() ? "" : " (disabled)")}");
                var slider = go.GetComponent<Slider>();
                if (slider != null && slider.isActiveAndEnabled) lines.Add($"slider {go.name}: {slider.value.ToString(System.Globalization.CultureInfo.InvariantCulture)}{(slider.IsInteractable() ? "" : " (disabled)")}");
                var dd = go.GetComponent<Dropdown>();
                if (dd != null && dd.isActiveAndEnabled)
                    lines.Add($"dropdown {go.name}: {(dd.options.Count > 0 ? dd.options[Mathf.Clamp(dd.value, 0, dd.options.Count - 1)].text : "")}{(dd.IsInteractable() ? "" : " (disabled)")}");
            }
            foreach (var go in objects)
            {
                if (!ExecuteEvents.CanHandleEvent<IPointerClickHandler>(go) || ClickTarget(go) != go) continue;
                if (go.GetComponent<InputField>() != null || go.GetComponent<TMP_InputField>() != null) continue;
                var toggle = go.GetComponent<Toggle>();
                lines.Add(toggle != null ? $"toggle {go.name}: {(toggle.isOn ? "on" : "off")}" : $"button {go.name}");
            }
            return lines;
        }

        static readonly System.Text.RegularExpressions.Regex RichTags = new System.Text.RegularExpressions.Regex("<[^<>]*>");
        static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace("\n", "\\n");

        /// <summary>False when the graphic's alpha (colour or CanvasRenderer), or that of a CanvasGroup above it, is zero.</summary>
        static bool Visible(Graphic g)
        {
            var cr = g.GetComponent<CanvasRenderer>();
            float a = g.color.a * (cr != null ? cr.GetAlpha() : 1f);
            for (var t = g.transform; t != null && a > 0.001f; t = t.parent)
            {
                bool stop = false;
                foreach (var cg in t.GetComponents<CanvasGroup>())
                {
                    if (!cg.enabled) continue;
                    a *= cg.alpha;
                    if (cg.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return a > 0.001f;
        }
    }
}
