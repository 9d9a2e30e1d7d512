/*
 * Plays named one-shot sounds on pooled AudioSources. Awake builds lookups from each sound name to
 * its candidate clips, default volume and mixer group, taken from the inspector groupings.
 * GetAudioSource takes an object from PoolManager pool poolIndex and sets it up with a random
 * clip; PlaySoundAt plays it and tracks it. Update returns finished sources to the pool and
 * reapplies GlobalController.sfxVolume to playing ones. EndLevel either tears the manager down or
 * carries playing sounds through the next scene load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
    private static SoundManager _instance;

    public enum SoundChannel { Music, Ambient, SFX };

    [System.Serializable]
    public class SoundGrouping
    {
        public string name;

        public AudioMixerGroup audioMixerGroup;

        /// <summary>
        /// Single-clip sounds; an empty name falls back to the clip's name.
        /// </summary>
        public SoundWithoutVariance[] sounds;
        public SoundWithVariance[] soundsWithVariance;
    }

    [System.Serializable]
    public class SoundWithVariance
    {
        public string name;
        /// <summary>
        /// Resources folder whose clips are appended to clips; an empty path loads nothing.
        /// </summary>
        public string directoryPath;
        public AudioClip[] clips;
        public float defaultVolume = 0.7f;
    }

    [System.Serializable]
    public class SoundWithoutVariance
    {
        public string name;
        public AudioClip clip;
        public float defaultVolume = 0.7f;
    }

    public SoundGrouping[] soundGroupings;
    /// <summary>
    /// All three lookups share one key per sound name; Dictionary.Add throws on a repeated name, so
    /// names must be unique across every grouping.
    /// </summary>
    private Dictionary<string, List<AudioClip>> soundDictionary;
    private Dictionary<string, float> defaultVolumeDictionary;
    private Dictionary<string, AudioMixerGroup> mixerGroupDictionary;

    /// <summary>
    /// Parallel to playingVolumes: index i in both is the same sound, so entries are always removed
    /// in pairs.
    /// </summary>
    private List<AudioSource> playingSources;
    private List<float> playingVolumes;
    private List<byte> nonPlayingIndices;

    /// <summary>
    /// Index of the PoolManager pool to draw from; its objects need an AudioSource component.
    /// </summary>
    public byte poolIndex;

    /// <summary>
    /// Sources kept alive through a scene load by EndLevel(false); Update destroys each once it
    /// stops playing.
    /// </summary>
    private List<AudioSource> sourcesFromPreviousScene;
    
    private void Awake()
    {
        _instance = this;
        // Kept across scene loads until EndLevel(true) destroys it.
        DontDestroyOnLoad(this);

        soundDictionary = new Dictionary<string, List<AudioClip>>(soundGroupings.Length);
        defaultVolumeDictionary = new Dictionary<string, float>(soundGroupings.Length);
        mixerGroupDictionary = new Dictionary<string, AudioMixerGroup>(soundGroupings.Length);

        for (byte i = 0; i < soundGroupings.Length; i++)
        {
            for (byte j = 0; j < soundGroupings[i].sounds.Length; j++)
            {
                string soundName = soundGroupings[i].sounds[j].name;
                if (soundName == string.Empty)
                {
                    soundName = soundGroupings[i].sounds[j].clip.name;
                }

                soundDictionary.Add(soundName, new List<AudioClip>());
                soundDictionary[soundName].Add(soundGroupings[i].sounds[j].clip);
                defaultVolumeDictionary.Add(soundName, soundGroupings[i].sounds[j].defaultVolume);
                mixerGroupDictionary[soundName] = soundGroupings[i].audioMixerGroup;
            }

            for (byte j = 0; j < soundGroupings[i].soundsWithVariance.Length; j++)
            {
                // Logs which grouping repeats the name before the Add below throws on it.
                if (soundDictionary.ContainsKey(soundGroupings[i].soundsWithVariance[j].name))
                {
                    Debug.LogError("Key already exists in dictionary " + soundGroupings[i].soundsWithVariance[j].name + ", " + soundGroupings[i].name);
                }
                soundDictionary.Add(soundGroupings[i].soundsWithVariance[j].name, new List<AudioClip>());
                soundDictionary[soundGroupings[i].soundsWithVariance[j].name].AddRange(soundGroupings[i].soundsWithVariance[j].clips);
                
                if (soundGroupings[i].soundsWithVariance[j].directoryPath.Length > 0)
                {
                    soundDictionary[soundGroupings[i].soundsWithVariance[j].name].AddRange(Resources.LoadAll<AudioClip>(soundGroupings[i].soundsWithVariance[j].directoryPath));
                }

                defaultVolumeDictionary.Add(soundGroupings[i].soundsWithVariance[j].name, soundGroupings[i].soundsWithVariance[j].defaultVolume);
                mixerGroupDictionary[soundGroupings[i].soundsWithVariance[j].name] = soundGroupings[i].audioMixerGroup;
            }

        }

        playingSources = new List<AudioSource>(4);
        playingVolumes = new List<float>(4);
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Walks backwards so RemoveAt does not shift entries not yet visited.
        for (int i = playingSources.Count - 1; i >= 0; i--)
        {
            if (playingSources[i] && !playingSources[i].isPlaying)
            {
                //return to the pool
                ReturnAudioSource(playingSources[i]);
                playingSources.RemoveAt(i);
                playingVolumes.RemoveAt(i);
                //check if it's still playing as it may have been destroyed in a scene transition
            } else if (!playingSources[i])
            {
                playingSources.RemoveAt(i);
                playingVolumes.RemoveAt(i);
            }
            else
            {
                // Reapplies sfxVolume each frame so toggling SFX mutes or restores sounds already
                // playing.
                playingSources[i].volume = playingVolumes[i] * GlobalController.sfxVolume;
            }
        }

        if (sourcesFromPreviousScene != null)
        {
            for (int i = sourcesFromPreviousScene.Count - 1; i >= 0; i--)
            {
                // Carried-over sources are destroyed, not returned to the pool, once they finish.
                if (!sourcesFromPreviousScene[i].isPlaying)
                {
                    Destroy(sourcesFromPreviousScene[i].gameObject);
                    sourcesFromPreviousScene.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Returns null when there is no instance, the name is unknown or every pooled object is
    /// active. Picks one clip at random, e.g. a sound with 3 clips gets index 0, 1 or 2. A negative
    /// volume means the sound's default, and the result is scaled by sfxVolume. The source is set
    /// fully 2D and is neither played nor tracked, so a caller that plays it must hand it back
    /// through ReturnAudioSource.
    /// </summary>
    public static AudioSource GetAudioSource(string soundName, float volume = -1, float pitch = 1, float panStereo = 0)
    {
        if (_instance != null && _instance.soundDictionary.ContainsKey(soundName))
        {
            GameObject go = PoolManager.GetPooledObject(_instance.poolIndex);
            if (go != null)
            {
                AudioSource source = go.GetComponent<AudioSource>();
                byte i = (byte) Random.Range(0, _instance.soundDictionary[soundName].Count);
                source.clip = _instance.soundDictionary[soundName][i];

                if (volume < 0)
                {
                    source.volume = _instance.defaultVolumeDictionary[soundName];
                }
                else
                {
                    source.volume = volume;
                }

                source.volume *= GlobalController.sfxVolume;

                source.pitch = pitch;
                source.panStereo = panStereo;

                source.outputAudioMixerGroup = _instance.mixerGroupDictionary[soundName];
                source.spatialBlend = 0;

                return source;
            }
        }

        return null;
    }

    public static void ReturnAudioSource(AudioSource source)
    {
        // Only deactivates the object; PoolManager.GetPooledObject hands out inactive objects
        // again.
        PoolManager.ReturnToPool(source.gameObject);
    }

    /// <summary>
    /// spatialBlend overrides GetAudioSource's 2D default; tracked sources go back to the pool when
    /// Update sees them stop.
    /// </summary>
    public static AudioSource PlaySoundAt(string soundName, Vector3 position, float spatialBlend = 0.5f, float volume = -1, float pitch = 1, float panStereo = 0)
    {
        AudioSource source = GetAudioSource(soundName, volume, pitch, panStereo);
        if (source)
        {
            source.transform.position = position;
            source.spatialBlend = spatialBlend;
            source.Play();
            _instance.playingSources.Add(source);
            // Stores the volume before sfxVolume, which Update multiplies in each frame.
            _instance.playingVolumes.Add(volume < 0 ? _instance.defaultVolumeDictionary[soundName] : volume);
        }

        return source;
    }

    public static AudioSource PlaySound(string soundName, float volume = -1, float pitch = 1, float panStereo = 0)
    {
        // spatialBlend 0 makes the sound fully 2D, so the zero position has no audible effect.
        return PlaySoundAt(soundName, Vector3.zero, 0, volume, pitch, panStereo);
    }

    /// <summary>
    /// With destroyMyself, finished sources go back to the pool, carried-over ones are destroyed
    /// and then the manager itself is destroyed; without it, every tracked source is moved beside
    /// the manager and kept through the next load.
    /// </summary>
    public static void EndLevel(bool destroyMyself)
    {
        if (destroyMyself)
        {
            for (int i = _instance.playingSources.Count - 1; i >= 0; i--)
            {
                // Sources still playing are left as they are.
                if (!_instance.playingSources[i].isPlaying)
                {
                    //return to the pool
                    ReturnAudioSource(_instance.playingSources[i]);
                    _instance.playingSources.RemoveAt(i);
                    _instance.playingVolumes.RemoveAt(i);
                }
            }

            if(_instance.sourcesFromPreviousScene != null)
            {
                for (int i = _instance.sourcesFromPreviousScene.Count - 1; i >= 0; i--)
                {
                    Destroy(_instance.sourcesFromPreviousScene[i].gameObject);
                    _instance.sourcesFromPreviousScene.RemoveAt(i);
                }
            }

            Destroy(_instance.gameObject);
        }
        else if (_instance) //move all these audio sources to be playing between the scenes for inbetween-scene transitions
        {
            for (byte i = 0; i < _instance.playingSources.Count; i++)
            {
                // Reparents under the manager's parent so the source is not destroyed along with
                // the manager, then marks it to survive the next scene load.
                _instance.playingSources[i].transform.parent = _instance.transform.parent;
                DontDestroyOnLoad(_instance.playingSources[i]);
            }
            
            // Sounds still carried over from an earlier scene stay in the list.
            if (_instance.sourcesFromPreviousScene != null)
            {
                _instance.playingSources.AddRange(_instance.sourcesFromPreviousScene);
            }
            // Hands the carried sources to Update for destroying; the new lists track only the
            // next scene's sounds, so carried sources no longer follow sfxVolume changes.
            _instance.sourcesFromPreviousScene = _instance.playingSources;
            _instance.playingSources = new List<AudioSource>(4);
            _instance.playingVolumes = new List<float>(4);
        }
    }
}
