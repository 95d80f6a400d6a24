/*
 * Streams terrain chunks in front of the runner and recycles them behind, choosing which chunk
 * lists to draw from through a small state machine (tutorial, normal, rest, threat, billboard).
 * Start themes every chunk prefab with the session environment and creates one empty pool per
 * poolable prefab name. Each frame Update frees the oldest chunk, watches the marker chunks
 * recorded by the rest and billboard states to drive the tweet display and threat icon, and lets
 * the current state append chunks through AddChunk. Difficulty and threat spacing come from a
 * randomised copy of the player's distance, fed by UpdateDistance, and from terrain settings
 * loaded once the backend is connected.
 */
using SweetMeat;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Needs a PlayerGameplayStatus on the same GameObject, and the tweet display and threat icon
/// objects assigned in the inspector, since Awake and Start read them without checks.
/// </summary>
public class TerrainBuilder : MonoBehaviour
{
    //
    // - Public Variables
    //
    public Action<Threat> threatActivationListeners;

    // Chunks

    private List<GameObject>        initialChunks;

    /// <summary>
    /// Tutorial prefabs are themed in Start but get no pool entry, so their instances are destroyed
    /// instead of reused once they scroll away.
    /// </summary>
    public GameObject               jumpTutorialChunk;
    public GameObject               longJumpTutorialChunk;
    /// <summary>
    /// These lists are taken from Game in Start; AddChunk picks a random entry from them, so a list
    /// drawn from must not be empty.
    /// </summary>
    private List<GameObject>        easyChunks;
    private List<GameObject>        mediumChunks;
    private List<GameObject>        hardChunks;
    private List<GameObject>        restChunks;
    /// <summary>
    /// Maps a threat's ChunksName to the prefabs ThreatState draws from while that threat runs.
    /// </summary>
    private Dictionary<string, List<GameObject>> threatChunks;
    private List<GameObject>        billboardChunks;

    /// <summary>
    /// Pool of inactive chunk instances keyed by the hash of the prefab name; a key only exists for
    /// prefabs registered in Start, and chunks without a key are destroyed rather than pooled.
    /// </summary>
    private Dictionary<int, List<Chunk>> freeChunks     = new Dictionary<int, List<Chunk>>();

    // States

    private static readonly TutorialState  TUTORIAL_STATE = new TutorialState();
    /// <summary>
    /// The state objects are static and shared by every TerrainBuilder, which is why each Enter
    /// resets the state's own fields.
    /// </summary>
    private static readonly NormalState    NORMAL_STATE   = new NormalState();
    private static readonly RestState      REST_STATE     = new RestState();
    private static readonly ThreatState    THREAT_STATE   = new ThreatState();
    private static readonly BillboardState BILLBOARD_STATE= new BillboardState();

    /// <summary>
    /// Created in Start with no state; Update picks the first state once the session is running.
    /// </summary>
    private DefaultStateMachine<TerrainBuilder, State<TerrainBuilder>> stateMachine;

    // Others

    public Ragdoll                  ragdoll;

    // Background

    public UnityEngine.GameObject       sky;
    public UnityEngine.GameObject       background;
    public UnityEngine.GameObject       cloudsDown;
    public UnityEngine.GameObject       cloudsMid;
    public UnityEngine.GameObject       cloudsTop;

    // Foreground

    public UnityEngine.GameObject       foreground;
    public UnityEngine.GameObject       groundParticles;
    public UnityEngine.GameObject       fog;

    //
    // - Private Variables
    //

    // Generated Chunks

    private List<Chunk> chunks;

    // Gameplay Status

    private PlayerGameplayStatus playerStatus;

    // Threat
    
    private Threat  currentThreat;

    // Difficulty

    private float   characterScaledDistance;    // Used to keep the same distance when the scaler change

    /// <summary>
    /// Grows by a random 0..2 times each real distance gain, so on average it tracks the real
    /// distance but makes difficulty and threat timing uneven.
    /// </summary>
    private float   characterPseudoRandomDistance;
    /// <summary>
    /// Ranges over 0..1; NormalState maps it to easy (up to 0.3), medium (up to 0.6) or hard
    /// chunks.
    /// </summary>
    private float   difficulty;

    /// <summary>
    /// Set by LoadInfo; until then these fields stay at zero.
    /// </summary>
    private float   difficultyFrequencyInMeters;
    private float   maxDifficultyInMeters;

    /// <summary>
    /// Seconds of rest chunks added after the first one before the threat chunks begin.
    /// </summary>
    private float   restTimeInSeconds;

    /// <summary>
    /// Pseudo-random meters between one threat and the next; the first threat uses
    /// firstThreatPositionInMeters instead.
    /// </summary>
    private float   threatsFrequencyInMeters;
    private float   firstThreatPositionInMeters;

    /// <summary>
    /// Marker chunks handed over by RestState: when the first one reaches VX 0 the tweet is shown,
    /// and when the last one reaches VX 1 the threat is activated.
    /// </summary>
    private Chunk firstRestChunk = null;
    private Chunk lastRestChunk = null;

    /// <summary>
    /// Marker handed over by BillboardState; when it reaches VX 0 the threat is deactivated.
    /// </summary>
    private Chunk billboardChunk = null;

    // Tweet Display

    [SerializeField] private GameObject tweetDisplayObj;
    /// <summary>
    /// In positions are the inspector layout read in Awake; the out positions keep the same x and
    /// move y off screen.
    /// </summary>
    private RectTransform tweetDisplayTransform;
    private Vector2 tweetDisplayInPosition;
    private Vector2 tweetDisplayOutPosition;

    /// <summary>
    /// Filled with the current threat's tweet each time the display slides in.
    /// </summary>
    private TweetFeed tweetDisplayFeed;

    // Tweet List

    public bool isDisplayShowing { get { return displayShowing; } }

