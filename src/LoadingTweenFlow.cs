/*
 * Pulses the object's scale and switches its colour between its starting colour and
 * alternateColor, on a SpriteRenderer or a UI Image as useImage selects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class LoadingTweenFlow : MonoBehaviour
{
    public float initialDelay;
    public Color alternateColor;
    public bool useImage;
    Color initialColor;
    SpriteRenderer sprite;
    Image image;
    private static Vector3 smallScale = Vector3.one * 0.3f;
    private float triggerEverySecs = 2.5f;

    private void Start()
    {
        if (!useImage)
        {
            sprite = GetComponent<SpriteRenderer>();
            initialColor = sprite.color;
        } else
        {
            image = GetComponent<Image>();
            initialColor = image.color;
        }
        StartCoroutine(Pulse());
    }

    /// <summary>
    /// Pulses and toggles the colour after initialDelay, and again every triggerEverySecs.
    /// </summary>
    IEnumerator Pulse()
    {
        yield return new WaitForSeconds(initialDelay);

        while (true)
        {
            // Shrinks to 0.3 and back, 0.4 s in all.
            transform.DOScale(smallScale, 0.2f).SetLoops(2, LoopType.Yoyo);
            if (useImage)
            {
                // Exact colour comparison, so any other colour set elsewhere is followed by the
                // starting colour on the next toggle.
                image.color = image.color.Equals(initialColor) ? alternateColor : initialColor;
            } else
            {
                sprite.color = sprite.color.Equals(initialColor) ? alternateColor : initialColor;
            }
            yield return new WaitForSeconds(triggerEverySecs);
        }
    }
}
