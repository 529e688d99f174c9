/*
 * Plays all game audio from one object that persists across scenes and is reached through the
 * static inst. Cube clips play on each cube's own AudioSource, and activeSfx tracks those sources
 * so each new cube clip can dim the others, or itself, depending on whether the clips are happy,
 * excited or idle. Background music runs on Main.inst.bgmAudioSource, where nextBGM queues a track
 * that the fade-out coroutine starts once the old one has faded. GUI and summary sounds use fixed
 * slots of Main.inst.guiAudioSource, and RandNextHappy deals the five happy clips from a shuffle
 * bag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
    public static AudioManager inst;
    /// <summary>
    /// These clip tables are indexed by casting CUBE_SFX, BGM and SFX values to int, so their order
    /// must match the enum order.
    /// </summary>
    public AudioClip[] cubeSfx;
    public AudioClip[] bgm;
    public AudioClip[] sfx;

    /// <summary>
    /// Holds the last clip drawn by RandNextHappy; a call with random false returns it again, and
    /// it is null before the first draw.
    /// </summary>
    private AudioClip currentHappySfx;

    /// <summary>
    /// Holds the track that is playing or queued; PlayBGM ignores requests for it, and _FadeOutBGM
    /// starts it when the fade ends.
    /// </summary>
    private BGM nextBGM = BGM.NONE;
    /// <summary>
    /// Maps each source that has played a cube clip to that clip. Entries whose source has stopped
    /// or been destroyed are pruned through removeKeys, because removing keys while enumerating
    /// them would throw.
    /// </summary>
    private Dictionary<AudioSource, AudioClip> activeSfx = new Dictionary<AudioSource, AudioClip>();
    private List<AudioSource> removeKeys = new List<AudioSource>();

    private List<AudioClip> happySfxRandList = new List<AudioClip>();

    private float SFX_DIM_VOLUME = 0.15f;
    private float BGM_VOLUME     = 0.4f;
    private float BGM_DIM_VOLUME = 0.1f;
    private float CUBE_SFX_VOLUME = 0.2f;

    void Awake() 
    {
        inst = this;
        DontDestroyOnLoad(gameObject);
        ResetHappySfxRandList();
    }

    /// <summary>
    /// Refills only when fewer than five remain, so all five come back both from Awake and after
    /// the last draw.
    /// </summary>
    public void ResetHappySfxRandList()
    {
        if (happySfxRandList.Count<5)
        {
            happySfxRandList.Clear();
            happySfxRandList.Add(cubeSfx[(int)CUBE_SFX.HAPPY1]);
            happySfxRandList.Add(cubeSfx[(int)CUBE_SFX.HAPPY2]);
            happySfxRandList.Add(cubeSfx[(int)CUBE_SFX.HAPPY3]);
            happySfxRandList.Add(cubeSfx[(int)CUBE_SFX.HAPPY4]);
            happySfxRandList.Add(cubeSfx[(int)CUBE_SFX.HAPPY5]);
        }
    }

    /// <summary>
    /// Draws a random clip and removes it from the bag, so five draws give all five clips without
    /// repeats. The bag then refills, so the last clip of one round can open the next.
    /// </summary>
    public AudioClip RandNextHappy(bool random)
    {       
        if (random)
        { 
            int nextIndex = Random.Range(0, happySfxRandList.Count);
            currentHappySfx = happySfxRandList[nextIndex];
            happySfxRandList.RemoveAt(nextIndex);

            if (happySfxRandList.Count == 0)
                ResetHappySfxRandList();
        }

        return currentHappySfx;
    }

    /// <summary>
    /// Null or disabled sources are skipped; volume resets to 1 so PlayCubeSfx(id) can tell whether
    /// the clip was dimmed afterwards.
    /// </summary>
    void Play(AudioSource audioSource, AudioClip clip, bool loop)
    {
        if (audioSource != null && audioSource.enabled)
        {
            audioSource.clip   = clip;
            audioSource.loop   = loop;
            audioSource.volume = 1f;
            audioSource.Play();
        }
    }

    public void PlayCubeSfx(AudioSource audioSource, CUBE_SFX id)
    {
        PlayCubeSfx(audioSource, cubeSfx[(int)id]);
        // The clip overload may already have dimmed this source; only a source still at 1 is
        // lowered to the normal cube level.
        if (audioSource.volume == 1f)
            audioSource.volume = CUBE_SFX_VOLUME;
    }

    bool isHappySfx(AudioClip clip)
    {
        return isClipSfx(clip, CUBE_SFX.HAPPY1) || isClipSfx(clip, CUBE_SFX.HAPPY2) || isClipSfx(clip, CUBE_SFX.HAPPY3) || isClipSfx(clip, CUBE_SFX.HAPPY4) || isClipSfx(clip, CUBE_SFX.HAPPY5);
    }

    bool isClipSfx(AudioClip clip, CUBE_SFX id)
    {
        return (clip == cubeSfx[(int)id]);
    }

    /// <summary>
    /// A happy clip dims every other source except happy and excited ones. Idle sources are dimmed
    /// under any new non-happy clip. A new idle is dimmed under other non-idle sounds. A new clip
    /// other than idle or excited is dimmed while a happy one plays.
    /// </summary>
    public void PlayCubeSfx(AudioSource audioSource, AudioClip clip)
    {
        // in a start path dragging, only one IDLE
        if (Main.inst.isPathDrawing && isClipSfx(clip, CUBE_SFX.IDLE))
            return;

        if (audioSource.isPlaying)
        {
            // An excited clip is never cut short; the request is dropped while it plays.
            if(isClipSfx(audioSource.clip, CUBE_SFX.EXCITED))
            	return;

            audioSource.Stop();
        }
        Play(audioSource, clip, false);
        // Registered before the loop so this source's entry holds the current clip; the loop skips
        // it by identity.
        activeSfx[audioSource] = clip;

        bool isCubeHappy = isHappySfx(clip);
        foreach (AudioSource source in activeSfx.Keys)
        {
            if (source == audioSource)
            {/*skip this one*/}
            else if (source != null && source.isPlaying)
            {
                if (isCubeHappy) 
                {
                    if (!isHappySfx(source.clip) && 
                        !isClipSfx(source.clip, CUBE_SFX.EXCITED) && 
                        source.volume != SFX_DIM_VOLUME) 
                    {
                        source.volume = SFX_DIM_VOLUME;
                    }
                }
                else if (isClipSfx(source.clip, CUBE_SFX.IDLE))
                {
                    if (source.volume != SFX_DIM_VOLUME) 
                    {
                        source.volume = SFX_DIM_VOLUME;
                    }
                }
                else if (isClipSfx(clip, CUBE_SFX.IDLE))
                {
                    if (!isClipSfx(source.clip, CUBE_SFX.IDLE) && 
                        audioSource.volume != SFX_DIM_VOLUME) 
                    {
                        audioSource.volume = SFX_DIM_VOLUME;
                    }
                }
                else if (isHappySfx(source.clip) && !isCubeHappy)
                {
                    if (audioSource.volume != SFX_DIM_VOLUME &&
                        !isClipSfx(clip, CUBE_SFX.EXCITED))
                    {
                        audioSource.volume = SFX_DIM_VOLUME;
                    }
                }
            }
            else
                removeKeys.Add(source);
        }

        if (removeKeys.Count > 0)
        {
            foreach (AudioSource key in removeKeys)
                activeSfx.Remove(key);

            removeKeys.Clear();
        }
    }

    public void PlayBGM(BGM id)
    {
        if (nextBGM != id)
        {
            // With a full-volume track playing, the new track waits for the fade-out; otherwise it
            // replaces the clip at once.
            if (!FadeOutBGM())
                Play(Main.inst.bgmAudioSource, bgm[(int)id], true);

            // Assigned after FadeOutBGM, which resets nextBGM to NONE, so the running fade
            // coroutine finds this track when it finishes.
            nextBGM = id;
            Main.inst.bgmAudioSource.volume = BGM_VOLUME;
            return;
        }
    }

    /// <summary>
    /// Returns true only when the source is playing at exactly BGM_VOLUME; a dimmed or mid-fade
    /// track is not faded.
    /// </summary>
    public bool FadeOutBGM()
    {
        nextBGM = BGM.NONE;

        AudioSource audioSource = Main.inst.bgmAudioSource;
        if (audioSource != null && audioSource.volume == BGM_VOLUME && audioSource.isPlaying)
        {
            StartCoroutine(_FadeOutBGM(audioSource));
            return true;
        }
        return false;
    }

    IEnumerator _FadeOutBGM(AudioSource audioSource)
    {
        // t grows by half the frame time, so the fade takes about two seconds. Each frame moves
        // the volume a t² fraction of the remaining distance; at t = 0.5 that is a quarter. Volume
        // snaps to 0 at t = 1.
        float t = 0;
        while(t < 1)
        {
            t += Time.deltaTime * 0.5f;

            if(t < 1)
                audioSource.volume = Mathf.Lerp(audioSource.volume, 0, t*t);
            else
            {
                audioSource.volume = 0;
                t = 1;
            }

            yield return 0;
        }

        // Volume goes back to 1 after stopping; a track queued during the fade starts here at
        // BGM_VOLUME.
        audioSource.Stop();
        audioSource.volume = 1;

        if (nextBGM != BGM.NONE)
        {
            Play(audioSource, bgm[(int)nextBGM], true);
            audioSource.volume = BGM_VOLUME;
        }
    }

    public void VolumeDownBGM()
    {
        FadeBGM(BGM_DIM_VOLUME);
    }

    public void VolumeUpBGM()
    {
        FadeBGM(BGM_VOLUME);
    }

    public void FadeBGM(float volume)
    {
        AudioSource audioSource = Main.inst.bgmAudioSource;
        if (audioSource != null && audioSource.isPlaying)
            StartCoroutine(Fade(audioSource, volume));
    }

    /// <summary>
    /// Uses the same two-second eased curve toward any target without stopping; earlier fades are
    /// not cancelled.
    /// </summary>
    IEnumerator Fade(AudioSource audioSource, float volume)
    {
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime * 0.5f;

            if (t < 1)
                audioSource.volume = Mathf.Lerp(audioSource.volume, volume, t * t);
            else
            {
                audioSource.volume = volume;
                t = 1;
            }

            yield return 0;
        }
    }

    public void PlayGUIEnterSfx()
    {
        Play(Main.inst.guiAudioSource[0], sfx[(int)SFX.HOME_ENTER], false);
    }

    public void PlayGUIExitSfx()
    {
        Play(Main.inst.guiAudioSource[1], sfx[(int)SFX.HOME_EXIT], false);
    }

    /// <summary>
    /// Source 3 also carries the score loop, and nothing new starts while it is busy.
    /// </summary>
    public void PlayCubeHurraySfx()
    {
        if(!Main.inst.guiAudioSource[3].isPlaying)
            Play(Main.inst.guiAudioSource[3], sfx[(int)SFX.HAPPY_MOTION], false);
    }

    public void PlayGUIScrollBack()
    {
        Play(Main.inst.guiAudioSource[0], sfx[(int)SFX.C_BUTTON_PRESS], false);
    }

    public void PlayGUIScrollForth()
    {
        Play(Main.inst.guiAudioSource[1], sfx[(int)SFX.C_BUTTON_PRESS1], false);
    }

    public void PlayGUIParBreakSfx()
    {
        Play(Main.inst.guiAudioSource[0], sfx[(int)SFX.PAR_BREAK], false);
    }

    public void StopGUIParBreakSfx()
    {
        AudioSource audioSource = Main.inst.guiAudioSource[0];

        // Stops source 0 only if it still plays the par-break clip, so a later GUI sound on it
        // keeps running.
        if (audioSource.isPlaying && audioSource.clip == sfx[(int)SFX.PAR_BREAK])
            audioSource.Stop(); 
    }

    public void PlaySummaryStarSfx(int id)
    {
        // For example, id 2 plays SFX.STAR_1 + 2 on guiAudioSource[2].
        Play(Main.inst.guiAudioSource[id], sfx[(int)SFX.STAR_1 + id], false);
    }

    public void PlaySummaryScoreLoop()
    {
        Play(Main.inst.guiAudioSource[3], sfx[(int)SFX.C_SCORE_LOOP], true);
    }

    public void StopSummaryScoreLoop()
    {
        StartCoroutine(_FadeOutSfx(Main.inst.guiAudioSource[3]));
    }

    public void PlaySummaryHiScoreFade()
    {
        Play(Main.inst.guiAudioSource[0], sfx[(int)SFX.C_HISCORE_FADE], false);
    }

    public void PlaySummaryStampSfx()
    {
        Play(Main.inst.guiAudioSource[0], sfx[(int)SFX.STAMP], false);
    }

    /// <summary>
    /// t grows at twice the frame time, so this fade takes about half a second. Volume stays at 0
    /// until the next Play resets it.
    /// </summary>
    IEnumerator _FadeOutSfx(AudioSource audioSource)
    {
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime * 2f;

            if (t < 1)
                audioSource.volume = Mathf.Lerp(audioSource.volume, 0, t * t);
            else
            {
                audioSource.volume = 0;
                t = 1;
            }
            yield return 0;
        }

        audioSource.Stop();
    }
}