    /// <summary>
    /// True from ShowTweet until ActivateTweet or DeactivateTweet.
    /// </summary>
    private bool displayShowing;

    // Threat icon

    [SerializeField] private GameObject threatIconObj;
    /// <summary>
    /// Same in/out slide scheme as the tweet display, with its sprite loaded per threat hashtag.
    /// </summary>
    private RectTransform threatIconTransform;
    private Vector2 threatIconInPosition;
    private Vector2 threatIconOutPosition;

    private Image threatIconImage;

    /// <summary>
    /// Set by ShowThreatIcon and HideThreatIcon as well as by the tweet state methods.
    /// </summary>
    public bool isIconShowing { get { return iconShowing; } }

    private bool iconShowing;

    //
    // Gameplay Status Callbacks
    //
    
    // based on the credited distance from every gameplay events (stomp, fall, etc.)
    public void UpdateDistance(float distance) {
        // Only the gain since the last call is randomised, so the scaled distance stored at the
        // end must stay in step with the caller's distance.
        float distanceIncrease = distance - characterScaledDistance;
        // Example: a 5 m gain with Random.value 0.25 adds 2.5 m, with 0.9 adds 9 m.
        characterPseudoRandomDistance += UnityEngine.Random.value * 2 * distanceIncrease;

        // calculate difficulty
        float percentualDifficulty = characterPseudoRandomDistance / difficultyFrequencyInMeters;

        // Fractional part of the period count, giving a ramp from 0 to 1 within each difficulty
        // period.
        float distanceMultiplier = percentualDifficulty - (int)percentualDifficulty;

        // Whole periods completed divided by the period length, raising the floor of the ramp as
        // the run goes on.
        float currentFrequency = (int)percentualDifficulty / difficultyFrequencyInMeters;
        // Scales the ramp into the range currentFrequency..1; example with 100 m periods at 250
        // pseudo meters: count 2.5, ramp 0.5, floor 2/100 = 0.02, result 0.5 * 0.98 + 0.02 = 0.51.
        float scaleDownFactor = distanceMultiplier * (1f - currentFrequency) + currentFrequency;

        // Caps at 1 once the floor reaches or passes 1.
        difficulty = Mathf.Min(scaleDownFactor, 1);

        // Saved so the next call randomises only the new gain.
        this.characterScaledDistance = distance;
    }


    //
    // Unity Methods
    //

    void Awake() {
        // Reads the inspector positions before moving the panels off screen, so both panels start
        // hidden and slide back to where they were laid out.
        tweetDisplayTransform = tweetDisplayObj.transform as RectTransform;
        tweetDisplayInPosition  = tweetDisplayTransform.anchoredPosition;
        // Tweet display hides below its in position at y -135; the threat icon hides at y 120.
        tweetDisplayOutPosition = new Vector2(tweetDisplayInPosition.x, -135);
        tweetDisplayTransform.anchoredPosition = tweetDisplayOutPosition;

        tweetDisplayFeed = tweetDisplayObj.GetComponent<TweetFeed>();

        threatIconTransform = threatIconObj.transform as RectTransform;
        threatIconInPosition  = threatIconTransform.anchoredPosition;
        threatIconOutPosition = new Vector2(threatIconInPosition.x, 120);
        threatIconTransform.anchoredPosition = threatIconOutPosition;

        threatIconImage = threatIconObj.GetComponent<Image>();
    }

    /// <summary>
    /// LoadInfo is tied to the backend's connection event only while this component is enabled;
    /// Start also calls it directly in case the connection already happened.
    /// </summary>
    void OnEnable()
	{
		Backend.successfulConnectionListeners += LoadInfo;
	}

    void OnDisable()
    {
		Backend.successfulConnectionListeners -= LoadInfo;
	}

    /// <summary>
    /// Copies terrain settings from Game.TerrainInfo; it does nothing while disconnected, leaving
    /// the previous values, zero at first.
    /// </summary>
    private void LoadInfo() {
        if (!Backend.IsConnected) {
            return;
        }

        // UpdateDistance divides by difficultyFrequencyInMeters, so difficulty depends on these
        // values being loaded.
        difficultyFrequencyInMeters       = Game.TerrainInfo.FrequencyInMeters;
        maxDifficultyInMeters             = Game.TerrainInfo.MaxDifficultyInMeters;
        restTimeInSeconds                 = Game.TerrainInfo.RestTimeInSeconds;
        threatsFrequencyInMeters          = Game.TerrainInfo.ThreatsFrequencyInMeters;
        firstThreatPositionInMeters       = Game.TerrainInfo.FirstThreatPositionInMeters;
    }

