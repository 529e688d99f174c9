/*
 * Animates one pooled cube character with a tk2d animated sprite and two audio sources; index 0
 * carries most sounds and index 1 the happy path-complete sound. A countdown in Update picks the
 * next random clip (idle, wiggle or jump) based on the current state. State changes from
 * SetAnimState are held in _pendingState while a non-idle clip plays, and the sprite's animation
 * event applies them. A paired coroutine makes two cubes jump together and then spawns effect
 * sprites. Despawn waits until both audio sources fall silent. The element must be set before
 * random animations run, since they read cubeInfo.
 */
using UnityEngine;
using System;
using System.Collections;

public class CubeAnim : MonoBehaviour {
    private ELEMENT _element;

    private tk2dAnimatedSprite character;

    private AudioSource[] audioSource;

    /// <summary>
    /// Seconds until RandomAnim runs again; Update counts it down and each branch that plays a clip
    /// sets it again.
    /// </summary>
    private float nextAnimTime;

    /// <summary>
    /// _animState drives behaviour now; _pendingState is the requested state, applied at the next
    /// animation event or at once when the sprite is idle.
    /// </summary>
    private ANIM_STATE _animState, _pendingState;

    private CubeInfo cubeInfo;

    /// <summary>
    /// Seconds until an idle cube flips back after a random flip in RandomAnim; zero or less means
    /// no flip-back is pending.
    /// </summary>
    private float flipTimer;

    public SpawnPool pool, fxPool;

    public Transform fxPrefab;

    /// <summary>
    /// While true, every state change, sound and random animation is ignored and the object is
    /// waiting to return to its pool.
    /// </summary>
    public bool despawning = false;

    /// <summary>
    /// Set during the paired path-complete jump so that RandomAnim does not replace the shared jump
    /// clip.
    /// </summary>
    private bool _playPairedFx;
    /// <summary>
    /// Queues one wiggle, played by RandomAnim when the state is not IDLE; set on entering ACTIVE.
    /// </summary>
    private bool _playWiggle;

    #region MONOBEHAVIOUR_METHODS

    /// <summary>
    /// Stops any clip that plays on load and routes the sprite's animation events to this
    /// component; audioSource must hold at least two sources.
    /// </summary>
    void Awake() {
        character = gameObject.GetComponent<tk2dAnimatedSprite>();
        character.Stop();
        character.animationEventDelegate = AnimationEventDelegate;
        audioSource = gameObject.GetComponents<AudioSource>();
    }

    void Start() {
        _animState = _pendingState = ANIM_STATE.IDLE;
        // Random.Range with ints excludes the upper bound, so the first delay lies between 0.1 and
        // 3.999 seconds, e.g. 2500 gives 2.5 s.
        nextAnimTime = 0.001f * UnityEngine.Random.Range(100, 4000);
    }

    void Update() {
        // The timer keeps counting below zero, but RandomAnim resets it unless it returns early
        // for a despawn or a paired effect.
        nextAnimTime -= Time.deltaTime;
        if (nextAnimTime <= 0) {
            RandomAnim();
        }
        if (_animState == ANIM_STATE.ACTIVE) {
            // In ACTIVE the cube turns toward the draw indicator: a target on the +x side gives
            // positive x scale. The half-tile dead zone keeps the facing unchanged for small
            // offsets, so the cube does not flip back and forth.
            float xDiff = DrawIndicator.inst.transform.position.x - transform.position.x;
            if (xDiff > TileManager.inst.halfTileSize && transform.localScale.x < 0 ||
               xDiff < -TileManager.inst.halfTileSize && transform.localScale.x > 0) {
                FlipX();
            }
        }
        else if (_animState == ANIM_STATE.IDLE && flipTimer > 0) {
            // Completes the brief look-around started in RandomAnim by flipping back once the
            // timer runs out.
            flipTimer -= Time.deltaTime;
            if (flipTimer <= 0) {
                FlipX();
            }
        }
    }
    #endregion

    #region PUBLIC_METHODS
    /// <summary>
    /// Scale is reset to one before the optional flip, so a reused cube never keeps the facing from
    /// its last life; a coin flip then picks the facing.
    /// </summary>
    private void OnSpawned() {
        transform.localScale = Vector3.one;
        if (UnityEngine.Random.Range(0, 2) > 0) {
            FlipX();
        }
        despawning = false;
        character.Play("idle");
    }

    /// <summary>
    /// Reset runs first so the cube stops responding to state. If either source is still sounding,
    /// the pool return is deferred until both stop.
    /// </summary>
    public void Despawn() {
        Reset();
        if (audioSource[0].isPlaying || audioSource[1].isPlaying) {
            despawning = true;
            StartCoroutine(DespawnWhenReady());
        }
        else {
            pool.Despawn(gameObject.transform);
        }
    }

    private IEnumerator DespawnWhenReady() {
        // Moves the cube to z 1000 while it stays alive only to finish its sound.
        transform.position = new Vector3(transform.position.x, transform.position.y, 1000);
        // Polls once per frame until both audio sources have stopped.
        while (audioSource[0].isPlaying || audioSource[1].isPlaying) {
            yield return 0;
        }
        StopCoroutine("PlayPathCompleteFxWhenReady");
        pool.Despawn(gameObject.transform);
    }

