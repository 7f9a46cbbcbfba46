// Stand-in for Unity's audio: AudioSource, AudioClip, AudioListener, and UnityEngine.Audio's AudioMixer
// and AudioMixerGroup. Nothing is heard and no time passes for audio: a source is playing from Play
// until Stop or Pause, and its time stays where it was set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		[NonSerialized] bool playing;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float time { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool isPlaying => playing;
		public void Play() { playing = true; }
		public void Pause() { playing = false; }
		public void Stop() { playing = false; time = 0f; }
		public void PlayOneShot(AudioClip clip) { }
	}

	public sealed class AudioClip : Object
	{
		/// <summary>Stand-in setter: the host gives the clip its length in seconds.</summary>
		public float length { get; set; }
	}

	public sealed class AudioListener : Behaviour { }
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
		/// <summary>Read-back of SetFloat (for the host).</summary>
		public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
	}

	public class AudioMixerGroup : Object
	{
		/// <summary>Settable here so the host can attach the group to its mixer.</summary>
		public AudioMixer audioMixer { get; set; } = new AudioMixer();
	}
}
