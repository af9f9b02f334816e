/*
 * Plays the audio sources one after another in array order: whenever the current one has stopped,
 * the next one starts, and playback halts after the last.
 */
using UnityEngine;

public class AudioPlayerandTransitioner : MonoBehaviour
{
    public AudioSource[] audioSources;
    private int currIndex;

    // Update is called once per frame
    void Update()
    {
        if(!audioSources[currIndex].isPlaying && currIndex != audioSources.Length - 1){
            currIndex = (currIndex + 1) % audioSources.Length;
            audioSources[currIndex].Play();
        }
    }
}
