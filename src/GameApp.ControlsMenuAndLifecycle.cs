/*
 * Builds the in-game help dialog and runs its key-rebinding flow, draws the timed team-effect
 * banner, and holds the MonoBehaviour lifecycle hooks that set up and tear down the app. While a
 * rebind is pending, bindingCaptureAction holds the action index (-1 when idle) and
 * UpdateBindingCapture consumes that frame's input; AcceptBindingKey stores the key and persists
 * all bindings through PlayerPrefs. Start configures frame timing, creates the simulation, arena,
 * audio and UI in order, then reads command-line switches to pick at most one startup mode.
 * OnDestroy and OnApplicationQuit undo or save what Start registered.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RalbeLor
{
public sealed partial class GameApp : MonoBehaviour
{
    /// <summary>
    /// Builds the controls dialog once: a 7×2 grid of binding buttons on the left, fixed gamepad
    /// and pickup notes on the right, then status, cancel and footer buttons. Rows are 62 units
    /// apart, so row 3's label sits at y = -176 - 186 = -362. The primary key button is at x=260
    /// and the secondary at x=458.
    /// </summary>
    void CreateControlsMenu()
    {
        help=Dialog("Help","DEINE STEUERUNG");
        RectTransform dialog=(RectTransform)help.transform.Find("Content");
        dialog.anchorMin=dialog.anchorMax=dialog.pivot=new Vector2(.5f,.5f);
        dialog.anchoredPosition=Vector2.zero;
        dialog.sizeDelta=new Vector2(1080,852);
        dialog.GetComponentInChildren<Text>().rectTransform.sizeDelta=new Vector2(1000,65);

        Color accent=new Color(.23f,.88f,1f),soft=new Color(.78f,.85f,.92f);
        Label(dialog,"TASTATUR",new Vector2(40,-112),new Vector2(190,28),22,accent,FontStyle.Bold);
        Label(dialog,"HAUPTTASTE",new Vector2(260,-116),new Vector2(180,24),18,soft).alignment=TextAnchor.UpperCenter;
        Label(dialog,"ZWEITE TASTE",new Vector2(458,-116),new Vector2(180,24),18,soft).alignment=TextAnchor.UpperCenter;
        // The loop count of 7 matches RefreshBindingLabels, so BindingActionNames and
        // bindingLabels must cover at least 7 actions.
        for(int row=0;row<7;row++)
        {
            Label(dialog,BindingActionNames[row],new Vector2(40,-176-row*62),new Vector2(206,28),21,Color.white);
            for(int slot=0;slot<2;slot++)
            {
                // The copies are needed because a C# for-loop variable is shared across
                // iterations. Without them every lambda would see row=7 and slot=2 after the loops
                // finish.
                int action=row;int keySlot=slot;
                GameObject b=Button(dialog,"BELEGUNG "+row+" "+slot,new Vector2(260+slot*198,-160-row*62),
                    new Vector2(180,54),()=>BeginBindingCapture(action,keySlot),
                    new Color(.055f,.08f,.115f));
                bindingLabels[row,slot]=b.GetComponentInChildren<Text>();
                bindingLabels[row,slot].fontSize=18;
            }
        }

        MetalRule(dialog,new Vector2(660,-114),new Vector2(2,480),accent);
        Label(dialog,"GAMEPAD & SPIEL",new Vector2(694,-112),new Vector2(346,28),22,accent,FontStyle.Bold);
        Label(dialog,"LINKER STICK / STEUERKREUZ\nBewegen und Wurfrichtung wählen.\nA: AKTION · START: PAUSE\nY: neuer Ball in ÜBEN.",
            new Vector2(694,-154),new Vector2(346,108),19,soft);
        Label(dialog,"MIT BALL",new Vector2(694,-280),new Vector2(346,26),20,accent,FontStyle.Bold);
        Label(dialog,"Tippen: flacher Wurf.\nHalten: meist hoher Wurf.\nVorwärts zum Tor unter 10 m:\nimmer flach.",
            new Vector2(694,-316),new Vector2(346,100),19,soft);
        Label(dialog,"OHNE BALL",new Vector2(694,-434),new Vector2(346,26),20,accent,FontStyle.Bold);
        Label(dialog,"Aktion: Tackle in deine Richtung.\nHoher Ball nah, kein Gegner nah:\nAktion für Sprungfang.\nTorwart: links / rechts + Aktion\nzum Hechten.",
            new Vector2(694,-470),new Vector2(346,124),19,soft);

        // The status label and cancel button are kept in fields because the capture methods
        // rewrite or toggle them. The cancel button stays hidden until a capture begins.
        bindingStatus=Label(dialog,"",new Vector2(40,-616),new Vector2(790,44),18,accent);
        bindingCancel=Button(dialog,"ABBRECHEN",new Vector2(852,-608),new Vector2(188,54),
            CancelBindingCapture,accent).GetComponent<Button>();
        bindingCancel.gameObject.SetActive(false);
        Label(dialog,"ESC: Abbrechen · ENTF / RÜCK: zweite Taste löschen · Menüs: Pfeile / Stick, Enter / Space / A, Esc",
            new Vector2(40,-670),new Vector2(1000,24),17,soft);
        Label(dialog,"Sterne / Multiplikator: mehr Punkte · Münze: Guthaben · Schild: Rüstung · Kreuz: Heilung\nPfeile: Tempo +15% / 8 s · Uhr: Gegnertempo -15% / 6 s",
            new Vector2(40,-704),new Vector2(1000,48),18,soft);
        Button(dialog,"STANDARD WIEDERHERSTELLEN",new Vector2(40,-774),new Vector2(580,54),RestoreKeyboardDefaults,accent);
        Button(dialog,"VERSTANDEN",new Vector2(642,-774),new Vector2(398,54),CloseControls,accent);
        // The labels are filled from the current bindings here, so the dialog shows real keys
        // before any capture starts.
        RefreshBindingLabels();
        bindingStatus.text="Belegung wählen und die gewünschte Taste drücken. Änderungen werden gespeichert.";
    }
    /// <summary>
    /// Reloads bindings from storage before showing the dialog, so the labels reflect the saved
    /// state and not stale edits.
    /// </summary>
    void OpenControls()
    {
        LoadKeyboardBindings();
        help.SetActive(true);
    }
    /// <summary>
    /// Cancels any pending capture first, so a half-started rebind never survives after the dialog
    /// closes.
    /// </summary>
    void CloseControls()
    {
        CancelBindingCapture();
        help.SetActive(false);
    }
    /// <summary>
    /// Cancelling first restores the label of any previous capture slot. Only one slot ever shows
    /// "TASTE ..." at a time.
    /// </summary>
    void BeginBindingCapture(int action,int slot)
    {
        CancelBindingCapture();
        bindingCaptureAction=action;bindingCaptureSlot=slot;
        bindingLabels[action,slot].text="TASTE ...";
        bindingStatus.text=BindingActionNames[action]+": neue Taste drücken. ESC bricht ab.";
        bindingStatus.color=new Color(.23f,.88f,1f);
        bindingCancel.gameObject.SetActive(true);
    }
    /// <summary>
    /// Resets the capture to idle (-1) and restores all labels and the default status. The null
    /// checks let it run before the dialog widgets exist.
    /// </summary>
    void CancelBindingCapture()
    {
        bindingCaptureAction=-1;
        RefreshBindingLabels();
        if(bindingCancel!=null)bindingCancel.gameObject.SetActive(false);
        if(bindingStatus!=null)
        {
            bindingStatus.text="Belegung wählen und die gewünschte Taste drücken. Änderungen werden gespeichert.";
            bindingStatus.color=new Color(.23f,.88f,1f);
        }
    }
    /// <summary>
    /// Returns false when no capture is pending, so normal input handling proceeds. While capturing
    /// it returns true and clears the queued press and release and the held flags. It also sets
    /// suppressMatchAction, so the key pressed for binding does not also trigger a game action.
    /// Closing the dialog, Escape or the pad's Start button cancels. Otherwise the first key found
    /// down in KeyboardKeys is accepted.
    /// </summary>
    bool UpdateBindingCapture(PadInput pad)
    {
        if(bindingCaptureAction<0)return false;
        if(!help.activeSelf||KeyboardKeyDown(KeyCode.Escape)||pad.StartPressed)
            CancelBindingCapture();
        else
            foreach(KeyCode key in KeyboardKeys)
                if(KeyboardKeyDown(key)){AcceptBindingKey(key);break;}
        pressQueued=releaseQueued=held=false;
        suppressMatchAction=true;
        return true;
    }
    /// <summary>
    /// Delete or Backspace in the second slot clears it (KeyCode.None). In the first slot those
    /// keys are bound like any other.
    /// </summary>
    void AcceptBindingKey(KeyCode key)
    {
        if(bindingCaptureAction<0)return;
        if(bindingCaptureSlot==1&&(key==KeyCode.Delete||key==KeyCode.Backspace))key=KeyCode.None;
        // If TrySet rejects the key, the capture stays active and the status turns orange, so the
        // player can just press another key.
        if(!keyboardBindings.TrySet((KeyboardAction)bindingCaptureAction,bindingCaptureSlot,key,out string message))
        { bindingStatus.text=message+" Wähle eine andere Taste.";bindingStatus.color=new Color(1f,.67f,.35f);return; }
        // The action name is read before CancelBindingCapture, because that call resets
        // bindingCaptureAction to -1. The success text is written after it, because it overwrites
        // the status text.
        string action=BindingActionNames[bindingCaptureAction];CancelBindingCapture();SaveKeyboardBindings();
        bindingStatus.text=action+": "+BindingKeyName(key)+" · gespeichert";bindingStatus.color=new Color(.23f,.88f,1f);
    }
    /// <summary>
    /// The order matters: the capture is cleared, defaults are applied, then the labels are
    /// refreshed and the result is saved.
    /// </summary>
    void RestoreKeyboardDefaults()
    {
        CancelBindingCapture();keyboardBindings.ResetDefaults();RefreshBindingLabels();SaveKeyboardBindings();
        bindingStatus.text="Standardbelegung wiederhergestellt und gespeichert.";
    }
    /// <summary>
    /// Stores all bindings as one JSON string and flushes to disk. When the practice help text
    /// exists, it is rebuilt so it names the new keys.
    /// </summary>
    void SaveKeyboardBindings()
    {
        PlayerPrefs.SetString(KeyboardPreferenceKey,keyboardBindings.ToJson());
        PlayerPrefs.Save();
        if(practiceHelpText!=null)SetPracticeLabels(simulation.Practice);
    }
    /// <summary>
    /// Skips quietly when bindings aren't loaded yet or a label slot was never created.
    /// </summary>
    void RefreshBindingLabels()
    {
        if(keyboardBindings==null)return;
        for(int action=0;action<7;action++)
            for(int slot=0;slot<2;slot++)
                if(bindingLabels[action,slot]!=null)
                    bindingLabels[action,slot].text=BindingKeyName(keyboardBindings.Get((KeyboardAction)action,slot));
    }
    /// <summary>
    /// Maps keys to short display names, "—" for an empty slot. Other keys fall back to the enum
    /// name with "Keypad" turned into "NUM " and "Alpha" removed, then uppercased. For example
    /// Keypad5 becomes "NUM 5", Alpha3 becomes "3" and F1 stays "F1".
    /// </summary>
    static string BindingKeyName(KeyCode key)
    {
        switch(key)
        {
            case KeyCode.None:return "—";
            case KeyCode.Space:return "SPACE";
            case KeyCode.Escape:return "ESC";
            case KeyCode.UpArrow:return "HOCH";
            case KeyCode.DownArrow:return "RUNTER";
            case KeyCode.LeftArrow:return "LINKS";
            case KeyCode.RightArrow:return "RECHTS";
            case KeyCode.LeftShift:return "SHIFT L";
            case KeyCode.RightShift:return "SHIFT R";
            case KeyCode.LeftControl:return "STRG L";
            case KeyCode.RightControl:return "STRG R";
            case KeyCode.LeftAlt:return "ALT L";
            case KeyCode.RightAlt:return "ALT R";
            case KeyCode.Return:return "ENTER";
            case KeyCode.Backspace:return "RÜCK";
            case KeyCode.Delete:return "ENTF";
            case KeyCode.CapsLock:return "FESTSTELL";
            case KeyCode.Numlock:return "NUM LOCK";
            case KeyCode.ScrollLock:return "ROLLEN";
            case KeyCode.PageUp:return "BILD HOCH";
            case KeyCode.PageDown:return "BILD RUNTER";
            case KeyCode.Print:return "DRUCK";
            case KeyCode.LeftCommand:return "COMMAND L";
            case KeyCode.RightCommand:return "COMMAND R";
            default:return key.ToString().Replace("Keypad","NUM ").Replace("Alpha","").ToUpperInvariant();
        }
    }
    /// <summary>
    /// An action counts as held if either its primary or its secondary key is held.
    /// </summary>
    bool KeyboardHeld(KeyboardAction action)=>KeyboardKeyHeld(keyboardBindings.Get(action,0))||
        KeyboardKeyHeld(keyboardBindings.Get(action,1));
    /// <summary>
    /// An action counts as pressed if either of its two bound keys went down this frame.
    /// </summary>
    bool KeyboardDown(KeyboardAction action)=>KeyboardKeyDown(keyboardBindings.Get(action,0))||
        KeyboardKeyDown(keyboardBindings.Get(action,1));

    /// <summary>
    /// Creates a top-centred banner 890×44, shifted 40 right and 934 down. Its backdrop and label
    /// have raycastTarget off, so the banner never blocks clicks.
    /// </summary>
    void BuildEffectHUD(Transform parent)
    {
        RectTransform panel=Rect("Team effect",parent,new Vector2(.5f,1),new Vector2(.5f,1),Vector2.zero,Vector2.zero);
        panel.pivot=new Vector2(.5f,1);
        panel.anchoredPosition=new Vector2(40,-934);
        panel.sizeDelta=new Vector2(890,44);
        effectBackdrop=panel.gameObject.AddComponent<Image>();
        effectBackdrop.color=new Color(.012f,.025f,.04f,.92f);
        effectBackdrop.raycastTarget=false;
        effectLabel=Label(panel,"",new Vector2(20,-4),new Vector2(850,36),19,Color.white,FontStyle.Bold);
        effectLabel.alignment=TextAnchor.UpperCenter;
        effectLabel.raycastTarget=false;
        RefreshEffectHUD();
    }
    /// <summary>
    /// Shows the banner only while an effect kind is set and time remains; otherwise both objects
    /// are hidden. Team 0 gets a fixed name in cyan and the other team gets the opponent club's
    /// name in orange. Sprint reads "+15%" and any other kind reads "-15%". The remaining time is
    /// rounded up, so 5.2 s shows "6 S".
    /// </summary>
    void RefreshEffectHUD()
    {
        if(effectLabel==null)return;
        bool active=simulation.EffectKind!=TeamEffectKind.None&&simulation.EffectRemaining>0f;
        effectBackdrop.gameObject.SetActive(active);effectLabel.gameObject.SetActive(active);
        if(!active)return;
        int team=simulation.EffectTeam;string who=team==0?"VOLT RAVENS":CareerProgress.ClubNames[opponentClub].ToUpperInvariant();
        string change=simulation.EffectKind==TeamEffectKind.Sprint?"+15%":"-15%";
        effectLabel.text=who+" · TEMPO "+change+" · "+Mathf.CeilToInt(simulation.EffectRemaining)+" S";
        effectLabel.color=team==0?new Color(.23f,.86f,.98f):new Color(1f,.65f,.27f);
    }
    void Start()
    {
        // In a build, the game switches to borderless fullscreen unless "-screen-fullscreen" was
        // passed on the command line.
        if(!Application.isEditor&&!HasArgument("-screen-fullscreen")) Screen.fullScreenMode=FullScreenMode.FullScreenWindow;
        Application.targetFrameRate=120;
        // Frames are capped at 120 by default, and this switch removes the cap (-1).
        if(HasArgument("-qaNoFrameCap")) Application.targetFrameRate=-1;
        QualitySettings.vSyncCount=0;
        if(HasArgument("-qaNoVsync")) QualitySettings.vSyncCount=0;
        Time.fixedDeltaTime=1f/60f;
        // The simulation must exist before the arena, which is initialized with it. The camera's
        // culling mask is saved right after creation.
        simulation=new MatchSimulation(42);
        arena=gameObject.AddComponent<ArenaView>();arena.Initialize(simulation);
        arenaCullingMask=arena.GameCamera.cullingMask;
        sound=gameObject.AddComponent<CircuitAudio>();sound.Initialize();
        font=Font.CreateDynamicFontFromOSFont(new[]{"Bahnschrift","Segoe UI","Arial"},32);
        Application.logMessageReceived+=OnLog;
        qa=HasArgument("-qa");
        qaMenuInput=qa&&HasArgument("-qaMenuInput");
        qaPractice=qa&&HasArgument("-qaPractice");
        qaRosterTools=qa&&HasArgument("-qaRosterTools");
        qaControlConsistency=qa&&HasArgument("-qaControlConsistency");
        qaTimedEffects=qa&&HasArgument("-qaTimedEffects");
        qaClubTactics=qa&&HasArgument("-qaClubTactics");
        qaMatchCycle=qa&&HasArgument("-qaMatchCycle");
        qaAudioContext=qa&&HasArgument("-qaAudioContext");
        qaLeagueTraining=qa&&HasArgument("-qaLeagueTraining");
        qaTrainingConsole=qa&&HasArgument("-qaTrainingConsole");
        qaBallMotion=qa&&HasArgument("-qaBallMotion");
        qaFieldReview=qa&&HasArgument("-qaFieldReview");
        // Bindings are loaded before the UI is built, so the binding labels have data to show.
        LoadKeyboardBindings();
        qaControlsInput=qa&&HasArgument("-qaControlsRebind");
        InitializeCareer();
        CreateUI();
        CreateCareerUI();
        CreateSelectedAthletePortrait();
        ApplyIndustrialInterface();
        if(qa) steadyFrameTimes=new List<float>(100000);
        if(qa) Application.runInBackground=true;
        // Because && binds tighter than ||, "-traceFrameStalls" alone turns on diagnostics even
        // without "-qa". "-qaFrameDiagnostics" needs "-qa".
        if(qa&&HasArgument("-qaFrameDiagnostics")||HasArgument("-traceFrameStalls"))
            frameDiagnostics=new QaFrameDiagnostics(HasArgument("-qaProfiler")||HasArgument("-traceFrameStalls"));
        qaSkipPad=qa&&HasArgument("-qaSkipPad");
        qaMenu=qa&&HasArgument("-qaMenu");qaRoster=qa&&HasArgument("-qaRoster");qaBallPreview=qa&&HasArgument("-qaBallPreview");qaNoCaptures=qa&&HasArgument("-qaNoCaptures");
        qaHudMessages=qa&&HasArgument("-qaHudMessages");
        qaCrowdPreview=qa&&HasArgument("-qaCrowdPreview");qaArenaPreview=qa&&(HasArgument("-qaArenaPreview")||qaCrowdPreview);qaHealthPreview=qa&&HasArgument("-qaHealthPreview");
        qaBonusesPreview=qa&&HasArgument("-qaBonusesPreview");
        qaMedicPreview=qa&&HasArgument("-qaMedicPreview");qaTacklePreview=qa&&HasArgument("-qaTacklePreview");qaOriginalPreview=qa&&HasArgument("-qaOriginalPreview");qaMotionPreview=qa&&HasArgument("-qaMotionPreview");
        qaMeshyMatch=qa&&HasArgument("-qaMeshyMatch");qaMeshyCrowd=qa&&HasArgument("-qaMeshyCrowd");
        qaMedicGameplayCamera=qaMedicPreview&&HasArgument("-qaMedicGameplayCamera");
        // Each preview or capture mode turns qaMenu off, so the menu-based run does not start on
        // top of it.
        if(qaArenaPreview)qaMenu=false;
        if(qaHealthPreview)qaMenu=false;
        if(qaBonusesPreview)qaMenu=false;
        if(qaMedicPreview)qaMenu=false;
        if(qaTacklePreview)qaMenu=false;
        if(qaOriginalPreview)qaMenu=false;
        if(qaMotionPreview)qaMenu=false;
        if(qaMeshyMatch||qaMeshyCrowd)qaMenu=false;
        if(qa&&(HasArgument("-qaAudio")||qaAudioContext))
        {
            audioCapture=arena.GameCamera.gameObject.AddComponent<AudioOutputCapture>();
            // The audio-context run uses a different pair of capture values from a plain
            // "-qaAudio" run.
            audioCapture.Begin(qaAudioContext?42f:12f,qaAudioContext?2f:8f);
        }
        captureDirectory=Argument("-captureDir",Path.Combine(Application.persistentDataPath,"captures"));
        reportPath=Argument("-reportPath",Path.Combine(Application.persistentDataPath,"qa-report.json"));
        // If parsing fails, TryParse writes 0, and the check below then restores the 35-second
        // default, as it does for any value under 5.
        float.TryParse(Argument("-qaDuration","35"),NumberStyles.Float,CultureInfo.InvariantCulture,out qaDuration);
        if(qaDuration<5)qaDuration=35;
        musicEnabled=PlayerPrefs.GetInt("music",1)==1;
        // Music follows the saved preference (default on) but is always off in the audio-context
        // run.
        sound.SetMusic(!qaAudioContext&&musicEnabled);
        ShowMenu();
        // Only the first matching branch runs, so the ball preview wins over every later mode.
        // With no match and no "-qa", the menu shown above stays up.
        if(qaBallPreview)
        {
            qaMenu=false;menu.SetActive(false);hud.SetActive(false);arena.SetShowcase(false);
            simulation.Ball.Position=Vector2.zero;simulation.Ball.Height=.4f;simulation.Ball.Owner=-1;
            arena.RenderBallPreview(simulation,0);
        }
        else if(qaRoster)
        {
            qaMenu=false;menu.SetActive(false);hud.SetActive(false);arena.ShowRosterPreview();arena.RenderRosterPreview(0,0);
            Label(canvas.transform,"RALBELOR  ·  48 CHARAKTERE / 8 RÜSTUNGSFORMEN",new Vector2(80,-30),new Vector2(1700,50),30,Color.white,FontStyle.Bold);
            // Labels are laid out on a 6-column grid in world space and projected to a 1920×1080
            // reference canvas. Subtracting 75 centres the 150-wide label, and y is negated to
            // count down from the top. For i=0, world is (-6.125, -0.06, -11.2).
            for(int i=0;i<CharacterRoster.Count;i++)
            {
                Vector3 world=new Vector3((i%6-2.5f)*2.45f,-.06f,(i/6-3.5f)*3.2f);
                Vector3 screen=arena.GameCamera.WorldToScreenPoint(world);
                Vector2 point=new Vector2(screen.x/Screen.width*1920f-75f,-(1f-screen.y/Screen.height)*1080f);
                Text t=Label(canvas.transform,CharacterRoster.Get(i).Name,point,new Vector2(150,24),12,Color.white,FontStyle.Normal);
                t.alignment=TextAnchor.UpperCenter;
            }
        }
        else if(qaMeshyCrowd)
        {
            PrepareMeshyCrowdQA();
        }
        else if(qaMeshyMatch)
        {
            PrepareMeshyMatchQA();
        }
        else if(qaFieldReview)
        {
            PrepareFieldReview();
        }
        else if(qa&&HasArgument("-qaIndustrialReview"))
        {
            qaCareer=false;qaMenu=false;
        }
        else if(qaMenuInput)
        {
            PrepareMenuInputQA();
        }
        else if(qaLeagueTraining)
        {
            PrepareLeagueTrainingQA();
        }
        else if(qaTrainingConsole)
        {
            PrepareTrainingConsoleQA();
        }
        else if(qaBallMotion)
        {
            PrepareBallMotionQA();
        }
        else if(qaClubTactics)
        {
            PrepareClubTacticsQA();
        }
        else if(qaTimedEffects)
        {
            PrepareTimedEffectsQA();
        }
        else if(qaRosterTools)
        {
            PrepareRosterToolsQA();
        }
        else if(qaControlConsistency)
        {
            PrepareControlConsistencyQA();
        }
        else if(qaPractice)
        {
            PreparePracticeQA();
        }
        else if(qaCareer)
        {
            PrepareCareerQA();
        }
        else if(qa&&!qaMenu&&!qaAudioContext)
        {
            BeginMatch();
        }
        Debug.Log("STEEL_RUNTIME_READY GPU="+SystemInfo.graphicsDeviceName+" resolution="+Screen.width+"x"+Screen.height);
    }
    void OnDestroy()
    {Application.logMessageReceived-=OnLog;frameDiagnostics?.Dispose();if(trainingPortraitMaterial!=null)Destroy(trainingPortraitMaterial);}
    void LateUpdate()
    {
        // Marks the end of each frame for the diagnostics when they are enabled.
        frameDiagnostics?.EndLateUpdate();
    }
    void OnApplicationQuit()
    {
        // Frame traces are saved only in non-qa runs, into a folder named by the UTC time under
        // "-frameTraceDir" or the default path.
        if(!qa&&frameDiagnostics!=null)
            frameDiagnostics.Save(Path.Combine(
                Argument("-frameTraceDir",Path.Combine(Application.persistentDataPath,"FrameTraces")),
                DateTime.UtcNow.ToString("yyyyMMdd-HHmmss")));
        // The wallet key is deleted only when both "-qa" and "-qaWalletCleanup" are given.
        if(!qa||!HasArgument("-qaWalletCleanup"))return;
        PlayerPrefs.DeleteKey(QaWalletKey);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Counts only errors and exceptions; warnings and info messages are ignored.
    /// </summary>
    void OnLog(string message,string stack,LogType type){if(type==LogType.Error||type==LogType.Exception)errors++;}
    void OnApplicationFocus(bool focused){if(qa)Debug.Log("STEEL_FOCUS time="+realTime.ToString("0.00")+" focused="+focused);}
}
}
