// Stand-in for Unity's ParticleSystem: Play/Stop/Pause are kept as isPlaying (on the system and, as in
// Unity, its child systems), the start colour and emission rate as values. No particle is emitted.
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[NonSerialized] bool playing;
		MinMaxGradient startColorValue;

		public bool isPlaying => playing;
		public float emissionRate { get; set; } = 10f;
		public MainModule main => new MainModule(this);
		void SetPlaying(bool value) { foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps.playing = value; }
		public void Play() { SetPlaying(true); }
		public void Pause() { SetPlaying(false); }
		public void Stop() { SetPlaying(false); }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { if (withChildren) SetPlaying(false); else playing = false; }

		public struct MainModule
		{
			readonly ParticleSystem system;
			internal MainModule(ParticleSystem system) { this.system = system; }
			public MinMaxGradient startColor { get { return system.startColorValue; } set { system.startColorValue = value; } }
		}

		public struct MinMaxGradient
		{
			public Color color { get; set; }
			public Color colorMin { get; set; }
			public Color colorMax { get; set; }
		}
	}

	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0 }
}