    public void FlipX() {
        Vector3 scale = transform.localScale;
        scale.x = -scale.x;
        transform.localScale = scale;
    }

    /// <summary>
    /// Does not clear despawning; OnSpawned does that when the pool reuses the object.
    /// </summary>
    public void Reset() {
        character.color = Color.white;
        _animState = _pendingState = ANIM_STATE.IDLE;
        nextAnimTime = 0.001f * UnityEngine.Random.Range(100, 4000);
        _playPairedFx = _playWiggle = false;
    }
    #endregion

    #region PRIVATE_METHODS

    /// <summary>
    /// Runs on the sprite's animation-event frames and is ignored during a despawn. It first
    /// applies any deferred state, then either returns to idle and schedules the next random clip
    /// from cubeInfo, or plays the queued wiggle at once.
    /// </summary>
    private void AnimationEventDelegate(tk2dAnimatedSprite sprite, tk2dSpriteAnimationClip clip, tk2dSpriteAnimationFrame frame, int frameNum) {
        if (!despawning) {
            if (_pendingState != _animState) {
                _animState = _pendingState;
            }
            // RandomAnim clears _playWiggle when it plays the wiggle, so the next event returns to
            // idle.
            if (!_playWiggle) {
                character.Play("idle");
                nextAnimTime = cubeInfo.ActiveRandomNextAnimTime((int)_animState);
            }
            else {
                RandomAnim();
            }
        }
    }
    #endregion
    #region PUPLIC_GET_SET_METHODS
    public ELEMENT element {
        get {
            return _element;
        }
        set {
            _element = value;
            // The cube data is looked up in the active scheme, so changing the element or the
            // scheme changes the timing and spiked behaviour read later.
            cubeInfo = CubeSchemeManager.schemes[Main.inst.cubeSchemeId].GetCubeInfo(_element);
        }
    }
    #endregion

    #region EVENT_RESPONSES

    /// <summary>
    /// Chooses the next clip. CRAZY always jumps with a scared sound. A spiked idle cube either
    /// jumps or does a short flip. A non-idle cube with a queued wiggle plays it. Otherwise a
    /// random pick among idle, wiggle and jump applies.
    /// </summary>
    private void RandomAnim() {
        if (despawning || _playPairedFx) {
            return;
        }
        // Default wait of ten seconds; the animation event usually reschedules earlier, and only
        // the idle pick sets its own delay here.
        nextAnimTime = 10.0f;
        if (_animState == ANIM_STATE.CRAZY) {
            character.Play("jump");
            AudioManager.inst.PlayCubeSfx(audioSource[0], CUBE_SFX.SCARED);
        }
        else if (_animState == ANIM_STATE.IDLE && cubeInfo.IsIdleSpiked()) {
            // Range(0, 2) yields 0 or 1, an even choice between a jump and a flip that Update
            // reverses after 0.25 to 0.75 s.
            if (UnityEngine.Random.Range(0, 2) == 0) {
                character.Play("jump");
            }
            else {
                flipTimer = UnityEngine.Random.Range(0.25f, 0.75f);
                FlipX();
            }
            AudioManager.inst.PlayCubeSfx(audioSource[0], CUBE_SFX.IDLE);
        }
        else if (_animState != ANIM_STATE.IDLE && _playWiggle) {
            // The flag is cleared before playing, so the wiggle plays only once per entry into a
            // non-idle state.
            _playWiggle = false;
            character.Play("wiggle");
        }
        else {
            int minNum = 0;
            // Range with ints excludes its upper bound: ACTIVE draws from 0..1 (idle or wiggle)
            // and other states from 0..2, so only non-active cubes can jump here.
            int maxNum = _animState == ANIM_STATE.ACTIVE ? 1 : 2;
            switch (UnityEngine.Random.Range(minNum, maxNum + 1)) {
                case 0:
                    character.Play("idle");
                    nextAnimTime = cubeInfo.IdleRandomNextAnimTime((int)_animState);
                    break;
                case 1:
					character.Play("wiggle");
					break;
				default:
                    character.Play("jump");
                    AudioManager.inst.PlayCubeSfx(audioSource[0], CUBE_SFX.IDLE);
                    break;
            }
        }
    }

    /// <summary>
    /// Makes both cubes of a pair jump at once, with random animations blocked on both. It waits
    /// until neither sprite is still on the jump clip, which ends when the animation event returns
    /// it to idle. It then unblocks both cubes and spawns an effect at each position.
    /// </summary>
    private IEnumerator PlayPathCompleteFxWhenReady(CubeAnim pairedCube) {
        pairedCube.nextAnimTime = nextAnimTime = 10.0f;
        pairedCube._playPairedFx = _playPairedFx = true;
        character.Play("jump");
        pairedCube.character.Play("jump");
        while ((character.CurrentClip != null && character.CurrentClip.name == "jump") || (pairedCube.character.CurrentClip != null && pairedCube.character.CurrentClip.name == "jump"))
            yield return 0;
        pairedCube.nextAnimTime = nextAnimTime = 10.0f;
        pairedCube._playPairedFx = _playPairedFx = false;
        // Effects are skipped when no effect pool has been assigned.
        if (fxPool != null) {
            SpawnFxSprite(transform.position);
            SpawnFxSprite(pairedCube.transform.position);
        }
        yield return 0;
    }

