// Stand-in for the engine's UI (UnityEngine.UI, UnityEngine.EventSystems) and TMPro: only the
// members that src/ calls. EventSystem.Press is the host's side.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor;
    }

    public class Button : Component
    {
        public ColorBlock colors;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public class EventSystem : Component
    {
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        // A pointer goes down on a UI object, selecting it, or up.
        public void Press(GameObject target, bool down)
        {
            if (down) SetSelectedGameObject(target);
            foreach (Component c in target.components)
            {
                if (down && c is IPointerDownHandler d) d.OnPointerDown(new PointerEventData());
                if (!down && c is IPointerUpHandler u) u.OnPointerUp(new PointerEventData());
            }
        }
    }
}

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
