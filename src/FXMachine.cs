/*
 * Plays ambient sound streams and persists across scene loads. Each enabled non-looping stream
 * plays a random clip when its scheduled time passes, then reschedules itself after the clip
 * length plus a random calm time. Looping streams are started by SetEnabledStreams and kept in a
 * list. Their volume tracks the global effects volume until they stop, at which point their
 * objects are destroyed. EndLevel either destroys the machine or shifts the schedules onto the
 * next scene's clock.
 */
using UnityEngine;
using System.Collections.Generic;

public class FXMachine : MonoBehaviour
{

    [System.Serializable]
    public class SoundStream
    {
        public string name;
        public bool enabled;
        /// <summary>
        /// Time since level load at which the stream may next play; a value of zero also keeps the
        /// stream eligible to become looping.
        /// </summary>
        public float playNextSound;
        public float minVolume;
        public float maxVolume = 1;
        public float minPitch = 1;
        public float maxPitch = 1;
        public float minPanStereo;
        public float maxPanStereo;

        public float minCalmTime;
        public float maxCalmTime;

        public bool loops;


        public string[] soundList = new string[0];
    }
    private static FXMachine _instance;

    public SoundStream[] soundStreams = new SoundStream[0];
    public string beginningSound;
    /// <summary>
    /// Filled from soundStreams in Awake; if a name repeats, the last stream with that name is
    /// kept.
    /// </summary>
    public Dictionary<string, SoundStream> soundDict;

    AudioSource currentAudioSource;
    /// <summary>
    /// Looping sources and their base volumes sit in parallel lists, matched by index.
    /// </summary>
    List<AudioSource> audioSources;
    List<float> volumes;

    float levelFadeTime = -1f;


    void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(this);

        if (beginningSound != string.Empty)
            SoundManager.PlaySound(beginningSound);

        soundDict = new Dictionary<string, SoundStream>(soundStreams.Length);
        for (byte i = 0; i < soundStreams.Length; i++)
            soundDict[soundStreams[i].name] = soundStreams[i];

        audioSources = new List<AudioSource>();
        volumes = new List<float>();
    }



    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (levelFadeTime < 0)
        {
            for (byte i = 0; i < soundStreams.Length; i++)
            {
                if (soundStreams[i].enabled && !soundStreams[i].loops && Time.timeSinceLevelLoad > soundStreams[i].playNextSound)
                {
                    // The integer form of Random.Range excludes its upper bound, so the index
                    // falls inside the clip list.
                    byte index = (byte)Random.Range(0, soundStreams[i].soundList.Length);
                    float volume = Random.Range(soundStreams[i].minVolume, soundStreams[i].maxVolume);
                    float pitch = Random.Range(soundStreams[i].minPitch, soundStreams[i].maxPitch);
                    float pan = Random.Range(soundStreams[i].minPanStereo, soundStreams[i].maxPanStereo);
                    currentAudioSource = SoundManager.PlaySound(soundStreams[i].soundList[index], volume, pitch, pan);
                    float nextSoundDelay = Random.Range(soundStreams[i].minCalmTime, soundStreams[i].maxCalmTime);
                    if (!currentAudioSource) Debug.LogError("There's no audio source! " + soundStreams[i].soundList[index]);
                    // The next play waits for the clip to finish plus the calm time: at time 5, a
                    // 3-second clip with a 2-second calm schedules the next play for 10.
                    if (currentAudioSource)
                        soundStreams[i].playNextSound = Time.timeSinceLevelLoad + currentAudioSource.clip.length + nextSoundDelay;
                    else
                        soundStreams[i].playNextSound = Time.timeSinceLevelLoad + nextSoundDelay;
                }
            }
        }

        // Walks backwards so that removing an entry does not skip the one after it.
        for (int i = audioSources.Count - 1; i >= 0; i--)
        {
            if (!audioSources[i].isPlaying)
            {
                Destroy(audioSources[i].gameObject);
                audioSources.RemoveAt(i);
                volumes.RemoveAt(i);
            }
            else
            {
                // Reapplies base volume times global volume every frame, so changes to the global
                // volume reach loops that are already playing.
                audioSources[i].volume = volumes[i] * GlobalController.sfxVolume;
            }
        }
    }

    void StartLoopingSound(byte index)
    {
        byte subIndex = (byte)Random.Range(0, soundStreams[index].soundList.Length);
        float volume = Random.Range(soundStreams[index].minVolume, soundStreams[index].maxVolume);
        float pitch = Random.Range(soundStreams[index].minPitch, soundStreams[index].maxPitch);
        float pan = Random.Range(soundStreams[index].minPanStereo, soundStreams[index].maxPanStereo);

        currentAudioSource = SoundManager.GetAudioSource(soundStreams[index].soundList[subIndex], volume, pitch, pan);
        currentAudioSource.loop = true;
        currentAudioSource.Play();

        audioSources.Add(currentAudioSource);
        volumes.Add(currentAudioSource.volume);
    }

    public static void SetEnabledStreams(string[] disabledNames)
    {
        if (!_instance)
            return;

        // Re-enables every stream first, so only the names passed in end up disabled; unknown
        // names are ignored.
        for (byte i = 0; i < _instance.soundStreams.Length; i++)
            _instance.soundDict[_instance.soundStreams[i].name].enabled = true;

        for (byte i = 0; i < disabledNames.Length; i++)
            if (_instance.soundDict.ContainsKey(disabledNames[i]))
                _instance.soundDict[disabledNames[i]].enabled = false;

        // streams without any calm time are played as looping sounds
        for (byte i = 0; i < _instance.soundStreams.Length; i++)
        {
            // The playNextSound check keeps streams that have already been scheduled from becoming
            // looping.
            if (_instance.soundStreams[i].minCalmTime == 0 && _instance.soundStreams[i].maxCalmTime == 0 && _instance.soundStreams[i].playNextSound == 0)
                _instance.soundStreams[i].loops = true;

            if (_instance.soundStreams[i].enabled && _instance.soundStreams[i].loops)
            {
                _instance.StartLoopingSound(i);
            }
        }
    }

    public static void SetStreamEnabled(string streamName, bool enabled)
    {
        // Needs an FXMachine that has already run Awake.
        if (_instance.soundDict.ContainsKey(streamName))
        {
            _instance.soundDict[streamName].enabled = enabled;
        }
    }

    public static void EndLevel(bool destroyMyself)
    {
        if (destroyMyself)
        {
            Destroy(_instance.gameObject);
            return;
        }
        else if (_instance)
        {
            // The next scene's clock starts at zero, so subtracting the elapsed time preserves
            // each delay: a stream due at 30 when leaving at 25 becomes due at 5.
            for (byte i = 0; i < _instance.soundStreams.Length; i++)
                _instance.soundStreams[i].playNextSound -= Time.timeSinceLevelLoad;
            for (byte i = 0; i < _instance.audioSources.Count; i++)
            {
                // Looping is switched off so each source finishes its current play and is then
                // destroyed by Update.
                _instance.audioSources[i].loop = false;
                _instance.audioSources[i].transform.parent = _instance.transform.parent;
                DontDestroyOnLoad(_instance.audioSources[i]);
            }
        }
    }
}
