// Small working replacement for Lean Touch (Lean.Touch): fingers that the host puts down, moves and
// lifts, and the selection of what lies under them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Lean.Touch
{
    public class LeanFinger
    {
        public Vector2 ScreenPosition;
        internal int downFrame = Time.frameCount;

        public bool Down => Time.frameCount == downFrame;

        public Vector3 GetWorldPosition(float distance) => Camera.main.ScreenToWorldPoint(new Vector3(ScreenPosition.x, ScreenPosition.y, distance));
    }

    public static class LeanTouch
    {
        public static List<LeanFinger> Fingers = new List<LeanFinger>();

        // The host's input: a finger goes down.
        public static LeanFinger Press(Vector2 screenPosition)
        {
            LeanFinger finger = new LeanFinger { ScreenPosition = screenPosition };
            Fingers.Add(finger);
            Object.FindObjectOfType<LeanSelect>().SelectScreenPosition(finger);
            return finger;
        }

        // The finger lifts: what it selected hears OnSelectUp.
        public static void Release(LeanFinger finger)
        {
            foreach (LeanSelectable selectable in LeanSelectable.Instances.FindAll(s => s.finger == finger)) selectable.Tell(1, finger);
            Fingers.Remove(finger);
        }
    }

    public class LeanSelect : MonoBehaviour
    {
        public void SelectScreenPosition(LeanFinger finger)
        {
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(finger.ScreenPosition), Vector2.zero);
            LeanSelectable selectable = hit ? hit.transform.GetComponent<LeanSelectable>() : null;
            if (!selectable || selectable.IsSelected) return;
            selectable.finger = finger;
            selectable.Tell(0, finger);
        }
    }

    public class LeanSelectable : MonoBehaviour
    {
        public static List<LeanSelectable> Instances = new List<LeanSelectable>();
        internal LeanFinger finger;

        public bool IsSelected => finger != null;

        private void OnEnable()
        {
            Instances.Add(this);
        }

        private void OnDisable()
        {
            Instances.Remove(this);
        }

        public void Deselect()
        {
            if (finger == null) return;
            finger = null;
            Tell(2, null);
        }

        // Call 0 is OnSelect, 1 OnSelectUp, 2 OnDeselect.
        internal void Tell(int call, LeanFinger finger)
        {
            foreach (LeanSelectableBehaviour behaviour in gameObject.components.OfType<LeanSelectableBehaviour>()) behaviour.Hear(call, finger);
        }
    }

    public abstract class LeanSelectableBehaviour : MonoBehaviour
    {
        public LeanSelectable Selectable => GetComponent<LeanSelectable>();

        internal void Hear(int call, LeanFinger finger)
        {
            if (call == 0) OnSelect(finger);
            else if (call == 1) OnSelectUp(finger);
            else OnDeselect();
        }

        protected virtual void OnSelect(LeanFinger finger) { }
        protected virtual void OnSelectUp(LeanFinger finger) { }
        protected virtual void OnDeselect() { }
    }
}
