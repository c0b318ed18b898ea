// Stand-in for the engine (not the engine): selectables and buttons. Only what the game calls.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    // Pointer enter/exit/up and select/deselect only change looks on screen, so they do nothing here.
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        internal static readonly List<Selectable> enabledOnes = new List<Selectable>();
        bool canInteract = true;

        public bool interactable { get => canInteract; set => canInteract = value; }
        // Interactable unless switched off here or by an enabled CanvasGroup above (up to one ignoring its parents).
        public virtual bool IsInteractable() => canInteract && CanvasGroup.Allows(transform);

        protected override void OnEnable() { if (!enabledOnes.Contains(this)) enabledOnes.Add(this); }
        protected override void OnDisable() => enabledOnes.Remove(this);

        public Selectable FindSelectableOnLeft() => FindSelectable(Vector2.left);
        public Selectable FindSelectableOnRight() => FindSelectable(Vector2.right);
        public Selectable FindSelectableOnUp() => FindSelectable(Vector2.up);
        public Selectable FindSelectableOnDown() => FindSelectable(Vector2.down);

        // Automatic navigation: among the other active, interactable selectables whose centre lies ahead in
        // that direction (screen space), the one nearest along it, with sideways offset counting double.
        Selectable FindSelectable(Vector2 dir)
        {
            Vector2 from = Center(this);
            Selectable best = null; float bestCost = float.MaxValue;
            foreach (var s in enabledOnes.ToArray())
            {
                if (s == null || s == this || !s.IsActive() || !s.IsInteractable()) continue;
                Vector2 d = Center(s) - from;
                float along = Vector2.Dot(d, dir), across = Mathf.Abs(d.x * dir.y - d.y * dir.x);
                if (along <= .01f) continue;
                float cost = along + 2f * across;
                if (cost < bestCost) { bestCost = cost; best = s; }
            }
            return best;
        }
        static Vector2 Center(Selectable s)
        {
            if (!(s.transform is RectTransform rt)) return s.transform.position;
            var c = new Vector3[4]; rt.GetWorldCorners(c);
            return (c[0] + c[2]) * .5f;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            var system = eventData.system ?? EventSystem.current;
            if (next != null && next.IsActive() && system != null) system.SetSelectedGameObject(next.gameObject, eventData);
        }
        // Pressing a selectable selects it.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            var system = eventData.system ?? EventSystem.current;
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && system != null) system.SetSelectedGameObject(gameObject, eventData);
        }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    // onClick runs on a left click or a submit while the button is active, enabled and interactable.
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent clicked = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => clicked; set => clicked = value; }

        void Press() { if (IsActive() && IsInteractable()) clicked.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();

        // Listeners added from code are not part of a copy.
        internal override Object CloneForInstantiate() { var b = (Button)base.CloneForInstantiate(); b.clicked = new ButtonClickedEvent(); return b; }
    }
}