    private void SpawnFxSprite(Vector3 pos) {
        // Places the effect a tenth of a unit lower in z than the given position.
        pos.z -= 0.1f;
        Transform trans = fxPool.Spawn(fxPrefab, pos, Quaternion.identity);
        // Both effects copy this cube's x scale and element colour, even the one placed on the
        // paired cube.
        trans.localScale = transform.localScale;
        CubeFxSprite cubeFX = trans.gameObject.GetComponent<CubeFxSprite>();
        cubeFX.pool = fxPool;
        // The color setter writes to the sprite that CubeFxSprite fetched in its OnSpawned
        // handler.
        cubeFX.color = Element.colors[_element];

    }

    /// <summary>
    /// Handles a state request for this cube. pairedCube is null for the first cube of a pair and
    /// points to that first cube for the second cube. Requests are ignored while despawning, and
    /// also when the state is unchanged unless the game has ended.
    /// </summary>
    public void SetAnimState(ANIM_STATE anim, TilePath path, bool gameEnded, bool playSound, CubeAnim pairedCube) {
        if (despawning) {
            return;
        }
        if (_animState != anim || gameEnded) {
            // Only a CALM state on a path without a break starts the paired effect.
            _playPairedFx = anim == ANIM_STATE.CALM && !path.wasBreak;
            if (playSound) {
                // The sound is chosen before _animState changes, so PlayCubeSfx sees the old state
                // as currentState.
                PlayCubeSfx(_animState, anim, path, gameEnded, pairedCube == null);
            }
            _playWiggle = anim == ANIM_STATE.ACTIVE;
            if (_playPairedFx) {
                _pendingState = anim;
                // While a non-idle clip plays, the new state stays pending for the animation
                // event; otherwise it takes effect now.
                if (character.CurrentClip != null && character.CurrentClip.name != "idle") {

                }
                else {
                    _animState = _pendingState;
                }
                // Only the second cube of a pair starts the coroutine, so each pair jumps once.
                if (pairedCube != null) {
                    StartCoroutine(PlayPathCompleteFxWhenReady(pairedCube));
                }
            }
            else if (character.CurrentClip != null && character.CurrentClip.name != "idle") {
                // The state is deferred so the running clip finishes before the new behaviour
                // starts.
                _pendingState = anim;
            }
            else if (!_playPairedFx) {
                // With the sprite idle, the state is applied at once and a clip for it is chosen
                // right away.
                _animState = _pendingState = anim;
                nextAnimTime = 0.0f;
                RandomAnim();
            }
        }
    }

    /// <summary>
    /// Returns the pending state, so callers see a requested state even while it waits for an
    /// animation event.
    /// </summary>
    public ANIM_STATE animState {
        get {
            return _pendingState;
        }
    }

    /// <summary>
    /// Chooses a sound for the state change. Entering ACTIVE sounds excited. Entering IDLE or CALM
    /// sounds sad on a hard break; otherwise, unless coming from CRAZY, it plays hurray at game
    /// end, happy on a completed path or disappointed. Entering CRAZY sounds scared only from IDLE
    /// or CALM.
    /// </summary>
    private void PlayCubeSfx(ANIM_STATE currentState, ANIM_STATE newState, TilePath path, bool gameEnded, bool firstElement) {
        if (despawning) {
            return;
        }
        switch (newState) {
            case ANIM_STATE.ACTIVE:
                AudioManager.inst.PlayCubeSfx(audioSource[0], CUBE_SFX.EXCITED);
                break;
            case ANIM_STATE.IDLE:
            case ANIM_STATE.CALM:
                if (path.hardBreak) {
                    AudioManager.inst.PlayCubeSfx(audioSource[0], CUBE_SFX.SAD);
                }
                else if (currentState != ANIM_STATE.CRAZY) {
                    if (gameEnded) {
                        AudioManager.inst.PlayCubeHurraySfx();
                    }
                    else if (path.completed) {
                        // The happy sound uses the second source, so it can overlap a sound on the
                        // first; firstElement is true for the first cube of a pair.
                        AudioManager.inst.PlayCubeSfx(audioSource[1], AudioManager.inst.RandNextHappy(firstElement));
                    }
                    else {
                        AudioManager.inst.PlayCubeSfx(audioSource[0], CUBE_SFX.DISAPPOINTED);
                    }
                }
                break;
            case ANIM_STATE.CRAZY:
                if (currentState == ANIM_STATE.IDLE || currentState == ANIM_STATE.CALM) {
                    AudioManager.inst.PlayCubeSfx(audioSource[0], CUBE_SFX.SCARED);
                }
                break;
        }
    }

    #endregion
}
