/*
 * Tests for the loading sequence that begins with Host.Begin, checked by waiting set times and
 * reading scene index, fades, tweens and logged sounds. Each test gets its own PlayerPrefs file
 * and captures Console output.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LoadingTests
{
    readonly StringWriter log = new StringWriter();

    public LoadingTests()
    {
        PlayerPrefs.path = Path.GetTempFileName();
        Console.SetOut(log);
        Host.Begin();
    }

    [Fact]
    public void NewPlayerGetsTheTutorialOnceReadyAndFadedOut()
    {
        int ready = 0;
        LoadingScreen.ReadyAction count = () => ready++;
        LoadingScreen.OnReady += count;
        CanvasGroup fade = Object.FindObjectOfType<LoadingScreen>().fadeImage;
        // Timeline: faded in by 1.1 s, OnReady fires once between 5.9 s and 6.1 s, scene 0 still
        // shows at 6.9 s, and by 7.2 s the fade is back to opaque with scene 2 loaded.
        Host.Wait(1.1f);
        Assert.Equal(0f, fade.alpha);
        Host.Wait(4.8f);
        Assert.Equal(0, ready);
        Host.Wait(0.2f);
        Assert.Equal(1, ready);
        Host.Wait(0.8f);
        Assert.Equal(0, Engine.scene);
        Host.Wait(0.3f);
        LoadingScreen.OnReady -= count;
        Assert.Equal(1f, fade.alpha);
        Assert.Equal(2, Engine.scene);
    }

    [Fact]
    public void ReturningPlayerGetsTheGameAtOnce()
    {
        PlayerPrefs.SetInt("tutorialcomplete", 1);
        // The constructor has already begun, so the sequence restarts after the flag is set.
        Host.Begin();
        Host.Wait(Host.Frame);
        Assert.Equal(1, Engine.scene);
    }

    [Fact]
    public void OnReadyTheTextFadesAndTheTitleMovesAndScales()
    {
        Transform title = Object.FindObjectOfType<MoveScaleOnReady>().transform;
        TMP_Text text = Object.FindObjectOfType<LeaveOnReady>().GetComponent<TextMeshProUGUI>();
        Host.Wait(8.1f);
        Assert.Equal(0f, text.color.a);
        Host.Wait(2f);
        // Both checks compare to 3 decimal places after 10.1 s in total.
        Assert.Equal(300f * 2f, title.position.y, 3);
        Assert.Equal(0.6f, title.localScale.x, 3);
    }

    [Fact]
    public void LoadingDotsPulseAndSwapColourEveryTriggerTime()
    {
        LoadingTweenFlow[] dots = Object.FindObjectsOfType<LoadingTweenFlow>();
        SpriteRenderer sprite = dots[0].GetComponent<SpriteRenderer>();
        Image image = dots[2].GetComponent<Image>();
        Host.Wait(0.1f);
        // Dots alternate between alternateColor and white; dot 0 turns at 0.1 s, back at 2.6 s and
        // again by 5.2 s, while dot 2 turns by 1.3 s.
        Assert.Equal(dots[0].alternateColor, sprite.color);
        Assert.True(dots[0].transform.localScale.x < 1f);
        Host.Wait(1.2f);
        Assert.Equal(dots[2].alternateColor, image.color);
        Host.Wait(1.3f);
        Assert.Equal(Color.white, sprite.color);
        Host.Wait(2.6f);
        Assert.Equal(dots[0].alternateColor, sprite.color);
    }

    [Fact]
    public void MusicPlaysAnotherClipWhenOneHasEnded()
    {
        Host.Wait(0.1f);
        Assert.Single(log.ToString().Split('\n'), l => l.Contains("sound theme"));
        Host.Wait(4f);
        // A second theme line appears within about four seconds, once the first clip has ended.
        Assert.Equal(2, log.ToString().Split('\n').Count(l => l.Contains("sound theme")));
    }

    [Fact]
    public void MultiTouchIsSetForTheWholeApp()
    {
        Input.multiTouchEnabled = true;
        Host.Wait(Host.Frame);
        // Multi-touch set on is switched off again within one frame.
        Assert.False(Input.multiTouchEnabled);
    }
}
