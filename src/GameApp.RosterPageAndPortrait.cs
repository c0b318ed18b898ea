/*
 * Builds the roster management page and the HUD portrait of the selected athlete, and holds the
 * state fields and serializable report classes used by the game's QA scenarios.
 * RefreshRosterManagement reads the career object and writes every roster label, colour, portrait
 * and button state. What it shows depends on rosterSlot, rosterTrainTeam and rosterOfferId, and it
 * may move rosterOfferId forward through AdvanceRosterOffer. CreateSelectedAthletePortrait must
 * run before UpdateSelectedAthletePortrait can do anything, because the update returns until the
 * portrait image exists. It then caches the last character id so the texture is only reset when
 * the athlete changes. Most remaining fields are per-scenario stage or case indexes that start at
 * -1, each paired with a report object created once and reused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
    /// <summary>
    /// Rewrites the whole page from career state on every call, with no partial update, so it needs
    /// calling again after any change to career, rosterSlot, rosterTrainTeam or rosterOfferId.
    /// </summary>
    void RefreshRosterManagement()
    {
        careerBalance.text = career.Coins + " MÜNZEN";
        // Slots 0–8 are the starting lineup and 9–11 the bench. Slot 3 reads "START 4" and slot 10
        // reads "BANK 2". Slots 0 and 9 are tagged "TOR" and every other slot "FELD".
        for (var slot=0;slot<12;slot++)
        {
            var member=career.Member(slot);
            var label=rosterButtons[slot].GetComponentInChildren<Text>();
            label.text=(slot==rosterSlot?"◆ ":"")+CharacterRoster.Get(member.CharacterId).Name+"\n"+(slot>=9?"BANK "+(slot-8):"START "+(slot+1))+(slot==0||slot==9?" · TOR":" · FELD");
            // The selected slot gets a fixed highlight colour and a ◆ prefix in its label. Every
            // other slot uses the CareerCard colour.
            rosterButtons[slot].GetComponent<Image>().color=slot==rosterSlot?new Color(.045f,.24f,.3f):CareerCard;SetPortrait(rosterPortraits[slot],member.CharacterId);
        }
        var selected=career.Member(rosterSlot);
        rosterName.text=CharacterRoster.Get(selected.CharacterId).Name.ToUpperInvariant();
        // Each stat is shown out of 5. The section tag depends only on whether rosterSlot is 9 or
        // higher.
        rosterStats.text="TEMPO "+selected.Speed+"/5 · WURF "+selected.Throw+"/5\nAUFPRALL "+selected.Impact+"/5 · "+(rosterSlot>=9?"ERSATZBANK":"STARTAUFSTELLUNG");
        SetPortrait(rosterSelectedPortrait,selected.CharacterId);
        // Bench button b names the member in slot 9+b and offers to swap that slot with
        // rosterSlot.
        for (var bench=0;bench<3;bench++)
        {
            rosterSwapButtons[bench].GetComponentInChildren<Text>().text="EINWECHSELN: "+CharacterRoster.Get(career.Member(9+bench).CharacterId).Name;
            // A non-empty career.SaveError disables this button. The same check gates every
            // spending button on the page.
            rosterSwapButtons[bench].interactable=string.IsNullOrEmpty(career.SaveError)&&career.CanSwap(rosterSlot,bench);
        }
        rosterGroupScopeToggle.GetComponentInChildren<Text>().text=rosterTrainTeam?"TRAININGSUMFANG: TEAM (12)":"TRAININGSUMFANG: GRUPPE (3)";
        // Group mode rounds rosterSlot down to a multiple of 3 by integer division. For example,
        // rosterSlot 7 gives 7/3*3 = 6, which covers slots 6–8 and is displayed as "7–9". Team
        // mode always starts at 0 and covers all 12 slots.
        var groupStart=rosterTrainTeam?0:rosterSlot/3*3;
        var groupCount=rosterTrainTeam?12:3;
        rosterGroupText.text=rosterTrainTeam?"Startaufstellung und gesamte Ersatzbank":"Kaderplätze "+(groupStart+1)+"–"+(groupStart+3);
        var groupLabels=new[]{"TEMPO","WURF","AUFPRALL"};
        // The loop index is cast straight to TrainingKind, so labels 0..2 are matched to kinds
        // 0..2 by position.
        for (var kind=0;kind<3;kind++)
        {
            var groupCost=career.GroupTrainingCost(groupStart,groupCount,(TrainingKind)kind);
            // A negative cost means every member in the range is already at maximum. In that case
            // the button reads "ALLE MAXIMUM" and stays disabled.
            rosterGroupButtons[kind].GetComponentInChildren<Text>().text=groupCost<0?groupLabels[kind]+" · ALLE MAXIMUM":groupLabels[kind]+" TRAINIEREN · "+groupCost+" MÜNZEN";
            // Enabled only when the cost is non-negative, the balance covers it, and no save error
            // is pending.
            rosterGroupButtons[kind].interactable=groupCost>=0&&groupCost<=career.Coins&&string.IsNullOrEmpty(career.SaveError);
        }
        // A fresh offer is chosen when none is held or when the held one has no valid exchange
        // cost for the current slot. The selected slot can change between calls, so the old offer
        // may no longer fit.
        if (rosterOfferId<0||career.ExchangeCost(rosterSlot,rosterOfferId)<0)
        {
            AdvanceRosterOffer();
        }
        // AdvanceRosterOffer can leave rosterOfferId negative, so cost falls back to -1 rather
        // than querying with an invalid id.
        var cost=rosterOfferId<0?-1:career.ExchangeCost(rosterSlot,rosterOfferId);
        if (cost>=0)
        {
            SetPortrait(rosterOfferPortrait,rosterOfferId);
            // The offered character arrives with training shown as 0/5, and the text names the
            // currently selected member as the one given away.
            rosterOfferText.text=CharacterRoster.Get(rosterOfferId).Name+" · "+CharacterRoster.Get(rosterOfferId).Trait+"\nTRAINING 0/5 · Abgabe: "+CharacterRoster.Get(selected.CharacterId).Name;
        }
        // With no valid offer the button reads "KEIN ANGEBOT" and is disabled. Otherwise it shows
        // the price and is enabled by the same coin and save-error checks as training.
        rosterExchangeButton.GetComponentInChildren<Text>().text=cost<0?"KEIN ANGEBOT":"TAUSCHEN · "+cost+" MÜNZEN";rosterExchangeButton.interactable=cost>=0&&cost<=career.Coins&&string.IsNullOrEmpty(career.SaveError);
    }
    /// <summary>
    /// League UI references: the table has 6 rows, and tableStats adds 7 stat columns per row. The
    /// fixture list has 10 rows, each with a result label.
    /// </summary>
    Text[] tableRows=new Text[6];
    Text[] fixtureRows=new Text[10];
    Text[] squadLabels=new Text[9];
    Text[] trainingLabels=new Text[3];
    Text[] fixtureResults=new Text[10];
    /// <summary>
    /// The training panel has 3 stats, each with a fill bar, a value label and 5 level cells,
    /// matching the 0–5 stat scale shown on the roster page.
    /// </summary>
    Text[,] tableStats=new Text[6,7];Button[] squadButtons=new Button[9];Button[] trainingButtons=new Button[3];RawImage[] squadPortraits=new RawImage[9];Image[] trainingStatFills=new Image[3];Image[,] trainingLevelCells=new Image[3,5];Text[] trainingStatValues=new Text[3];
    /// <summary>
    /// Starts at -1.
    /// </summary>
    int activeLeagueFixture=-1;
    int opponentClub=1;

    /// <summary>
    /// Holds 7 actions by 2 columns, one row per entry of BindingActionNames. bindingCaptureAction
    /// starts at -1.
    /// </summary>
    readonly Text[,] bindingLabels=new Text[7,2];
    int bindingCaptureAction=-1;

    bool musicEnabled=true;
    /// <summary>
    /// Returns without building anything unless training portraits are enabled, the atlas and HUD
    /// exist, and the HUD has a child named "Energy". It narrows the Energy bar to 0.11–0.35 of the
    /// width to make room. It then places a 144×144 frame pinned to the HUD's bottom-left corner at
    /// offset (57.6, 46.4). The frame and picture both have raycastTarget off, so they do not
    /// intercept pointer input.
    /// </summary>
    void CreateSelectedAthletePortrait()
    {
        if (!meshyTrainingPortraits||trainingPortraitAtlas==null||hud==null) return;
        var energy=hud.transform.Find("Energy") as RectTransform;
        if (energy==null) return;
        energy.anchorMin=new Vector2(.11f,energy.anchorMin.y);
        energy.anchorMax=new Vector2(.35f,energy.anchorMax.y);
        var frame=Rect("Selected Athlete Portrait Frame",hud.transform,Vector2.zero,Vector2.zero,Vector2.zero,Vector2.zero);
        frame.pivot=Vector2.zero;
        frame.anchoredPosition=new Vector2(57.6f,46.4f);
        frame.sizeDelta=new Vector2(144f,144f);
        var image=frame.gameObject.AddComponent<Image>();
        image.color=new Color(.02f,.035f,.06f,.85f);
        image.raycastTarget=false;
        var picture=FullRect("Selected Athlete Portrait",frame);
        selectedAthletePortrait=picture.gameObject.AddComponent<RawImage>();
        selectedAthletePortrait.texture=trainingPortraitAtlas;
        selectedAthletePortrait.material=trainingPortraitMaterial;
        selectedAthletePortrait.raycastTarget=false;
    }
    /// <summary>
    /// Does nothing until CreateSelectedAthletePortrait has made the image. SetPortrait runs only
    /// when characterId differs from the cached id. The QA check runs on every call, whether or not
    /// the portrait changed.
    /// </summary>
    void UpdateSelectedAthletePortrait(int characterId)
    {
        if (selectedAthletePortrait==null) return;
        if (selectedAthletePortraitCharacterId!=characterId)
        {
            SetPortrait(selectedAthletePortrait,characterId);
            selectedAthletePortraitCharacterId=characterId;
        }
        CheckSelectedPortraitQA(characterId);
    }

    /// <summary>
    /// Marked Serializable so Unity's serializer can write its public fields. It collects
    /// frame-time percentiles, focus, audio, score, coin, display and crowd counters for one run.
    /// </summary>
    [Serializable] sealed class QAReport
    {
        public int stadiumSpectators,stadiumCrowdRenderers,stadiumCrowdVertices;
        public long crowdLogicalUpdates,crowdPoseUpdates,crowdHiddenSkips,crowdPauseSkips,crowdFrozenSkips;
        public float seconds,medianMs,p95Ms,p99Ms,maximumFrameMs;
        public float focusedP95Ms,focusedP99Ms;
        public float refreshRate,audioPeak,audioRms;
        public int frames,errors,matches,width,height,scoreBlue,scoreAmber;
        public int coinsBlue,coinsAmber,walletBalance,walletStartBalance;
        public int focusedFrames,unfocusedFrames,slowFrames,focusedSlowFrames,simulationSteps,vSync;
        public bool audioSaved;
        public string gpu,fullScreenMode,graphicsApi;
        public int[] eventCounts;
        public int steadyFrames,steadySlowFrames;
        public float steadyP99Ms,steadyMaximumFrameMs;
    }

    /// <summary>
    /// A QA run lasts 35 seconds, with the first capture scheduled at 3 seconds.
    /// </summary>
    float qaDuration=35f,nextCapture=3f;
    /// <summary>
    /// Preallocated to 100000 entries so per-frame appends do not trigger list growth during a run.
    /// </summary>
    readonly List<float> frameTimes=new List<float>(100000);
    readonly List<float> focusedFrameTimes=new List<float>(100000);
    /// <summary>
    /// Holds 17 event counters.
    /// </summary>
    readonly int[] eventCounts=new int[17];
    /// <summary>
    /// Starts at -1 cast to MatchPhase, so the first phase seen differs from it unless that phase's
    /// value is -1.
    /// </summary>
    MatchPhase announcedPhase=(MatchPhase)(-1);
    MoveDirection menuNavigationDirection=MoveDirection.None;

    static readonly Color CareerAccent=new Color(.23f,.86f,.98f);
    static readonly Color CareerMuted=new Color(.61f,.71f,.8f);
    static readonly Color CareerCard=new Color(.045f,.065f,.085f,.98f);
    static readonly string[] BindingActionNames={"VORWÄRTS","RÜCKWÄRTS","LINKS","RECHTS","AKTION","PAUSE","NEUER BALL"};
    /// <summary>
    /// Computed once at type initialisation by filtering every KeyCode value through
    /// KeyboardBindings.IsKeyboardKey.
    /// </summary>
    static readonly KeyCode[] KeyboardKeys=Array.FindAll(
        (KeyCode[])Enum.GetValues(typeof(KeyCode)),KeyboardBindings.IsKeyboardKey);

    /// <summary>
    /// The aggression report holds cases, and each case holds per-tick samples of positions, action
    /// and health.
    /// </summary>
    [Serializable] sealed class AggressionReport
    {
        public bool complete;
        public bool passed;
        public int failures,captures;
        public List<AggressionCase> cases=new List<AggressionCase>();
    }
    [Serializable] sealed class AggressionCase
    {
        public int team,actor,target,profile,initiations,contacts,contactTick;
        public bool offensive;
        public float healthAtContact;
        public Vector2 firstVelocity;
        public List<AggressionSample> samples=new List<AggressionSample>();
    }
    [Serializable] sealed class AggressionSample
    {
        public int tick;
        public Vector2 actor,target,ball;
        public string action;
        public float health;
    }

    /// <summary>
    /// Starts at -1.
    /// </summary>
    int aggressionCase=-1;
    readonly AggressionReport aggressionReport=new AggressionReport();

    [Serializable] sealed class ArenaFeedbackReport
    {
        public bool complete,passed,failed,written,nativeInputTested;
        public int failureCount;
        public List<ArenaFeedbackCase> cases=new List<ArenaFeedbackCase>();
    }
    [Serializable] sealed class ArenaFeedbackCase
    {
        public string id,hud;
        public bool captured;
        public int score0,score1,charge;
        public Vector2 position,velocity;
        public List<ArenaFeedbackEvent> events;
        /// <summary>
        /// Defaults to an empty array, so a case with no recorded clips is not null.
        /// </summary>
        public string[] audioClips={};
    }
    [Serializable] sealed class ArenaFeedbackEvent
    {
        public string kind;
        public int team,points;
    }

    /// <summary>
    /// Starts at -1.
    /// </summary>
    int arenaFeedbackIndex=-1;
    readonly ArenaFeedbackReport arenaFeedbackReport=new ArenaFeedbackReport();

    [Serializable] sealed class ReflectionReview
    {
        public bool restored;
        public List<ReflectionEntry> entries=new List<ReflectionEntry>();
    }
    [Serializable] sealed class ReflectionEntry
    {
        public string state,aa;
        public Vector3 cameraPosition;
        public Quaternion cameraRotation;
        public float settledSeconds,fieldOfView;
        public float planarWeight,floorSsr;
        public int baseMipCount,maskMipCount;
        public int athleteRendererCount,athleteActorCount;
        public int planarMask,floorStencilGBuffer;
        public float planarMultiplier;
        public bool athleteLayerVisible;
        public bool disableSsrKeyword,seamsEnabled,ceilingLedsEnabled;
        public bool whiteAreaLightsEnabled,roofTrussesEnabled,planarTextureReady;
        public bool cameraSsrOverride;
    }

    int reflectionStage=-1;
    readonly List<Renderer> reflectionSeams=new List<Renderer>();
    readonly List<Renderer> reflectionLeds=new List<Renderer>();
    readonly List<Renderer> reflectionRoof=new List<Renderer>();
    readonly List<Light> reflectionLights=new List<Light>();
    readonly ReflectionReview reflectionReview=new ReflectionReview();
    readonly Dictionary<Renderer,int> reflectionAthleteLayers=new Dictionary<Renderer,int>();
    /// <summary>
    /// Five states ending with "restored", in the order listed.
    /// </summary>
    static readonly string[] AthleteReflectionStates={
        "baseline","camera-ssr-off","player-planar-off",
        "all-player-reflections-off","restored"};

    [Serializable] sealed class AudienceLiveReport
    {
        public bool written,passed,quietFixture,nativeInputTested;
        public int fans,uniqueSources,samples,visibleMotionSamples;
        public int maxMovingFans,maxVisibleMovingFans,captures,goals;
        public float maxHandStep,maxFootDrift,maxPelvisDrift;
        public List<string> sources=new List<string>();
    }

    [Serializable] sealed class AudioContextReport
    {
        public int passed,failed;
        public double matchAt,pauseAt,resumeAt,returnHomeAt;
        public double musicOnAt,musicOffAt;
        public bool written,nativeInputTested;
    }

    readonly AudioContextReport audioContextReport=new AudioContextReport();

    [Serializable] sealed class HandoffReport
    {
        public bool complete,nativeInputTested;
        public int expectedCases,failures;
        public List<HandoffCase> cases=new List<HandoffCase>();
    }
    [Serializable] sealed class HandoffCase
    {
        public int scenario,source,team,throws,catches,receiver,receiverTeam;
        public List<HandoffSample> samples=new List<HandoffSample>();
    }

    int handoffCase=-1;
    /// <summary>
    /// Holds 18 entries, one per actor slot, alongside the 18-element actor arrays below.
    /// </summary>
    readonly int[] handoffOriginalIds=new int[18];
    readonly HandoffReport handoffReport=new HandoffReport();
    /// <summary>
    /// Nine character ids. FeetSquad and MedicSquad hold the same nine values in the same order.
    /// </summary>
    static readonly int[] HandoffSources={18,0,6,12,24,30,36,42,2};

    int ballMotionStage=-1;
    readonly List<Renderer> legacyBallCrumbs=new List<Renderer>();
    readonly BallMotionReport ballMotionReport=new BallMotionReport();
    /// <summary>
    /// Eight states from "baseline" to "restored".
    /// </summary>
    static readonly string[] ReflectionStates={
        "baseline","seams-off","floor-ssr-off","planar-off",
        "ceiling-leds-off","white-area-lights-off","roof-trusses-off","restored"};

    int readabilityStage=-1;
    readonly ReadabilityReport readabilityReport=new ReadabilityReport();
    /// <summary>
    /// Nine readability states.
    /// </summary>
    static readonly string[] ReadabilityStates={
        "free-dark","free-lightfield","carried-blue","carried-warm",
        "low-throw","high-throw","charged","paused","showcase"};

    /// <summary>
    /// Starts at -1.
    /// </summary>
    int careerQaFixture=-1;
    readonly CareerQaReport careerQaReport=new CareerQaReport();

    readonly CareerNavigationReport careerNavigationReport=new CareerNavigationReport();

    readonly ClubTacticsReport clubTacticsReport=new ClubTacticsReport();

    readonly FieldReviewReport fieldReviewReport=new FieldReviewReport();
    readonly HudMessageReport hudMessageReport=new HudMessageReport();

    int keeperShotCase=-1;
    readonly KeeperShotsReport keeperShotsReport=new KeeperShotsReport();

    int passageIndex=-1;
    readonly PassageReport passageReport=new PassageReport();

    int contactSkillIndex=-1;
    readonly ContactSkillsReport contactSkillsReport=new ContactSkillsReport();

    int predictionCase=-1;
    readonly PredictionReport predictionReport=new PredictionReport();

    readonly ControlConsistencyReport controlConsistencyReport=
        new ControlConsistencyReport();

    /// <summary>
    /// Two separate key sets for QA-driven controls: qaControlsHeld and qaControlsDown.
    /// </summary>
    readonly HashSet<KeyCode> qaControlsHeld=new HashSet<KeyCode>();
    readonly HashSet<KeyCode> qaControlsDown=new HashSet<KeyCode>();

    readonly MedicScenarioReport medicReport=new MedicScenarioReport();
    readonly MenuInputReport menuInputReport=new MenuInputReport();
    readonly CrowdReport crowdReport=new CrowdReport();
    /// <summary>
    /// Three parallel arrays of 24, indexed together: the skinned renderers, their baseline vertex
    /// arrays, and deformed flags.
    /// </summary>
    readonly SkinnedMeshRenderer[] crowdSkin=new SkinnedMeshRenderer[24];
    readonly Vector3[][] crowdSkinBaseline=new Vector3[24][];
    readonly bool[] crowdDeformed=new bool[24];

    static readonly int[] FeetSquad={18,0,6,12,24,30,36,42,2};
    static readonly int[] SenaTrackedVertices={11519,11426,11520};

    /// <summary>
    /// Both feetStage and feetBoundaryCameraTeam start at -1.
    /// </summary>
    int feetStage=-1,feetBoundaryCameraTeam=-1;
    int feetDiagnosticFrozenPhase=-1;
    /// <summary>
    /// Six flags, matching the second dimension of the 18×6 diagnostic arrays below.
    /// </summary>
    readonly bool[] feetDiagnosticCapturedPhases=new bool[6];
    readonly List<MeshyFeetImage> feetDiagnosticImages=new List<MeshyFeetImage>(12);
    readonly MeshyFeetReport feetReport=new MeshyFeetReport();
    readonly List<Vector3> feetVertices=new List<Vector3>(24000);
    /// <summary>
    /// Two point lists, each preallocated for 2000 entries.
    /// </summary>
    readonly List<Vector3>[] bootPoints={new List<Vector3>(2000),new List<Vector3>(2000)};
    readonly List<BootVertex>[] diagnosticBootPoints={
        new List<BootVertex>(2000),new List<BootVertex>(2000)};
    readonly MeshyFootDiagnostic[,] diagnosticInitial=new MeshyFootDiagnostic[18,6];
    readonly MeshyFootDiagnostic[,] diagnosticWorst=new MeshyFootDiagnostic[18,6];
    /// <summary>
    /// Nine entries, the length of FeetSquad.
    /// </summary>
    readonly MeshySoleIdentity[] feetSoleIdentities=new MeshySoleIdentity[9];
    readonly MeshyFootBoundarySample[] feetBoundarySamples=
        new MeshyFootBoundarySample[2];
    /// <summary>
    /// Three markers paired by index with three marker materials.
    /// </summary>
    readonly GameObject[] feetBoundaryMarkers=new GameObject[3];
    readonly Material[] feetBoundaryMarkerMaterials=new Material[3];
    readonly Dictionary<int,SkinnedMeshRenderer[]> feetRenderers=
        new Dictionary<int,SkinnedMeshRenderer[]>();
    readonly HashSet<int> feetCoordinateAuditedRenderers=new HashSet<int>();
    readonly bool[] feetCoordinateAuditedActors=new bool[18];

    /// <summary>
    /// Starts at -1.
    /// </summary>
    int meshyManagerStage=-1;
    readonly MeshyManagerReport meshyManagerReport=new MeshyManagerReport();

    /// <summary>
    /// Starts at -1.
    /// </summary>
    int meshyStage=-1;
    readonly MeshyMatchReport meshyReport=new MeshyMatchReport();
    /// <summary>
    /// Arrays with 18 entries, indexed by the same actor slot.
    /// </summary>
    readonly Transform[][] meshyBones=new Transform[18][];
    readonly Vector3[][] meshyPausedPositions=new Vector3[18][];
    readonly Quaternion[][] meshyPausedRotations=new Quaternion[18][];
    readonly Vector2[] meshyOrigins=new Vector2[18];
    readonly Quaternion[] meshyFirstKnee=new Quaternion[18];
    readonly bool[] meshyKneeSampled=new bool[18];

    /// <summary>
    /// Starts at -1.
    /// </summary>
    int meshyMedicStage=-1;
    readonly MeshyMedicReport meshyMedicReport=new MeshyMedicReport();
    readonly SkinnedMeshRenderer[][] meshyMedicSkins=new SkinnedMeshRenderer[18][];
    /// <summary>
    /// Paired by index with medicCaptureNames, six entries each, in ascending order of age.
    /// </summary>
    readonly float[] medicCaptureAges={.25f,1.3f,2.65f,3.5f,4.1f,12.1f};
    readonly string[] medicCaptureNames={
        "dispatch","loading","transport","sideline","treatment","returned"};
    static readonly int[] MedicSquad={18,0,6,12,24,30,36,42,2};
    /// <summary>
    /// Seventeen humanoid bones, from hips through spine and head to both arms and legs.
    /// </summary>
    static readonly HumanBodyBones[] MedicProbeBones={
        HumanBodyBones.Hips,HumanBodyBones.Spine,
        HumanBodyBones.Chest,HumanBodyBones.Neck,
        HumanBodyBones.Head,HumanBodyBones.LeftUpperArm,
        HumanBodyBones.LeftLowerArm,HumanBodyBones.LeftHand,
        HumanBodyBones.RightUpperArm,HumanBodyBones.RightLowerArm,
        HumanBodyBones.RightHand,HumanBodyBones.LeftUpperLeg,
        HumanBodyBones.LeftLowerLeg,HumanBodyBones.LeftFoot,
        HumanBodyBones.RightUpperLeg,HumanBodyBones.RightLowerLeg,
        HumanBodyBones.RightFoot};
    /// <summary>
    /// Eight humanoid bones.
    /// </summary>
    static readonly HumanBodyBones[] MeshySampleBones={
        HumanBodyBones.Head,HumanBodyBones.Spine,
        HumanBodyBones.LeftHand,HumanBodyBones.RightHand,
        HumanBodyBones.LeftFoot,HumanBodyBones.RightFoot,
        HumanBodyBones.LeftLowerLeg,HumanBodyBones.RightUpperArm};

    readonly HashSet<int> meshyMedicCoordinateAuditedRenderers=new HashSet<int>();
    readonly bool[] meshyMedicCoordinateAuditedActors=new bool[18];
    readonly Transform[] meshyMedicBeds=new Transform[18];
    readonly List<Vector3> meshyMedicVertices=new List<Vector3>(24000);

    /// <summary>
    /// Starts at -1.
    /// </summary>
    int portraitExportStage=-1;
    readonly MeshyPortraitExportReport portraitExportReport=
        new MeshyPortraitExportReport();
    readonly HashSet<int> portraitQaIds=new HashSet<int>();
    readonly SelectedPortraitReport portraitQaReport=new SelectedPortraitReport();
    /// <summary>
    /// Starts at -1, so the first UpdateSelectedAthletePortrait sets the portrait for any character
    /// id other than -1.
    /// </summary>
    int selectedAthletePortraitCharacterId=-1;

    int surfaceStage=-1;
    /// <summary>
    /// surfaceStage starts at -1 and surfaceNextStageTime at 1.
    /// </summary>
    float surfaceNextStageTime=1f;
    /// <summary>
    /// Holds nine ids.
    /// </summary>
    readonly int[] surfaceOriginalCharacterIds=new int[9];
    readonly SurfaceReport surfaceReport=new SurfaceReport();
    readonly Dictionary<Texture,Texture2D> surfaceReadbacks=
        new Dictionary<Texture,Texture2D>();
    readonly List<SurfaceSkin> surfaceSkins=new List<SurfaceSkin>();
    readonly List<SurfaceCandidate> surfaceCandidates=new List<SurfaceCandidate>();

    /// <summary>
    /// Both feedbackReflectionStage and feedbackCase start at -1.
    /// </summary>
    int feedbackReflectionStage=-1;
    int feedbackCase=-1;
    readonly FeedbackReport feedbackReport=new FeedbackReport();

    /// <summary>
    /// Starts at -4.
    /// </summary>
    int motionLastCapture=-4;
    readonly MotionScenarioReport motionReport=new MotionScenarioReport();
    readonly List<MultiplierContestStep> multiplierContestSteps=
        new List<MultiplierContestStep>();
    readonly MultiplierContestReport multiplierContestReport=
        new MultiplierContestReport();
    readonly StarCycleReport starCycleReport=new StarCycleReport();
    readonly List<StarCycleStep> starCycleSteps=new List<StarCycleStep>();

    readonly OriginalGameplayReport originalReport=new OriginalGameplayReport();

    /// <summary>
    /// Starts at -1.
    /// </summary>
    int tackleCase=-1;
    readonly int[] tackleOriginalCharacters=new int[18];
    readonly TackleScenarioReport tackleReport=new TackleScenarioReport();
    readonly TackleChainReport tackleChainReport=new TackleChainReport();
    /// <summary>
    /// Three character ids.
    /// </summary>
    static readonly int[] TackleSources={18,0,36};
    /// <summary>
    /// Seven humanoid bones.
    /// </summary>
    static readonly HumanBodyBones[] TackleBones={
        HumanBodyBones.Neck,HumanBodyBones.Spine,
        HumanBodyBones.Head,HumanBodyBones.LeftFoot,
        HumanBodyBones.RightFoot,HumanBodyBones.LeftHand,HumanBodyBones.RightHand};

    /// <summary>
    /// Starts at -1.
    /// </summary>
    int timedEffectsLastCaptureFrame=-1;
    readonly TimedEffectsReport timedEffectsReport=new TimedEffectsReport();

    readonly TrainingConsoleReport trainingConsoleReport=new TrainingConsoleReport();

    /// <summary>
    /// Roster UI references: 12 slot buttons with 12 portraits, 3 bench swap buttons, and 3 group
    /// training buttons, matching the loop bounds in RefreshRosterManagement.
    /// </summary>
    readonly UnityEngine.UI.Button[] rosterButtons=new UnityEngine.UI.Button[12];
    readonly UnityEngine.UI.Button[] rosterSwapButtons=new UnityEngine.UI.Button[3];
    readonly UnityEngine.UI.Button[] rosterGroupButtons=new UnityEngine.UI.Button[3];
    readonly UnityEngine.UI.RawImage[] rosterPortraits=new UnityEngine.UI.RawImage[12];
    /// <summary>
    /// rosterSlot starts at 1, the second starting slot. rosterOfferId starts at -1, which makes
    /// the first refresh call AdvanceRosterOffer.
    /// </summary>
    int rosterSlot=1;int rosterOfferId=-1;
    /// <summary>
    /// cycleLastEventFrame starts at -1, and cycleObservedPhase starts at -1 cast to MatchPhase.
    /// </summary>
    int cycleLastEventFrame=-1;
    MatchPhase cycleObservedPhase=(MatchPhase)(-1);
    readonly MatchCycleReport matchCycleReport=new MatchCycleReport();

    /// <summary>
    /// Five rows of three values.
    /// </summary>
    readonly int[,] leagueStrengthSeason2=new int[5,3];
    readonly LeagueOverviewReport leagueOverviewReport=new LeagueOverviewReport();

    readonly LeagueTrainingReport leagueTrainingReport=new LeagueTrainingReport();

    readonly PracticeQaReport practiceReport=new PracticeQaReport();

    /// <summary>
    /// Starts at -1, kept apart from rosterOfferId.
    /// </summary>
    int rosterToolsOfferId=-1;
    readonly RosterToolsReport rosterToolsReport=new RosterToolsReport();
    }
}
