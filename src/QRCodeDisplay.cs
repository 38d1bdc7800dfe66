using UnityEngine;
using UnityEngine.UI;

public class QRCodeDisplay : MonoBehaviour
{
    public Image image;
    public QRCodeEncodeController controller;

    private void Start()
    {
        // Subscribes in Start but unsubscribes in OnDisable, so after re-enabling there is no
        // handler until a new Start.
        controller.onQREncodeFinished += UpdateDisplay;
    }

    private void OnDisable()
    {
        controller.onQREncodeFinished -= UpdateDisplay;
    }

    void UpdateDisplay(Texture2D tex)
    {
        // Assumes a 256x256 texture; the pivot is the bottom-left corner.
        image.sprite = Sprite.Create(tex, new Rect(0, 0, 256, 256), new Vector2());
    }
}
