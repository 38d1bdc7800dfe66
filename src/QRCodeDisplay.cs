/*
 * Listens to the encoder while enabled and shows each finished texture as the Image's sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class QRCodeDisplay : MonoBehaviour
{
    public Image image;
    public QRCodeEncodeController controller;

    private void OnEnable()
    {
        controller.onQREncodeFinished += UpdateDisplay;
    }

    private void OnDisable()
    {
        controller.onQREncodeFinished -= UpdateDisplay;
    }

    void UpdateDisplay(Texture2D tex)
    {
        // Uses the 256 × 256 region from the texture's bottom-left corner, with the pivot at the
        // corner.
        image.sprite = Sprite.Create(tex, new Rect(0, 0, 256, 256), new Vector2());
    }
}