    /// <summary>
    /// Applies the session's environment look to the backgrounds and every chunk prefab, builds the
    /// pools, places the first chunks and starts listening for distance.
    /// </summary>
    void Start()
    { 
        // Themed prefabs are then copied by Instantiate, so every later chunk already carries this
        // environment's materials and tints.
        TerrainEnvironment env = Session.NewEnvironment();

        // Set background images
        sky.GetComponent<SpriteRenderer>().sprite = env.SkySprite;
        background.GetComponent<Renderer>().material.SetTexture("_MainTex", env.BackgroundTexture);
        cloudsDown.GetComponent<Renderer>().material.SetTexture("_MainTex", env.CloudsDownTexture);
        cloudsMid.GetComponent<Renderer>().material.SetTexture("_MainTex",  env.CloudsMidTexture);
        cloudsTop.GetComponent<Renderer>().material.SetTexture("_MainTex",  env.CloudsTopTexture);

        // Set foreground images
        foreground.GetComponent<Renderer>().material.SetTexture("_MainTex", env.ForegroundTexture);
        groundParticles.GetComponent<Renderer>().material.SetTexture("_MainTex", env.GrassParticleTexture);
        fog.GetComponent<SpriteRenderer>().color = env.FogTint;

        // Creating tutorial pool

            // jump
        Chunk        jumpChunkObj  = jumpTutorialChunk.GetComponent<Chunk>();
        // Each chunk gets the same three-part theming: main layers, cave layers and its single
        // parallax layer, each with its own material and tint.
        for (int i = 0, l = jumpChunkObj.mainLayers.Count; i < l; ++i) {
            Ferr2DT_PathTerrain layer = jumpChunkObj.mainLayers[i].GetComponent<Ferr2DT_PathTerrain>();
            layer.SetMaterial(env.MainLayer.TerrainMaterial);
            layer.vertexColor = env.MainLayer.Tint;
        }
        for (int i = 0, l = jumpChunkObj.caveLayers.Count; i < l; ++i) {
            Ferr2DT_PathTerrain layer = jumpChunkObj.caveLayers[i].GetComponent<Ferr2DT_PathTerrain>();
            layer.SetMaterial(env.CaveLayer.TerrainMaterial);
            layer.vertexColor = env.CaveLayer.Tint;
        }
        // The parallax layer is a single object, not a list, so it is themed outside the loops.
        Ferr2DT_PathTerrain parallaxLayerForJump  = jumpChunkObj.parallaxLayer.GetComponent<Ferr2DT_PathTerrain>();
        parallaxLayerForJump.SetMaterial(env.ParallaxLayer.TerrainMaterial);
        parallaxLayerForJump.vertexColor = env.ParallaxLayer.Tint;

        // long jump
        Chunk        longJumpChunkObj  = longJumpTutorialChunk.GetComponent<Chunk>();
        for (int i = 0, l = longJumpChunkObj.mainLayers.Count; i < l; ++i) {
            Ferr2DT_PathTerrain layer = longJumpChunkObj.mainLayers[i].GetComponent<Ferr2DT_PathTerrain>();
            layer.SetMaterial(env.MainLayer.TerrainMaterial);
            layer.vertexColor = env.MainLayer.Tint;
        }
        for (int i = 0, l = longJumpChunkObj.caveLayers.Count; i < l; ++i) {
            Ferr2DT_PathTerrain layer = longJumpChunkObj.caveLayers[i].GetComponent<Ferr2DT_PathTerrain>();
            layer.SetMaterial(env.CaveLayer.TerrainMaterial);
            layer.vertexColor = env.CaveLayer.Tint;
        }
        Ferr2DT_PathTerrain parallaxLayerForLongJump  = longJumpChunkObj.parallaxLayer.GetComponent<Ferr2DT_PathTerrain>();
        parallaxLayerForLongJump.SetMaterial(env.ParallaxLayer.TerrainMaterial);
        parallaxLayerForLongJump.vertexColor = env.ParallaxLayer.Tint;


        // Creating chunks pool
        initialChunks = Game.initialChunks;
        // Initial chunks are themed but not pooled, so the two starting instances are destroyed
        // when they scroll off.
        for (int i = 0, l = initialChunks.Count; i < l; ++i) {
            Chunk        chunkObj  = initialChunks[i].GetComponent<Chunk>();
            for (int j = 0, c = chunkObj.mainLayers.Count; j < c; ++j) {
                Ferr2DT_PathTerrain layer = chunkObj.mainLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                layer.SetMaterial(env.MainLayer.TerrainMaterial);
                layer.vertexColor = env.MainLayer.Tint;
            }
            for (int j = 0, c = chunkObj.caveLayers.Count; j < c; ++j) {
                Ferr2DT_PathTerrain layer = chunkObj.caveLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                layer.SetMaterial(env.CaveLayer.TerrainMaterial);
                layer.vertexColor = env.CaveLayer.Tint;
            }
            Ferr2DT_PathTerrain parallaxLayer  = chunkObj.parallaxLayer.GetComponent<Ferr2DT_PathTerrain>();
            parallaxLayer.SetMaterial(env.ParallaxLayer.TerrainMaterial);
            parallaxLayer.vertexColor = env.ParallaxLayer.Tint;
        }

        // Pool keys are added with Dictionary.Add, which throws on a repeated key, so prefab names
        // must be unique across the easy, medium, hard, rest and billboard lists.
        easyChunks = Game.easyChunks;
        for (int i = 0, l = easyChunks.Count; i < l; ++i) {
            Chunk        chunkObj  = easyChunks[i].GetComponent<Chunk>();
            for (int j = 0, c = chunkObj.mainLayers.Count; j < c; ++j) {
                Ferr2DT_PathTerrain layer = chunkObj.mainLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                layer.SetMaterial(env.MainLayer.TerrainMaterial);
                layer.vertexColor = env.MainLayer.Tint;
            }
            for (int j = 0, c = chunkObj.caveLayers.Count; j < c; ++j) {
                Ferr2DT_PathTerrain layer = chunkObj.caveLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                layer.SetMaterial(env.CaveLayer.TerrainMaterial);
                layer.vertexColor = env.CaveLayer.Tint;
            }
            Ferr2DT_PathTerrain parallaxLayer  = chunkObj.parallaxLayer.GetComponent<Ferr2DT_PathTerrain>();
            parallaxLayer.SetMaterial(env.ParallaxLayer.TerrainMaterial);
            parallaxLayer.vertexColor = env.ParallaxLayer.Tint;

            // Capacity 2 is only an initial size; the pool list grows as more instances are freed.
            freeChunks.Add(easyChunks[i].name.GetHashCode(), new List<Chunk>(2));
        }
        mediumChunks = Game.mediumChunks;
        for (int i = 0, l = mediumChunks.Count; i < l; ++i) {
            Chunk        chunkObj  = mediumChunks[i].GetComponent<Chunk>();
            for (int j = 0, c = chunkObj.mainLayers.Count; j < c; ++j) {
                Ferr2DT_PathTerrain layer = chunkObj.mainLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                layer.SetMaterial(env.MainLayer.TerrainMaterial);
                layer.vertexColor = env.MainLayer.Tint;
            }
            for (int j = 0, c = chunkObj.caveLayers.Count; j < c; ++j) {
                Ferr2DT_PathTerrain layer = chunkObj.caveLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                layer.SetMaterial(env.CaveLayer.TerrainMaterial);
                layer.vertexColor = env.CaveLayer.Tint;
            }
            Ferr2DT_PathTerrain parallaxLayer  = chunkObj.parallaxLayer.GetComponent<Ferr2DT_PathTerrain>();
            parallaxLayer.SetMaterial(env.ParallaxLayer.TerrainMaterial);
            parallaxLayer.vertexColor = env.ParallaxLayer.Tint;

            freeChunks.Add(mediumChunks[i].name.GetHashCode(), new List<Chunk>(2));
        }
        hardChunks = Game.hardChunks;
        for (int i = 0, l = hardChunks.Count; i < l; ++i) {
            Chunk        chunkObj  = hardChunks[i].GetComponent<Chunk>();
            for (int j = 0, c = chunkObj.mainLayers.Count; j < c; ++j) {
                Ferr2DT_PathTerrain layer = chunkObj.mainLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                layer.SetMaterial(env.MainLayer.TerrainMaterial);
                layer.vertexColor = env.MainLayer.Tint;
            }
            for (int j = 0, c = chunkObj.caveLayers.Count; j < c; ++j) {
                Ferr2DT_PathTerrain layer = chunkObj.caveLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                layer.SetMaterial(env.CaveLayer.TerrainMaterial);
                layer.vertexColor = env.CaveLayer.Tint;
            }
            Ferr2DT_PathTerrain parallaxLayer  = chunkObj.parallaxLayer.GetComponent<Ferr2DT_PathTerrain>();
            parallaxLayer.SetMaterial(env.ParallaxLayer.TerrainMaterial);
            parallaxLayer.vertexColor = env.ParallaxLayer.Tint;

            freeChunks.Add(hardChunks[i].name.GetHashCode(), new List<Chunk>(2));
        }
        restChunks = Game.restChunks;
        for (int i = 0, l = restChunks.Count; i < l; ++i) {
            Chunk        chunkObj  = restChunks[i].GetComponent<Chunk>();
            for (int j = 0, c = chunkObj.mainLayers.Count; j < c; ++j) {
                Ferr2DT_PathTerrain layer = chunkObj.mainLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                layer.SetMaterial(env.MainLayer.TerrainMaterial);
                layer.vertexColor = env.MainLayer.Tint;
            }
            for (int j = 0, c = chunkObj.caveLayers.Count; j < c; ++j) {
                Ferr2DT_PathTerrain layer = chunkObj.caveLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                layer.SetMaterial(env.CaveLayer.TerrainMaterial);
                layer.vertexColor = env.CaveLayer.Tint;
            }
            Ferr2DT_PathTerrain parallaxLayer  = chunkObj.parallaxLayer.GetComponent<Ferr2DT_PathTerrain>();
            parallaxLayer.SetMaterial(env.ParallaxLayer.TerrainMaterial);
            parallaxLayer.vertexColor = env.ParallaxLayer.Tint;

            freeChunks.Add(restChunks[i].name.GetHashCode(), new List<Chunk>(2));
        }
        // Threat lists may share prefabs, with each other or with earlier lists, so names that
        // already have a pool are skipped instead of themed again.
        threatChunks = Game.threatChunks;
        foreach (var pair in threatChunks) {
            for (int i = 0, l = pair.Value.Count; i < l; ++i) {
                // The skip also prevents Add from throwing on a name seen before.
                if (freeChunks.ContainsKey(pair.Value[i].name.GetHashCode())) {
                    continue;
                }
                Chunk        chunkObj  = pair.Value[i].GetComponent<Chunk>();
                for (int j = 0, c = chunkObj.mainLayers.Count; j < c; ++j) {
                    Ferr2DT_PathTerrain layer = chunkObj.mainLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                    layer.SetMaterial(env.MainLayer.TerrainMaterial);
                    layer.vertexColor = env.MainLayer.Tint;
                }
                for (int j = 0, c = chunkObj.caveLayers.Count; j < c; ++j) {
                    Ferr2DT_PathTerrain layer = chunkObj.caveLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                    layer.SetMaterial(env.CaveLayer.TerrainMaterial);
                    layer.vertexColor = env.CaveLayer.Tint;
                }
                Ferr2DT_PathTerrain parallaxLayer  = chunkObj.parallaxLayer.GetComponent<Ferr2DT_PathTerrain>();
                parallaxLayer.SetMaterial(env.ParallaxLayer.TerrainMaterial);
                parallaxLayer.vertexColor = env.ParallaxLayer.Tint;

                freeChunks.Add(pair.Value[i].name.GetHashCode(), new List<Chunk>(2));
            }
        }
        // Billboard prefabs get pools like the others.
        billboardChunks = Game.billboardChunks;
        for (int i = 0, l = billboardChunks.Count; i < l; ++i) {
            Chunk        chunkObj  = billboardChunks[i].GetComponent<Chunk>();
            for (int j = 0, c = chunkObj.mainLayers.Count; j < c; ++j) {
                Ferr2DT_PathTerrain layer = chunkObj.mainLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                layer.SetMaterial(env.MainLayer.TerrainMaterial);
                layer.vertexColor = env.MainLayer.Tint;
            }
            for (int j = 0, c = chunkObj.caveLayers.Count; j < c; ++j) {
                Ferr2DT_PathTerrain layer = chunkObj.caveLayers[j].GetComponent<Ferr2DT_PathTerrain>();
                layer.SetMaterial(env.CaveLayer.TerrainMaterial);
                layer.vertexColor = env.CaveLayer.Tint;
            }
            Ferr2DT_PathTerrain parallaxLayer  = chunkObj.parallaxLayer.GetComponent<Ferr2DT_PathTerrain>();
            parallaxLayer.SetMaterial(env.ParallaxLayer.TerrainMaterial);
            parallaxLayer.vertexColor = env.ParallaxLayer.Tint;

            freeChunks.Add(billboardChunks[i].name.GetHashCode(), new List<Chunk>(2));
        }

        // Creating chunks
        chunks = new List<Chunk>();
        // Two instances of one random initial prefab: one at the origin and one placed a full
        // chunk length behind it, so ground exists on both sides of the start.
        GameObject chunk = initialChunks[UnityEngine.Random.Range(0, initialChunks.Count)];
        chunks.Add(((GameObject) Instantiate(chunk, Vector3.zero, Quaternion.identity)).GetComponent<Chunk>());
        // Inserted at index 0 so the list stays ordered from oldest (leftmost) to newest.
        chunks.Insert(0, ((GameObject) Instantiate(chunk, -chunks[0].endPoint, Quaternion.identity)).GetComponent<Chunk>());

        // initializing player status
        playerStatus = GetComponent<PlayerGameplayStatus>();
        // Distance reports now drive difficulty through UpdateDistance.
        playerStatus.distanceListeners += UpdateDistance;

        // No state is set here; Update chooses the tutorial or normal state once the session runs.
        stateMachine = new DefaultStateMachine<TerrainBuilder, State<TerrainBuilder>>(this);

        // Covers the case where the backend connected before this component subscribed to the
        // event.
        LoadInfo();
    }

