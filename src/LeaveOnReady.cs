/*
 * Fades this TextMeshProUGUI label to transparent over 2 s when LoadingScreen raises OnReady,
 * listening only while enabled.
 */
using TMPro;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class LeaveOnReady : MonoBehaviour
{
    TextMeshProUGUI text;

    private void OnEnable()
    {
        LoadingScreen.OnReady += Disable;
    }

    private void OnDisable()
    {
        LoadingScreen.OnReady -= Disable;
    }

    private void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    void Disable()
    {
        text.DOFade(0.0f, 2.0f);
    }
}
