/*
 * Clears the EventSystem's selected object on pointer release, so the UI element does not stay in
 * its selected state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RemoveHighlightOnUp : MonoBehaviour, IPointerUpHandler
{
    EventSystem eventSystem;

    private void Start()
    {
        eventSystem = FindObjectOfType<EventSystem>();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        eventSystem.SetSelectedGameObject(null);
    }
}
