/*
 * When LoadingScreen raises OnReady, tweens this RectTransform's Y position and scale to the given
 * targets over 4 s.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MoveScaleOnReady : MonoBehaviour
{
    Canvas canvas;
    public float endYPosition;
    public float endScale;

    private void Start()
    {
        canvas = FindObjectOfType<Canvas>();
    }

    private void OnEnable()
    {
        LoadingScreen.OnReady += MoveScale;
    }

    private void OnDisable()
    {
        LoadingScreen.OnReady -= MoveScale;
    }

    void MoveScale()
    {
        // Multiplying by the canvas scaleFactor turns endYPosition from canvas units into the
        // scaled position that DOMoveY works in.
        GetComponent<RectTransform>().DOMoveY(endYPosition * canvas.scaleFactor, 4.0f);
        GetComponent<RectTransform>().DOScale(endScale, 4.0f);
    }

}
