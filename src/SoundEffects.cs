/*
 * Plays tones through one shared instance: Play picks a tone by value and volume, and PlayTrill
 * runs a short coroutine of alternating tones through Play.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundEffects : MonoBehaviour
{
    public static SoundEffects INSTANCE;

    public AudioClip[] tones;

    AudioSource audioSource;
    private int trillNotes = 6;
    private float trillNoteTime = 0.06f;

    private void Awake()
    {
        // The last instance to wake becomes INSTANCE.
        INSTANCE = this;
        audioSource = GetComponent<AudioSource>();
    }

    // A negative strength is full volume. A finger's tone interrupts what the source plays.
    public void Play(int value, float strength, bool interrupt)
    {
        if (interrupt) audioSource.Stop();
        // The tone index wraps: value 9 with eight tones plays tone 1.
        audioSource.PlayOneShot(tones[value % tones.Length], strength < 0.0f ? 1.0f : strength);
    }

    public void PlayTrill(int value, bool interrupt)
    {
        StartCoroutine(Trill(value, interrupt));
    }

    IEnumerator Trill(int value, bool interrupt)
    {
        for (int i = 0; i < trillNotes; i++)
        {
            // Six notes, 0.06 s apart, alternate between value and value + 1, so value 3 plays 3,
            // 4, 3, 4, 3, 4.
            Play(value + i % 2, -1.0f, interrupt);
            yield return new WaitForSeconds(trillNoteTime);
        }
    }
}
