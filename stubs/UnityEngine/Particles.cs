// Stand-in for Unity's ParticleSystem: Play/Stop/Pause are accepted; the start colour and emission rate
// are kept as values. No particle is emitted.

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		MinMaxGradient startColorValue;

		public float emissionRate { get; set; } = 10f;
		public MainModule main => new MainModule(this);
		public void Play() { }
		public void Pause() { }
		public void Stop() { }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { }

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
