/*
 * Every test starts from Sounds, which loads level 2 and adds one sound grouping; Music and Fx
 * build their managers on top of it. The static fields keep what those builders made, so the tests
 * and the Theme property can reach it, and each test rebuilds them first. Playing collects the
 * currently playing sources whose clip name starts with a prefix.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

// SoundManager, MusicManager, FXMachine, ContinuingSound, on level 2's pool.
public class SoundTests : World
{
	static AudioMixerGroup sfx;

	/// <summary>Level 2 with a SoundManager holding one-second sounds, and a variant sound whose clips come from Resources.</summary>
	static SoundManager Sounds(params string[] names)
	{
		Level2();
		sfx = new AudioMixerGroup();
		GameObject go = Make("Sounds");
		SoundManager sounds = go.AddComponent<SoundManager>();
		sounds.soundGroupings = new[] { new SoundManager.SoundGrouping {
			audioMixerGroup = sfx,
			sounds = Array.ConvertAll(names, n => new SoundManager.SoundWithoutVariance { name = n, clip = Host.MakeClip(n, 1), defaultVolume = 0.5f }),
			soundsWithVariance = new[] { new SoundManager.SoundWithVariance { name = "Wind", directoryPath = "Sounds/Wind", clips = new AudioClip[0] } } } };
		// Both variant clips are registered under the path that the Wind entry names, and its own
		// clips array is empty.
		Host.AddResource("Sounds/Wind", Host.MakeClip("Wind A", 1));
		Host.AddResource("Sounds/Wind", Host.MakeClip("Wind B", 1));
		go.SetActive(true);
		return sounds;
	}

	static AudioSource[] Playing(string name) =>
		UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip && s.clip.name.StartsWith(name)).ToArray();

	[Fact]
	public void NamedSoundPlaysOnAPooledSourceAndGoesBackWhenDone()
	{
		Sounds("Chime");
		AudioSource source = SoundManager.PlaySoundAt("Chime", new Vector3(1, 0, 0), 0.5f, -1, 1.5f, -0.25f);
		Assert.True(source.isPlaying && source.gameObject.activeSelf);
		Assert.Equal(("Chime", 0.5f, 1.5f, -0.25f, 0.5f), (source.clip.name, source.volume, source.pitch, source.panStereo, source.spatialBlend));
		Assert.Same(sfx, source.outputAudioMixerGroup);
		Assert.Same(Opening.pool.transform, source.transform.parent);
		// Each clip lasts 1 s, so at pitch 1.5 it ends after about 20 frames. Twenty-two frames
		// are enough for the source to be deactivated, well before the 30 that normal pitch would
		// need.
		Host.Frames(22);
		Assert.False(source.gameObject.activeSelf);
		Assert.Null(SoundManager.PlaySound("Nothing"));
	}

	[Fact]
	public void SoundVolumeTakesTheGivenOrDefaultVolumeTimesSfx()
	{
		Sounds("Chime");
		// A given volume is used as it is while SFX is on. The default 0.5 becomes 0 once SFX is
		// toggled off. The same source reads 0.5 again one frame after SFX is toggled back, so the
		// setting is applied while the sound plays.
		Assert.Equal(0.3f, SoundManager.PlaySound("Chime", 0.3f).volume);
		GlobalController.ToggleSFX();
		AudioSource muted = SoundManager.PlaySound("Chime");
		Assert.Equal(0f, muted.volume);
		GlobalController.ToggleSFX();
		Host.Frame();
		Assert.Equal(0.5f, muted.volume);
	}

	[Fact]
	public void VariantsComeFromResources()
	{
		Sounds();
		UnityEngine.Random.InitState(3);
		// Twenty seeded draws must yield both Wind clips and nothing else. Where(s => s) drops any
		// draw that returned no source.
		var names = Enumerable.Range(0, 20).Select(_ => SoundManager.GetAudioSource("Wind")).Where(s => s).Select(s => s.clip.name).ToHashSet();
		Assert.Equal(new[] { "Wind A", "Wind B" }, names.OrderBy(n => n));
	}

	[Fact]
	public void PlayingSoundsCarryOverASceneLoadAndAreDestroyedWhenDone()
	{
		Sounds("Chime");
		AudioSource source = SoundManager.PlaySound("Chime");
		SoundManager.EndLevel(false);
		// After EndLevel(false) the playing source survives loading scene 3. Once its 1 s clip is
		// over it is destroyed, so the Unity object tests false.
		SceneManager.LoadScene(3);
		Host.Frame();
		Assert.True(source && source.isPlaying);
		Host.Frames(30);
		Assert.False(source);

		SoundManager.EndLevel(true);
		Host.Frame();
		Assert.Null(SoundManager.PlaySound("Chime"));
	}

	static MusicManager music;
	static AudioSource[] layers;

	static void Music()
	{
		Sounds();
		GameObject prefab = Make("Source");
		prefab.AddComponent<AudioSource>();
		GameObject go = Make("Music");
		music = go.AddComponent<MusicManager>();
		music.audioSourcePrefab = prefab;
		// Every track has a 1 s attack, a 4 s loop and a 1 s release, so 31 frames take the music
		// past the attack.
		MusicManager.MusicTrack Track(string n) => new MusicManager.MusicTrack { name = n, attackClip = Host.MakeClip(n + " attack", 1), loopClip = Host.MakeClip(n + " loop", 4), releaseClip = Host.MakeClip(n + " release", 1) };
		music.defaultTrack = Track("Theme");
		music.additionalTracks = new[] { Track("Drums"), Track("Bells") };
		music.levelSnapshot = new AudioMixerSnapshot();
		go.SetActive(true);
		Host.Frame();
		layers = Get<AudioSource[]>(music, "audioSources");
	}

	static AudioSource Theme => Get<AudioSource>(music, "defaultAudioSource");

	[Fact]
	public void MusicPlaysItsAttackThenLoops()
	{
		Music();
		Assert.Same(music.levelSnapshot, Host.snapshot.snapshot);
		Assert.Equal("Theme attack", Theme.clip.name);
		Host.Frames(31);
		Assert.Equal(("Theme loop", true), (Theme.clip.name, Theme.loop));
		GlobalController.ToggleMusic();
		Host.Frame();
		Assert.Equal(0f, Theme.volume);
	}

	[Fact]
	public void SolveAddsALayerThatFadesInAndUnsolveReleasesIt()
	{
		Music();
		// Solve starts the first additional track on layer 0. Its volume is 0.5 after 10 frames
		// and 1 after 35, by which time the 1 s attack has given way to the loop. The second layer
		// stays silent.
		MusicManager.Solve();
		Assert.Equal("Drums attack", layers[0].clip.name);
		Host.Frames(10);
		Assert.Equal(0.5f, layers[0].volume, 3);
		Host.Frames(25);
		Assert.Equal(1f, layers[0].volume, 3);
		Assert.Equal("Drums loop", layers[0].clip.name);
		Assert.Equal(0f, layers[1].volume);

		// UnSolve switches to the release clip and fades the layer from 1 to 0.5 in 10 frames. A
		// Solve during that fade does not restart the attack.
		MusicManager.UnSolve();
		Assert.Equal("Drums release", layers[0].clip.name);
		Host.Frames(10);
		Assert.Equal(0.5f, layers[0].volume, 3);
		MusicManager.Solve();
		Assert.NotEqual("Drums attack", layers[0].clip.name);
	}

	[Fact]
	public void LevelEndFadesTheLayers()
	{
		Music();
		MusicManager.Solve();
		Host.Frames(30);
		// EndLevel(1) fades the layers over 30 frames: about half after 16 and near zero after 30.
		MusicManager.EndLevel(1);
		Host.Frames(16);
		Assert.InRange(layers[0].volume, 0.45f, 0.55f);
		Host.Frames(14);
		Assert.InRange(layers[0].volume, 0, 0.05f);
	}

	static FXMachine fx;

	static void Fx(float calm)
	{
		Sounds("Bird", "River");
		GameObject go = Make("FX");
		fx = go.AddComponent<FXMachine>();
		// Birds has equal minimum and maximum calm, so its next play time is exact. Water has no
		// calm and loops.
		fx.soundStreams = new[] {
			new FXMachine.SoundStream { name = "Birds", soundList = new[] { "Bird" }, minVolume = 1, minCalmTime = calm, maxCalmTime = calm },
			new FXMachine.SoundStream { name = "Water", soundList = new[] { "River" }, minVolume = 1 },
		};
		go.SetActive(true);
	}

	[Fact]
	public void FxStreamsPlayAfterTheirClipAndCalmTimeAndLoopWithoutCalm()
	{
		Fx(2);
		// The names passed are the streams kept quiet, as the next test shows, so an empty list
		// leaves both streams playing.
		FXMachine.SetEnabledStreams(new string[0]);
		Host.Frame();
		Assert.Single(Playing("Bird"));
		// The next Bird play is due after the 1 s clip plus 2 s of calm, 3 s from now. Sixty
		// frames later the bird is done, and at 91 frames it plays again.
		Assert.Equal(Time.timeSinceLevelLoad + 3, fx.soundStreams[0].playNextSound, 3);
		AudioSource river = Assert.Single(Playing("River"));
		Assert.True(river.loop);
		Host.Frames(60);
		Assert.Empty(Playing("Bird"));
		Host.Frames(31);
		Assert.Single(Playing("Bird"));
	}

	[Fact]
	public void DisabledFxStreamsStayQuiet()
	{
		Fx(2);
		FXMachine.SetEnabledStreams(new[] { "Birds", "Water" });
		Host.Frames(5);
		Assert.Empty(Playing("Bird"));
		Assert.Empty(Playing("River"));
		FXMachine.SetStreamEnabled("Birds", true);
		Host.Frame();
		Assert.Single(Playing("Bird"));
	}

	[Fact]
	public void FxTimersCarryIntoTheNextScene()
	{
		Fx(2);
		FXMachine.SetEnabledStreams(new[] { "Water" });
		Host.Frames(30);
		float due = fx.soundStreams[0].playNextSound;
		FXMachine.EndLevel(false);
		SceneManager.LoadScene(3);
		Host.Frame();
		Assert.True(fx);
		// playNextSound follows Time.timeSinceLevelLoad, which restarts with the new scene. The
		// due time therefore drops by the 31 frames already spent, 31/30 s.
		Assert.Equal(due - 31 / 30f, fx.soundStreams[0].playNextSound, 3);
	}

	[Fact]
	public void ContinuingSoundEasesItsLoopInAndOut()
	{
		Sounds("Start", "Hum", "End");
		GameObject go = Make("Machine");
		ContinuingSound sound = go.AddComponent<ContinuingSound>();
		(sound.startSound, sound.duringSound, sound.endSound, sound.easeTime) = ("Start", "Hum", "End", 1);
		go.SetActive(true);
		Host.Frame();
		((Triggerable)sound).Trigger(null);
		AudioSource hum = Assert.Single(Playing("Hum"));
		Assert.Single(Playing("Start"));
		Host.Frames(15);
		// With easeTime 1 the hum climbs to its default 0.5 over 30 frames, reaching 0.25 at 15.
		// Scale(0.1) then adds 0.1 at once, giving 0.6.
		Assert.Equal(0.25f, hum.volume, 3);
		Host.Frames(15);
		Assert.Equal(0.5f, hum.volume, 3);
		((Scalable)sound).Scale(0.1f, null);
		Assert.Equal(0.6f, hum.volume, 3);

		((Triggerable)sound).Untrigger(null);
		Assert.Single(Playing("End"));
		// Untrigger plays End and eases the hum from 0.6 to 0 over 30 frames, 0.3 halfway. The hum
		// then stops and its source is deactivated.
		Host.Frames(15);
		Assert.Equal(0.3f, hum.volume, 3);
		Host.Frames(15);
		Assert.False(hum.isPlaying || hum.gameObject.activeSelf);
	}

	[Fact]
	public void ContinuingSoundWithoutEaseStopsItsLoopAtOnce()
	{
		Sounds("Hum");
		GameObject go = Make("Machine");
		ContinuingSound sound = go.AddComponent<ContinuingSound>();
		sound.duringSound = "Hum";
		go.SetActive(true);
		Host.Frame();
		((Triggerable)sound).Trigger(null);
		AudioSource hum = Assert.Single(Playing("Hum"));
		// With no easeTime the hum starts at its full 0.5 and stops one frame after Untrigger.
		Assert.Equal(0.5f, hum.volume);
		((Triggerable)sound).Untrigger(null);
		Host.Frame();
		Assert.False(hum.isPlaying || hum.gameObject.activeSelf);
	}
}
