/*
 * Asks Setup to highlight the cells that need flow while this image is held down, and to clear the
 * highlight on release.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Image))]
public class PressHoldButton : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
{
    public Color inactiveColor;
    public Setup setup;

    Image image;

    Color startColor;

    private void Start()
    {
        image = GetComponent<Image>();
        startColor = image.color;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        setup.HighLightNeedsFlow(false);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        setup.HighLightNeedsFlow(true);
    }

    public void SetInteractable(bool interactable)
    {
        // Changes only the colour; pointer events still reach this component.
        if (interactable) image.color = startColor; else image.color = inactiveColor;
    }
}
