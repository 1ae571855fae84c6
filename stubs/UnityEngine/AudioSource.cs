// Stand-in for the Unity engine's AudioSource (stubs/UnityEngine): only the members the game calls.
namespace UnityEngine
{
	// Plain data holder: no sound is made. A played source reports isPlaying until it is stopped.
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public float pitch { get; set; } = 1f;

		public bool loop { get; set; }

		public float dopplerLevel { get; set; }

		public float maxDistance { get; set; }

		public AudioRolloffMode rolloffMode { get; set; }

		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}
}
