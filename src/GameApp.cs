/*
 * Holds the state for a partial Unity MonoBehaviour and builds part of its behaviour: UI
 * references, match and audio services, a coin wallet, a large set of QA scenario fields,
 * command-line lookups, gamepad polling through XInput, career set-up and construction of the club
 * management screen. InitializeCareer reads the `qa` flag and command-line arguments to choose the
 * career save path and the wallet source, so `qa` must already be set when it runs. CreateCareerUI
 * needs `canvas` to exist, builds the management panel with its league and training pages, and
 * leaves the panel inactive. ReadPad keeps the previous button mask in static fields, so each call
 * reports button presses relative to the call before it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using HDRP = UnityEngine.Rendering.HighDefinition;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {


#region Source

    /// <summary>
    /// Created in InitializeCareer; in player runs and `-qaCareer` runs the wallet is also built
    /// over this object.
    /// </summary>
    private CareerProgress career;
    /// <summary>
    /// Root panel of the club screen; CreateCareerUI builds it and then deactivates it.
    /// </summary>
    private GameObject management;
    /// <summary>
    /// Both pages are stretched by FullRectParent over the same content rect, so they overlap
    /// exactly; the tab buttons call OpenCareer(false) for the league page and OpenCareer(true) for
    /// the training page.
    /// </summary>
    private GameObject leaguePage, trainingPage;
    private Text careerHeading, careerBalance, careerMessage, leagueSummary, roundSummary, squadDetail,
                 opponentName, resultActionText;
    /// <summary>
    /// Sized 576 by 40 to match one fixture row, which sits 45 px below the previous row; it has
    /// raycastTarget off, so it never blocks clicks on the labels under it.
    /// </summary>
    private Image fixtureHighlight;
    private RawImage selectedPortrait;
    private Texture2D trainingPortraitAtlas;
    private Material trainingPortraitMaterial;
    private bool meshyTrainingPortraits;
    private Button careerEntryButton, leagueStartButton, leagueTabButton, trainingTabButton;
    private Text leagueStartLabel;
    private int selectedSquad;
    private bool leagueMatch, qaCareer, suppressMatchAction;
    private Text trainingRoleTrait, trainingContactTraits;
    private KeyboardBindings keyboardBindings;
    private Text bindingStatus;
    private Button bindingCancel;
    private int bindingCaptureSlot;
    private Text effectLabel;
    private Image effectBackdrop;

    private MatchSimulation simulation;
    private ArenaView arena;
    private CircuitAudio sound;
    private AudioOutputCapture audioCapture;
    private QaFrameDiagnostics frameDiagnostics;
    private CoinWallet wallet;
    /// <summary>
    /// Differs from "ralbeLorCoinBalance", the key read for player runs, so QA wallet tests
    /// never use the player's key.
    /// </summary>
    private const string QaWalletKey = "ralbeLorQaCoinBalance";
    /// <summary>
    /// Balance read immediately after the wallet is created in InitializeCareer, before anything
    /// else can change it.
    /// </summary>
    private int walletStartBalance;
    private Canvas canvas;
    private Font font;
    private GameObject menu, hud, pause, result, help, options;
    private Text leftScore, rightScore, timer, leftMultiplier, rightMultiplier, energyText, eventText, resultText, difficultyText;
    private Image energyFill, healthFill, eventBackdrop;
    private string eventBackdropText;
    private Text healthText, staminaText, coinText;
    private int difficulty;
    private bool paused, held, pressQueued, releaseQueued, qa, qaMenu, qaRoster, qaBallPreview,
                 qaNoCaptures, qaArenaPreview, qaCrowdPreview, qaHealthPreview, qaSkipPad, qaBonusesPreview;
    private bool menuArtCoversArena;
    private int arenaCullingMask;
    private float accumulator, toastTime, realTime;
    private int captureNumber, qaMatches, errors;
    private string captureDirectory, reportPath;
    private List<float> steadyFrameTimes;
    private int unfocusedFrames, slowFrames, focusedSlowFrames, simulationSteps;
    private float maximumFrameMs, hudClock, steadyMaximumFrameMs;
    private int steadySlowFrames;
    /// <summary>
    /// Windows XInput entry point; it returns 0 when the controller at the given index is
    /// connected, and index 0 is the first controller.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("xinput1_4.dll")]
    static extern uint XInputGetState(uint index, out NativePad state);
    /// <summary>
    /// Static, so every instance and every call shares one edge detector; ReadPad overwrites it on
    /// each call.
    /// </summary>
    private static ushort previousPadButtons;
    /// <summary>
    /// Becomes true after the first DllNotFoundException and stays true for the rest of the
    /// process.
    /// </summary>
    private static bool padLibraryMissing;
    /// <summary>
    /// Fixed step of 1/60 s, about 16.67 ms.
    /// </summary>
    private const float SimulationStep = 1f / 60f;
    internal static readonly bool MeshyAthletesEnabled = true;
    /// <summary>
    /// Matches only a whole argument with exact, case-sensitive string equality, so "-qaCareer"
    /// does not match "-qacareer" or "-qaCareer=1".
    /// </summary>
    static bool HasArgument(string flag) => System.Array.IndexOf(System.Environment.GetCommandLineArgs(), flag) >= 0;
    /// <summary>
    /// Returns the token that follows the first occurrence of the flag. For "-careerPath a.json" it
    /// returns "a.json". If the flag is the last argument or is absent, it returns the fallback.
    /// The next token is taken as-is, even when it is another flag.
    /// </summary>
    static string Argument(string flag, string fallback)
    {
        string[] args = System.Environment.GetCommandLineArgs();
        int index = System.Array.IndexOf(args, flag);
        return index >= 0 && index + 1 < args.Length ? args[index + 1] : fallback;
    }
    /// <summary>
    /// Builds one PadInput snapshot from controller 0. Because it updates previousPadButtons
    /// itself, a second call in the same frame sees no new presses and reports StartPressed and
    /// PrimaryPressed as false.
    /// </summary>
    static PadInput ReadPad()
    {
        NativePad state;
        // A library that failed to load is not probed again every frame.
        try { if (padLibraryMissing || XInputGetState(0, out state) != 0) state = default; }
        catch (System.DllNotFoundException) { padLibraryMissing = true; state = default; }
        // Stick axes run from -32768 to 32767, so dividing by 32767 gives at most 1; the clamp
        // catches -32768, which would map slightly below -1. For example, LX = 16384 gives about
        // 0.5.
        Vector2 move = new Vector2(Mathf.Clamp(state.LX / 32767f, -1f, 1f), Mathf.Clamp(state.LY / 32767f, -1f, 1f));
        // The d-pad bits are up 1, down 2, left 4 and right 8; a pressed d-pad wins over the stick.
        if ((state.Buttons & 15) != 0) move = new Vector2(((state.Buttons & 8) != 0 ? 1 : 0) - ((state.Buttons & 4) != 0 ? 1 : 0), ((state.Buttons & 1) != 0 ? 1 : 0) - ((state.Buttons & 2) != 0 ? 1 : 0));
        // Bits set now but not on the previous call. For example, previous 0x0010 and current
        // 0x0030 give rising 0x0020.
        int rising = state.Buttons & ~previousPadButtons;
        previousPadButtons = state.Buttons;
        // Buttons carries the full held mask, while StartPressed and PrimaryPressed are true only
        // on the call where that button goes down.
        return new PadInput { Buttons = state.Buttons, Move = move, StartPressed = (rising & PadButtons.Start) != 0, PrimaryPressed = (rising & PadButtons.Primary) != 0 };
    }

    private CanvasGroup halftimeGroup;
    private RectTransform halftimeCard;
    private Text halftimeTitle, halftimeScore, halftimeCaption;
    private float halftimeAnimationTime;
    private bool halftimeRestart;
    private float menuNavigationTime;
    private GameObject previousMenuRoot;
    private MenuMetalResources menuMetal;
    private bool qaPractice, previousPracticeResetHeld;
    private Button practiceEntryButton; private Text practiceResetText, practiceHelpText;

    private bool qaAggression, aggressionWritten;
    private int aggressionTicks, aggressionPending;

    private bool qaArenaFeedback;
    private float arenaFeedbackStarted;

    private bool qaArenaReflection, reflectionCaptured;
    private Material reflectionFloor;
    private HDRP.PlanarReflectionProbe reflectionPlanar;
    private float originalReflectionWeight, originalFloorSsr;
    private bool originalFloorSsrKeyword, reflectionAthletes;
    private int originalPlanarMask;
    private bool originalCameraSsr;

    private AudienceLiveReport audienceLiveReport;
    private Vector3[] audienceFeet, audiencePelvis, audienceHands;
    private float audienceSampleTime;
    private int audienceCapture;

    private bool qaAudioContext;
    private int audioContextStage;

    private bool qaBallHandoff, handoffChain, handoffChainAll, handoffChainAI;
    private int handoffStep, handoffPreviousOwner, handoffPreviousSelection, handoffPreviousAction;
    private float handoffSettleUntil;
    private Vector3 handoffPreviousBall;
    private Transform handoffBall, handoffLocator, handoffSelection;

    private bool qaBallMotion, ballMotionChecked, ballMotionCaptured, ballMotionWritten;
    private LineRenderer motionWake;
    private Transform motionBall;

    private bool qaBallReadability, readabilityPrior;
    private int readabilityCapture;
    private Transform readabilityBall, readabilityLocator, readabilitySelection;
    private Material readabilityOldSilver;
    private Vector3 readabilityPausedBall, readabilityPausedCamera;

    private int careerQaStage;
    private float careerQaFinishTime;
    private int careerQaRound, careerQaInitialCoins;
    private int careerNavigationStage, careerNavigationStartCoins, careerNavigationTrainingCost,
                careerNavigationActiveId, careerNavigationReserveId, careerNavigationOfferId,
                careerNavigationOfferBefore, careerNavigationExchangeCost, careerNavigationScreenshotFrame;
    private string careerNavigationSavePath, careerNavigationScreenshot;
    private bool careerNavigationHalted;

    private bool qaClubTactics;
    private int clubTacticsFinalGoalStart, clubTacticsStage, clubTacticsClub,
                clubTacticsSampleAfter;
    private float clubTacticsNextAction;
    private string clubTacticsSavePath, clubTacticsInitialCareer, clubTacticsInitialHash;
    private int clubTacticsInitialWallet;
    private Vector2 clubTacticsFirstAmberDirection;
    private bool clubTacticsHasFirstAmberDirection;

    private bool qaContactSkills, contactSkillDone, contactSkillWritten;
    private int contactSkillTicks, contactSkillPending;
    private float contactSkillStart;

    private bool qaControlConsistency;
    private int controlConsistencyStage;
    private float controlConsistencyNextAction;
    private int controlConsistencyPauseSteps, controlConsistencyWallet;
    private float controlConsistencyPauseTime;

    private bool qaControlsInput, qaFieldReview;
    private int fieldReviewStage;
    private bool fieldReviewShowcasePending;
    private int helpGuideStage;
    private bool helpGuideWritten;
    private float helpGuideHeight, helpGuideButtonGap;

    private bool qaHudMessages;
    private float nextHudMessageSample;

    private bool qaKeeperShots;
    private int keeperShotStep;
    private float keeperShotSettleUntil;
    private Transform keeperShotBall;

    private int leagueOverviewStage;
    private string leagueOverviewSave;

    private bool qaLeagueStrengths;

    private bool qaLeagueTraining, leagueTrainingReload;
    private int leagueTrainingStage;
    private string leagueTrainingSave;

    private bool qaMatchCycle;
    private bool cycleHalfTimeCaptured, cycleSecondHalfCaptured, cycleResultEntryCaptured,
                 cycleResultSettledCaptured, cycleRematchCaptured, cyclePauseCaptured, cycleHomeCaptured;
    private int cycleStage, cycleObservedHalf;
    private float cycleNextSample, cycleResultTime, cycleRematchTime;

    private bool qaMedicPreview, qaMedicGameplayCamera;
    private bool medicScenarioStarted, medicPauseChecked, medicScenarioDone, medicRecoveryChecked;
    private float medicClock, medicPauseTime, medicPausedRecovery, medicSecondClock;
    private int medicStage, medicRound;

    private bool qaMenuInput;
    private int menuInputStage;

    private bool qaMeshyCrowd;
    private Vector3[] crowdPelvis, crowdLeftFoot, crowdRightFoot, crowdLeftHand;
    private bool crowdGoalSent, crowdGameCaptured, crowdLeftCaptured, crowdRightCaptured, crowdSkinSampled,
        crowdTransitionsSampled;
    private int crowdTransitionCaptured, crowdBeforeCaptured, crowdAfterCaptured, crowdMotionCaptured, crowdProfileCaptured;
    private int crowdClapCaptured;
    private bool qaMeshyFeet;
    private bool qaMeshyFeetDiagnostics, qaMeshyFeetBoundary;
    private int feetDiagnosticCameraTeam;
    private bool feetDiagnosticCaptureBusy;
    private float nextFeetSample;
    private Mesh feetBake;

    private bool qaMeshyManager, qaMeshyMatch, meshyFixtureReady, meshyPauseSampled;
    private Transform meshyBall;

    private bool qaMeshyMedic, meshyMedicCaptured, meshyMedicAmberCaptured;
    private float nextMeshyMedicSample;
    private Mesh meshyMedicBake;

    private bool qaMeshyPortraitExport;

    private bool qaMeshySurface, surfaceGpuMode, surfacePilotMode, surfaceRosterMode, surfaceCapturePending;
    private float surfaceGpuAppliedAt;
    private float surfacePilotAppliedAt;
    private HDRP.HDAdditionalCameraData surfaceGpuCamera;
    private HDRP.HDAdditionalCameraData.AntialiasingMode surfaceOriginalAA;
    private bool surfaceOriginalCustomFrames;
    private HDRP.FrameSettings surfaceOriginalFrameSettings;
    private HDRP.FrameSettingsOverrideMask surfaceOriginalFrameMask;
    private Texture2D surfaceUvMap;
    private Material surfaceUnlit;
    private Material[] surfaceOriginalMaterials;
    private SkinnedMeshRenderer[] surfaceSelectedRenderers;

    private bool qaMotionPreview;
    private bool motionReady, motionDone;
    private int motionFrame, motionCapture;
    private Vector3 motionPausedSample;
    private Quaternion motionPausedShoulder, motionPreviousShoulder;
    private bool motionWasThrow;
    private ArenaView.FootSample motionLeftFoot, motionRightFoot,
        motionPausedLeftFoot, motionPausedRightFoot;
    private bool motionFeetSampled;

    private bool qaMultiplierContest, multiplierContestWritten;
    private float multiplierContestStarted;
    private int multiplierContestIndex, multiplierContestPending;
    private Transform[] multiplierContestVisuals;

    private bool qaMultiplierPassage, passageDone, passageWritten;
    private int passagePending, passageTick;
    private float passageStarted;

    private bool qaOriginalPreview;
    private bool originalReady, originalRecorded, originalCaptured, originalDone;
    private int originalSlot, originalActor, originalFrames, originalReleaseFrame;
    private float originalCycleTime, originalStepTime;
    private Vector2 originalOrigin;
    private bool originalLedBall, originalStayedInArea;

    private int practiceStage, practiceTicks, practiceShotTicks, practiceThrows,
        practiceGoals, practicePauseTicks, practiceCharacterId,
        practiceWalletBalance;
    private bool practiceShotStarted, practiceThrowCaptured, practiceGoalCaptured, practicePauseCaptured;
    private float practiceNextAction;
    private bool practiceCareerFileExisted;
    private string practiceCareerPath, practiceCareerJson, practiceCareerHash;

    private bool qaPrediction, predictionWritten;
    private int predictionTicks;
    private int predictionPending;

    private bool qaRosterTools;
    private int rosterToolsStage;
    private int rosterToolsInitialActiveId, rosterToolsInitialBenchId,
                rosterToolsGroupSpeedCost, rosterToolsTeamThrowCost,
                rosterToolsExchangeCost;
    private float rosterToolsNextAction;
    private string rosterToolsSavePath, rosterToolsInitialHash, rosterToolsExpectedCareer;
    private int rosterToolsInitialWallet;
    private GameObject rosterPage;
    private Button rosterTabButton, rosterOfferNextButton, rosterExchangeButton,
                   rosterGroupScopeToggle;
    private Text rosterName, rosterStats, rosterOfferText, rosterGroupText;
    private RawImage rosterSelectedPortrait;
    private RawImage rosterOfferPortrait;
    private bool rosterTrainTeam;
    private RawImage selectedAthletePortrait;

    private bool qaStarCycle, starCycleWritten;
    private float starCycleStarted;
    private int starCycleIndex, starCyclePendingCaptures;

    private StarCycleCase starCycleCurrentCase;

    private bool qaTacklePreview;
    private bool tackleReady, tackleCaptured, tackleRiseCaptured, tackleRecorded, tackleDone;
    private bool tackleImpactCaptured, tackleLaunchCaptured;
    private int tackleSlot, tacklesInCycle;
    private float tackleCycleTime, tackleStepTime;
    private Vector2 tackleOpponentStart;
    private bool qaTackleChain;
    private bool tackleCaseFinished;
    private int tackleStep;
    private float tackleSettleUntil;

    private bool qaTimedEffects;
    private int timedEffectsStage;
    private int timedEffectsTicks, timedEffectsCollections;
    private float timedEffectsNextAction, timedEffectsExpireDeadline;
    private float timedEffectsPausedRemaining;
    private string timedEffectsPausedLabel;

    private bool qaTrainingConsole, trainingConsoleReload;
    private bool trainingNoCoinsCaptured, trainingMaximumCaptured, trainingReloadCaptured, trainingLockedCaptured;
    private int trainingConsoleStage;
    private string trainingConsoleSave;

    private bool qaUserFeedback;
    private HDRP.PlanarReflectionProbe feedbackMirror;
    private float feedbackOriginalMultiplier, feedbackSettleUntil;
    private int feedbackStep;
    private int feedbackOriginalCharacter;
    private bool feedbackReflectionCaptured;

    #endregion

    /// <summary>
    /// Chooses the save file and the coin source from three cases. In player runs it uses
    /// persistentDataPath/career-v1.json with coins from PlayerPrefs. In `-qaCareer` runs it uses
    /// `-careerPath` or qa-career.json with 0 coins. In other QA runs it uses a null path with 0
    /// coins.
    /// </summary>
    private void InitializeCareer()
    {
        // Requires `qa` to be set before this runs; `-qaCareer` alone has no effect outside QA
        // mode.
        qaCareer = qa && HasArgument("-qaCareer");
        var careerPath = qa
            ? qaCareer
                ? Argument("-careerPath", Path.Combine(Application.persistentDataPath, "qa-career.json"))
                : null
            : Path.Combine(Application.persistentDataPath, "career-v1.json");
        // In QA mode the stored player balance is never read, so QA careers start from 0 whatever
        // the player has saved.
        var initialCoins = qa ? 0 : PlayerPrefs.GetInt("ralbeLorCoinBalance", 0);
        career = new CareerProgress(careerPath, initialCoins);
        // QA runs without a career get a standalone wallet keyed by QaWalletKey under
        // `-qaWalletTest`, or by a null key otherwise. Player and `-qaCareer` runs get a wallet
        // constructed over the career object.
        wallet = qa && !qaCareer
            ? new CoinWallet(HasArgument("-qaWalletTest") ? QaWalletKey : null)
            : new CoinWallet(career);
        walletStartBalance = wallet.Balance;
    }

    /// <summary>
    /// Builds the whole club screen under `canvas`, which must already exist. Children are created
    /// in draw order: uGUI renders later siblings on top, so careerMessage, added last to the page,
    /// draws above both tab pages.
    /// </summary>
    private void CreateCareerUI()
    {
        management = Panel("Club Management", canvas.transform, new Color(0.006f, 0.015f, 0.027f, 0.97f));
        MetalPlate("Management Metal Deck", management.transform, new Vector2(.035f, .035f),
            new Vector2(.965f, .965f), new Color(.025f, .042f, .055f, .99f));
        var page = Rect("Club Content", management.transform, new Vector2(.0625f, .05f),
            new Vector2(.9375f, .95f), Vector2.zero, Vector2.zero);
        // Header text and the tab captions are German display strings shown as-is.
        Label(page, "VOLT RAVENS  /  CLUBZENTRALE", new Vector2(0, -8), new Vector2(1100, 38), 22,
            CareerAccent, FontStyle.Bold);
        careerHeading = ChromeLabel(page, "", new Vector2(0, -53), new Vector2(1130, 65), 44);
        MetalRule(page, new Vector2(0, -118), new Vector2(96, 2), CareerAccent);
        MetalRule(page, new Vector2(108, -118), new Vector2(42, 2), new Color(1f, .57f, .22f));
        careerBalance = Label(page, "", new Vector2(1210, -56), new Vector2(470, 60), 26,
            new Color(1f, 0.76f, 0.35f), FontStyle.Bold);
        // Moves the balance to the top-right corner so it stays at the right edge for any canvas
        // width; the x of 1210 passed to Label is replaced by 0, right-aligned against the anchor.
        careerBalance.alignment = TextAnchor.UpperRight;
        careerBalance.rectTransform.anchorMin = careerBalance.rectTransform.anchorMax = new Vector2(1, 1);
        careerBalance.rectTransform.pivot = new Vector2(1, 1);
        careerBalance.rectTransform.anchoredPosition = new Vector2(0, -56);

        leagueTabButton = CareerButton(page, "LIGA", new Vector2(0, -132), new Vector2(240, 52), () => OpenCareer(false));
        trainingTabButton = CareerButton(page, "KADER & TRAINING", new Vector2(256, -132), new Vector2(320, 52), () => OpenCareer(true));
        // Same corner re-anchoring as the balance: the 1440 x passed in is overwritten by
        // anchoredPosition (0, -132) against the top-right anchor.
        var back = CareerButton(page, "HAUPTMENÜ", new Vector2(1440, -132), new Vector2(240, 52), ShowMenu).GetComponent<RectTransform>();
        back.anchorMin = back.anchorMax = new Vector2(1, 1); back.pivot = new Vector2(1, 1);
        back.anchoredPosition = new Vector2(0, -132);

        // Creating the page with a RectTransform up front lets FullRectParent fetch it with
        // GetComponent.
        leaguePage = new GameObject("League", typeof(RectTransform));
        FullRectParent(leaguePage, page);
        trainingPage = new GameObject("Training", typeof(RectTransform));
        FullRectParent(trainingPage, page);

        // The pages are filled after they are parented, so their CareerBox children lay out
        // against the stretched page rect.
        BuildLeaguePage(leaguePage.transform);
        BuildTrainingPage(trainingPage.transform);
        BuildRosterManagement(page);
        careerMessage = Label(page, "", new Vector2(0, -896), new Vector2(1660, 62), 19, CareerMuted, FontStyle.Normal);
        // Hidden right after construction.
        management.SetActive(false);
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps the child's local values instead of
    /// compensating for the parent's transform. Anchors 0..1 with zero offsets then make the child
    /// exactly fill its parent at any size.
    /// </summary>
    private static void FullRectParent(GameObject child, Transform parent)
    {
        var t = child.GetComponent<RectTransform>();
        t.SetParent(parent, false);
        t.anchorMin = Vector2.zero;
        t.anchorMax = Vector2.one;
        t.offsetMin = t.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Places a card using top-left coordinates with y measured downward: the anchor and pivot are
    /// both the top-left corner and y is negated. For example, y = 216 gives anchoredPosition.y =
    /// -216. Each card gets the card colour, a metal surface and a 32×2 accent rule inset 8 px.
    /// </summary>
    private RectTransform CareerBox(Transform parent, string name, float x, float y, float width, float height)
    {
        var r = Rect(name, parent, new Vector2(0, 1), new Vector2(0, 1), Vector2.zero, Vector2.zero);
        r.pivot = new Vector2(0, 1);
        r.anchoredPosition = new Vector2(x, -y);
        r.sizeDelta = new Vector2(width, height);
        var image = r.gameObject.AddComponent<Image>();
        image.color = CareerCard;
        MetalSurface(image);
        MetalRule(r, new Vector2(8, -8), new Vector2(32, 2), CareerAccent);
        return r;
    }

    /// <summary>
    /// Wraps the shared Button helper with a fixed dark teal colour and sets the caption of the
    /// first child Text found to font size 20.
    /// </summary>
    private Button CareerButton(Transform parent, string value, Vector2 position, Vector2 size, UnityEngine.Events.UnityAction action)
    {
        var button = Button(parent, value, position, size, action, new Color(0.055f, 0.14f, 0.19f))
            .GetComponent<Button>();
        button.GetComponentInChildren<Text>().fontSize = 20;
        return button;
    }

    /// <summary>
    /// Lays out three cards on a grid. The table spans x 0–1050 and y 216–676, the calendar spans x
    /// 1080–1680 and y 216–836, and the next-fixture card spans y 700–864, leaving 30 px and 24 px
    /// gaps.
    /// </summary>
    private void BuildLeaguePage(Transform parent)
    {
        var table = CareerBox(parent, "League Table", 0, 216, 1050, 460);
        Label(table, "TABELLE", new Vector2(28, -22), new Vector2(930, 36), 24, CareerAccent, FontStyle.Bold);
        Label(table, "VEREIN", new Vector2(32, -84), new Vector2(330, 28), 17, CareerMuted);
        // headers and headerX are parallel arrays; index 4 ("PF : PA") is the only column given a
        // 128 px width, and the others get 72.
        string[] headers = {"SP", "S", "U", "N", "PF : PA", "DIFF", "PKT"};
        float[] headerX = {442, 510, 578, 646, 714, 848, 930};
        for (var c = 0; c < headers.Length; c++)
            Label(table, headers[c], new Vector2(headerX[c], -84), new Vector2(c == 4 ? 128 : 72, 28), 17, CareerMuted);
        // Six table rows, 47 px apart from y -130, so the last row sits at -365. Each row gets a
        // name label plus seven stat labels, so tableRows needs at least 6 entries and tableStats
        // at least 6×7. The stat column index c matches the header index.
        for (var row = 0; row < 6; row++)
        {
            tableRows[row] = Label(table, "", new Vector2(32, -130 - row * 47), new Vector2(400, 40), 23, Color.white);
            for (var c = 0; c < 7; c++)
                tableStats[row, c] = Label(table, "", new Vector2(headerX[c], -130 - row * 47),
                    new Vector2(c == 4 ? 128 : 72, 40), 23, Color.white);
        }
        Label(table, "Sieg 3 Punkte · Remis 1 · Reihenfolge: Punkte, Differenz, erzielte Matchpunkte",
            new Vector2(28, -421), new Vector2(1000, 28), 16, CareerMuted);

        var fixtures = CareerBox(parent, "Season Calendar", 1080, 216, 600, 620);
        Label(fixtures, "DEIN SPIELPLAN", new Vector2(24, -22), new Vector2(550, 40), 24, CareerAccent, FontStyle.Bold);
        Label(fixtures, "10 Spieltage · HEIM / AUSW. · ERGEBNIS", new Vector2(24, -65), new Vector2(550, 30), 18, CareerMuted);
        // Anchored and pivoted at the box's top-left with no position set, so it sits at the box's
        // top-left corner until moved.
        var highlight = Rect("Next Fixture Highlight", fixtures, new Vector2(0, 1), new Vector2(0, 1), Vector2.zero, Vector2.zero);
        highlight.pivot = new Vector2(0, 1);
        highlight.sizeDelta = new Vector2(576, 40);
        fixtureHighlight = highlight.gameObject.AddComponent<Image>();
        fixtureHighlight.color = new Color(.025f, .18f, .23f, .8f);
        fixtureHighlight.raycastTarget = false;
        // Ten rows, 45 px apart from y -119, so row 9 sits at -524, inside the 620 px box. Results
        // are right-aligned in a 174 px column ending at x 574 and named "Fixture Result 00" to
        // "Fixture Result 09" with two-digit numbers.
        for (var i = 0; i < 10; i++)
        {
            fixtureRows[i] = Label(fixtures, "", new Vector2(24, -119 - i * 45), new Vector2(360, 36), 21, Color.white);
            fixtureResults[i] = Label(fixtures, "", new Vector2(400, -119 - i * 45), new Vector2(174, 36), 21, Color.white, FontStyle.Bold);
            fixtureResults[i].name = "Fixture Result " + i.ToString("00");
            fixtureResults[i].alignment = TextAnchor.UpperRight;
        }

        // Starts 24 px below the table's bottom edge, which is at 216 + 460 = 676.
        var summary = CareerBox(parent, "Next Fixture", 0, 700, 1050, 164);
        leagueSummary = Label(summary, "", new Vector2(28, -18), new Vector2(950, 32), 24, CareerAccent, FontStyle.Bold);
        roundSummary = Label(summary, "", new Vector2(28, -59), new Vector2(670, 90), 17, CareerMuted);
        // Clicking calls StartLeagueMatch; leagueStartLabel holds that button's caption Text.
        leagueStartButton = CareerButton(summary, "SPIELTAG STARTEN", new Vector2(708, -63), new Vector2(312, 50), StartLeagueMatch);
        leagueStartLabel = leagueStartButton.GetComponentInChildren<Text>();
    }

}
}
