/*
 * Runs scripted visual and behavioural checks against the running GameApp when the player is
 * started with -qaIndustrialReview, then writes a JSON report and exits. It injects EventSystem
 * submit and pointer events and key sets, and reads or calls GameApp's private members through
 * reflection. Start picks one scenario from the command-line flags and runs it as a coroutine.
 * Each scenario mixes waits, Screen captures and Check calls, and every Check adds to the shared
 * Review. Each scenario ends by writing industrial-report.json into the capture directory and
 * quitting with exit code 0 only when no check failed.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalbeLor {
/// <summary>
/// Added at runtime by Attach onto the GameApp's own GameObject, so Start can find GameApp with
/// GetComponent. All results gather in the single report instance; the scenario coroutines share no
/// other state besides app and arena.
/// </summary>
public sealed class QaIndustrialReview : MonoBehaviour {
    /// <summary>
    /// JsonUtility only writes nested classes marked Serializable, and only their public or
    /// serialized fields, so every reported value here is a public field.
    /// </summary>
    [System.Serializable]
    sealed class Review {
        /// <summary>
        /// errors counts failed Checks and decides the exit code; frames and focusedFrames come
        /// from Update; normalSteps holds the simulation steps counted during whichever
        /// normal-match wait the scenario ran last.
        /// </summary>
        public bool completed; public int errors; public int frames; public int focusedFrames; public int spectatorCount; public int actorCount; public int normalSteps;
        /// <summary>
        /// minimumButtonTextClearance starts at 999 so the first Mathf.Min in CheckButtonLayout
        /// replaces it; it stays 999 in the report when no button text was sampled.
        /// </summary>
        public int buttonLayoutSamples; public float maximumButtonTextHeight; public float minimumButtonTextClearance = 999f;
        /// <summary>
        /// checks holds one "PASS …" or "FAIL …" line per Check in call order; screens lists
        /// capture names; labels records "screen: text" for every non-empty canvas Text at each
        /// capture.
        /// </summary>
        public List<string> checks = new List<string>(); public List<string> screens = new List<string>(); public List<string> labels = new List<string>();
    }
    readonly Review report = new Review();
    /// <summary>
    /// app is assigned in Start and is the target of every Read and Call; arena is read once from
    /// GameApp's private "arena" field.
    /// </summary>
    GameApp app; ArenaView arena;
    /// <summary>
    /// Used for every reflective lookup of GameApp, ArenaView, CircuitAudio and
    /// HomeButtonReferenceFocus members, so only non-public instance members are found; a public or
    /// static member with the same name returns null.
    /// </summary>
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    /// <summary>
    /// Passes a Text only if its preferred height fits its rect height plus one unit and the text
    /// generator reports at least as many visible characters as the tag-free text has, so clipped
    /// or truncated labels fail.
    /// </summary>
    void CheckVisibleMenuText(GameObject root, string page) {
        foreach (Text t in root.GetComponentsInChildren<Text>()) {
            // Inactive, disabled or empty labels are skipped, so hidden parts of a page are not
            // measured.
            if (!t.gameObject.activeInHierarchy || !t.enabled || string.IsNullOrEmpty(t.text)) continue;
            // Strips every <...> rich-text tag before counting, so "<size=18>OK</size>" is
            // compared as "OK", 2 characters, against characterCountVisible.
            string visible = Regex.Replace(t.text, "<[^>]+>", "");
            // cachedTextGenerator holds the last generation for the current rect, so this relies
            // on layout having run, which Screen's wait and end-of-frame yield provide when it
            // comes first.
            Check(t.preferredHeight <= t.rectTransform.rect.height + 1f && t.cachedTextGenerator.characterCountVisible >= visible.Length,
                "Complete readable menu text " + page + " / " + visible.Replace('\n', ' '));
        }
    }

    /// <summary>
    /// Expects a child named "Content" that is centered and exactly 600 units wide; it must clear
    /// the canvas edges by 24 units, its enabled graphic children must sit 24 units inside it, its
    /// buttons need matching glow size and 10 to 18 units of spacing, and 24 to 36 units may remain
    /// below the last button.
    /// </summary>
    void CheckCompactDialog(GameObject root, string page) {
        RectTransform content = root.transform.Find("Content") as RectTransform;
        Check(content.anchoredPosition == Vector2.zero && content.rect.width == 600f, "Centered compact dialog " + page);
        // The canvas rect stands for the visible viewport; GetWorldCorners returns bottom-left at
        // index 0 and top-right at index 2, which the bounds tests rely on.
        RectTransform viewportTransform = Read<Canvas>("canvas").transform as RectTransform;
        Vector3[] corners = new Vector3[4];
        content.GetWorldCorners(corners);
        // Corners are converted into canvas local space so they can be compared directly with the
        // canvas rect's min and max.
        Vector3 lower = viewportTransform.InverseTransformPoint(corners[0]);
        Vector3 upper = viewportTransform.InverseTransformPoint(corners[2]);
        Check(lower.x >= viewportTransform.rect.xMin + 24f && upper.x <= viewportTransform.rect.xMax - 24f
            && lower.y >= viewportTransform.rect.yMin + 24f && upper.y <= viewportTransform.rect.yMax - 24f,
            "Entire dialog fits viewport with safe margins " + page);
        foreach (Transform child in content) {
            Graphic g = child.GetComponent<Graphic>();
            // Children without a Graphic, disabled graphics and the "Neon Inlay" decoration are
            // exempt from the 24-unit inset.
            if (g == null || !g.enabled || child.name == "Neon Inlay") continue;
            g.rectTransform.GetWorldCorners(corners);
            lower = content.InverseTransformPoint(corners[0]); upper = content.InverseTransformPoint(corners[2]);
            // The 0.1-unit tolerance lets an element placed exactly on the inset line pass despite
            // float rounding from the world-space round trip.
            Check(lower.x >= content.rect.xMin + 24f - .1f && upper.x <= content.rect.xMax - 24f + .1f
                && lower.y >= content.rect.yMin + 24f - .1f && upper.y <= content.rect.yMax - 24f + .1f,
                "Content clears metal hardware " + page + " / " + child.name);
        }
        // GetComponentsInChildren returns buttons in hierarchy order, and the spacing check treats
        // each button as sitting directly below the previous one in that order.
        var buttons = content.GetComponentsInChildren<Button>();
        for (int i = 0; i < buttons.Length; i++) {
            RectTransform rt = (RectTransform)buttons[i].transform;
            // The glow shader's _ButtonSize must equal the button's final rect within 0.01, and
            // the button must be at least 54 units tall.
            Vector4 glowSize = FocusMaterial(buttons[i]).GetVector("_ButtonSize");
            Check(Mathf.Abs(glowSize.x - rt.rect.width) < .01f && Mathf.Abs(glowSize.y - rt.rect.height) < .01f && rt.rect.height >= 54f,
                "Readable action and correctly sized glow " + page + " / " + buttons[i].name);
            if (i != 0) {
                RectTransform above = (RectTransform)buttons[i - 1].transform;
                // The formula treats anchoredPosition.y as each button's top edge measured
                // downward; above at y = -100 with height 56 and this button at y = -170 gives
                // -100 - 56 + 170 = 14, inside the 10 to 18 range.
                float gap = above.anchoredPosition.y - above.rect.height - rt.anchoredPosition.y;
                Check(gap >= 10f && gap <= 18f, "Compact non-overlapping action spacing " + page + " / " + i);
            }
        }
        RectTransform lastButton = (RectTransform)buttons[buttons.Length - 1].transform;
        // Content height plus the last button's negative top offset minus its height is the space
        // left under it; content 340, last y -260, height 56 gives 24, the lowest accepted value.
        float emptyBelow = content.rect.height + lastButton.anchoredPosition.y - lastButton.rect.height;
        Check(emptyBelow >= 24f && emptyBelow <= 36f, "No large empty area below actions " + page + " / " + emptyBelow);
        CheckVisibleMenuText(root, page);
    }

    /// <summary>
    /// Scenario for -qaCompactMenus: visits home, controls, settings and the three club pages,
    /// plays a real match, tests pause, then forces five result messages into the result panel
    /// before testing rematch and the return home.
    /// </summary>
    System.Collections.IEnumerator CompactMenusReview(MatchSimulation sim, CareerProgress career, string path) {
        // The real input module is switched off so physical mouse or keyboard input cannot move
        // selection or focus while events are injected; it is not switched back on before the
        // process quits.
        EventSystem.current.GetComponent<StandaloneInputModule>().enabled = false;
        yield return Screen("home");
        CheckVisibleMenuText(Read<GameObject>("menu"), "home");
        // Exactly seven buttons must exist under "Menu Content", counting only active ones since
        // no includeInactive flag is passed.
        Check(Read<GameObject>("menu").transform.Find("Menu Content").GetComponentsInChildren<Button>().Length == 7, "All seven existing home actions remain in the already filled console");
        Submit(Read<GameObject>("menu"), "STEUERUNG");
        // MenuFocusStates runs before the layout checks and leaves its last enabled button
        // selected, so the following captures show that selection state.
        yield return MenuFocusStates(Read<GameObject>("help"), "help");
        CheckControlsLayout();
        Submit(Read<GameObject>("help"), "VERSTANDEN"); Check(!Read<GameObject>("help").activeSelf, "Original help close route retained");
        Submit(Read<GameObject>("menu"), "EINSTELLUNGEN");
        yield return MenuFocusStates(Read<GameObject>("options"), "settings");
        CheckCompactDialog(Read<GameObject>("options"), "settings");
        // The settings Content must be at most 350 units tall on top of the generic compact dialog
        // checks.
        Check(((RectTransform)Read<GameObject>("options").transform.Find("Content")).rect.height <= 350f, "Settings plate is substantially shorter than the former 540-unit plate");
        Submit(Read<GameObject>("options"), "ZURÜCK"); Check(!Read<GameObject>("options").activeSelf, "Original settings back route retained");
        Submit(Read<GameObject>("menu"), "LIGA & TRAINING"); yield return Screen("league");
        CheckVisibleMenuText(Read<GameObject>("management"), "league");
        Submit(Read<GameObject>("management"), "KADER & TRAINING"); yield return Screen("training");
        CheckVisibleMenuText(Read<GameObject>("management"), "training");
        Submit(Read<GameObject>("management"), "BANK & TRANSFERS"); yield return Screen("reserves"); CheckVisibleMenuText(Read<GameObject>("management"), "reserves");
        RectTransform message = Read<Text>("careerMessage").rectTransform;
        RectTransform deck = Read<GameObject>("management").transform.Find("Management Metal Deck") as RectTransform;
        Vector3[] messageCorners = new Vector3[4]; message.GetWorldCorners(messageCorners);
        // Distance from the bottom-left of the career message to the bottom edge of the metal
        // deck, measured in deck space; it must fall between 24 and 40 units.
        float reserveBottom = deck.InverseTransformPoint(messageCorners[0]).y - deck.rect.yMin;
        Check(reserveBottom >= 24f && reserveBottom <= 40f, "Dense club pages already end near the bottom hardware / " + reserveBottom);
        Submit(Read<GameObject>("management"), "HAUPTMENÜ");
        Submit(Read<GameObject>("menu"), "FREIES MATCH");
        // Waits until at least 721 simulation steps have run or 30 real seconds pass, whichever
        // comes first; the deadline keeps a stalled simulation from hanging the run, and the
        // shortfall then shows up in the check below.
        int before = Read<int>("simulationSteps"); float deadline = Time.realtimeSinceStartup + 30f;
        while (Read<int>("simulationSteps") - before < 721 && Time.realtimeSinceStartup < deadline) yield return null;
        report.normalSteps = Read<int>("simulationSteps") - before;
        // Both conditions are needed: enough steps ran and the match clock has moved below 90
        // remaining seconds.
        Check(report.normalSteps >= 721 && sim.RemainingSeconds < 90f, "Actual normal match advances before isolated result views");
        yield return Screen("match-moving");
        // Steps are sampled right after pausing; the focus tests and captures that follow take
        // real time, and the count must not change during them.
        Call("TogglePause"); int pausedSteps = Read<int>("simulationSteps");
        yield return MenuFocusStates(Read<GameObject>("pause"), "pause");
        CheckPauseLayout(); CheckVisibleMenuText(Read<GameObject>("pause"), "pause");
        Check(Read<int>("simulationSteps") == pausedSteps, "Compact pause still freezes the actual match");
        // After resuming, 1.2 real seconds must add more than 30 steps.
        Submit(Read<GameObject>("pause"), "WEITERSPIELEN"); yield return new WaitForSecondsRealtime(1.2f);
        Check(Read<int>("simulationSteps") > pausedSteps + 30, "Original resume continues the actual match");
        // The match is paused again and the pause and HUD panels are hidden by hand, so the result
        // panel is tested on its own with text set directly instead of a finished match.
        Call("TogglePause"); Read<GameObject>("pause").SetActive(false); Read<GameObject>("hud").SetActive(false);
        GameObject result = Read<GameObject>("result"); result.SetActive(true);
        Text body = Read<Text>("resultText");
        // Five bodies: three plain outcomes, one with a short sized note and one with a long sized
        // note; the first gives the reference height and the last must make the plate grow.
        string[] texts = { "SIEG\n97 : 22", "NIEDERLAGE\n22 : 97", "UNENTSCHIEDEN\n00 : 00",
            "SIEG\n97 : 22\n<size=18>Spieltag gespeichert · 17 Münzen</size>",
            "SIEG\n97 : 22\n<size=18>Karriere konnte nicht gespeichert werden. Zugriff auf den Karriere-Speicherpfad nicht möglich. Bitte die Zugriffsrechte auf das Verzeichnis prüfen.</size>" };
        float simpleHeight = 0f, extendedHeight = 0f;
        for (int i = 0; i < texts.Length; i++) {
            // Screen names are result-00 to result-04 from the two-digit format, while the dialog
            // check labels use the plain index.
            body.text = texts[i]; yield return Screen("result-" + i.ToString("00"));
            CheckCompactDialog(result, "result-" + i);
            RectTransform content = result.transform.Find("Content") as RectTransform;
            RectTransform actionTransform = (RectTransform)Read<Text>("resultActionText").transform.parent;
            // Gap from the bottom of the body text to the top of the action button, using the same
            // top-edge convention as the button spacing; it must be 20 to 24 units with the font
            // size at 38.
            float textToAction = body.rectTransform.anchoredPosition.y - body.rectTransform.rect.height - actionTransform.anchoredPosition.y;
            Check(body.fontSize == 38 && textToAction >= 20f && textToAction <= 24f, "Original result font and tight spacing below complete text " + i);
            if (i == 0) simpleHeight = content.rect.height;
            if (i == texts.Length - 1) extendedHeight = content.rect.height;
        }
        // The shortest body must fit a plate at most 390 units tall and the longest must produce a
        // taller plate.
        Check(simpleHeight <= 390f && extendedHeight > simpleHeight, "Normal result plate shrinks; longer status text receives additional space");
        // Restoring the first text must bring the plate back to exactly the height recorded for
        // it, so the panel shrinks as well as grows.
        body.text = texts[0]; yield return MenuFocusStates(result, "result"); CheckCompactDialog(result, "result-restored");
        Check(((RectTransform)result.transform.Find("Content")).rect.height == simpleHeight, "Result plate contracts again when the next message is shorter");
        // After one real second the rematch must have hidden the result, shown the HUD and reset
        // both scores to zero.
        Submit(result, "REVANCHE"); yield return new WaitForSecondsRealtime(1);
        Check(!result.activeSelf && Read<GameObject>("hud").activeSelf && sim.Score[0] == 0 && sim.Score[1] == 0, "Original rematch route remains functional");
        Call("TogglePause"); Submit(Read<GameObject>("pause"), "HAUPTMENÜ"); yield return Screen("home-return");
        // SaveError must still be empty, meaning the career written during this run stayed
        // writable.
        Check(Read<GameObject>("menu").activeSelf && !result.activeSelf && string.IsNullOrEmpty(career.SaveError), "Existing return route and isolated writable career retained");
        // Every scenario ends this way: mark completed, write the report pretty-printed, and quit
        // with 1 if any check failed.
        report.completed = true; File.WriteAllText(Path.Combine(path, "industrial-report.json"), JsonUtility.ToJson(report, true)); Application.Quit(report.errors == 0 ? 0 : 1);
    }

    /// <summary>
    /// Simulates a key through GameApp's qaControlsHeld and qaControlsDown sets: the key counts as
    /// pressed for one frame, stays held for duration real seconds, and one more frame runs after
    /// release so GameApp sees the key-up before the caller checks anything.
    /// </summary>
    System.Collections.IEnumerator ControlsKeys(KeyCode key, float duration = 0f) {
        HashSet<KeyCode> heldKeys = Read<HashSet<KeyCode>>("qaControlsHeld");
        HashSet<KeyCode> downKeys = Read<HashSet<KeyCode>>("qaControlsDown");
        heldKeys.Add(key);
        downKeys.Add(key);
        yield return null;
        // Clear empties the whole down set after a single frame, so each call produces exactly one
        // press edge.
        downKeys.Clear();
        // With the default duration of zero, the key is released on the frame right after the
        // press.
        if (duration > 0f) yield return new WaitForSecondsRealtime(duration);
        heldKeys.Remove(key);
        yield return null;
    }

    /// <summary>
    /// Checks the controls page: a centered Content plate of exactly 1080 by 852 that clears the
    /// canvas by 24 units, readable text, 24-unit child insets, fourteen binding slot buttons and
    /// one specific instruction line.
    /// </summary>
    void CheckControlsLayout() {
        GameObject page = Read<GameObject>("help");
        RectTransform plate = page.transform.Find("Content") as RectTransform;
        Check(plate.anchoredPosition == Vector2.zero && plate.rect.size == new Vector2(1080, 852), "Controls plate matches populated binding table");
        RectTransform viewport = Read<Canvas>("canvas").transform as RectTransform;
        Vector3[] corners = new Vector3[4]; plate.GetWorldCorners(corners);
        Vector3 lower = viewport.InverseTransformPoint(corners[0]), upper = viewport.InverseTransformPoint(corners[2]);
        Check(lower.x >= viewport.rect.xMin + 24 && upper.x <= viewport.rect.xMax - 24 && lower.y >= viewport.rect.yMin + 24 && upper.y <= viewport.rect.yMax - 24, "Controls plate clears viewport edges");
        CheckVisibleMenuText(page, "controls");
        CheckChildrenInsets(plate, 24);
        // Includes inactive buttons; names follow "BELEGUNG <action> <slot>", the same names
        // ControlsRebindReview submits, so seven actions with two slots give 14.
        Check(System.Array.FindAll(page.GetComponentsInChildren<Button>(true), b => b.name.StartsWith("BELEGUNG ")).Length == 14, "All seven actions expose two key slots");
        // Only active texts are searched, so the instruction line must be visible on the page.
        Check(System.Array.Exists(page.GetComponentsInChildren<Text>(), t => t.text.Contains("Gegnertempo -15% / 6 s")), "Original pickup and action instructions retained");
    }

    /// <summary>
    /// Scenario for -qaControlsRebind: remaps every action, tests conflict, cancel, clear, reload
    /// and corrupt-storage handling, then drives practice and a match with the new keys. Run
    /// without -qaControlsPersisted it ends with the custom layout saved; run with it, it first
    /// expects that layout and ends by restoring defaults.
    /// </summary>
    System.Collections.IEnumerator ControlsRebindReview(MatchSimulation sim, string path) {
        EventSystem.current.GetComponent<StandaloneInputModule>().enabled = false;
        bool persisted = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaControlsPersisted") >= 0;
        KeyboardBindings isolated = Read<KeyboardBindings>("keyboardBindings");
        // Expected keys are the custom primary for actions 0 and 4, the G secondary set later for
        // action 4, and the primary for action 5, all coming from an earlier run of this scenario.
        if (persisted) Check(isolated.Get(KeyboardAction.Up, 0) == KeyCode.I && isolated.Get(KeyboardAction.Action, 0) == KeyCode.F && isolated.Get(KeyboardAction.Action, 1) == KeyCode.G && isolated.Get(KeyboardAction.Pause, 0) == KeyCode.P, "Custom layout survives a new player process");
        Submit(Read<GameObject>("menu"), "STEUERUNG");
        // Defaults are restored first so every run starts its captures from the same layout.
        Submit(Read<GameObject>("help"), "STANDARD WIEDERHERSTELLEN");
        yield return MenuFocusStates(Read<GameObject>("help"), "controls");
        CheckControlsLayout();
        // Indexed by the integer cast to KeyboardAction in the loop, so this order must follow the
        // enum: Up, Down and so on, with index 4 the action key and index 5 pause.
        KeyCode[] custom = { KeyCode.I, KeyCode.K, KeyCode.J, KeyCode.L, KeyCode.F, KeyCode.P, KeyCode.B };
        for (int action = 0; action < 7; action++) {
            // Submitting a slot button starts capture for that action and slot; the next simulated
            // key becomes the binding.
            Submit(Read<GameObject>("help"), "BELEGUNG " + action + " 0");
            yield return ControlsKeys(custom[action]);
            Check(Read<KeyboardBindings>("keyboardBindings").Get((KeyboardAction)action, 0) == custom[action], "Capture changes primary " + action);
        }
        Submit(Read<GameObject>("help"), "BELEGUNG 4 1"); yield return ControlsKeys(KeyCode.G);
        Submit(Read<GameObject>("help"), "BELEGUNG 1 0"); yield return ControlsKeys(KeyCode.I);
        Check(Read<int>("bindingCaptureAction") == 1 && Read<KeyboardBindings>("keyboardBindings").Get(KeyboardAction.Down, 0) == KeyCode.K && Read<Text>("bindingStatus").text.Contains("bereits belegt"), "Conflict is visible and cannot replace an existing binding");
        yield return Screen("controls-conflict"); CheckControlsLayout();
        // Escape while capturing must end capture (bindingCaptureAction back to -1) without
        // closing the controls page.
        yield return ControlsKeys(KeyCode.Escape);
        Check(Read<int>("bindingCaptureAction") == -1 && Read<GameObject>("help").activeSelf, "Escape cancels capture without closing controls");
        // Delete during capture clears the slot to KeyCode.None rather than binding Delete itself.
        Submit(Read<GameObject>("help"), "BELEGUNG 4 1"); yield return ControlsKeys(KeyCode.Delete);
        Check(Read<KeyboardBindings>("keyboardBindings").Get(KeyboardAction.Action, 1) == KeyCode.None, "Secondary binding clears using Delete");
        Submit(Read<GameObject>("help"), "BELEGUNG 4 1"); yield return ControlsKeys(KeyCode.G);
        // Capture for Up's secondary is started and then cancelled with the on-screen button, so
        // the default UpArrow must remain.
        Submit(Read<GameObject>("help"), "BELEGUNG 0 1"); Submit(Read<GameObject>("help"), "ABBRECHEN");
        Check(Read<int>("bindingCaptureAction") == -1 && Read<KeyboardBindings>("keyboardBindings").Get(KeyboardAction.Up, 1) == KeyCode.UpArrow, "Mouse cancel preserves secondary binding");
        // Reloading from storage proves the captures above were saved, not just held in memory.
        Call("LoadKeyboardBindings");
        Check(Read<KeyboardBindings>("keyboardBindings").Get(KeyboardAction.Up, 0) == KeyCode.I && Read<KeyboardBindings>("keyboardBindings").Get(KeyboardAction.Action, 1) == KeyCode.G, "Saved custom layout reloads");
        // The stored value is kept so it can be put back after a deliberately invalid value, "{",
        // is loaded.
        string original = PlayerPrefs.GetString("ralbeLorQaKeyboardBindingsV1");
        PlayerPrefs.SetString("ralbeLorQaKeyboardBindingsV1", "{");
        Call("LoadKeyboardBindings");
        // With unreadable storage the bindings must fall back to defaults, the bad stored string
        // must be left untouched, and the status text must report it.
        Check(Read<KeyboardBindings>("keyboardBindings").Get(KeyboardAction.Action, 0) == KeyCode.Space && PlayerPrefs.GetString("ralbeLorQaKeyboardBindingsV1") == "{" && Read<Text>("bindingStatus").text.Contains("ungültig"), "Corrupt settings fall back visibly without overwriting original data");
        // Restores and saves the real custom layout and reloads it before the gameplay tests.
        PlayerPrefs.SetString("ralbeLorQaKeyboardBindingsV1", original); PlayerPrefs.Save(); Call("LoadKeyboardBindings");
        yield return Screen("controls-custom"); CheckControlsLayout();
        Submit(Read<GameObject>("help"), "VERSTANDEN"); Check(!Read<GameObject>("help").activeSelf, "Original controls close route works");
        // Escape when no capture is running must close the controls page.
        Submit(Read<GameObject>("menu"), "STEUERUNG"); yield return ControlsKeys(KeyCode.Escape);
        Check(!Read<GameObject>("help").activeSelf, "Fixed Escape backs out when not capturing");
        Submit(Read<GameObject>("menu"), "ÜBEN"); yield return new WaitForSecondsRealtime(.3f);
        PlayerState actor = sim.Players[sim.ActivePlayer]; Vector2 before = actor.Position;
        // W is no longer bound after remapping, so holding it for 0.18 s must move the active
        // player by less than 0.1 units (squared distance under 0.01).
        yield return ControlsKeys(KeyCode.W, .18f);
        Check((actor.Position - before).sqrMagnitude < .01f, "Former W no longer drives gameplay after remapping");
        // Each key is held 0.2 s and must move the player more than 0.25 units along its
        // direction; UpArrow is the default secondary Up binding that the custom primaries left in
        // place.
        var moves = new[] { (KeyCode.I, Vector2.up), (KeyCode.K, Vector2.down), (KeyCode.J, Vector2.left), (KeyCode.L, Vector2.right), (KeyCode.UpArrow, Vector2.up) };
        for (int i = 0; i < moves.Length; i++) {
            var item = moves[i]; before = actor.Position; yield return ControlsKeys(item.Item1, .2f);
            Check(Vector2.Dot(actor.Position - before, item.Item2) > .25f, "Actual movement through GameApp input " + item.Item1);
        }
        // Space no longer triggers the action, so the player must still hold the ball afterwards.
        yield return ControlsKeys(KeyCode.Space, .12f);
        Check(actor.HasBall, "Former Space no longer triggers gameplay action");
        // eventCounts slot 0 is compared before and after the tap to count the throw event.
        int throwCount = Read<int[]>("eventCounts")[0];
        // A 0.04 s tap of F plus 0.14 s of waiting must release a low throw (Ball.High false).
        yield return ControlsKeys(KeyCode.F, .04f); yield return new WaitForSecondsRealtime(.14f);
        Check(!actor.HasBall && Read<int[]>("eventCounts")[0] > throwCount && !sim.Ball.High, "Custom primary action produces actual short flat throw");
        // The remapped reset key must return the practice ball to the active player.
        yield return ControlsKeys(KeyCode.B); yield return new WaitForSecondsRealtime(.15f);
        Check(actor.HasBall && sim.Ball.Owner == actor.Id && !sim.Ball.High, "Custom reset gives practice ball to player");
        yield return ControlsKeys(KeyCode.L, .1f);
        // F and G are both bound to the action: F is held, G is added 0.025 s later and F dropped,
        // so the held flag must survive the hand-over to the second binding.
        Read<HashSet<KeyCode>>("qaControlsHeld").Add(KeyCode.F);
        yield return new WaitForSecondsRealtime(.025f);
        Read<HashSet<KeyCode>>("qaControlsHeld").Add(KeyCode.G);
        Read<HashSet<KeyCode>>("qaControlsHeld").Remove(KeyCode.F);
        yield return new WaitForSecondsRealtime(.025f);
        Check(Read<bool>("held"), "Releasing one action key keeps input held by its second binding independently of automatic throw timing");
        yield return new WaitForSecondsRealtime(.14f);
        // Holding through the hand-over long enough must produce a high throw.
        Check(!actor.HasBall && sim.Ball.High, "Second binding remains held at the existing high-throw decision time");
        // Releasing G, the last key still bound to the action, must clear held within one frame.
        Read<HashSet<KeyCode>>("qaControlsHeld").Remove(KeyCode.G); yield return null;
        Check(!Read<bool>("held"), "Final secondary release clears held action");
        yield return ControlsKeys(KeyCode.B); yield return ControlsKeys(KeyCode.P);
        Check(Read<GameObject>("pause").activeSelf, "Custom pause key opens pause");
        int pausedSteps = Read<int>("simulationSteps");
        yield return new WaitForSecondsRealtime(.4f);
        Check(Read<int>("simulationSteps") == pausedSteps, "Custom pause freezes actual simulation");
        yield return Screen("practice-remapped-pause");
        // The same remapped key must toggle pause off again, and steps must grow within 0.2 s.
        yield return ControlsKeys(KeyCode.P); yield return new WaitForSecondsRealtime(.2f);
        Check(!Read<GameObject>("pause").activeSelf && Read<int>("simulationSteps") > pausedSteps, "Custom pause key resumes simulation");
        // The practice hint text must name the custom keys while its object stays inactive.
        Check(Read<Text>("practiceHelpText").text.Contains("F / A") && Read<Text>("practiceHelpText").text.Contains("B / Y") && !Read<Text>("practiceHelpText").gameObject.activeSelf, "Practice hints follow custom keys while permanent legend stays hidden");
        Call("TogglePause"); Submit(Read<GameObject>("pause"), "HAUPTMENÜ");
        Submit(Read<GameObject>("menu"), "FREIES MATCH"); int normalStart = Read<int>("simulationSteps");
        // Same 721-step wait as the other match checks, with a 25-second real-time cap.
        float deadline = Time.realtimeSinceStartup + 25; while (Read<int>("simulationSteps") - normalStart < 721 && Time.realtimeSinceStartup < deadline) yield return null;
        report.normalSteps = Read<int>("simulationSteps") - normalStart;
        Check(report.normalSteps >= 721 && sim.RemainingSeconds < 90, "Ordinary match advances after custom input tests");
        yield return Screen("match-moving"); Call("TogglePause"); Submit(Read<GameObject>("pause"), "HAUPTMENÜ");
        Submit(Read<GameObject>("menu"), "STEUERUNG");
        // Only the persisted run restores defaults, so the first run leaves its custom layout
        // stored for the next process.
        if (persisted) {
            Submit(Read<GameObject>("help"), "STANDARD WIEDERHERSTELLEN");
            Check(Read<KeyboardBindings>("keyboardBindings").Get(KeyboardAction.Action, 0) == KeyCode.Space && Read<KeyboardBindings>("keyboardBindings").Get(KeyboardAction.Up, 1) == KeyCode.UpArrow, "Default restoration persists all original actions");
            yield return Screen("controls-default-restored");
        } else yield return Screen("controls-saved-for-restart");
        CheckControlsLayout();
        report.completed = true; File.WriteAllText(Path.Combine(path, "industrial-report.json"), JsonUtility.ToJson(report, true)); Application.Quit(report.errors == 0 ? 0 : 1);
    }

    /// <summary>
    /// Scenario for -qaHalftimeKickoff: plays into halftime, checks the frozen second-half kickoff
    /// setup with pause and its announcement, then the kickoff itself. With
    /// -qaHalftimeKickoffStaged the first half is cut short and the natural full-match tail is
    /// skipped.
    /// </summary>
    System.Collections.IEnumerator HalftimeKickoffReview(MatchSimulation sim, string path) {
        EventSystem.current.GetComponent<StandaloneInputModule>().enabled = false;
        bool staged = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaHalftimeKickoffStaged") >= 0;
        Submit(Read<GameObject>("menu"), "FREIES MATCH");
        // One deadline 460 real seconds away caps this wait and every later phase wait, so all
        // phases share that budget.
        int started = Read<int>("simulationSteps"); float deadline = Time.realtimeSinceStartup + 460; while ((Read<int>("simulationSteps") - started < 721 || sim.ElapsedSeconds < 12) && Time.realtimeSinceStartup < deadline) yield return null;
        Check(sim.Half == 1 && sim.ElapsedSeconds >= 12 && sim.RemainingSeconds < 90, "Ordinary first-half gameplay advances before halftime probe");
        yield return Screen("first-half-playing");
        // Sets the simulation's remaining time to 0.6 s through reflection so halftime comes
        // almost at once.
        if (staged) typeof(MatchSimulation).GetProperty("RemainingSeconds").SetValue(sim, .6f);
        while (sim.Phase != MatchPhase.HalfTime && Time.realtimeSinceStartup < deadline) yield return null;
        Check(sim.Phase == MatchPhase.HalfTime && sim.Half == 1, "First-half expiry enters halftime");
        // Only the unstaged run can require a full ninety seconds of first-half play.
        if (!staged) Check(sim.ElapsedSeconds >= 90f, "Natural first half completes ninety playing seconds");
        report.normalSteps = Read<int>("simulationSteps") - started;
        // Scores at halftime are kept to prove the kickoff keeps them.
        int homeScore = sim.Score[0], awayScore = sim.Score[1];
        yield return Screen("halftime");
        while (sim.Phase == MatchPhase.HalfTime && Time.realtimeSinceStartup < deadline) yield return null;
        // The second half must open in Ready with the full 90 seconds, no owner, and the ball at
        // rest at the origin.
        Check(sim.Phase == MatchPhase.Ready && sim.Half == 2 && sim.RemainingSeconds == 90 && sim.Ball.Owner == -1 && sim.Ball.Position == Vector2.zero && sim.Ball.Velocity == Vector2.zero,
            "Second half starts with stationary neutral center ball and stopped clock");
        // Player positions are snapshotted here and compared each frame during Ready.
        Vector2[] positions = new Vector2[sim.Players.Length];
        for (int i = 0; i < positions.Length; i++) positions[i] = sim.Players[i].Position;
        // eventCounts slot 10 is compared later; it must rise by exactly one at kickoff.
        int kickoffCount = Read<int[]>("eventCounts")[10];
        float elapsed = sim.ElapsedSeconds;
        yield return new WaitForSecondsRealtime(.3f); Call("TogglePause");
        // Screen waits 0.8 s while paused; the animation time read here must be unchanged
        // afterwards.
        float animation = Read<float>("halftimeAnimationTime");
        yield return Screen("second-half-kickoff-paused");
        Check(sim.Phase == MatchPhase.Ready && sim.RemainingSeconds == 90 && sim.ElapsedSeconds == elapsed && sim.Ball.Position == Vector2.zero && sim.Ball.Owner == -1, "Pause freezes actual second-half kickoff setup and clock");
        Check(Read<float>("halftimeAnimationTime") == animation, "Pause freezes kickoff announcement animation");
        Submit(Read<GameObject>("pause"), "WEITERSPIELEN");
        // 0.1 s after resuming, the announcement group must be active at full alpha with both
        // texts fitting their rects.
        yield return new WaitForSecondsRealtime(.1f);
        CanvasGroup group = Read<CanvasGroup>("halftimeGroup"); Text title = Read<Text>("halftimeCaption");
        Check(group.gameObject.activeSelf && group.alpha > .99f && Read<Text>("halftimeTitle").text == "2. HALBZEIT" && title.text == "ANSTOSS AM MITTELPUNKT" && title.preferredHeight <= title.rectTransform.rect.height && title.preferredWidth <= title.rectTransform.rect.width, "Visible kickoff announcement fits and names center restart");
        // Captured directly rather than through Screen, which would first wait 0.8 s and also run
        // the button checks and label recording.
        yield return new WaitForEndOfFrame(); report.screens.Add("second-half-kickoff");
        ScreenCapture.CaptureScreenshot(Path.Combine(path, "second-half-kickoff.png"));
        bool still = true;
        // Checked every frame until Ready ends: any clock, ball or player movement, or player
        // velocity, clears still for good.
        while (sim.Phase == MatchPhase.Ready && Time.realtimeSinceStartup < deadline) {
            if (sim.RemainingSeconds != 90 || sim.ElapsedSeconds != elapsed || sim.Ball.Position != Vector2.zero || sim.Ball.Owner != -1) still = false;
            for (int i = 0; i < positions.Length; i++) if (sim.Players[i].Position != positions[i] || sim.Players[i].Velocity != Vector2.zero) still = false;
            yield return null;
        }
        Check(still, "Ball, full formation and match clock remain stationary throughout ready phase");
        // Ready must have turned into Playing with the score unchanged and exactly one more
        // kickoff event.
        Check(sim.Phase == MatchPhase.Playing && sim.Half == 2 && sim.Score[0] == homeScore && sim.Score[1] == awayScore && Read<int[]>("eventCounts")[10] == kickoffCount + 1,
            "One real second-half kickoff resumes play with preserved score");
        yield return new WaitForSecondsRealtime(1.1f);
        // 1.1 s later the announcement must be gone and both clocks moving.
        Check(!group.gameObject.activeSelf && sim.RemainingSeconds < 90 && sim.ElapsedSeconds > elapsed, "Kickoff announcement clears and second-half playing clock advances");
        yield return Screen("second-half-playing");
        if (!staged) {
            while (sim.Phase != MatchPhase.Finished && Time.realtimeSinceStartup < deadline) yield return null;
            // Natural completion means zero remaining time and at least 180 elapsed seconds in
            // half two.
            Check(sim.Phase == MatchPhase.Finished && sim.Half == 2 && sim.RemainingSeconds == 0 && sim.ElapsedSeconds >= 180f, "Natural match completes both ninety-second halves");
            // The result text must contain the score formatted as two-digit "home : away",
            // matching the HUD format.
            yield return Screen("natural-result"); Check(Read<GameObject>("result").activeSelf && Read<Text>("resultText").text.Contains(sim.Score[0].ToString("00") + " : " + sim.Score[1].ToString("00")), "Compact result shows the actual completed match score");
            Submit(Read<GameObject>("result"), "REVANCHE"); yield return new WaitForSecondsRealtime(1.1f);
            Check(sim.Half == 1 && sim.RemainingSeconds < 90 && sim.Score[0] == 0 && sim.Score[1] == 0, "Rematch retains original first-half kickoff and fresh score");
        }
        // Pausing and choosing the main menu must hide the HUD and the kickoff group.
        Call("TogglePause"); Submit(Read<GameObject>("pause"), "HAUPTMENÜ"); yield return Screen("home-return");
        Check(Read<GameObject>("menu").activeSelf && !Read<GameObject>("hud").activeSelf && !group.gameObject.activeSelf, "Home return clears kickoff presentation");
        report.completed = true; File.WriteAllText(Path.Combine(path, "industrial-report.json"), JsonUtility.ToJson(report, true)); Application.Quit(report.errors == 0 ? 0 : 1);
    }

    /// <summary>
    /// Runs once after the first scene loads; without the -qaIndustrialReview argument, or when no
    /// GameApp exists, nothing is attached.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)] static void Attach() {
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaIndustrialReview") < 0) return;
        GameApp app = FindFirstObjectByType<GameApp>(); if (app != null) app.gameObject.AddComponent<QaIndustrialReview>();
    }
    /// <summary>
    /// Reads a private instance field of GameApp by exact name; a wrong name makes GetField return
    /// null and the call throws, and a wrong T throws on the cast.
    /// </summary>
    T Read<T>(string name) { return (T)typeof(GameApp).GetField(name, Private).GetValue(app); }
    /// <summary>
    /// Invokes a parameterless private GameApp method by exact name.
    /// </summary>
    void Call(string name) { typeof(GameApp).GetMethod(name, Private).Invoke(app, null); }
    /// <summary>
    /// Records the result and never throws, so a scenario keeps running after a failure; failures
    /// also log an error tagged INDUSTRIAL_QA and raise the exit code through report.errors.
    /// </summary>
    void Check(bool good, string message) {
        report.checks.Add((good ? "PASS " : "FAIL ") + message); if (!good) { report.errors++; Debug.LogError("INDUSTRIAL_QA " + message); }
    }
    /// <summary>
    /// Finds the first button under root with this exact name that is active in the hierarchy,
    /// records a check that it exists and is interactable, then selects it and sends a submit event
    /// as keyboard or gamepad confirm would.
    /// </summary>
    void Submit(GameObject root, string name) {
        Button b = null; foreach (var c in root.GetComponentsInChildren<Button>(true)) if (c.name == name && c.gameObject.activeInHierarchy) { b = c; break; }
        // When no active button matches, the failed check is the only effect and nothing is
        // submitted.
        Check(b != null && b.interactable, "Enabled route " + name); if (b == null) return;
        EventSystem.current.SetSelectedGameObject(b.gameObject);
        ExecuteEvents.Execute<ISubmitHandler>(b.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
    }
    /// <summary>
    /// Waits 0.8 real seconds and then to the end of the frame so transitions settle and rendering
    /// is finished, then runs the layout checks, records every non-empty canvas label under this
    /// name and saves name.png into the capture directory.
    /// </summary>
    System.Collections.IEnumerator Screen(string name) {
        yield return new WaitForSecondsRealtime(.8f); yield return new WaitForEndOfFrame();
        CheckButtonLayout(name);
        // Screens whose name starts with "training" also get the training panel insets.
        if (name.StartsWith("training")) CheckTrainingInsets();
        report.screens.Add(name);
        foreach (Text t in Read<Canvas>("canvas").GetComponentsInChildren<Text>()) if (!string.IsNullOrEmpty(t.text)) report.labels.Add(name + ": " + t.text);
        ScreenCapture.CaptureScreenshot(Path.Combine(Read<string>("captureDirectory"), name + ".png"));
    }
    /// <summary>
    /// Every active button with non-empty child text must fit its preferred size within one unit;
    /// while the HUD is active it also checks HUD frame insets, the five armor compartments, the
    /// hidden control legend, the portrait's placement and the live status texts.
    /// </summary>
    void CheckButtonLayout(string page) {
        foreach (Button b in Read<Canvas>("canvas").GetComponentsInChildren<Button>()) {
            if (!b.gameObject.activeInHierarchy) continue;
            Text text = b.GetComponentInChildren<Text>(); if (text == null || string.IsNullOrEmpty(text.text)) continue;
            report.buttonLayoutSamples++;
            float renderedHeight = text.preferredHeight, renderedWidth = text.preferredWidth;
            Rect textRect = text.rectTransform.rect;
            report.maximumButtonTextHeight = Mathf.Max(report.maximumButtonTextHeight, renderedHeight);
            // Clearance is spare height above the preferred text height; a 40-unit rect holding
            // 28-unit text gives 12, and the report keeps the smallest seen, which goes negative
            // when text overflows.
            report.minimumButtonTextClearance = Mathf.Min(report.minimumButtonTextClearance, textRect.height - renderedHeight);
            Check(renderedHeight <= textRect.height + 1f && renderedWidth <= textRect.width + 1f,
                "Button text fits " + page + " / " + b.name);
        }
        // HUD checks apply only while the HUD object itself is active.
        if (!Read<GameObject>("hud").activeSelf) return;
        CheckChildrenInsets(Read<GameObject>("hud").transform.Find("Energy") as RectTransform, 24f);
        CheckChildrenInsets(Read<GameObject>("hud").transform.Find("Score") as RectTransform, 24f);
        Transform armor = Read<GameObject>("hud").transform.Find("Score/HUD compartment armor");
        // Exactly five children must exist under the armor; each must ignore raycasts and use the
        // same _ArmorTex asset that Resources loads.
        Check(armor != null && armor.childCount == 5, "Five contiguous decorative HUD compartments retained");
        if (armor != null) foreach (Transform compartment in armor) {
            Check(!compartment.GetComponent<Image>().raycastTarget && compartment.GetComponent<Image>().material.GetTexture("_ArmorTex") == Resources.Load<Texture2D>("Art/ReferenceHudArmor"), "Reference armor art remains decorative " + compartment.name);
        }
        Check(!Read<Text>("practiceHelpText").gameObject.activeSelf, "Permanent control legend is hidden " + page);
        RawImage portrait = Read<RawImage>("selectedAthletePortrait");
        Transform status = Read<GameObject>("hud").transform.Find("Energy");
        // The portrait must sit under the Energy frame and its direct parent's Image must be
        // disabled, so only the outer frame is drawn.
        Check(portrait.transform.IsChildOf(status) && !portrait.transform.parent.GetComponent<Image>().enabled, "Portrait and live status share one outer frame " + page);
        foreach (string itemName in new[] { "energyText", "healthText", "staminaText", "coinText" }) {
            Text item = Read<Text>(itemName);
            Check(item.preferredHeight <= item.rectTransform.rect.height + 1f,
                "Live HUD text fits " + itemName + " / " + page);
        }
    }
    /// <summary>
    /// Checks direct children only: each enabled graphic other than "Neon Inlay" must lie inside
    /// the parent rect shrunk by inset on all four sides (0.1 tolerance), and text children must
    /// fit their rect; the message carries preferred and available sizes for diagnosis.
    /// </summary>
    void CheckChildrenInsets(RectTransform parent, float inset) {
        Vector3[] corners = new Vector3[4];
        foreach (Transform child in parent) {
            Graphic g = child.GetComponent<Graphic>(); if (g == null || !g.enabled || child.name == "Neon Inlay") continue;
            g.rectTransform.GetWorldCorners(corners);
            Vector3 lower = parent.InverseTransformPoint(corners[0]), upper = parent.InverseTransformPoint(corners[2]);
            Rect bounds = parent.rect;
            Check(lower.x >= bounds.xMin + inset - .1f && upper.x <= bounds.xMax - inset + .1f && lower.y >= bounds.yMin + inset - .1f && upper.y <= bounds.yMax - inset + .1f,
                "Visible frame clearance " + parent.name + " / " + child.name);
            Text text = g as Text;
            if (text != null && !string.IsNullOrEmpty(text.text))
                Check(text.preferredHeight <= text.rectTransform.rect.height + 1f && text.preferredWidth <= text.rectTransform.rect.width + 1f,
                    "Frame content fits " + parent.name + " / " + text.text.Replace('\n',' ') + " preferred=" + text.preferredWidth.ToString("F1") + "x" + text.preferredHeight.ToString("F1") +
                    " available=" + text.rectTransform.rect.width.ToString("F1") + "x" + text.rectTransform.rect.height.ToString("F1"));
        }
    }
    /// <summary>
    /// Training page panels need 32-unit insets, the portrait frame 14 and each named stat row 20;
    /// the portrait must be exactly 306 square and every stat fill at most 208 wide and exactly 12
    /// tall.
    /// </summary>
    void CheckTrainingInsets() {
        Transform page = Read<GameObject>("trainingPage").transform;
        RectTransform left = page.Find("Selected Athlete") as RectTransform, right = page.Find("Training Console") as RectTransform;
        CheckChildrenInsets(left, 32); CheckChildrenInsets(right, 32);
        CheckChildrenInsets(left.Find("Portrait Frame") as RectTransform, 14);
        foreach (string row in new[] { "TEMPO", "WURFKRAFT", "AUFPRALL" }) CheckChildrenInsets(right.Find(row) as RectTransform, 20);
        RawImage portrait = Read<RawImage>("selectedPortrait"); Check(portrait.rectTransform.rect.width == portrait.rectTransform.rect.height && portrait.rectTransform.rect.width == 306, "Larger training portrait keeps square proportions");
        foreach (Image fill in Read<Image[]>("trainingStatFills")) Check(fill.rectTransform.rect.width <= 208f && fill.rectTransform.rect.height == 12f, "Refreshed stat fill stays inside resized bar");
    }
    /// <summary>
    /// Waits one frame before reading GameApp fields, then validates the isolated career setup,
    /// shows the home menu and runs one scenario chosen by flag.
    /// </summary>
    System.Collections.IEnumerator Start() {
        yield return null;
        app = GetComponent<GameApp>(); arena = Read<ArenaView>("arena"); string path = Read<string>("captureDirectory"); Directory.CreateDirectory(path);
        MatchSimulation sim = Read<MatchSimulation>("simulation"); CareerProgress career = Read<CareerProgress>("career");
        // The directory of the path following -careerPath must equal the capture directory; if
        // -careerPath is absent, IndexOf gives -1 and argument 0, the executable path, is compared
        // instead.
        Check(Read<bool>("qa") && Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-careerPath") + 1]) == path, "Isolated QA career required");
        Call("ShowMenu");
        // Flags are tried in this order and the first match runs its scenario and ends Start, so
        // later flags in the list are ignored.
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaControlsRebind") >= 0) { yield return ControlsRebindReview(sim, path); yield break; }
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaHalftimeKickoff") >= 0) { yield return HalftimeKickoffReview(sim, path); yield break; }
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaCompactMenus") >= 0) { yield return CompactMenusReview(sim, career, path); yield break; }
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaMenuPresentation") >= 0) { yield return MenuPresentationReview(sim, career, path); yield break; }
        // Compact pause scenario, run inline: pause freezes a real match, resume continues it,
        // restart resets it, the main-menu route works, and practice reset resumes practice.
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaCompactPause") >= 0) {
            Submit(Read<GameObject>("menu"), "FREIES MATCH"); yield return new WaitForSecondsRealtime(6);
            Check(Read<int>("simulationSteps") > 200 && sim.RemainingSeconds < 90, "Actual match advances before pause");
            // Steps, clock and ball position are snapshotted at the pause to be compared after the
            // capture's wait.
            Call("TogglePause"); int pausedSteps = Read<int>("simulationSteps"); float pausedTime = sim.RemainingSeconds; Vector2 pausedBall = sim.Ball.Position;
            yield return Screen("compact-pause");
            Check(Read<int>("simulationSteps") == pausedSteps && sim.RemainingSeconds == pausedTime && sim.Ball.Position == pausedBall, "Pause retains actual match clock and ball without simulation steps");
            CheckPauseLayout();
            Submit(Read<GameObject>("pause"), "WEITERSPIELEN"); yield return new WaitForSecondsRealtime(2);
            // Two seconds of play after resuming must add more than 60 steps.
            Check(!Read<GameObject>("pause").activeSelf && Read<int>("simulationSteps") > pausedSteps + 60, "Resume continues actual simulation");
            Call("TogglePause"); Submit(Read<GameObject>("pause"), "MATCH NEU STARTEN");
            // Checked at once after the restart: score 0 to 0 and a full 90 seconds.
            Check(!Read<GameObject>("pause").activeSelf && sim.Score[0] == 0 && sim.Score[1] == 0 && sim.RemainingSeconds == 90, "Existing restart resets score and time and dismisses pause");
            yield return new WaitForSecondsRealtime(4); Call("TogglePause");
            yield return Screen("compact-pause-reopened"); CheckPauseLayout();
            Submit(Read<GameObject>("pause"), "HAUPTMENÜ"); Check(Read<GameObject>("menu").activeSelf && !Read<GameObject>("pause").activeSelf && !Read<GameObject>("hud").activeSelf, "Existing main-menu route closes pause and HUD");
            Submit(Read<GameObject>("menu"), "ÜBEN"); yield return new WaitForSecondsRealtime(1); Call("TogglePause");
            yield return Screen("compact-practice-pause"); CheckPauseLayout();
            // The reset button is found through its text's parent Button, since Submit only works
            // with a button name.
            Text reset = Read<Text>("practiceResetText"); Submit(Read<GameObject>("pause"), reset.GetComponentInParent<Button>().name);
            Check(sim.Practice && !Read<GameObject>("pause").activeSelf, "Existing practice reset resumes practice");
            Call("TogglePause"); Submit(Read<GameObject>("pause"), "HAUPTMENÜ");
            report.completed = true; File.WriteAllText(Path.Combine(path, "industrial-report.json"), JsonUtility.ToJson(report, true)); Application.Quit(report.errors == 0 ? 0 : 1);
            yield break;
        }
        // Reached by the default run and the other flags: the arena must show no spectators or
        // crowd geometry.
        report.spectatorCount = arena.StadiumSpectatorCount;
        Check(arena.StadiumSpectatorCount == 0 && arena.MeshyCrowdFanCount == 0 && arena.StadiumCrowdRendererCount == 0, "No spectators or crowd geometry");
        // Actor slots 0 to 17 are probed and each found one is counted; exactly 18 must exist.
        for (int p = 0; p < 18; p++) if (arena.TryGetMeshyActor(p, out _)) report.actorCount++;
        Check(report.actorCount == 18, "All eighteen existing athlete instances retained");
        // Executable-defaults run: the two graphics arguments must be absent and the models and
        // portrait atlas still enabled.
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaExeDefaults") >= 0) {
            string[] args = System.Environment.GetCommandLineArgs();
            Check(System.Array.IndexOf(args, "-meshyAthletes") < 0 && System.Array.IndexOf(args, "-closeMatchCamera") < 0,
                "Executable defaults tested without legacy graphics activation arguments");
            Check(GameApp.MeshyAthletesEnabled && Read<bool>("meshyTrainingPortraits"), "Default executable uses original Meshy models and portrait atlas");
            Check(Resources.Load<MeshyCrowdCatalog>("MeshyCrowd/Crowd") == null, "Public package excludes the unused removed-spectator catalog");
        }
        // Surface run: checks the shared panel mesh, texture assignment and tiling on named
        // renderers, lamp and plate counts, and that decorative enclosures have no colliders.
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaReferenceSurfaces") >= 0) {
            Mesh panel = (Mesh)typeof(ArenaView).GetField("industrialPanelMesh", Private).GetValue(arena);
            float activeHalfX = 0f;
            // Widest |x| among vertices on the top face (y at least 0.499).
            foreach (Vector3 v in panel.vertices) if (v.y >= .499f) activeHalfX = Mathf.Max(activeHalfX, Mathf.Abs(v.x));
            // With activeHalfX = 0.5 this gives (2.25 - 2.224) * 1.625 ≈ 0.042, below the 0.08
            // limit; narrower top faces widen the gap.
            float gapWidth = (2.25f - 2.224f * activeHalfX * 2f) * 1.625f;
            Check(gapWidth < .08f, "Floor top faces have fine joints, not broad missing strips: " + gapWidth.ToString("F4"));
            int invertedPanelTriangles = 0; Vector3[] verts = panel.vertices; int[] tris = panel.triangles;
            for (int t = 0; t < tris.Length; t += 3) {
                Vector3 a = verts[tris[t]], b = verts[tris[t + 1]], c = verts[tris[t + 2]];
                // Counts a triangle as inverted when its winding normal points toward the mesh's
                // local origin; a + b + c is three times the centroid, so the sign matches a
                // centroid test.
                if (Vector3.Dot(Vector3.Cross(b - a, c - a), a + b + c) < -.00001f) invertedPanelTriangles++;
            }
            Check(invertedPanelTriangles == 0, "Decorative machined panels render all outward faces");
            int plates = 0, wall = 0, stripe = 0, cyan = 0, amber = 0, housing = 0;
            // The match-reference flag swaps the expected wall texture, drops the exact wall
            // tiling test and adds a texel-isotropy test.
            bool matchReference = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaMatchReference") >= 0;
            Texture2D courtTexture = Resources.Load<Texture2D>("Art/ArenaFloorSteel");
            Texture2D serviceTexture = Resources.Load<Texture2D>("Art/IndustrialSteelAlbedo");
            Texture2D wallTexture = Resources.Load<Texture2D>(matchReference ? "Art/MatchReferenceSteel" : "Art/ReferenceHudArmor");
            Check(courtTexture != null && serviceTexture != null && wallTexture != null, "Required court and wall surface textures loaded");
            // Includes inactive renderers; the counts are by exact object name.
            foreach (Renderer r in arena.GetComponentsInChildren<Renderer>(true)) {
                if (r.name == "Machined court plate") plates++;
                if (r.name == "Scratched wall armor") {
                    wall++;
                    Material wallMaterial = r.sharedMaterial;
                    // Without matchReference the wall must also use tiling (0.68, 0.36) and offset
                    // (0.15, 0.30) exactly.
                    Check(wallMaterial.GetTexture("_BaseColorMap") == wallTexture
                        && (matchReference || (wallMaterial.GetTextureScale("_BaseColorMap") == new Vector2(.68f, .36f)
                        && wallMaterial.GetTextureOffset("_BaseColorMap") == new Vector2(.15f, .30f))),
                        "Wall armor uses the reviewed material surface");
                }
                if (r.name == "Wall lamp housing") housing++;
                if (r.name == "Cyan wall lamp lens") cyan++;
                if (r.name == "Amber wall lamp lens") amber++;
                if (r.name == "Amber hazard stripe") stripe++;
                bool sideServiceFloor = r.name == "Machinery service deck" || r.name == "End service floor";
                bool goalServiceFloor = r.name == "Goal service housing";
                if (r.name == "Machined court plate" || sideServiceFloor || goalServiceFloor) {
                    Check(r.sharedMaterial.GetTexture("_BaseColorMap") == (r.name == "Machined court plate" ? courtTexture : serviceTexture), "Reviewed fine scratched steel surface " + r.name);
                }
                if (matchReference && (r.name == "Machined court plate" || sideServiceFloor || goalServiceFloor || r.name == "Scratched wall armor")) {
                    Material m = r.sharedMaterial; Vector2 uvScale = m.GetTextureScale("_BaseColorMap"); Vector3 worldScale = r.transform.lossyScale;
                    // Floors compare x against world z, walls against world y, as the axis the
                    // texture's v direction runs along.
                    float worldAlong = (r.name == "Machined court plate" || sideServiceFloor) ? worldScale.z : worldScale.y;
                    Texture baseTexture = m.GetTexture("_BaseColorMap");
                    // World size of one texel is extent over tiling times pixels; scale 2 with
                    // tiling 1 on a 1024 texture gives about 0.00195, and both axes must agree
                    // within 1.5%.
                    float xTexelWorld = Mathf.Abs(worldScale.x / (uvScale.x * baseTexture.width));
                    float yTexelWorld = Mathf.Abs(worldAlong / (uvScale.y * baseTexture.height));
                    Check(Mathf.Abs(xTexelWorld - yTexelWorld) <= xTexelWorld * .015f, "Steel wear has isotropic world texels " + r.name);
                    Check(m.GetTexture("_NormalMap") == null && m.GetTexture("_MaskMap") == null, "Revised surfaces do not borrow unrelated marbled detail maps");
                }
            }
            // Exactly 91 court plates; the wall armor and stripe counts only need to exceed 90.
            Check(plates == 91 && wall > 90 && stripe > 90, "Existing court plates and segmented industrial wall details retained");
            // Exact counts: 72 lamp housings split evenly into 36 cyan and 36 amber lenses.
            Check(housing == 72 && cyan == 36 && amber == 36, "Short framed cyan and amber wall lamps retained across all enclosure bays");
            foreach (Transform t in arena.GetComponentsInChildren<Transform>(true)) {
                if (t.name == "Industrial side enclosure" || t.name == "Industrial end enclosure") {
                    Check(t.GetComponentsInChildren<Collider>(true).Length == 0, "Decorative wall enclosure has no physics colliders");
                }
            }
        }
        CircuitAudio sound = Read<CircuitAudio>("sound");
        // Reads CircuitAudio's private ambience source; it must exist, have a clip and loop.
        AudioSource ambience = (AudioSource)typeof(CircuitAudio).GetField("ambience", Private).GetValue(sound);
        Check(ambience != null && ambience.clip != null && ambience.loop, "Audience ambience retained independently of visuals");
        // Each clip must load from Resources/Audio by this exact name.
        foreach (string clip in new[] { "crowd_goal", "crowd_tackle", "crowd_end" })
            Check(Resources.Load<AudioClip>("Audio/" + clip) != null, "Retained " + clip);
        // Marked HUD run: 12 s of real match, then goal camera fixtures, then the return home.
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaMarkedHud") >= 0) {
            Submit(Read<GameObject>("menu"), "FREIES MATCH"); yield return Screen("match-ready");
            int start = Read<int>("simulationSteps"); yield return new WaitForSecondsRealtime(12);
            report.normalSteps = Read<int>("simulationSteps") - start; Check(report.normalSteps > 600, "Actual normal match advances before goal view fixtures");
            yield return Screen("match-moving"); Call("TogglePause");
            yield return GoalViews(sim);
            yield return Screen("pause"); Submit(Read<GameObject>("pause"), "HAUPTMENÜ");
            Check(Read<GameObject>("menu").activeSelf && !Read<GameObject>("hud").activeSelf, "Return hides match displays");
            report.completed = true; File.WriteAllText(Path.Combine(path, "industrial-report.json"), JsonUtility.ToJson(report, true)); Application.Quit(report.errors == 0 ? 0 : 1); yield break;
        }
        // Training run: each squad card is selected and captured, squad slot 5 gets 200 extra
        // coins, then each training button is submitted five times.
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaTrainingInsets") >= 0) {
            Submit(Read<GameObject>("menu"), "LIGA & TRAINING"); Submit(Read<GameObject>("management"), "KADER & TRAINING");
            Button[] buttons = Read<Button[]>("squadButtons");
            for (int i = 0; i < buttons.Length; i++) {
                EventSystem.current.SetSelectedGameObject(buttons[i].gameObject);
                ExecuteEvents.Execute<ISubmitHandler>(buttons[i].gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                yield return Screen("training-" + i);
            }
            // Slot 5 is selected again because the loop above left the last card selected.
            EventSystem.current.SetSelectedGameObject(buttons[5].gameObject); ExecuteEvents.Execute<ISubmitHandler>(buttons[5].gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            career.AddCoins(200); Call("RefreshTraining"); yield return Screen("training-purchase-ready");
            foreach (Button button in Read<Button[]>("trainingButtons"))
                for (int press = 0; press < 5; press++) ExecuteEvents.Execute<ISubmitHandler>(button.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            // Fifteen purchases across three buttons must leave 65 coins, 135 spent from the 200
            // added, with all three stats of slot 5 at 5.
            Check(career.Coins == 65 && career.Data.Squad[5].Speed == 5 && career.Data.Squad[5].Throw == 5 && career.Data.Squad[5].Impact == 5, "Fifteen actual isolated training purchases debit 135 of 200 fixture coins");
            yield return Screen("training-maximum");
            report.completed = true; File.WriteAllText(Path.Combine(path, "industrial-report.json"), JsonUtility.ToJson(report, true)); Application.Quit(report.errors == 0 ? 0 : 1); yield break;
        }
        // Default run: home, optional home focus review, each menu page, practice and its pause, a
        // 24 s match with HUD checks, goal fixtures and the return home.
        yield return Screen("home");
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaHomeReferenceReview") >= 0) yield return HomeFocusReview();
        Submit(Read<GameObject>("menu"), "STEUERUNG"); Check(Read<GameObject>("help").activeInHierarchy, "Help opens");
        yield return Screen("help"); Submit(Read<GameObject>("help"), "VERSTANDEN");
        Submit(Read<GameObject>("menu"), "EINSTELLUNGEN"); Check(Read<GameObject>("options").activeInHierarchy, "Settings opens");
        yield return Screen("settings"); Submit(Read<GameObject>("options"), "ZURÜCK");
        Submit(Read<GameObject>("menu"), "LIGA & TRAINING"); Check(Read<GameObject>("leaguePage").activeInHierarchy, "League opens");
        yield return Screen("league");
        Submit(Read<GameObject>("management"), "KADER & TRAINING"); Check(Read<GameObject>("trainingPage").activeInHierarchy, "Training opens");
        yield return Screen("training");
        Submit(Read<GameObject>("management"), "BANK & TRANSFERS"); Check(Read<GameObject>("rosterPage").activeInHierarchy, "Reserve transfer group-training page retained");
        yield return Screen("reserves"); Submit(Read<GameObject>("management"), "HAUPTMENÜ");
        Submit(Read<GameObject>("menu"), "ÜBEN"); Check(sim.Practice, "Practice route retained");
        yield return Screen("practice"); Call("TogglePause"); yield return Screen("practice-pause"); Submit(Read<GameObject>("pause"), "HAUPTMENÜ");
        Submit(Read<GameObject>("menu"), "FREIES MATCH"); yield return Screen("match-ready");
        // 24 real seconds must produce more than 600 steps outside practice.
        int before = Read<int>("simulationSteps"); yield return new WaitForSecondsRealtime(24);
        report.normalSteps = Read<int>("simulationSteps") - before; Check(report.normalSteps > 600 && !sim.Practice, "Normal moving match continues with existing simulation");
        // With executable defaults the camera must be perspective with a 32.91 field of view
        // within 0.001.
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-qaExeDefaults") >= 0)
            Check(!arena.GameCamera.orthographic && Mathf.Abs(arena.GameCamera.fieldOfView - 32.91f) < .001f, "Default executable uses the approved close match camera during ordinary gameplay");
        Check(Read<Text>("leftScore").text == sim.Score[0].ToString("00") && Read<Text>("rightScore").text == sim.Score[1].ToString("00"), "Actual score HUD retained");
        Check(Read<Text>("healthText").text.Length > 0 && Read<Text>("staminaText").text.Length > 0
            && Read<Text>("coinText").text.Length > 0 && Read<RawImage>("selectedAthletePortrait").texture != null,
            "Health endurance coins and selected portrait retained");
        // Exact float comparison with 32.91, done whether or not the defaults flag is set.
        Check(arena.GameCamera.fieldOfView == 32.91f, "Current fixed match camera retained");
        yield return Screen("match-moving"); Call("TogglePause");
        yield return GoalViews(sim);
        yield return Screen("pause"); Submit(Read<GameObject>("pause"), "HAUPTMENÜ");
        Check(Read<GameObject>("menu").activeSelf && !Read<GameObject>("hud").activeSelf, "Return home clears gameplay HUD");
        yield return Screen("home-return"); Check(string.IsNullOrEmpty(career.SaveError), "Isolated career remains writable");
        report.completed = true; File.WriteAllText(Path.Combine(path, "industrial-report.json"), JsonUtility.ToJson(report, true)); Application.Quit(report.errors == 0 ? 0 : 1);
    }
    /// <summary>
    /// Pause plate at most 620 by 350 and centered, children inset 32, first Text titled "PAUSE",
    /// exactly three buttons 52 to 56 tall, 12 to 16 apart, with 32 to 48 units left below.
    /// </summary>
    void CheckPauseLayout() {
        RectTransform content = Read<GameObject>("pause").transform.Find("Content") as RectTransform;
        Check(content.rect.width <= 620 && content.rect.height <= 350 && content.anchoredPosition == Vector2.zero, "Pause is compact and centered independently of aspect ratio");
        CheckChildrenInsets(content, 32);
        Text title = content.GetComponentInChildren<Text>();
        // Treats anchoredPosition.x as the left edge: a 400-wide title at x 100 inside a 600-wide
        // plate has its center at 300, matching the plate's 300.
        Check(title.text == "PAUSE" && title.alignment == TextAnchor.MiddleCenter && Mathf.Abs(title.rectTransform.anchoredPosition.x + title.rectTransform.rect.width * .5f - content.rect.width * .5f) < .1f, "Pause title is centered with clear top padding");
        Button[] actions = content.GetComponentsInChildren<Button>();
        Check(actions.Length == 3, "Three original pause actions retained");
        for (int i = 0; i < actions.Length; i++) {
            RectTransform action = (RectTransform)actions[i].transform;
            Check(action.rect.height >= 52 && action.rect.height <= 56 && Mathf.Abs(action.anchoredPosition.x + action.rect.width * .5f - content.rect.width * .5f) < .1f,
                "Pause action has uniform height and centered width " + i);
            if (i > 0) {
                RectTransform above = (RectTransform)actions[i - 1].transform;
                float gap = above.anchoredPosition.y - above.rect.height - action.anchoredPosition.y;
                Check(gap >= 12f && gap <= 16f, "Consistent gap between pause actions " + i);
            }
        }
        RectTransform last = (RectTransform)actions[actions.Length - 1].transform;
        // Same bottom-space formula as the compact dialog check, with a wider 32 to 48 range.
        float bottomPadding = content.rect.height + last.anchoredPosition.y - last.rect.height;
        Check(bottomPadding >= 32 && bottomPadding <= 48, "No large unused area below pause actions");
    }
    /// <summary>
    /// Home focus review: checks the seven buttons and the two reference images, then walks one
    /// button through normal, hover, exit, keyboard, pressed, disabled and reopened states with
    /// captures, reading the rim material's _Focus value each time.
    /// </summary>
    System.Collections.IEnumerator HomeFocusReview() {
        Transform menu = Read<GameObject>("menu").transform.Find("Menu Content");
        Button[] buttons = menu.GetComponentsInChildren<Button>();
        Check(buttons.Length == 7 && System.Array.Exists(buttons, b => b.name == "ÜBEN"), "All seven existing home actions retained");
        foreach (string art in new[] { "Reference header", "Reference title" }) {
            RawImage image = menu.Find(art).GetComponent<RawImage>();
            Check(image.texture.width == 1672 && image.texture.height == 941 && !image.raycastTarget, "Native reference texture dimensions and decorative hit testing " + art);
            // Aspect of the sampled part of the texture: a full uvRect on 1672 by 941 gives about
            // 1.777, and the image rect ratio must match within 0.001.
            float aspect = image.uvRect.width * image.texture.width / (image.uvRect.height * image.texture.height);
            Check(Mathf.Abs(image.rectTransform.rect.width / image.rectTransform.rect.height - aspect) < .001f, "Reference proportions retained " + art);
        }
        StandaloneInputModule input = EventSystem.current.GetComponent<StandaloneInputModule>();
        // The input module's state is saved and restored at the end, since this review runs inside
        // the default scenario, which still expects real input afterwards.
        bool inputEnabled = input.enabled; input.enabled = false;
        EventSystem.current.SetSelectedGameObject(null);
        PointerEventData pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        // Pointer exits on every button clear any hover left from earlier before the first
        // capture.
        foreach (Button button in buttons) ExecuteEvents.Execute<IPointerExitHandler>(button.gameObject, pointer, ExecuteEvents.pointerExitHandler);
        yield return Screen("home-normal");
        Button target = System.Array.Find(buttons, b => b.name == "FREIES MATCH");
        HomeButtonReferenceFocus focus = target.GetComponent<HomeButtonReferenceFocus>();
        Material material = (Material)typeof(HomeButtonReferenceFocus).GetField("glowMaterial", Private).GetValue(focus);
        // Passes only if selection is back on "LIGA & TRAINING" after the capture wait, although
        // it was cleared above, while the hovered-then-exited button shows no rim.
        Check(material.GetFloat("_Focus") == 0f && EventSystem.current.currentSelectedGameObject.name == "LIGA & TRAINING", "Unselected button has no focus rim while existing default selection remains");
        ExecuteEvents.Execute<IPointerEnterHandler>(target.gameObject, pointer, ExecuteEvents.pointerEnterHandler);
        yield return Screen("home-hover");
        Check(material.GetFloat("_Focus") > .99f, "Pointer entry reaches full cyan focus");
        ExecuteEvents.Execute<IPointerExitHandler>(target.gameObject, pointer, ExecuteEvents.pointerExitHandler);
        yield return Screen("home-mouseleave");
        Check(material.GetFloat("_Focus") == 0f, "Pointer exit clears focus");
        EventSystem.current.SetSelectedGameObject(target.gameObject); yield return Screen("home-keyboard-focus");
        Check(material.GetFloat("_Focus") > .99f, "Keyboard selection reaches full cyan focus");
        ExecuteEvents.Execute<IPointerDownHandler>(target.gameObject, pointer, ExecuteEvents.pointerDownHandler);
        yield return Screen("home-pressed");
        // Pressed focus must land in the narrow 0.67 to 0.69 band, the same 0.68 that
        // MenuFocusStates expects.
        Check(material.GetFloat("_Focus") > .67f && material.GetFloat("_Focus") < .69f, "Press retains a softer visible focus");
        ExecuteEvents.Execute<IPointerUpHandler>(target.gameObject, pointer, ExecuteEvents.pointerUpHandler);
        // Making the button non-interactable must drop its rim to zero even though it is still
        // selected.
        target.interactable = false; yield return Screen("home-disabled");
        Check(material.GetFloat("_Focus") == 0f, "Disabled action cannot retain an active focus rim");
        target.interactable = true; Read<GameObject>("menu").SetActive(false);
        // The menu is closed and reopened through ShowMenu with selection cleared to check nothing
        // carries over.
        EventSystem.current.SetSelectedGameObject(null); Call("ShowMenu"); yield return Screen("home-reopened");
        Check(material.GetFloat("_Focus") == 0f && Read<GameObject>("menu").activeSelf, "Reopened home clears previous focus and remains usable");
        input.enabled = inputEnabled;
    }
    /// <summary>
    /// Frame counts go into the report; focusedFrames shows how much of the run the window had
    /// focus.
    /// </summary>
    void Update() { report.frames++; if (Application.isFocused) report.focusedFrames++; }
    /// <summary>
    /// Hides pause, checks that end walls are culled by position, checks goal service hardware
    /// counts and placement, housing geometry, UVs and winding, then stages the ball at six goal
    /// positions and checks it stays in camera view before showing pause again.
    /// </summary>
    System.Collections.IEnumerator GoalViews(MatchSimulation sim) {
        Read<GameObject>("pause").SetActive(false);
        foreach (Transform t in arena.GetComponentsInChildren<Transform>()) {
            if (t.name != "Industrial end enclosure") continue;
            bool shouldCull = t.position.z < 0f;
            // A wall is drawn when its layer bit is in the camera's culling mask; the wall at
            // negative z must be excluded and the other kept.
            bool isRendered = (arena.GameCamera.cullingMask & (1 << t.gameObject.layer)) != 0;
            Check(isRendered != shouldCull, shouldCull ? "Near end wall is a camera cutaway" : "Far end wall remains visible");
            Check(t.GetComponentsInChildren<Collider>().Length == 0, "Decorative enclosure has no physics colliders");
        }
        foreach (string serviceName in new[] { "Goal service top strap", "Goal top bolt socket", "Goal top bolt cap", "Goal service clamp bolt socket" }) {
            int count = 0;
            foreach (Renderer service in arena.GetComponentsInChildren<Renderer>()) if (service.name == serviceName) {
                count++;
                Check(service.GetComponent<Collider>() == null && service.GetComponent<Light>() == null && service.isPartOfStaticBatch,
                    "Service hardware remains decorative and statically batched " + serviceName);
                bool attached = false;
                // Housings are paired with hardware in the same quadrant by comparing the signs of
                // x and z.
                foreach (Renderer housing in arena.GetComponentsInChildren<Renderer>()) if (housing.name == "Goal service housing" &&
                    Mathf.Sign(housing.bounds.center.x) == Mathf.Sign(service.bounds.center.x) &&
                    Mathf.Sign(housing.bounds.center.z) == Mathf.Sign(service.bounds.center.z)) {
                    // Bounds.Expand adds the amount to the size, so y grows 0.06 and z 0.225 per
                    // side while x is not widened.
                    Bounds expanded = housing.bounds; expanded.Expand(new Vector3(0f, .12f, .45f));
                    attached = service.bounds.min.x >= expanded.min.x && service.bounds.max.x <= expanded.max.x
                        && service.bounds.min.z >= expanded.min.z && service.bounds.max.z <= expanded.max.z
                        && service.bounds.min.y >= expanded.min.y && service.bounds.max.y <= expanded.max.y;
                }
                Check(attached, "Rendered service hardware stays on its closed housing and clear of goal opening " + serviceName);
            }
            // Straps need 8 renderers and every other hardware name 16.
            Check(count == (serviceName == "Goal service top strap" ? 8 : 16), "Four housings have complete service hardware " + serviceName);
        }
        foreach (Transform housing in arena.GetComponentsInChildren<Transform>()) if (housing.name == "Goal service housing") {
            // Inner x and front z faces come from local position minus half local scale; local x
            // 2.0 with scale 1.65 gives 1.175, inside the 0.03 tolerance of 1.1730769.
            float innerX = Mathf.Abs(housing.localPosition.x) - housing.localScale.x * .5f;
            float frontZ = Mathf.Abs(housing.localPosition.z) - housing.localScale.z * .5f;
            Check(Mathf.Abs(innerX - 1.1730769f) <= .03f && Mathf.Abs(frontZ - 14.6f) <= .01f,
                "Decorative service housing meets existing goal chassis and front");
            Renderer housingRenderer = housing.GetComponent<Renderer>();
            // Starts at float.MaxValue, so a housing with no side armor in its quadrant fails the
            // four-centimeter check.
            float armorToHousingGap = float.MaxValue;
            foreach (Renderer armor in arena.GetComponentsInChildren<Renderer>()) if (armor.name == "Goal side armor" &&
                Mathf.Sign(armor.bounds.center.x) == Mathf.Sign(housingRenderer.bounds.center.x) && Mathf.Sign(armor.bounds.center.z) == Mathf.Sign(housingRenderer.bounds.center.z)) {
                // Picks the housing face nearer the center line and the armor face farther from it
                // on the same side, whichever sign x has.
                float housingInnerX = housingRenderer.bounds.center.x > 0f ? housingRenderer.bounds.min.x : housingRenderer.bounds.max.x;
                float armorOuterX = armor.bounds.center.x > 0f ? armor.bounds.max.x : armor.bounds.min.x;
                armorToHousingGap = Mathf.Min(armorToHousingGap, Mathf.Abs(housingInnerX - armorOuterX));
            }
            Check(armorToHousingGap <= .04f, "Actual rendered goal armor and service housing join within four centimeters");
            float frontSurfaceX = float.MaxValue, armorSurfaceX = 0f;
            // Uses the goalHousingMesh field when it exists and holds a mesh, otherwise the shared
            // panel mesh.
            Mesh serviceMesh = (Mesh)typeof(ArenaView).GetField("goalHousingMesh", Private)?.GetValue(arena) ??
                (Mesh)typeof(ArenaView).GetField("industrialPanelMesh", Private).GetValue(arena);
            // Vertices with |z| at least 0.499 are taken as the front and back faces of a mesh
            // spanning ±0.5, transformed to world space.
            foreach (Vector3 v in serviceMesh.vertices) if (Mathf.Abs(v.z) >= .499f)
                frontSurfaceX = Mathf.Min(frontSurfaceX, Mathf.Abs(housing.TransformPoint(v).x));
            foreach (MeshFilter armor in arena.GetComponentsInChildren<MeshFilter>()) if (armor.name == "Goal side armor" &&
                Mathf.Sign(armor.transform.position.x) == Mathf.Sign(housing.position.x) && Mathf.Sign(armor.transform.position.z) == Mathf.Sign(housing.position.z)) {
                foreach (Vector3 v in armor.sharedMesh.vertices) if (Mathf.Abs(v.z) >= .499f)
                    armorSurfaceX = Mathf.Max(armorSurfaceX, Mathf.Abs(armor.transform.TransformPoint(v).x));
            }
            // The housing's front must reach the armor's outer face: at most 5 mm beyond it and at
            // most 12 cm short.
            float frontToArmorGap = frontSurfaceX - armorSurfaceX;
            Check(frontToArmorGap <= .005f && frontToArmorGap >= -.12f, "Actual front/back surface joins goal armor without beveled opening: " + frontToArmorGap.ToString("F4"));
            Vector3[] vertices = serviceMesh.vertices; int[] triangles = serviceMesh.triangles;
            Vector2[] uv = serviceMesh.uv; Vector3[] normals = serviceMesh.normals;
            Vector2 topMin = new Vector2(float.MaxValue, float.MaxValue), topMax = -topMin;
            Vector2 topUvMin = new Vector2(float.MaxValue, float.MaxValue), topUvMax = -topUvMin; int topCount = 0;
            // Top-face vertices are found by normal y above 0.99; their world xz and uv extents
            // are gathered.
            for (int i = 0; i < vertices.Length; i++) if (normals[i].y > .99f) {
                Vector3 world = housing.TransformPoint(vertices[i]); Vector2 planar = new Vector2(world.x, world.z);
                topMin = Vector2.Min(topMin, planar); topMax = Vector2.Max(topMax, planar);
                topUvMin = Vector2.Min(topUvMin, uv[i]); topUvMax = Vector2.Max(topUvMax, uv[i]); topCount++;
            }
            Vector2 topSize = topMax - topMin, topUvSize = topUvMax - topUvMin;
            Material serviceMaterial = housingRenderer.sharedMaterial; Vector2 serviceScale = serviceMaterial.GetTextureScale("_BaseColorMap");
            Texture serviceTexture = serviceMaterial.GetTexture("_BaseColorMap");
            // World units per texel on each axis: 2 units spanning 1 uv at tiling 1 on a 512
            // texture gives about 0.0039, and x and z must agree within 1.5%.
            float xTexel = topSize.x / (topUvSize.x * serviceScale.x * serviceTexture.width), zTexel = topSize.y / (topUvSize.y * serviceScale.y * serviceTexture.height);
            float ratioError = Mathf.Abs(xTexel - zTexel) / xTexel;
            Check(topCount >= 4 && ratioError <= .015f, "Actual goal housing top UVs have isotropic world texels: " + (ratioError * 100f).ToString("F3") + "%");
            float maximumTopBevel = 0f, maximumSideBevel = 0f;
            foreach (Vector3 v in vertices) {
                // A vertex inside the ±0.5 faces lies on a bevel; its depth in local units times
                // lossy scale gives the world bevel size.
                if (Mathf.Abs(v.y) < .499f) maximumTopBevel = Mathf.Max(maximumTopBevel, (.5f - Mathf.Abs(v.y)) * housing.lossyScale.y);
                if (Mathf.Abs(v.z) < .499f) maximumSideBevel = Mathf.Max(maximumSideBevel, (.5f - Mathf.Abs(v.z)) * housing.lossyScale.z);
            }
            Check(maximumTopBevel <= .02f && maximumSideBevel <= .02f, "Rendered service housing bevels remain below two centimeters");
            int inverted = 0; for (int t = 0; t < triangles.Length; t += 3) {
                Vector3 a = vertices[triangles[t]], b = vertices[triangles[t + 1]], c = vertices[triangles[t + 2]];
                if (Vector3.Dot(Vector3.Cross(b - a, c - a), a + b + c) < -.00001f) inverted++;
            }
            Check(inverted == 0, "Goal housing surfaces have outward render winding");
            Check(housing.GetComponentsInChildren<Collider>().Length == 0, "Goal service housing remains decorative");
        }
        // Six fixtures: each goal end, with the ball at x -4, 0 and 4 and z ±20.4.
        foreach (int end in new[] { -1, 1 }) foreach (int lateral in new[] { -4, 0, 4 }) {
            Vector2 ball = new Vector2(lateral, end * 20.4f);
            // The ball is reset directly in the simulation, unowned, at rest and not in flight.
            sim.Ball.Owner = -1; sim.Ball.Position = ball; sim.Ball.Velocity = Vector2.zero; sim.Ball.FlightDuration = sim.Ball.FlightTime = sim.Ball.Height = 0; sim.Ball.High = false;
            for (int i = 0; i < sim.Players.Length; i++) {
                // Players form rows of six spaced 1.4 apart around x = 0; index 7 goes to x =
                // -2.1, in the row 3 units from the ball toward midfield.
                PlayerState item = sim.Players[i]; item.Position = new Vector2((i % 6 - 2.5f) * 1.4f, ball.y - end * (i / 6 * 2 + 1));
                item.Velocity = Vector2.zero; item.Facing = Vector2.up; item.Action = PlayerAction.Idle; item.Health = 100; item.Recovery = 0;
            }
            // The active player stands 0.6 units below the ball in simulation y.
            sim.Players[sim.ActivePlayer].Position = ball + new Vector2(0, -.6f);
            arena.CaptureSimulationStep(sim);
            // The arena is rendered for 60 frames at 1/30 s without stepping the simulation, so
            // the view settles on the staged positions.
            for (int frame = 0; frame < 60; frame++) { arena.Render(sim, 1f / 30f, 1f); yield return null; }
            // The ball must be in front of the camera and inside the central 80% of the viewport.
            Vector3 viewport = arena.GameCamera.WorldToViewportPoint(new Vector3(ball.x, .12f, ball.y));
            Check(viewport.z > 0f && viewport.x > .1f && viewport.x < .9f && viewport.y > .1f && viewport.y < .9f, "Ball remains within existing camera at goal " + end);
            yield return Screen((end < 0 ? "near-goal-fixture" : "far-goal-fixture") + "-" + lateral);
        }
        // Pause is shown again because callers capture a "pause" screen next.
        Read<GameObject>("pause").SetActive(true);
    }

    /// <summary>
    /// Reads the private glowMaterial of the button's HomeButtonReferenceFocus; every button
    /// checked this way needs that component.
    /// </summary>
    Material FocusMaterial(Button button) {
        return (Material)typeof(HomeButtonReferenceFocus).GetField("glowMaterial", Private).GetValue(button.GetComponent<HomeButtonReferenceFocus>());
    }

    /// <summary>
    /// For all active buttons under root: hover must give focus 1 when interactable and 0
    /// otherwise, pressing must give 0.68, and after release and exit only the selected
    /// interactable button may stay lit; the last enabled button is then captured hovered and
    /// keyboard-selected, and must go dark when disabled.
    /// </summary>
    System.Collections.IEnumerator MenuFocusStates(GameObject root, string page) {
        PointerEventData pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        Button[] buttons = System.Array.FindAll(root.GetComponentsInChildren<Button>(), b => b.gameObject.activeInHierarchy);
        foreach (Button button in buttons) ExecuteEvents.Execute<IPointerEnterHandler>(button.gameObject, pointer, ExecuteEvents.pointerEnterHandler);
        yield return new WaitForSecondsRealtime(.15f);
        foreach (Button button in buttons) Check(Mathf.Abs(FocusMaterial(button).GetFloat("_Focus") - (button.IsInteractable() ? 1f : 0f)) < .01f, "Hover respects enabled state " + page + " / " + button.name);
        foreach (Button button in buttons) {
            ExecuteEvents.Execute<IPointerDownHandler>(button.gameObject, pointer, ExecuteEvents.pointerDownHandler);
            yield return new WaitForSecondsRealtime(.05f);
            // Each press is released before the next button is pressed, so only one button is in
            // the pressed state at a time.
            Check(Mathf.Abs(FocusMaterial(button).GetFloat("_Focus") - (button.IsInteractable() ? .68f : 0f)) < .01f, "Pressed rim respects enabled state " + page + " / " + button.name);
            ExecuteEvents.Execute<IPointerUpHandler>(button.gameObject, pointer, ExecuteEvents.pointerUpHandler);
        }
        foreach (Button button in buttons) {
            ExecuteEvents.Execute<IPointerUpHandler>(button.gameObject, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute<IPointerExitHandler>(button.gameObject, pointer, ExecuteEvents.pointerExitHandler);
        }
        yield return new WaitForSecondsRealtime(.15f);
        foreach (Button button in buttons) {
            bool selected = EventSystem.current.currentSelectedGameObject == button.gameObject;
            float expected = selected && button.IsInteractable() ? 1f : 0f;
            Check(Mathf.Abs(FocusMaterial(button).GetFloat("_Focus") - expected) < .01f, "Mouse leave retains only keyboard focus " + page + " / " + button.name);
        }
        // FindLast picks the last interactable button in hierarchy order, and it stays selected
        // afterwards.
        Button target = System.Array.FindLast(buttons, b => b.IsInteractable());
        Check(target != null, "Menu has an enabled action " + page);
        if (target == null) yield break;
        ExecuteEvents.Execute<IPointerEnterHandler>(target.gameObject, pointer, ExecuteEvents.pointerEnterHandler);
        yield return Screen(page + "-hover");
        ExecuteEvents.Execute<IPointerExitHandler>(target.gameObject, pointer, ExecuteEvents.pointerExitHandler);
        EventSystem.current.SetSelectedGameObject(target.gameObject);
        yield return Screen(page + "-keyboard"); Check(FocusMaterial(target).GetFloat("_Focus") > .99f, "Keyboard selection glows " + page);
        target.interactable = false; yield return new WaitForSecondsRealtime(.15f);
        Check(FocusMaterial(target).GetFloat("_Focus") == 0f, "Disabled action clears focus " + page);
        // The button is re-enabled, so later Submit calls that use it still pass the interactable
        // check.
        target.interactable = true;
    }

    /// <summary>
    /// Presentation review for -qaMenuPresentation: checks every canvas button's rim setup, runs
    /// focus states on each page, checks portrait atlas mapping and cutout, event toasts at many
    /// lengths, and the result panel.
    /// </summary>
    System.Collections.IEnumerator MenuPresentationReview(MatchSimulation sim, CareerProgress career, string path) {
        EventSystem.current.GetComponent<StandaloneInputModule>().enabled = false;
        var buttons = Read<Canvas>("canvas").GetComponentsInChildren<Button>(true);
        // Instance IDs of glow materials are collected; Add returns false for a repeat, so two
        // buttons sharing one material fail.
        var glowMaterials = new HashSet<int>();
        foreach (Button button in buttons) {
            HomeButtonReferenceFocus[] rims = button.GetComponents<HomeButtonReferenceFocus>();
            Check(rims.Length == 1, "Exactly one reference focus handler " + button.name);
            Material glow = FocusMaterial(button);
            Check(glow != null && glow.shader.name == "RalbeLor/UI/HomeReferenceGlow" && glowMaterials.Add(glow.GetInstanceID()),
                "Owned reference rim material " + button.name);
            RawImage rim = button.transform.Find("Focus rim").GetComponent<RawImage>();
            // The rim must be the first sibling so later children draw over it, and it must not
            // block raycasts.
            Check(!rim.raycastTarget && rim.transform.GetSiblingIndex() == 0, "Decorative rim stays behind content " + button.name);
            Vector2 size = ((RectTransform)button.transform).rect.size;
            Vector4 glowSize = glow.GetVector("_ButtonSize");
            Check(Mathf.Abs(glowSize.x - size.x) < .01f && Mathf.Abs(glowSize.y - size.y) < .01f,
                "Rim matches final layout size " + button.name);
            Text text = button.GetComponentInChildren<Text>(true);
            Check(text.fontStyle == FontStyle.Bold && text.GetComponent<Outline>().enabled, "Reference text treatment applied " + button.name);
        }
        yield return Screen("home");
        yield return MenuFocusStates(Read<GameObject>("menu"), "home");
        Submit(Read<GameObject>("menu"), "STEUERUNG");
        yield return MenuFocusStates(Read<GameObject>("help"), "help");
        Submit(Read<GameObject>("help"), "VERSTANDEN");
        Submit(Read<GameObject>("menu"), "EINSTELLUNGEN");
        yield return MenuFocusStates(Read<GameObject>("options"), "settings");
        Submit(Read<GameObject>("options"), "ZURÜCK");
        Submit(Read<GameObject>("menu"), "LIGA & TRAINING");
        yield return MenuFocusStates(Read<GameObject>("management"), "league");
        Submit(Read<GameObject>("management"), "KADER & TRAINING");
        yield return MenuFocusStates(Read<GameObject>("management"), "training");
        Texture2D atlas = Read<Texture2D>("trainingPortraitAtlas");
        Texture2D mask = Resources.Load<Texture2D>("Art/MeshyPortraitCutout");
        Material portraitMaterial = Read<Material>("trainingPortraitMaterial");
        Check(atlas == Resources.Load<Texture2D>("Art/MeshyTrainingPortraits") && atlas.width == 1536 && atlas.height == 1536,
            "Original nine-character RGB atlas retained");
        Check(portraitMaterial.shader.name == "RalbeLor/UI/PortraitCutout" && portraitMaterial.GetTexture("_PortraitMask") == mask,
            "Separate alpha mask is used by portrait shader");
        Button[] squad = Read<Button[]>("squadButtons");
        for (int i = 0; i < squad.Length; i++) {
            squad[i].onClick.Invoke();
            yield return Screen("training-character-" + i.ToString("00"));
            RawImage active = Read<RawImage>("selectedPortrait");
            int source = MeshyMatchAthlete.ResolveSourceIndex(career.Data.Squad[i].CharacterId);
            // Source index s maps to a 3 by 3 atlas cell with column s % 3 and rows counted from
            // the top; s = 4 gives x = 1/3, y = 1 - 2/3 = 1/3.
            Rect expected = new Rect(source % 3 / 3f, 1f - (source / 3 + 1) / 3f, 1f / 3f, 1f / 3f);
            Check(active.texture == atlas && active.material == portraitMaterial && active.uvRect == expected && Read<RawImage[]>("squadPortraits")[i].uvRect == expected,
                "Selected and card portrait retain source identity " + i);
            // Mask alpha 3% inside the cell's top-left corner must be under 0.12 and at the cell
            // center over 0.88.
            Check(mask.GetPixelBilinear(expected.xMin + expected.width * .03f, expected.yMax - expected.height * .03f).a < .12f,
                "Portrait cell background is transparent " + i);
            Check(mask.GetPixelBilinear(expected.center.x, expected.center.y).a > .88f, "Portrait body remains opaque " + i);
        }
        Submit(Read<GameObject>("management"), "BANK & TRANSFERS");
        yield return MenuFocusStates(Read<GameObject>("management"), "reserves");
        foreach (RawImage portrait in Read<RawImage[]>("rosterPortraits")) Check(portrait.texture == atlas && portrait.material == portraitMaterial,
            "Reserve portrait uses original RGB and cutout " + portrait.name);
        foreach (string name in new[] { "rosterSelectedPortrait", "rosterOfferPortrait" })
            Check(Read<RawImage>(name).material == portraitMaterial, "Transfer portrait is cut out " + name);
        Submit(Read<GameObject>("management"), "HAUPTMENÜ");
        // Includes inactive buttons: after leaving the club pages no rim may stay lit.
        foreach (Button button in Read<GameObject>("management").GetComponentsInChildren<Button>(true))
            Check(FocusMaterial(button).GetFloat("_Focus") == 0f, "Closed management clears rim " + button.name);

        Submit(Read<GameObject>("menu"), "ÜBEN");
        yield return Screen("practice");
        Call("TogglePause");
        yield return MenuFocusStates(Read<GameObject>("pause"), "practice-pause");
        Submit(Read<GameObject>("pause"), "HAUPTMENÜ");
        Submit(Read<GameObject>("menu"), "FREIES MATCH");
        // Same capped 721-step wait as the other scenarios, but the check only requires more than
        // 600.
        int before = Read<int>("simulationSteps"); float deadline = Time.realtimeSinceStartup + 30;
        while (Read<int>("simulationSteps") - before < 721 && Time.realtimeSinceStartup < deadline) yield return null;
        report.normalSteps = Read<int>("simulationSteps") - before;
        Check(report.normalSteps > 600 && sim.RemainingSeconds < 90, "Actual normal match advances before display fixtures");
        yield return Screen("match-moving");
        RawImage matchPortrait = Read<RawImage>("selectedAthletePortrait");
        Check(matchPortrait.texture == atlas && matchPortrait.material == portraitMaterial, "Match portrait also uses separate cutout");
        Call("TogglePause");
        yield return MenuFocusStates(Read<GameObject>("pause"), "pause");
        // Pause is hidden so the event plate is captured on its own over the paused match.
        Read<GameObject>("pause").SetActive(false);
        Text message = Read<Text>("eventText"); Image plate = Read<Image>("eventBackdrop");
        string[] messages = {
            "SANITÄTSROBOTER  ·  ABTRANSPORT +10",
            "VOLT RAVENS  ·  MULTIPLIKATOR ×2.5", "EMBER TITANS  ·  STERNREIHE +10", "VOLT RAVENS  ·  GESUNDHEIT +25",
            "HALBZEIT", "2. HALBZEIT", "ELEKTROBALL",
            "MÜNZE NICHT GESPEICHERT · Zugriff auf den Karriere-Speicherpfad nicht möglich. Bitte die Zugriffsrechte auf das Verzeichnis prüfen." };
        for (int i = 0; i < messages.Length; i++) {
            message.text = messages[i];
            // toastTime is set to 3 and UpdateHUD runs with zero delta, so each message is laid
            // out and shown without time passing.
            typeof(GameApp).GetField("toastTime", Private).SetValue(app, 3f);
            typeof(GameApp).GetMethod("UpdateHUD", Private).Invoke(app, new object[] { 0f });
            yield return Screen("event-" + i.ToString("00"));
            // The text must be a child of the plate with 44-unit side and 16-unit vertical
            // padding.
            Check(message.transform.parent == plate.transform && message.rectTransform.offsetMin == new Vector2(44, 16) && message.rectTransform.offsetMax == new Vector2(-44, -16), "Event text is contained inside plate " + i);
            Check(message.preferredHeight <= message.rectTransform.rect.height + 1f && plate.rectTransform.rect.width <= 1200 && message.fontSize == 22 && !message.raycastTarget, "Complete event wraps within bounded plate " + i);
            // Every character of the message must be rendered, so long messages cannot be cut off.
            Check(message.cachedTextGenerator.characterCountVisible >= messages[i].Length, "Every event character is rendered " + i);
        }
        // Setting toastTime to 0 and updating once must leave both text and plate fully
        // transparent.
        typeof(GameApp).GetField("toastTime", Private).SetValue(app, 0f);
        typeof(GameApp).GetMethod("UpdateHUD", Private).Invoke(app, new object[] { 0f });
        Check(message.color.a == 0f && plate.color.a == 0f, "Existing event fade hides text and plate together");

        Call("ShowMenu");
        // The result panel is shown by hand over the home menu with fixed text to test its focus
        // states and main-menu route.
        Read<GameObject>("result").SetActive(true);
        Read<Text>("resultText").text = "00 : 00";
        yield return MenuFocusStates(Read<GameObject>("result"), "result");
        Submit(Read<GameObject>("result"), "HAUPTMENÜ");
        yield return Screen("home-return");
        Check(string.IsNullOrEmpty(career.SaveError), "Isolated career remains writable");
        report.completed = true; File.WriteAllText(Path.Combine(path, "industrial-report.json"), JsonUtility.ToJson(report, true)); Application.Quit(report.errors == 0 ? 0 : 1);
    }
}
}
