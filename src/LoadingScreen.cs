/*
 * Fades the overlay from opaque to clear over 1 s, then routes by the tutorialcomplete key.
 * Without it, it loads scene 2 in the background with activation held, waits at least delayTime
 * and until loading reaches 0.9, raises OnReady, fades back to opaque and only then activates the
 * scene. Otherwise it loads scene 1 at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using TMPro;

public class LoadingScreen : MonoBehaviour
{
    public delegate void ReadyAction();
    public static event ReadyAction OnReady;

    public float delayTime = 6.0f;
    public CanvasGroup fadeImage;
    public GameObject title;

    AsyncOperation async;

    private void Start()
    {
        fadeImage.alpha = 1.0f;
        DOTween.To(() => fadeImage.alpha, x => fadeImage.alpha = x, 0.0f, 1.0f);
        PreLoadScene();
    }

    void PreLoadScene()
    {
        // A missing key reads as 0, so first runs go to the tutorial.
        if (PlayerPrefs.GetInt("tutorialcomplete", 0) == 0)
        {
            LoadTutorial();
        }
        else
        {
            SceneManager.LoadScene(1);
        }
    }

    void LoadTutorial()
    {
        async = SceneManager.LoadSceneAsync(2);
        async.allowSceneActivation = false;
        StartCoroutine(CheckAndLoad(async));
    }

    IEnumerator CheckAndLoad(AsyncOperation async)
    {
        yield return new WaitForSeconds(delayTime);
        // With activation held, Unity leaves progress at 0.9 until activation is allowed.
        while (async.progress < 0.9f)
        {
            yield return null;
        }
        if (OnReady != null) OnReady();
        // Activating only after the fade completes hides the scene switch behind the opaque
        // overlay.
        DOTween.To(() => fadeImage.alpha, x => fadeImage.alpha = x, 1.0f, 1.0f).OnComplete(() =>{
            async.allowSceneActivation = true;
        });
    }
}
