using UnityEngine;

public class BotEngineAudioController : MonoBehaviour
{
    public AudioSource[] audioSources;
    private int currIndex;

    // Update is called once per frame
    void Update()
    {
        // A stopped or reversing bot resets to -1 so the next movement starts again from the first clip.
        if(GetComponentInParent<BotMover>().current_speed <= 0){
            currIndex = -1;

            foreach(AudioSource audio in audioSources){
                audio.Stop();
            }

            return;
        }

        // After a reset, -1 + 1 wraps to index 0; otherwise it advances only when the current clip
        // has finished and it is not the last.
        if(currIndex == -1 || (currIndex != -1 && !audioSources[currIndex].isPlaying && currIndex != audioSources.Length - 1)){
            currIndex = (currIndex + 1) % audioSources.Length;
            audioSources[currIndex].Play();
        }
    }
}
