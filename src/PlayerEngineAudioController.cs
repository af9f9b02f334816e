/*
 * Plays engine clips in array order while the vertical axis is nonzero, advancing when a clip ends
 * and holding after the last. Releasing the axis stops every clip and resets to -1, so the first
 * clip plays next.
 */
using UnityEngine;

public class PlayerEngineAudioController : MonoBehaviour
{
    public AudioSource[] audioSources;
    private int currIndex;

    // Update is called once per frame
    void Update()
    {
        if(Input.GetAxis("Vertical") == 0){
            currIndex = -1;

            foreach(AudioSource audio in audioSources){
                audio.Stop();
            }

            return;
        }

        if(currIndex == -1 || (currIndex != -1 && !audioSources[currIndex].isPlaying && currIndex != audioSources.Length - 1)){
            currIndex = (currIndex + 1) % audioSources.Length;
            audioSources[currIndex].Play();
        }
    }
}
