// Stand-in host API (not Unity): StandIn.Act, the player's hands. It delivers pointer events to UI
// objects the way Unity's input module does, types into fields and presses keys and mouse buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace StandIn
{
    public static class Act
    {
        /// <summary>The UI object the pointer is on while an Act call runs, else null.</summary>
        internal static GameObject s_Over;

        private static GameObject s_Hovered;

        /// <summary>
        /// A press and release on go. Pointer down goes to the nearest object (go or a parent) with
        /// a down handler, up to that object, click to the nearest with a click handler. Button and
        /// Toggle react to left clicks when active and interactable. Nothing happens when go is
        /// inactive or a CanvasGroup above it does not block raycasts (hidden panels).
        /// </summary>
        public static void Click(GameObject go, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            Pointer(go, go, button, false);
        }

        /// <summary>TMP_InputField: focus, text = text (onValueChanged), leave (onEndEdit).</summary>
        public static void Type(GameObject go, string text) => Use<TMP_InputField>(go, field => field.ActType(text));

        /// <summary>TMP_InputField: Enter pressed, onSubmit then onEndEdit with its text.</summary>
        public static void Submit(GameObject go) => Use<TMP_InputField>(go, field => field.ActSubmit());

        /// <summary>TMP_Dropdown: value = index (onValueChanged if it changes).</summary>
        public static void Select(GameObject go, int index) => Use<TMP_Dropdown>(go, dropdown => dropdown.value = index);

        /// <summary>Slider: value = value (clamped; onValueChanged if it changes).</summary>
        public static void Slide(GameObject go, float value) => Use<Slider>(go, slider => slider.value = value);

        /// <summary>
        /// Left press on from, move to to, release there. The nearest drag handler above from gets
        /// OnDrag; the release carries pointerCurrentRaycast.gameObject = to.
        /// </summary>
        public static void Drag(GameObject from, GameObject to)
        {
            Pointer(from, to, PointerEventData.InputButton.Left, true);
        }

        /// <summary>
        /// The pointer moves onto go (rests there): the objects it leaves, from the last hovered one
        /// up to the first parent shared with go, get pointer exit; those it enters, from go up, get
        /// pointer enter, as in Unity's input module.
        /// </summary>
        public static void Hover(GameObject go)
        {
            if (!Reachable(go))
                return;
            GameObject[] entered = Chain(go), left = s_Hovered == null ? new GameObject[0] : Chain(s_Hovered);
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            MoveTo(go, eventData);
            foreach (GameObject o in left.Except(entered))
                Execute<IPointerExitHandler>(o, h => h.OnPointerExit(eventData));
            foreach (GameObject o in entered.Except(left))
                Execute<IPointerEnterHandler>(o, h => h.OnPointerEnter(eventData));
            s_Hovered = go;
            s_Over = null;
        }

        private static GameObject[] Chain(GameObject go)
        {
            List<GameObject> chain = new List<GameObject>();
            for (Transform t = go.transform; t != null; t = t.parent)
                chain.Add(t.gameObject);
            return chain.ToArray();
        }

        /// <summary>Keyboard.current[key].wasPressedThisFrame during the next frame; bound enabled actions start and perform now.</summary>
        public static void PressKey(Key key)
        {
            KeyControl control = Keyboard.current[key];
            control.Press();
            InputAction.Press("<Keyboard>/" + control.name, control);
        }

        /// <summary>
        /// Mouse.current.position = screenPos; button 0 (left) or 1 (right) counts as pressed during
        /// the next frame; bound enabled actions start and perform now.
        /// </summary>
        public static void PressMouse(Vector2 screenPos, int button)
        {
            Mouse.current.position.m_Value = screenPos;
            ButtonControl control = button == 0 ? Mouse.current.leftButton : Mouse.current.rightButton;
            control.Press();
            InputAction.Press(button == 0 ? "<Mouse>/leftButton" : "<Mouse>/rightButton", control);
        }

        /// <summary>
        /// For StandIn.Engine.Reset (a restart): disables every input action, forgets pressed keys
        /// and buttons and puts the mouse at (0, 0).
        /// </summary>
        internal static void Reset()
        {
            InputAction.DisableAll();
            foreach (KeyControl key in Keyboard.current.m_Keys.Values)
                key.Release();
            Mouse.current.leftButton.Release();
            Mouse.current.rightButton.Release();
            Mouse.current.position.m_Value = Vector2.zero;
            s_Over = null;
            s_Hovered = null;
        }

        // The pointer sequence of Unity's input module: down, (drag), up, click.
        private static void Pointer(GameObject from, GameObject to, PointerEventData.InputButton button, bool move)
        {
            if (!Reachable(from))
                return;
            PointerEventData eventData = new PointerEventData(EventSystem.current) { button = button };
            try
            {
                MoveTo(from, eventData);
                GameObject click = GetEventHandler<IPointerClickHandler>(from);
                GameObject press = ExecuteHierarchy<IPointerDownHandler>(from, h => h.OnPointerDown(eventData)) ?? click;
                bool eligibleForClick = true;
                if (move)
                {
                    GameObject drag = GetEventHandler<IDragHandler>(from);
                    MoveTo(to, eventData);
                    if (drag != null)
                    {
                        // Dragging something else than the pressed object cancels the press.
                        if (press != drag)
                        {
                            Execute<IPointerUpHandler>(press, h => h.OnPointerUp(eventData));
                            eligibleForClick = false;
                            press = null;
                        }
                        Execute<IDragHandler>(drag, h => h.OnDrag(eventData));
                    }
                }
                Execute<IPointerUpHandler>(press, h => h.OnPointerUp(eventData));
                if (eligibleForClick && click != null && click == GetEventHandler<IPointerClickHandler>(to))
                    Execute<IPointerClickHandler>(click, h => h.OnPointerClick(eventData));
            }
            finally
            {
                s_Over = null;
            }
        }

        // Screen-space overlay UI: an object's position is its screen position.
        private static void MoveTo(GameObject go, PointerEventData eventData)
        {
            s_Over = go;
            eventData.position = go.transform.position;
            eventData.pointerCurrentRaycast = new RaycastResult { gameObject = go };
            Mouse.current.position.m_Value = eventData.position;
        }

        // Like Unity's event system, an exception in a handler is logged and the others still run.
        private static void Safe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // A raycast reaches an active object unless an enabled CanvasGroup on or above it has blocksRaycasts off.
        private static bool Reachable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy)
                return false;
            foreach (CanvasGroup group in go.transform.GetComponentsInParent<CanvasGroup>())
            {
                if (group.enabled && !group.blocksRaycasts)
                    return false;
            }
            return true;
        }

        // Acts on go's selectable of type T if the pointer can reach it and it is active and interactable.
        private static void Use<T>(GameObject go, Action<T> action) where T : Selectable
        {
            if (!Reachable(go))
                return;
            T selectable = go.GetComponent<T>();
            if (selectable == null || !selectable.isActiveAndEnabled || !selectable.IsInteractable())
                return;
            s_Over = go;
            Safe(() => action(selectable));
            s_Over = null;
        }

        // Components that take the event: active and enabled ones implementing T, as Unity sends it.
        private static bool Execute<T>(GameObject go, Action<T> handler) where T : class, IEventSystemHandler
        {
            if (go == null)
                return false;
            bool handled = false;
            foreach (MonoBehaviour component in go.transform.GetComponents<MonoBehaviour>())
            {
                if (component is T target && component.isActiveAndEnabled)
                {
                    Safe(() => handler(target));
                    handled = true;
                }
            }
            return handled;
        }

        private static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> handler) where T : class, IEventSystemHandler
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, handler))
                    return t.gameObject;
            }
            return null;
        }

        private static GameObject GetEventHandler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (MonoBehaviour component in t.GetComponents<MonoBehaviour>())
                {
                    if (component is T && component.isActiveAndEnabled)
                        return t.gameObject;
                }
            }
            return null;
        }
    }
}
