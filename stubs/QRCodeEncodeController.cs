// Small working replacement for the QR encoder asset's controller: ZXing.Net encodes the text
// into a 256x256 texture.
using UnityEngine;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

public class QRCodeEncodeController : MonoBehaviour
{
    public delegate void QREncodeFinished(Texture2D tex);
    public event QREncodeFinished onQREncodeFinished;

    public void Encode(string text)
    {
        BitMatrix code = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 256, 256);
        Texture2D texture = new Texture2D(256, 256);
        // The texture's rows run bottom-up, the code's top-down.
        for (int y = 0; y < 256; y++)
        {
            for (int x = 0; x < 256; x++) texture.SetPixel(x, 255 - y, code[x, y] ? Color.black : Color.white);
        }
        if (onQREncodeFinished != null) onQREncodeFinished(texture);
    }
}
