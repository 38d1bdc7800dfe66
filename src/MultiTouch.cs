/*
 * Sets Unity's multi-touch input on or off at start from enableMultiTouch.
 */
using UnityEngine;

public class MultiTouch : MonoBehaviour
{
    public bool enableMultiTouch;

    private void Start()
    {
        Input.multiTouchEnabled = enableMultiTouch;
    }
}
