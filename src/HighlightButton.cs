/*
 * When highlightOnWin is set, subscribes to Setup.OnWin while enabled and then pulses the Image
 * between the button's highlighted colour and back: 6 yoyo loops of 0.75 s, about 4.5 s, before
 * restoring the normal colour.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(Button), typeof(Image))]
public class HighlightButton : MonoBehaviour
{
    public bool highlightOnWin;

    private Button button;
    private Image image;

    private void Start()
    {
        button = GetComponent<Button>();
        image = GetComponent<Image>();
    }

    private void OnEnable()
    {
        if (highlightOnWin) Setup.OnWin += Highlight;
    }

    private void OnDisable()
    {
        // Removing a handler that was never added has no effect.
        Setup.OnWin -= Highlight;
    }

    public void Highlight()
    {
        // Finishes an earlier pulse before starting a new one.
        if (tween != null && tween.IsPlaying()) tween.Complete();
        tween = image.DOColor(button.colors.highlightedColor, 0.75f).SetLoops(6, LoopType.Yoyo).OnComplete(() => { image.color = button.colors.normalColor; });
    }

    Tween tween;
}