    void Update()
    {
        // Outside a running session only rest chunks are added, so ground keeps extending without
        // tutorials, difficulty or threats.
        if (Session.isRunning) {
            // Picked once, on the first running frame; later changes come from the states
            // themselves.
            if (stateMachine.State == null) {
                if (Player.RunningTutorialDone) {
                    stateMachine.State = NORMAL_STATE;
                } else {
                    stateMachine.State = TUTORIAL_STATE;
                }
            }
            // Only one chunk is removed per frame, and chunks[0] is assumed to exist.
            Chunk oldestChunk = chunks[0];
            // A chunk is released once its farther end passes VX -0.3, a margin beyond the 0 used
            // elsewhere, so it has fully scrolled out before being hidden.
            if (oldestChunk.VXCalculated 
                && oldestChunk.FartherEndPointVX < -0.3f) {
                oldestChunk.FreeObjects();
                chunks.RemoveAt(0);

                // Pooled instances carry their prefab's name because AddChunk renames new
                // instances, so this hash matches the pool key.
                int oldestChunkHashCode = oldestChunk.gameObject.name.GetHashCode();
                // Known prefabs go back to their pool inactive; others, such as initial and
                // tutorial chunks, are destroyed.
                if (freeChunks.ContainsKey(oldestChunkHashCode)) {
                    freeChunks[oldestChunkHashCode].Add(oldestChunk);
                    oldestChunk.gameObject.SetActive(false);
                } else {
                    Destroy(oldestChunk.gameObject);
                }
            }

            // The three markers fire in order (tweet shown, threat activated, threat deactivated)
            // and each is nulled after firing so it fires only once.
            if (currentThreat != null) {
                // Show fires at VX 0 and activation at VX 1, so the threat starts as the last rest
                // chunk enters from the right edge.
                if (this.firstRestChunk != null && this.firstRestChunk.VXCalculated && firstRestChunk.StartPointVX <= 0f) {
                    this.firstRestChunk = null;
                    ShowTweet();
                }

                if (this.lastRestChunk != null && this.lastRestChunk.VXCalculated && lastRestChunk.StartPointVX <= 1f) {
                    this.lastRestChunk = null;
                    ActivateTweet();
                }

                // The defeated tweet's screen name is stored in Session.info before
                // DeactivateTweet clears currentThreat.
                if (this.billboardChunk != null && this.billboardChunk.VXCalculated && billboardChunk.StartPointVX <= 0f) {
                    this.billboardChunk = null;
                    Session.info[Session.DEFEATED_HANDLER] = currentThreat.Tweet.screenName;
                    DeactivateTweet();
                }
            }

            stateMachine.Update();
        } else {
            // Called every frame; it adds only when the newest chunk's end is near enough to VX
            // 1.1.
            AddChunk(restChunks);
        }
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so any index of the list can be
    /// picked; an empty list gives index 0, which fails.
    /// </summary>
    private bool AddChunk(List<GameObject> chunkList) {
        return AddChunk(chunkList[UnityEngine.Random.Range(0, chunkList.Count)]);
    }

    /// <summary>
    /// Appends at most one chunk per call, joined to the end point of the newest chunk, and returns
    /// whether it did so; states use the result to learn which chunk was just added.
    /// </summary>
    private bool AddChunk(GameObject chunkGO) {
        Chunk lastChunk = chunks[chunks.Count - 1];
        // Adds only once the newest chunk's farther end has come within VX 1.1, which keeps about
        // one chunk queued past the right side.
        if (lastChunk.VXCalculated
            && lastChunk.FartherEndPointVX <= 1.1f) {
            int chunkGOHashCode = chunkGO.name.GetHashCode();
            if (freeChunks.ContainsKey(chunkGOHashCode)
                && freeChunks[chunkGOHashCode].Count > 0) {
                // Reuses the oldest freed instance of this prefab, reactivated and moved to the
                // join point.
                Chunk pooledChunk = freeChunks[chunkGOHashCode][0];
                freeChunks[chunkGOHashCode].RemoveAt(0);
                pooledChunk.gameObject.SetActive(true);
                // endPoint is taken as an offset from the chunk's own position, the same way Start
                // placed the second initial chunk at -endPoint.
                pooledChunk.transform.position = lastChunk.transform.position + lastChunk.endPoint;

                chunks.Add(pooledChunk);
            } else {
                // No free instance: a new copy is made at the join point.
                Chunk newChunk = ((GameObject) Instantiate(chunkGO,
                                                           lastChunk.transform.position + lastChunk.endPoint,
                                                           Quaternion.identity)).GetComponent<Chunk>();
                // Instantiate appends a clone suffix to the name; restoring the prefab name lets
                // Update find this instance's pool when it is freed.
                newChunk.gameObject.name = chunkGO.name;
                chunks.Add(newChunk);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds a threat from the tweet at the head of the backend queue without removing it;
    /// ThreatState pops it once the threat's first chunk is placed.
    /// </summary>
    private Threat GetThreat() {
        // Returns null when the queue is empty, and NormalState then tries again on the next
        // frame.
        Tweet tweet = Backend.PeekTweet();

        if (tweet != null) {
            // One of the tweet's hashtags is chosen at random, so a tweet with several hashtags
            // can map to different threats on different attempts.
            string hashtag = tweet.hashtags[UnityEngine.Random.Range(0, tweet.hashtags.Count)];

            Threat threat = null;
            switch (hashtag) {
                // The returned threats are shared static instances, so SetTweet below replaces
                // whatever tweet they held before.
                case "halfgravity": {   threat = Threats.HALF_GRAVITY_THREAT;    } break;
                case "chickenstorm":{   threat = Threats.CHICKEN_STORM_THREAT;   } break;
                case "anvil":       {   threat = Threats.ANVIL_THREAT;           } break;
                case "acidrain":    {   threat = Threats.ACID_RAIN_THREAT;       } break;
                case "minefield":   {   threat = Threats.MINEFIELD_THREAT;       } break;
                case "chainsaw":    {   threat = Threats.CHAINSAW_THREAT;        } break;
                case "beartrap":    {   threat = Threats.BEAR_TRAP_THREAT;       } break;
                case "knight":      {   threat = Threats.KNIGHT_THREAT;          } break;
                // An unknown hashtag returns null without popping the tweet, so the same tweet is
                // peeked again later.
                default: return null;
            }

            threat.SetTweet(tweet);

            return threat;
        } else {
            return null;
        }
    }

    //
    // - Tweet Display
    //

    public void ShowTweetDisplay() {
        // Uses currentThreat, so this may only be called while a threat is set.
        this.tweetDisplayFeed.Set(this.currentThreat.Tweet);

        // Kills any running tween on the panel first, so a show and a hide started close together
        // do not fight over the position.
        DOTween.Kill(this.tweetDisplayTransform);
        this.tweetDisplayTransform.DOAnchorPos(this.tweetDisplayInPosition, 0.3f).SetEase(Ease.OutExpo);
    }

    public void HideTweetDisplay() {
        DOTween.Kill(this.tweetDisplayTransform);
        this.tweetDisplayTransform.DOAnchorPos(this.tweetDisplayOutPosition, 0.3f).SetEase(Ease.InExpo);
    }

    //
    // - Threat Icon
    //

    public void ShowThreatIcon() {
        // The icon sprite is loaded from Resources under the folder "Tweet Display" by the
        // threat's hashtag.
        this.threatIconImage.sprite = Resources.Load<Sprite>("Tweet Display/" + this.currentThreat.Hashtag);

        DOTween.Kill(this.threatIconTransform);
        this.threatIconTransform.DOAnchorPos(this.threatIconInPosition, 0.3f).SetEase(Ease.OutExpo);
        // iconShowing changes as soon as the slide starts, not when it ends.
        this.iconShowing = true;
    }

    public void HideThreatIcon() {
        DOTween.Kill(this.threatIconTransform);
        this.threatIconTransform.DOAnchorPos(this.threatIconOutPosition, 0.3f).SetEase(Ease.InExpo);
        this.iconShowing = false;
    }

    //
    // - Threat State
    //

    private void ShowTweet() {
        // Step one of the threat sequence, run when the first rest chunk reaches VX 0: tweet in,
        // icon out, surprised face.
        ShowTweetDisplay();
        HideThreatIcon();
        this.ragdoll.SetOhFace();
        displayShowing = true;
        // Repeats what HideThreatIcon already set, keeping both flags explicit.
        iconShowing = false;
    }

    /// <summary>
    /// Step two, run when the last rest chunk reaches VX 1: the tweet slides out, the threat icon
    /// slides in and the threat itself is switched on.
    /// </summary>
    private void ActivateTweet() {
        HideTweetDisplay();
        ShowThreatIcon();
        // ThreatState moves on only once the threat's CurrentState is ACTIVE and its Update
        // returns true.
        this.currentThreat.ActivateInternal();
        this.ragdoll.SetRunFace();
        displayShowing = false;
        iconShowing = true;

        // Listeners are told about the threat only after it has been activated.
        if (threatActivationListeners != null) {
            threatActivationListeners(this.currentThreat);
        }
    }

    /// <summary>
    /// Step three, also public; it does nothing without a current threat, so repeated calls are
    /// harmless.
    /// </summary>
    public void DeactivateTweet() {
        // Clearing currentThreat below turns off the marker checks in Update until NormalState
        // sets a new threat.
        if (this.currentThreat == null) {
            return;
        }

        HideTweetDisplay();
        HideThreatIcon();

        this.currentThreat.DeactivateInternal();
        // The shared threat instance keeps its tweet; only the reference here is dropped.
        this.currentThreat = null;

        displayShowing = false;
        iconShowing = false;
    }

    //
    // - States
    //
    private class TutorialState : StateAdapter<TerrainBuilder> {

        /// <summary>
        /// Progress flags for the two tutorial phases: the chunk placed, whether its prompt was
        /// started, and whether it has been passed.
        /// </summary>
        bool jump;
        bool jumpTutorial;
        Chunk jumpChunk;

        bool longJump;
        bool longJumpTutorial;
        Chunk longJumpRestChunk;
        Chunk longJumpChunk;

        public TutorialState() {
        }

        /// <summary>
        /// Resets all progress because the state object is shared and static.
        /// </summary>
        public override void Enter(TerrainBuilder builder) {
            jump = false;
            jumpTutorial = false;
            jumpChunk = null;

            longJump = false;
            longJumpTutorial = false;
            longJumpRestChunk = null;
            longJumpChunk = null;
        }

        /// <summary>
        /// Places the jump tutorial chunk, prompts when it reaches VX 1, stops when its end passes
        /// VX 0, then does the same for the long jump, then hands over to NormalState.
        /// </summary>
        public override void Update(TerrainBuilder builder) {
            if (!jump) {
                // Keeps trying until AddChunk has room, then records the chunk it just appended.
                if (jumpChunk == null) {
                    if (builder.AddChunk(builder.jumpTutorialChunk)) {
                        jumpChunk = builder.chunks[builder.chunks.Count - 1];
                    }
                } else {
                    // The prompt starts when the chunk enters at VX 1; the end check is an else
                    // branch, so it only runs on frames after the prompt has started.
                    if (jumpChunk.VXCalculated) {
                        if (!jumpTutorial && jumpChunk.StartPointVX <= 1f) {
                            Tutorial.StartJump(0.6f, 0.3f);
                            jumpTutorial = true;
                        } else if (jumpChunk.EndPointVX <= 0) {
                            jump = true;
                            Tutorial.Stop();
                        }
                    }

                    // Rest chunks keep the ground going after the tutorial chunk while its
                    // position is watched.
                    builder.AddChunk(builder.restChunks);
                }
            } else if (!longJump) {
                // One rest chunk is placed between the two tutorial chunks before the long jump
                // chunk.
                if (longJumpRestChunk == null) {
                    if (builder.AddChunk(builder.restChunks)) {
                        longJumpRestChunk = builder.chunks[builder.chunks.Count - 1];
                    }
                } else if (longJumpChunk == null) {
                    // Reached only on a later frame, once the rest chunk is in place.
                    if (builder.AddChunk(builder.longJumpTutorialChunk)) {
                        longJumpChunk = builder.chunks[builder.chunks.Count - 1];
                    }
                } else {
                    if (longJumpChunk.VXCalculated) {
                        // Same prompt and finish rules as the jump phase.
                        if (!longJumpTutorial && longJumpChunk.StartPointVX <= 1f) {
                            Tutorial.StartLongJump(0.6f, 0.3f);
                            longJumpTutorial = true;
                        } else if (longJumpChunk.EndPointVX <= 0) {
                            longJump = true;
                            Tutorial.Stop();
                            // Marked done locally and on the backend, so the next run's first
                            // state is NormalState.
                            Player.SetRunningTutorialDone(true);
                            Backend.CompleteRunningTutorial();
                        }
                    }

                    builder.AddChunk(builder.restChunks);
                }
            } else {
                // Reached on the frame after both phases finish.
                builder.stateMachine.State = NORMAL_STATE;
            }
        }
    }

    /// <summary>
    /// Picks chunks by difficulty and, once the pseudo distance reaches the next threat point,
    /// takes a threat and moves to RestState.
    /// </summary>
    private class NormalState : StateAdapter<TerrainBuilder> {

        /// <summary>
        /// Pseudo-random meters at which the next threat is taken; set on each Enter.
        /// </summary>
        float       nextThreatMeters;

        public NormalState() {
        }

        /// <summary>
        /// Below 10 pseudo meters this counts as a run start and the first-threat offset is used;
        /// otherwise, for example on return from BillboardState, the regular threat spacing is
        /// used.
        /// </summary>
        public override void Enter(TerrainBuilder builder) {
            if (builder.characterPseudoRandomDistance < 10) {
                this.nextThreatMeters = builder.characterPseudoRandomDistance + builder.firstThreatPositionInMeters;
            } else {
                this.nextThreatMeters = builder.characterPseudoRandomDistance + builder.threatsFrequencyInMeters;
            }
        }

        public override void Update(TerrainBuilder builder) {
            // chunk difficulty
            if (builder.difficulty <= 0.3f) {
                // AddChunk may add nothing this frame; the same choice is made again next frame
                // with the difficulty current then.
                AddEasyChunk(builder);
            } else if (builder.difficulty <= 0.6f) {
                AddMediumChunk(builder);
            } else {
                AddHardChunk(builder);
            }

            // difficulty for threat frequency
            if (builder.characterPseudoRandomDistance >= nextThreatMeters) {
                // The point is not advanced on failure, so each frame tries again until a usable
                // tweet is found.
                Threat threat = builder.GetThreat();
                // The threat is stored first because RestState and ThreatState read currentThreat.
                if (threat != null) {
                    builder.currentThreat = threat;
                    builder.stateMachine.State = REST_STATE;
                }
            }
        }

        /// <summary>
        /// An empty difficulty list falls through to the next: easy to medium, medium to hard, hard
        /// back to easy.
        /// </summary>
        private void AddEasyChunk(TerrainBuilder builder) {
            if (builder.easyChunks.Count > 0) {
                 builder.AddChunk(builder.easyChunks);
            } else {
                AddMediumChunk(builder);
            }
        }

        private void AddMediumChunk(TerrainBuilder builder) {
            if (builder.mediumChunks.Count > 0) {
                 builder.AddChunk(builder.mediumChunks);
            } else {
                AddHardChunk(builder);
            }
        }

        /// <summary>
        /// Closes the fallback cycle back to easy.
        /// </summary>
        private void AddHardChunk(TerrainBuilder builder) {
            if (builder.hardChunks.Count > 0) {
                builder.AddChunk(builder.hardChunks);
            } else {
                AddEasyChunk(builder);
            }
        }
    }

    /// <summary>
    /// Adds rest chunks for restTimeInSeconds, recording the first and last ones as markers for the
    /// tweet sequence, then moves to ThreatState.
    /// </summary>
    private class RestState : StateAdapter<TerrainBuilder> {
        /// <summary>
        /// -1 means no rest chunk has been added yet in this visit.
        /// </summary>
        private float firstCreationTime;
        private Chunk lastRestChunk;

        public RestState() {
        }

        /// <summary>
        /// Reset because the state object is shared and static.
        /// </summary>
        public override void Enter(TerrainBuilder builder) {
            this.firstCreationTime = -1;
            this.lastRestChunk = null;
        }

        /// <summary>
        /// Only successful adds count; the time check is made when a chunk is added, so the switch
        /// happens on the first add after the rest time has passed.
        /// </summary>
        public override void Update(TerrainBuilder builder) {
            // Every added rest chunk becomes the latest; whichever is latest when the state is
            // left becomes the activation marker.
            if (builder.AddChunk(builder.restChunks)) {
                this.lastRestChunk = builder.chunks[builder.chunks.Count - 1];

                // The first rest chunk starts the timer and becomes the marker that shows the
                // tweet.
                if (this.firstCreationTime < 0) {
                    this.firstCreationTime = Time.time;
                    builder.firstRestChunk = this.lastRestChunk;
                } else if (Time.time - this.firstCreationTime >= builder.restTimeInSeconds) {
                    builder.stateMachine.State = THREAT_STATE;
                }
            }
        }

        /// <summary>
        /// Hands the final rest chunk to the builder so Update can activate the threat when it
        /// reaches VX 1.
        /// </summary>
        public override void Exit(TerrainBuilder builder) {
            builder.lastRestChunk = this.lastRestChunk;
        }
    }

    /// <summary>
    /// Fills the track with the current threat's chunks, pops its tweet from the queue, and moves
    /// to BillboardState once the active threat reports it is done.
    /// </summary>
    private class ThreatState : StateAdapter<TerrainBuilder> {
        /// <summary>
        /// The threat's own chunk list when it names one; otherwise the first non-empty difficulty
        /// list.
        /// </summary>
        List<GameObject> chunks;

        /// <summary>
        /// Counts chunks placed in this visit; the tweet is popped on the first and a
        /// OneChunkThreat stops after one.
        /// </summary>
        int chunksAdded;

        public ThreatState() {
        }

        /// <summary>
        /// A named chunk list must exist in threatChunks, because the indexer throws on a missing
        /// key.
        /// </summary>
        public override void Enter(TerrainBuilder builder) {
            string chunksName = builder.currentThreat.ChunksName;
            // A null or empty name means the threat has no chunks of its own.
            if (chunksName != null && chunksName != string.Empty) {
                this.chunks = builder.threatChunks[chunksName];    
            } else if (builder.easyChunks.Count > 0) {
                this.chunks = builder.easyChunks;
            } else if (builder.mediumChunks.Count > 0) {
                this.chunks = builder.mediumChunks;
            } else {
                this.chunks = builder.hardChunks;
            }

            // Reset because the state object is shared and static.
            this.chunksAdded = 0;
        }

        /// <summary>
        /// Chunk placement and threat completion are separate checks, so chunks keep flowing until
        /// the threat finishes.
        /// </summary>
        public override void Update(TerrainBuilder builder) {
            bool shouldAddChunk = true;

            // A OneChunkThreat gets only its first chunk from this state; nothing else is added
            // here after that.
            if (builder.currentThreat is OneChunkThreat && this.chunksAdded > 0) {
                shouldAddChunk = false;
            }

            // AddChunk is not called at all when shouldAddChunk is false, because of the &&
            // short-circuit.
            if (shouldAddChunk && builder.AddChunk(chunks)) {
                // The tweet leaves the backend queue only when its first chunk is placed, so
                // GetThreat can keep peeking it until then.
                if (this.chunksAdded == 0) {
                    // remove threat from queue
                    Backend.PopTweet();
                }

                // Counts only successful adds.
                this.chunksAdded++;
            }

            // The && short-circuit means the threat's Update runs only while its state is ACTIVE;
            // a true result ends the threat and moves on to the billboard.
            if (builder.currentThreat.CurrentState == Threat.State.ACTIVE && builder.currentThreat.Update()) {
                builder.stateMachine.State = BILLBOARD_STATE;
            }
        }
    }

    /// <summary>
    /// Places one billboard chunk after a threat, hands it to the builder as the deactivation
    /// marker, and returns to NormalState.
    /// </summary>
    private class BillboardState : StateAdapter<TerrainBuilder> {

        /// <summary>
        /// Has no Enter reset; it is always set by Update before the state switch that triggers
        /// Exit.
        /// </summary>
        Chunk billboardChunk;

        public BillboardState() {
        }

        /// <summary>
        /// Keeps trying each frame until there is room for the billboard chunk.
        /// </summary>
        public override void Update(TerrainBuilder builder) {
            if (builder.AddChunk(builder.billboardChunks)) {
                this.billboardChunk = builder.chunks[builder.chunks.Count - 1];

                // NormalState's Enter then sets the next threat point one threat spacing ahead.
                builder.stateMachine.State = NORMAL_STATE;
            }
        }

        /// <summary>
        /// The billboard chunk becomes the marker that lets Update deactivate the threat when it
        /// reaches VX 0.
        /// </summary>
        public override void Exit(TerrainBuilder builder)
        {
            builder.billboardChunk = this.billboardChunk;
        }
    }
}
