/*
 * Plays layered level music: a default track that keeps playing, plus additional layers that Solve
 * adds one at a time and UnSolve drops. Awake gives every track its own child AudioSource from the
 * prefab. Update swaps finished clips for loops and fades the additional layers by 0.05 per frame.
 * Their volume is scaled by GlobalController.musicVolume and by the end-of-level fade that
 * EndLevel starts.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// An attack clip played once when a layer first starts, a loop clip that follows it, and a
    /// release clip that UnSolve plays.
    /// </summary>
    [System.Serializable]
    public class MusicTrack
    {
        public string name;
        public AudioClip attackClip;
        public AudioClip loopClip;
        public AudioClip releaseClip;
        public AudioMixerGroup mixerGroup;
    }

    public static MusicManager _instance;
    public GameObject audioSourcePrefab;

    public MusicTrack defaultTrack;
    public MusicTrack[] additionalTracks;

    public AudioMixerSnapshot levelSnapshot;

    public byte unlockedNum;
    /// <summary>
    /// Layers below this index fade up and the rest fade down; UnSolve sets it to 0, so every layer
    /// fades out.
    /// </summary>
    public byte currentPlayingNum;

    private GameObject defaultAudioSourceGameObject;
    private AudioSource defaultAudioSource;
    private GameObject[] audioSourceGameObjects;
    private AudioSource[] audioSources;
    private float[] volumes;

    private byte count;
    private byte otherCount;
    /// <summary>
    /// Highest unlockedNum reached so far; a Solve that goes past it plays the new layer's attack
    /// clip instead of restarting loops.
    /// </summary>
    private byte everUnlocked;
    private float endLevelTimer;
    private float endLevelTime;

    public float transitionInTime = 0.7f;
    public float transitionBackInTime = 1f;
    public float transitionOutTime = 4f;

    private void Awake()
    {
        _instance = this;

        defaultAudioSourceGameObject = Instantiate(audioSourcePrefab);
        defaultAudioSourceGameObject.transform.SetParent(transform);
        defaultAudioSource = defaultAudioSourceGameObject.GetComponent<AudioSource>();

        defaultAudioSource.outputAudioMixerGroup = defaultTrack.mixerGroup;
        defaultAudioSource.volume = GlobalController.musicVolume;

        audioSourceGameObjects = new GameObject[additionalTracks.Length];
        audioSources = new AudioSource[additionalTracks.Length];
        volumes = new float[additionalTracks.Length];

        for (byte i = 0; i < audioSourceGameObjects.Length; i++)
        {
            audioSourceGameObjects[i] = Instantiate(audioSourcePrefab);
            audioSourceGameObjects[i].transform.SetParent(transform);

            audioSources[i] = audioSourceGameObjects[i].GetComponent<AudioSource>();
            audioSources[i].outputAudioMixerGroup = additionalTracks[i].mixerGroup;
            audioSources[i].volume = 0;
            volumes[i] = 0;
        }

        everUnlocked = unlockedNum;
    }
    // Start is called before the first frame update
    void Start()
    {
        if (levelSnapshot)
        {
            levelSnapshot.TransitionTo(transitionInTime);
        }

        defaultAudioSource.clip = defaultTrack.attackClip;
        defaultAudioSource.Play();
    }

    // Update is called once per frame
    void Update()
    {
        // The attack clip does not loop, so once it stops the source switches to the loop clip for
        // good.
        if (!defaultAudioSource.isPlaying)
        {
            defaultAudioSource.clip = defaultTrack.loopClip;
            defaultAudioSource.loop = true;
            defaultAudioSource.Play();
        }

        defaultAudioSource.volume = GlobalController.musicVolume;

        for (byte i = 0; i < unlockedNum; i++)
        {
            // Restarts a stopped unlocked layer on its loop clip, which also happens after a
            // release or attack clip ends.
            if (!audioSources[i].isPlaying)
            {
                audioSources[i].clip = additionalTracks[i].loopClip;
                audioSources[i].loop = true;
                audioSources[i].Play();
            }
        }

        float factor = 1f;

        // End-of-level fade: factor falls linearly from 1 toward 0, e.g. EndLevel(4) gives 0.5 two
        // seconds later.
        if (endLevelTimer > 0)
        {
            factor = endLevelTimer / endLevelTime;
            endLevelTimer -= Time.deltaTime;
        }
        
        for (byte i = 0; i < currentPlayingNum; i++)
        {
            // At 0.05 per frame a full fade takes 20 frames, about 0.67 s at GlobalController's 30
            // fps target.
            if (volumes[i] < 1)
            {
                volumes[i] += 0.05f;
            }
            audioSources[i].volume = volumes[i] * GlobalController.musicVolume * factor;
        }

        for (byte i = currentPlayingNum; i < audioSources.Length; i++)
        {
            if (volumes[i] > 0)
            {
                volumes[i] -= 0.05f;
            }
            audioSources[i].volume = volumes[i] * GlobalController.musicVolume * factor;
        }
        
        
    }

    private void PrivateSolve()
    {
        // Unlocks one more layer, capped at additionalTracks.Length, and fades every unlocked
        // layer in.
        unlockedNum = (byte) (unlockedNum < additionalTracks.Length ? unlockedNum + 1 : additionalTracks.Length);
        currentPlayingNum = unlockedNum;

        if (unlockedNum > everUnlocked)
        {
            everUnlocked = unlockedNum;
            audioSources[unlockedNum - 1].clip = additionalTracks[unlockedNum - 1].attackClip;
            audioSources[unlockedNum - 1].Play();
        }
        else
        {
            // On a re-solve the sources are playing release clips; stopping them lets Update
            // restart them on their loops next frame.
            for (byte i = 0; i < unlockedNum; i++)
            {
                audioSources[i].Stop();
            }
        }
        
    }

    private void PrivateUnSolve()
    {
        // E.g. with 2 unlocked, both layers play their release clip once, unlockedNum becomes 1
        // and both fade out.
        for (byte i = 0; i < unlockedNum; i++)
        {
            audioSources[i].clip = additionalTracks[i].releaseClip;
            audioSources[i].loop = false;
            audioSources[i].Play();
        }

        unlockedNum = (byte)(unlockedNum <= 0 ? 0 : unlockedNum - 1);
        currentPlayingNum = 0;
    }

    public static void Solve()
    {
        if (_instance)
        {
            _instance.PrivateSolve();
        }
    }

    public static void UnSolve()
    {
        if (_instance)
        {
            _instance.PrivateUnSolve();
        }
    }

    /// <summary>
    /// Needs an instance, unlike Solve and UnSolve; time is the fade length in seconds that Update
    /// counts down.
    /// </summary>
    public static void EndLevel(float time)
    {
        _instance.endLevelTimer = time;
        _instance.endLevelTime = time;
    }
}
