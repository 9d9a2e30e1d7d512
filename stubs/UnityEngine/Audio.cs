// A plain stand-in for part of the Unity engine (not Unity's code): clips, sources and the mixer.
// No sound is played: a source counts as playing for its clip's length of game time.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public float pitch = 1;
		public float panStereo;
		public float spatialBlend;
		public bool loop;
		public Audio.AudioMixerGroup outputAudioMixerGroup;
		bool playing;
		float startTime;

		public void Play()
		{
			playing = true;
			startTime = Time.time;
		}

		public void Stop() { playing = false; }

		/// <summary>From Play until the clip's length over |pitch| has passed, or Stop; always while looping; never without a clip.</summary>
		public bool isPlaying => playing && clip && (loop || Time.time - startTime < clip.length / Mathf.Abs(pitch));
	}

	public static class AudioListener
	{
		public static float volume = 1;
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

	public class AudioMixerSnapshot : Object
	{
		public void TransitionTo(float timeToReach) { Host.snapshot = (this, timeToReach); }
	}
}
