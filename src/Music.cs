/*
 * Every 4 s, if nothing is playing, picks a random clip from musics and plays it; looping is off,
 * so each clip ends and a new one is chosen, which may be the same clip again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class Music : MonoBehaviour
{
    public AudioClip[] musics;

    AudioSource audioSource;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.loop = false;
        StartCoroutine(CheckMusic());
    }

    IEnumerator CheckMusic()
    {
        while (true)
        {
            if (!audioSource.isPlaying)
            {
                // The int overload of Random.Range excludes its upper bound, so any index from 0
                // to Length - 1 can be picked.
                audioSource.clip = musics[Random.Range(0, musics.Length)];
                audioSource.Play();
            
            }
            yield return new WaitForSeconds(4.0f);
        }
    }
}
