/*
 * Each time the object is enabled, plays its AudioSource clip from a random point.
 */
using UnityEngine;

public class AudioRandomTime : MonoBehaviour {
    AudioSource audiosource;

	void OnEnable () {
		if(audiosource == null) {
            audiosource = GetComponent<AudioSource>();
        }
        audiosource.time = Random.Range(0, audiosource.clip.length);
        audiosource.Play();
    }
}
