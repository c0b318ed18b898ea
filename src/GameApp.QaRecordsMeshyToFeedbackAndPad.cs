/*
 * Declares the nested record types that GameApp fills while running scripted checks: report
 * classes made of counters, pass flags, per-case lists and fixed-size slot arrays, plus a few
 * plain helpers for pad input and surface sampling. The [Serializable] classes keep all their
 * state in public fields of types Unity's serializer handles (primitives, strings, one-dimensional
 * arrays, List<T>, vectors, Color, Quaternion, Bounds), so a whole report object graph can go
 * through that serializer. Several fields start at sentinel values such as -1, 100, -100,
 * float.MaxValue or true, so that later minimum, maximum or all-passed folding has a defined
 * starting point and an untouched field stays recognizable. The only behavior here is the static
 * helper that pre-fills the medic player array; everything else is passive data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

namespace RalbeLor
{
public sealed partial class GameApp : MonoBehaviour
{
    /// <summary>
    /// A flat per-character record: three integer stats sit beside text fields and asset or UV
    /// names. Nothing in this class ties an int stat to its text twin, so any code that changes one
    /// has to update the other itself.
    /// </summary>
    [Serializable]
    private sealed class MeshyManagerEntry
    {
        public int characterId;
        public int sourceCharacterId;
        public int sourceIndex;
        public int speed;
        public int throwing;
        public int impact;
        public string profileName;
        public string displayedName;
        public string modelName;
        public string cardTexture;
        public string selectedTexture;
        public string cardUV;
        public string selectedUV;
        public string speedText;
        public string throwText;
        public string impactText;
        public string file;
    }

    [Serializable]
    private sealed class MeshyMatchReport
    {
        public bool enabled;
        public bool nativeInputTested;
        public bool fullMatchTested;
        public int failures;
        public int stages;
        /// <summary>
        /// Nine slots are allocated at construction. If an instance is rebuilt by Unity's
        /// serializer, the stored array replaces this one, so its length then follows the data
        /// rather than this initializer.
        /// </summary>
        public int[] stageSamples = new int[9];
        public int actualBoneSamples;
        public int actualMaterialBindings;
        /// <summary>
        /// Eighteen entries, the same count as the minimumActors default below and the medic player
        /// array.
        /// </summary>
        public float[] kneeMotion = new float[18];
        public int maximumMedics;
        /// <summary>
        /// Starts at 18 rather than 0. A running minimum of observed actor counts taken against it
        /// stays at 18 until a smaller count is seen.
        /// </summary>
        public int minimumActors = 18;
        /// <summary>
        /// Both maxima start at the default 0, so a running maximum only moves once a reading above
        /// zero is folded in.
        /// </summary>
        public float maximumPausedMovement;
        public float maximumBallHandDistance;
    }

    /// <summary>
    /// Pairs a bone name with its distance and world position. Several of these are attached to one
    /// vertex probe.
    /// </summary>
    [Serializable]
    private sealed class MeshyMedicBoneHint
    {
        public string bone;
        public float distance;
        public Vector3 worldPoint;
    }

    /// <summary>
    /// Records a single skinned-mesh vertex in three frames of reference at once: world space, a
    /// point local to the bed, and a bed-relative position in meters. The array of nearby bones is
    /// null until it is assigned.
    /// </summary>
    [Serializable]
    private sealed class MeshyMedicVertexProbe
    {
        public string rendererName;
        public int vertexIndex;
        public Vector3 worldPoint;
        public Vector3 bedLocalPoint;
        public Vector3 bedMeters;
        public MeshyMedicBoneHint[] nearbyBones;
    }

    [Serializable]
    private sealed class MeshyMedicContactProbe
    {
        /// <summary>
        /// The age of the sample, followed by the bed's top height and two gap readings, one for
        /// the whole body and one limited to the central torso band between torsoMinZ and
        /// torsoMaxZ.
        /// </summary>
        public float age;
        public float bedTop;
        public float wholeBodyGap;
        public float centralTorsoGap;
        public float torsoMinZ;
        public float torsoMaxZ;
        public Vector3 hipsBedMeters;
        public Vector3 chestBedMeters;
        /// <summary>
        /// Both probes are class references with no initializer, so they are null until a lowest
        /// vertex has been found.
        /// </summary>
        public MeshyMedicVertexProbe lowestBody;
        public MeshyMedicVertexProbe lowestCentralTorso;
    }

    /// <summary>
    /// Per-player tally. Each missing* and invalid* counter counts samples in which that one
    /// condition held, and passed is stored separately rather than derived from these counters.
    /// </summary>
    [Serializable]
    private sealed class MeshyMedicPlayer
    {
        public int characterId;
        public int loadingSamples;
        public int transportSamples;
        public int exitSamples;
        public int pauseSamples;
        public int missingActor;
        public int missingBed;
        public int missingSkin;
        public int missingSupport;
        public int missingTorsoBones;
        public int invalidHumanoid;
        public int nonFiniteVertices;
        public int hiddenDuringCarry;
        public int visibleAfterExit;
        /// <summary>
        /// These two start inverted, with the minimum at 100 and the maximum at -100, so the first
        /// reading folded in through Min and Max replaces both. If no reading is ever folded in,
        /// the minimum stays above the maximum, and that is how an empty range shows.
        /// </summary>
        public float minimumSupportGap = 100f;
        public float maximumSupportGap = -100f;
        /// <summary>
        /// Uses the same 100 starting point as minimumSupportGap, so any real gap under 100
        /// replaces it.
        /// </summary>
        public float minimumWholeBodyGap = 100f;
        /// <summary>
        /// These maxima start at 0, which suits magnitudes such as offsets, sizes and drifts that
        /// are never negative.
        /// </summary>
        public float maximumCenterOffset;
        public float maximumLength;
        public float maximumWidth;
        public float maximumEndOverhang;
        public float maximumPauseGapDrift;
        public float maximumPauseRootDrift;
        public float maximumPauseChestDrift;
        /// <summary>
        /// Holds a single earlier pause reading. Vector3 defaults to zero, so before the first
        /// write the root and chest read as the origin, not as missing.
        /// </summary>
        public float lastPauseGap;
        public Vector3 lastPauseRoot;
        public Vector3 lastPauseChest;
        /// <summary>
        /// Null until a contact is stored, so a reader has to check it before dereferencing.
        /// </summary>
        public MeshyMedicContactProbe worstSupportContact;
        public bool returnedVisible;
        public bool passed;
    }

    [Serializable]
    private sealed class MeshyMedicReport
    {
        public int stages;
        public int bedsFound;
        public int failedPlayers;
        public int presentationMutations;
        /// <summary>
        /// Starts as an empty list, so entries can be added without a null check.
        /// </summary>
        public List<MeshyCoordinateAudit> coordinateAudits = new List<MeshyCoordinateAudit>();
        /// <summary>
        /// Built by CreatePlayers at construction time, so all 18 slots already hold objects and
        /// never start out null.
        /// </summary>
        public MeshyMedicPlayer[] players = CreatePlayers();

        /// <summary>
        /// Static because a field initializer cannot call an instance member. Without the loop, new
        /// MeshyMedicPlayer[18] would leave all 18 slots null, and the sentinel gaps declared on
        /// each player would never exist.
        /// </summary>
        private static MeshyMedicPlayer[] CreatePlayers()
        {
            MeshyMedicPlayer[] instances = new MeshyMedicPlayer[18];
            for (int index = 0; index < instances.Length; index++)
            {
                instances[index] = new MeshyMedicPlayer();
            }
            return instances;
        }
    }

    [Serializable]
    private sealed class MeshyPortraitExportReport
    {
        public bool meshyEnabled;
        public string resolution;
        public int captured;
        public int failures;
        /// <summary>
        /// Nine separate instances are listed one by one. A plain new MeshyPortraitExportEntry[9]
        /// would hold nine nulls, and repeating a single instance would make every slot share one
        /// object.
        /// </summary>
        public MeshyPortraitExportEntry[] entries = new MeshyPortraitExportEntry[]
        {
            new MeshyPortraitExportEntry(), new MeshyPortraitExportEntry(), new MeshyPortraitExportEntry(),
            new MeshyPortraitExportEntry(), new MeshyPortraitExportEntry(), new MeshyPortraitExportEntry(),
            new MeshyPortraitExportEntry(), new MeshyPortraitExportEntry(), new MeshyPortraitExportEntry()
        };
    }

    [Serializable]
    private sealed class MeshyPortraitExportEntry
    {
        public int characterId;
        public int sourceCharacterId;
        public string profileName;
        public string modelName;
        public string file;
    }

    /// <summary>
    /// Not [Serializable], and it holds live engine objects: the skinned renderer, its mesh, a
    /// MeshCollider and a probe GameObject. It also keeps vertex, UV and triangle arrays alongside
    /// the mesh, so sampling can read those arrays directly.
    /// </summary>
    private sealed class SurfaceSkin
    {
        public SkinnedMeshRenderer renderer;
        public Mesh mesh;
        public MeshCollider collider;
        public GameObject probe;
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triangles;
        /// <summary>
        /// Base and mask textures are kept as Texture references. Reading their pixels therefore
        /// depends on how those textures were created and imported.
        /// </summary>
        public Texture baseMap;
        public Texture maskMap;
    }

    [Serializable]
    private sealed class SurfaceReport
    {
        public bool meshyEnabled;
        public string camera;
        public string textureReadback;
        public string visibility;
        public string pairing;
        public int failures;
        public int mapReadbacks;
        /// <summary>
        /// Created up front, so restoration flags can be written without allocating first.
        /// </summary>
        public SurfaceRestoration restoration = new SurfaceRestoration();
        public List<SurfaceEntry> entries = new List<SurfaceEntry>();
    }

    /// <summary>
    /// Six independent flags that all default to false. A flag reads true only after the matching
    /// setting has been recorded as put back, so a check that stops early leaves it false.
    /// </summary>
    [Serializable]
    private sealed class SurfaceRestoration
    {
        public bool materialsRestored;
        public bool aaRestored;
        public bool customFramesRestored;
        public bool postFlagRestored;
        public bool postMaskRestored;
        public bool rosterIdsRestored;
    }

    [Serializable]
    private sealed class SurfaceEntry
    {
        public int stage;
        public int actorId;
        public int team;
        public int sourceCharacterId;
        /// <summary>
        /// A value of -1 means no comparison stage was recorded. Any real stage written here
        /// replaces it, which means stage numbers themselves must not be -1.
        /// </summary>
        public int comparisonSourceStage = -1;
        public int width;
        public int height;
        public string identity;
        public string comparison;
        public string file;
        public Vector3 cameraPosition;
        /// <summary>
        /// default(Quaternion) is all zeros, not identity, so an unwritten rotation serializes as
        /// (0,0,0,0) and cannot be used as a valid orientation.
        /// </summary>
        public Quaternion cameraRotation;
        public float geometryTop;
        public float geometryBottom;
        public float headBoneY;
        public float pairedHeadDelta;
        /// <summary>
        /// Defaults to false, so region labels count as untrusted unless code sets this explicitly.
        /// </summary>
        public bool regionLabelsTrusted;
        public int ballOwner;
        public float ballRadius;
        /// <summary>
        /// A distance in pixels, measured in screen space. The screen fields below hold a screen
        /// rectangle as a min and max corner pair.
        /// </summary>
        public float ballActorSeparationPixels;
        public Vector3 ballWorld;
        public Vector3 ballScreen;
        public Vector2 actorScreenMin;
        public Vector2 actorScreenMax;
        public string configuredAA;
        public string postprocessSetting;
        public string boundShader;
        public string boundMap;
        public bool customFrameSettings;
        public bool boundAsExpected;
        public float settledSeconds;
        /// <summary>
        /// Two counts kept side by side. A rate such as 45 of 50, or 0.9, comes from dividing one
        /// by the other, and that division has no value when uvCompared is 0.
        /// </summary>
        public int uvMatches;
        public int uvCompared;
        /// <summary>
        /// Unlike samples, this array has no initializer and stays null until it is assigned.
        /// </summary>
        public SurfaceRenderer[] renderers;
        public List<SurfaceSample> samples = new List<SurfaceSample>();
    }

    /// <summary>
    /// A snapshot of one renderer: mesh and UV sizes, material and texture parameters, transform
    /// scales, and nine Bounds fields. An unset Bounds has a zero center and zero size, so it looks
    /// like a point at the origin rather than an absent value.
    /// </summary>
    [Serializable]
    private sealed class SurfaceRenderer
    {
        public string name;
        public string sourceMesh;
        public string material;
        public string shader;
        public string baseMap;
        public string maskMap;
        public int vertexCount;
        public int uvCount;
        public int submeshCount;
        /// <summary>
        /// candidateCount and visibleCount are separate tallies, so the second can be compared
        /// against the first.
        /// </summary>
        public int candidateCount;
        public int visibleCount;
        public int baseWidth;
        public int baseHeight;
        public int maskWidth;
        public int maskHeight;
        public int baseMipCount;
        public int maskMipCount;
        /// <summary>
        /// An unset Color is (0,0,0,0), transparent black, the same as a real black reading with
        /// zero alpha.
        /// </summary>
        public Color baseColor;
        public Vector2 baseScale;
        public Vector2 baseOffset;
        public Vector2 maskScale;
        public Vector2 maskOffset;
        public Vector2 uvMin;
        public Vector2 uvMax;
        public float materialId;
        public float metallicRemapMin;
        public float metallicRemapMax;
        public float smoothnessRemapMin;
        public float smoothnessRemapMax;
        public bool maskKeyword;
        public Vector3 skinPosition;
        public Vector3 skinLossyScale;
        public Vector3 actorLossyScale;
        public Vector3 skinLocalScale;
        public Vector3 modelRootLocalScale;
        public Vector3 skinParentLocalScale;
        public Quaternion skinRotation;
        public Bounds skinWorldBounds;
        public Bounds skinWorldBoundsInActor;
        public Bounds skinLocalBoundsInActor;
        public Bounds bakeFalseLocalBounds;
        public Bounds bakeTrueLocalBounds;
        public Bounds bakeFalseTransformInActor;
        public Bounds bakeFalseNoScaleInActor;
        public Bounds bakeTrueTransformInActor;
        public Bounds bakeTrueNoScaleInActor;
    }

    /// <summary>
    /// Each sample holds four colors side by side: the base and mask map texels, the rendered frame
    /// pixel, and the color expected from the UV. uvMatch records whether the comparison succeeded.
    /// </summary>
    [Serializable]
    private sealed class SurfaceSample
    {
        public string region;
        public int triangle;
        public int frameX;
        public int frameY;
        public bool visible;
        public Vector2 uv;
        public Vector3 world;
        public Vector3 screen;
        public Color baseRgba;
        public Color maskRgba;
        public Color frameRgba;
        public Color uvExpectedRgba;
        public bool uvMatch;
    }

    [Serializable]
    private sealed class MotionScenarioReport
    {
        public float maximumRunKnee;
        public float maximumRunLean;
        public float turnHeading;
        public float resetHeading;
        public int contacts;
        public int throws;
        public float throwEntryShoulderStep;
        public float throwExitShoulderStep;
        public float resetShoulderError;
        public bool fallen;
        public bool recovered;
        public float maximumRecoveryKnee;
        public int capturedFrames;
        public int recoverySamples;
        public int plantedSamples;
        /// <summary>
        /// Holds 180 fixed slots of step numbers. Slots that are never written stay 0.
        /// </summary>
        public int[] sampleSteps = new int[180];
        /// <summary>
        /// Starts at float.MaxValue so the first sole height folded in through a minimum replaces
        /// it. If it is still MaxValue afterwards, no foot was ever sampled.
        /// </summary>
        public float minimumSoleHeight = float.MaxValue;
        public float maximumFootLift;
        public float maximumPlantedSlip;
        /// <summary>
        /// These flags start true and are only meant to fall to false, so a run that never sampled
        /// them reads as passing.
        /// </summary>
        public bool finiteFeet = true;
        public bool feetPauseFrozen = true;
        /// <summary>
        /// Eight contact counters, one slot per index from 0 to 7.
        /// </summary>
        public int[] profileContacts = new int[8];
        public bool finiteRecovery = true;
        public bool pauseFrozen = true;
        public bool shoulderPauseFrozen = true;
        public bool passed;
    }

    [Serializable]
    private sealed class MultiplierContestReport
    {
        public bool complete;
        public bool passed;
        public int failures;
        public int captured;
        public float runtimeSeconds;
        public List<MultiplierContestCase> cases = new List<MultiplierContestCase>();
    }

    /// <summary>
    /// Fields ending in 0 and 1 come in pairs, with one value of each kind for each side.
    /// </summary>
    [Serializable]
    private sealed class MultiplierContestCase
    {
        public string id;
        public string hud;
        public string toast;
        public string expectedToast;
        public int before0;
        public int before1;
        public int level0;
        public int level1;
        public int score0;
        public int score1;
        public int charge;
        public bool capture;
        public bool captured;
        public bool visualsChecked;
        public float scale0;
        public float scale1;
        /// <summary>
        /// No initializer here, unlike the other report lists. events is null until a list is
        /// assigned, and adding to it before then throws.
        /// </summary>
        public List<MultiplierContestEvent> events;
    }

    [Serializable]
    private sealed class MultiplierContestEvent
    {
        public string kind;
        public int team;
        public int points;
    }

    /// <summary>
    /// Not serialized. It describes a scripted step: the zone, the expected pair of values, and
    /// flags for reset, capture and hold.
    /// </summary>
    private sealed class MultiplierContestStep
    {
        public string id;
        public int zone;
        public int last;
        public int expected0;
        public int expected1;
        public bool reset;
        public bool capture;
        public bool hold;
    }

    [Serializable]
    private sealed class PassageReport
    {
        public bool complete;
        public bool passed;
        public int failures;
        public List<PassageCase> cases = new List<PassageCase>();
    }

    [Serializable]
    private sealed class PassageCase
    {
        public string id;
        public string hud;
        public string toast;
        public int zone;
        public int team;
        /// <summary>
        /// A value of -1 means no team change was recorded.
        /// </summary>
        public int changedTeam = -1;
        public int before0;
        public int before1;
        public int expected0;
        public int expected1;
        public int level0;
        public int level1;
        public int events;
        public int throws;
        public Vector2 direction;
        public bool reversed;
        public bool captured;
        public List<PassageSample> samples = new List<PassageSample>();
    }

    [Serializable]
    private sealed class PassageSample
    {
        /// <summary>
        /// A per-tick sample that keeps the owner, both levels and the event count next to the
        /// ball's 2D position, velocity and height.
        /// </summary>
        public int tick;
        public int owner;
        public int level0;
        public int level1;
        public int events;
        public Vector2 position;
        public Vector2 velocity;
        public float height;
    }

    [Serializable]
    private sealed class OriginalGameplayReport
    {
        /// <summary>
        /// Seven case names. The three arrays below are also sized at seven, so they have one slot
        /// for each name.
        /// </summary>
        public string[] cases = new string[] { "throw-low", "throw-high", "throw-diagonal",
                                               "keeper-right", "keeper-left", "ai-intercept",
                                               "keeper-area" };
        public bool[] passed = new bool[7];
        public int[] releaseFrames = new int[7];
        /// <summary>
        /// Each outcome is a Vector2 that defaults to zero, so an unwritten slot reads as the
        /// origin.
        /// </summary>
        public Vector2[] outcomes = new Vector2[7];
    }

    [Serializable]
    private sealed class PracticeQaReport
    {
        public bool written;
        public bool completed;
        public bool careerFileInitiallyExisted;
        public int passed;
        public int failed;
        public int stage;
        public int actualTicks;
        public int throws;
        public int goals;
        public int initialWalletBalance;
        public int finalWalletBalance;
        /// <summary>
        /// A value of -1 means no frame has been captured yet, because frame 0 is a real frame
        /// number.
        /// </summary>
        public int lastCaptureFrame = -1;
        public float seconds;
        public string careerPath;
        /// <summary>
        /// A string that stays null until a hash is stored. Comparing hashes therefore has to
        /// handle null.
        /// </summary>
        public string finalCareerHash;
        public List<string> captures = new List<string>();
        public List<PracticeQaCheck> checks = new List<PracticeQaCheck>();
        public List<PracticeQaState> states = new List<PracticeQaState>();
    }

    [Serializable]
    private sealed class PracticeQaCheck
    {
        public string name;
        public bool passed;
    }

    [Serializable]
    private sealed class PracticeQaState
    {
        public string name;
        /// <summary>
        /// One snapshot of screen state, taken at a named point: flags for the practice, pause,
        /// menu, HUD and pause-panel states, plus counts and the wallet balance at that frame.
        /// </summary>
        public string phase;
        public int frame;
        public int stage;
        public bool practice;
        public bool paused;
        public bool menu;
        public bool hud;
        public bool pause;
        public int participants;
        public int throws;
        public int goals;
        public int walletBalance;
        public int characterId;
        public float seconds;
    }

    [Serializable]
    private sealed class PredictionReport
    {
        public bool complete;
        public bool passed;
        public int failures;
        public int captures;
        public List<PredictionCase> cases = new List<PredictionCase>();
    }

    [Serializable]
    private sealed class PredictionCase
    {
        public int team;
        public int actor;
        public int profile;
        public int catchTick;
        public int bounces;
        public bool rebound;
        public List<PredictionSample> samples = new List<PredictionSample>();
        /// <summary>
        /// Defaults to the zero vector until the first velocity is recorded.
        /// </summary>
        public Vector2 firstVelocity;
    }

    [Serializable]
    private sealed class PredictionSample
    {
        public int tick;
        public int owner;
        public Vector2 actor;
        public Vector2 ball;
        public Vector2 ballVelocity;
        public string action;
    }

    [Serializable]
    private sealed class RosterToolsReport
    {
        public bool written;
        public bool completed;
        public bool nativeInputTested;
        public int passed;
        public int failed;
        public int stage;
        public int ticks;
        public int groupSpeedCost;
        public int teamThrowCost;
        public int exchangeCost;
        public int initialActiveId;
        public int initialBenchId;
        public int offerId;
        public int initialWallet;
        public int finalWallet;
        /// <summary>
        /// Uses the same -1 "nothing captured yet" convention as the practice report.
        /// </summary>
        public int lastCaptureFrame = -1;
        public float seconds;
        public string careerPath;
        /// <summary>
        /// Three hashes taken at different points, so the save can be compared before, at commit
        /// and at the end. All three are null until set.
        /// </summary>
        public string initialSaveHash;
        public string committedSaveHash;
        public string finalSaveHash;
        public List<string> captures = new List<string>();
        public List<RosterToolsCheckResult> checks = new List<RosterToolsCheckResult>();
        public List<RosterToolsState> states = new List<RosterToolsState>();
        public List<RosterToolsLayoutSample> layoutSamples = new List<RosterToolsLayoutSample>();
    }

    [Serializable]
    private sealed class RosterToolsCheckResult
    {
        public string name;
        public bool passed;
    }

    [Serializable]
    private sealed class RosterToolsState
    {
        public string name;
        public int frame;
        public int stage;
        public bool practice;
        public bool paused;
        public bool menu;
        public bool hud;
        public bool roster;
        public bool training;
        public int season;
        public int round;
        public int coins;
        public int selectedSlot;
        public int offerId;
        public int participantCount;
        /// <summary>
        /// No initializer, so it stays null until a snapshot assigns an array. Its length is then
        /// whatever the snapshot used.
        /// </summary>
        public int[] characterIds;
        public int screenWidth;
        public int screenHeight;
        public float seconds;
    }

    /// <summary>
    /// Each heading, card, group and offer element stores its preferred size next to its actual
    /// rect size. The canvas min and max corners bound them, which is the basis for the fit flags.
    /// </summary>
    [Serializable]
    private sealed class RosterToolsLayoutSample
    {
        public string name;
        public int width;
        public int height;
        public bool textFits;
        public bool actionsSeparated;
        public bool textsInsideCanvas;
        public float headingPreferredWidth;
        public float headingPreferredHeight;
        public float cardMaxPreferredWidth;
        public float cardMaxPreferredHeight;
        public float groupMaxPreferredWidth;
        public float groupMaxPreferredHeight;
        public float offerPreferredWidth;
        public float offerPreferredHeight;
        public float headingRectWidth;
        public float headingRectHeight;
        public float cardRectWidth;
        public float cardRectHeight;
        public float groupRectWidth;
        public float groupRectHeight;
        public float offerRectWidth;
        public float offerRectHeight;
        public float canvasMinX;
        public float canvasMinY;
        public float canvasMaxX;
        public float canvasMaxY;
    }

    [Serializable]
    private sealed class SelectedPortraitReport
    {
        public int samples;
        public int layoutChecks;
        public int failures;
        public int[] characterIds;
        /// <summary>
        /// The default text travels with every new instance, so the report carries this description
        /// even if nothing overwrites it.
        /// </summary>
        public string evidence =
            "Actual selected athlete/HUD refreshes; existing atlas source mapping, no injected selection or physical input proof.";
    }

    [Serializable]
    private sealed class StarCycleReport
    {
        public bool complete;
        public bool passed;
        public int failures;
        public int captured;
        public float runtimeSeconds;
        public List<StarCycleCase> cases = new List<StarCycleCase>();
    }

    [Serializable]
    private sealed class StarCycleCase
    {
        public string id;
        public string phase;
        public string hud;
        public bool capture;
        public bool captured;
        public bool visualsChecked;
        public int team;
        public int score0;
        public int score1;
        /// <summary>
        /// The star arrays have no initializer and stay null until assigned. Their lengths are set
        /// by whoever fills them.
        /// </summary>
        public bool[] stars0;
        public bool[] stars1;
        public bool[] visualStars;
        public List<StarCycleEvent> events;
    }

    [Serializable]
    private sealed class StarCycleEvent
    {
        public string kind;
        public int team;
        public int points;
    }

    /// <summary>
    /// Not serialized. Like MultiplierContestStep, it holds one scripted step: owner, star, team
    /// and flags for hold and capture.
    /// </summary>
    private sealed class StarCycleStep
    {
        public string id;
        public int owner;
        public int star;
        public int team;
        public bool hold;
        public bool capture;
    }

    [Serializable]
    private sealed class TackleChainReport
    {
        public bool complete;
        public bool nativeInputTested;
        public int failures;
        public List<TackleCase> cases = new List<TackleCase>();
    }

    [Serializable]
    private sealed class TackleCase
    {
        public int index;
        public int attackerId;
        public int defenderId;
        public int defenderProfile;
        public int initialActive;
        public int initialOwner;
        public int genuineHits;
        public int stunnedSamples;
        public float initialHealth;
        /// <summary>
        /// Starts at 100, so a running minimum of health readings keeps 100 until a lower reading
        /// arrives.
        /// </summary>
        public float minimumHealth = 100f;
        public bool enteredStunned;
        public bool clearedStunned;
        public bool contactCaptured;
        public bool downCaptured;
        public bool riseCaptured;
        public bool midRiseCaptured;
        public bool terminalCaptured;
        public bool locomotionCaptured;
        public List<TackleEvent> events = new List<TackleEvent>();
        public List<TackleSample> samples = new List<TackleSample>();
    }

    [Serializable]
    private sealed class TackleEvent
    {
        public int step;
        public int team;
        public int owner;
        public string kind;
        public Vector2 position;
    }

    [Serializable]
    private sealed class TackleSample
    {
        public int step;
        public int active;
        public int owner;
        public string phase;
        public string attackerAction;
        public string defenderAction;
        /// <summary>
        /// Sample fields come in attacker/defender pairs. Each pair covers action name, action
        /// time, recovery, health, position, velocity and facing, alongside the ball and the
        /// camera.
        /// </summary>
        public string aa;
        public float attackerActionTime;
        public float attackerRecovery;
        public float attackerHealth;
        public float defenderActionTime;
        public float defenderRecovery;
        public float defenderHealth;
        public Vector2 attackerPosition;
        public Vector2 attackerVelocity;
        public Vector2 attackerFacing;
        public Vector2 defenderPosition;
        public Vector2 defenderVelocity;
        public Vector2 defenderFacing;
        public Vector2 ballPosition;
        public bool defenderHasBall;
        public float fieldOfView;
        public Vector3 cameraPosition;
        /// <summary>
        /// Like SurfaceEntry's rotation, this reads as an all-zero quaternion until it is written.
        /// </summary>
        public Quaternion cameraRotation;
        /// <summary>
        /// The two pose samples are class references and stay null until they are assigned.
        /// </summary>
        public TacklePoseSample attackerPose;
        public TacklePoseSample defenderPose;
    }

    [Serializable]
    private sealed class TacklePoseSample
    {
        public int playerId;
        /// <summary>
        /// A value of -1 means no source character was recorded. A pose list is allocated up front.
        /// </summary>
        public int sourceCharacterId = -1;
        public List<TackleBoneSample> bones = new List<TackleBoneSample>();
    }

    [Serializable]
    private sealed class TackleBoneSample
    {
        public string name;
        public Vector3 world;
        public Vector3 screen;
    }

    [Serializable]
    private sealed class TackleScenarioReport
    {
        public bool nativeInputTested;
        /// <summary>
        /// Every array in this report has nine slots.
        /// </summary>
        public bool[] passed = new bool[9];
        public bool[] fallen = new bool[9];
        public bool[] recovered = new bool[9];
        public bool[] settled = new bool[9];
        public float[] displacement = new float[9];
        public float[] opponentHealth = new float[9];
        /// <summary>
        /// Starts with nine true values, where the sibling bool arrays start false. A slot only
        /// turns false when a non-finite foot value is recorded for it.
        /// </summary>
        public bool[] finiteFeet = new bool[] { true, true, true, true, true, true, true, true, true };
        public int[] activeFootSamples = new int[9];
        public int[] groundedFootSamples = new int[9];
        /// <summary>
        /// Both sole-height arrays start at 0, not at an extreme, so a minimum folded into an
        /// untouched slot can never rise above 0.
        /// </summary>
        public float[] minimumSoleHeight = new float[9];
        public float[] maximumSoleHeight = new float[9];
    }

    [Serializable]
    private sealed class TimedEffectsReport
    {
        public bool written;
        public bool completed;
        public int passed;
        public int failed;
        public int stage;
        public int ticks;
        public int collectionsObserved;
        public int width;
        public int height;
        public float seconds;
        public string captureDirectory;
        public List<TimedEffectsCheck> checks = new List<TimedEffectsCheck>();
        public List<TimedEffectCollection> collections = new List<TimedEffectCollection>();
        public List<TimedEffectsState> states = new List<TimedEffectsState>();
        public List<TimedEffectsLayout> layout = new List<TimedEffectsLayout>();
    }

    [Serializable]
    private sealed class TimedEffectsCheck
    {
        public string stage;
        public string description;
        public bool passed;
    }

    [Serializable]
    private sealed class TimedEffectCollection
    {
        /// <summary>
        /// Each collection entry records who collected what and when, along with the remaining time
        /// and both teams' multipliers at that moment.
        /// </summary>
        public int collector;
        public int team;
        public int points;
        public string kind;
        public int tick;
        public int stage;
        public float remaining;
        public float team0Multiplier;
        public float team1Multiplier;
        public Vector2 collectorVelocity;
    }

    [Serializable]
    private sealed class TimedEffectsState
    {
        public string name;
        public string phase;
        public string effect;
        public string label;
        public int frame;
        public int tick;
        public int stage;
        public int screenWidth;
        public int screenHeight;
        public int effectTeam;
        public float remaining;
        public float actorMultiplier;
        public float opponentMultiplier;
        public Vector2 actorPosition;
        public Vector2 actorVelocity;
        public bool paused;
        public bool labelVisible;
    }

    /// <summary>
    /// Preferred size against rect size inside the canvas bounds, the same shape as the roster
    /// layout samples but for a single element.
    /// </summary>
    [Serializable]
    private sealed class TimedEffectsLayout
    {
        public int width;
        public int height;
        public float preferredWidth;
        public float preferredHeight;
        public float rectWidth;
        public float rectHeight;
        public float canvasMinX;
        public float canvasMinY;
        public float canvasMaxX;
        public float canvasMaxY;
        public bool fits;
    }

    /// <summary>
    /// Holds just pass and fail counts, a coin total and two flags, with no per-check list.
    /// </summary>
    [Serializable]
    private sealed class TrainingConsoleReport
    {
        public int passed;
        public int failed;
        public int coins;
        public bool nativeInputTested;
        public bool written;
    }

    [Serializable]
    private sealed class FeedbackReport
    {
        public bool complete;
        public int failures;
        public bool showcaseCuesHidden;
        /// <summary>
        /// All three lists start empty, so results can be added without allocating first.
        /// </summary>
        public List<FeedbackShot> shots = new List<FeedbackShot>();
        public List<FeedbackReflection> reflections = new List<FeedbackReflection>();
        public List<FeedbackAthlete> athletes = new List<FeedbackAthlete>();
    }

    [Serializable]
    private sealed class FeedbackAthlete
    {
        public int profile;
        public int source;
        public int team;
        public string model;
        public int cuePoints;
        /// <summary>
        /// Default colors read as transparent black until they are written.
        /// </summary>
        public Color baseColor;
        public Color cueColor;
        public bool cueReady;
        public float cueWidth;
        public float cueRadius;
    }

    [Serializable]
    private sealed class FeedbackReflection
    {
        /// <summary>
        /// A reflection record keeps its camera pose and a texture-ready flag. The cameraRotation
        /// field shares the zero-quaternion default noted above.
        /// </summary>
        public string aa;
        public float multiplier;
        public float weight;
        public Vector3 cameraPosition;
        public Quaternion cameraRotation;
        public bool textureReady;
    }

    [Serializable]
    private sealed class FeedbackShot
    {
        public float distance;
        public float bounceHeight;
        public bool held;
        public bool highRelease;
        public int throws;
        public int goals;
        public int bounces;
        public List<FeedbackShotSample> samples = new List<FeedbackShotSample>();
    }

    [Serializable]
    private sealed class FeedbackShotSample
    {
        public int step;
        public int owner;
        public int active;
        public float height;
        public bool high;
        public Vector2 position;
        public Vector2 velocity;
        public string phase;
    }

    /// <summary>
    /// A C# struct uses sequential layout by default. Its fields take 4 + 2 + 1 + 1 + 4×2 = 16
    /// bytes, in the order they are declared.
    /// </summary>
    private struct NativePad
    {
        public uint Packet;
        /// <summary>
        /// A bit mask of button states. Each PadButtons constant is a single bit, so Buttons =
        /// 0x1010 tests nonzero against both 0x0010 and 0x1000.
        /// </summary>
        public ushort Buttons;
        /// <summary>
        /// The two trigger bytes range from 0 to 255.
        /// </summary>
        public byte LT;
        public byte RT;
        /// <summary>
        /// Each stick axis is a signed 16-bit value in the range -32768 to 32767.
        /// </summary>
        public short LX;
        public short LY;
        public short RX;
        public short RY;
    }

    /// <summary>
    /// Purchase is the same mask as Primary, so any check for one is satisfied by a press of the
    /// other.
    /// </summary>
    private static class PadButtons { public const ushort Start = 0x0010, Primary = 0x1000, Purchase = Primary; }

    /// <summary>
    /// Holds the button mask together with a 2D move vector and two pressed flags, which are stored
    /// separately from the mask bits.
    /// </summary>
    private struct PadInput
    {
        public ushort Buttons;
        public Vector2 Move;
        public bool StartPressed;
        public bool PrimaryPressed;
    }

    /// <summary>
    /// A value type, so assigning it or passing it copies all six fields.
    /// </summary>
    private struct SurfaceCandidate
    {
        public int rendererIndex;
        public int triangle;
        public string region;
        public Vector3 point;
        public Vector3 screen;
        public Vector2 uv;
    }
}
}
