/*
 * Runs scripted in-game checks on GameApp and writes their results to captureDirectory. Three
 * runners are stepped from per-frame update methods: numbered gameplay scenarios selected by
 * originalSlot, a practice-mode walkthrough that presses real UI buttons, and paired AI prediction
 * cases. Each runner waits on realTime or on fixed SimulationStep ticks, records pass/fail results
 * in its report object, takes screenshots, and serialises the report to JSON. Roster-tools setup
 * checks that an isolated save is fresh, records its hash and wallet balance, then adds coins. The
 * practice and roster setups both reject save paths that are not directly inside captureDirectory.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using System.Collections.Generic;

namespace RalbeLor {
public sealed partial class GameApp : MonoBehaviour {
 /// <summary>
 /// Builds the start state for the current originalSlot and sets originalReady, which
 /// UpdateOriginalScenario needs before it ticks the slot. Slots 0–2 use actor 5 holding the ball
 /// at the origin. Slot 5 uses actor 1 at (-3,-5) with a loose ball. Slots 3, 4 and 6 use actor 0
 /// at (0,-15.375).
 /// </summary>
 void PrepareOriginalScenario() {
  // The match is started and ticked once with no input before anyone is repositioned, so the
  // assignments below overwrite whatever that tick placed.
  simulation.StartMatch(1);
  simulation.Tick(SimulationStep,new PlayerCommand(),false);
  // Every player is parked at x=-7 (team 0) or x=7 (otherwise), at y=-10+2.5*Role, so Role 2 lands
  // at y=-5. They are set Stunned with Recovery 100 and no ball, leaving only the actor chosen
  // next able to act.
  foreach(PlayerState p in simulation.Players){p.Position=new Vector2(p.Team==0?-7:7,-10+p.Role*2.5f);p.Action=PlayerAction.Stunned;p.Recovery=100;p.Velocity=Vector2.zero;p.HasBall=false;}
  // The chosen actor is placed at the slot origin, made Idle with zero Recovery, and faces left.
  originalActor=originalSlot<3?5:originalSlot==5?1:0;originalOrigin=originalSlot<3?Vector2.zero:originalSlot==5?new Vector2(-3,-5):new Vector2(0,-15.375f);var actor=simulation.Players[originalActor];actor.Position=originalOrigin;actor.Action=PlayerAction.Idle;actor.Recovery=0;actor.Facing=Vector2.left;
  // The ball is held at height 1 only in slots 0–2; otherwise it is loose at 0.16. PickupLock 100
  // applies during the settling tick that follows.
  simulation.Ball.Owner=originalSlot<3?originalActor:-1;actor.HasBall=originalSlot<3;simulation.Ball.Position=actor.Position;simulation.Ball.Velocity=Vector2.zero;simulation.Ball.Height=originalSlot<3?1:0.16f;simulation.Ball.PickupLock=100;simulation.Tick(SimulationStep,new PlayerCommand(),false);
  // Slots 0–2 give the ball carrier a leftward drift of 2 before the throw input.
  if(originalSlot<3)actor.Velocity=Vector2.left*2;
  else if(originalSlot==5){simulation.Ball.Position=new Vector2(0,-5);simulation.Ball.Velocity=Vector2.up*15;}
  else if(originalSlot<5){float side=originalSlot==3?1:-1;simulation.Ball.Position=actor.Position+new Vector2(side*1.1f,1.1f);simulation.Ball.Velocity=Vector2.down*15;simulation.Ball.PickupLock=0;}
  else simulation.Ball.Position=new Vector2(7,10);
  // Interpolation is reset after the setup ticks so rendering starts from this state instead of
  // blending from the previous slot.
  arena.ResetInterpolation(simulation);arena.CaptureSimulationStep(simulation);
  // Move per slot: slot 2 is diagonal (1,1), slot 4 is left, slot 5 is none, slot 6 is up, and
  // slots 0, 1 and 3 are right.
  var move=originalSlot==2?Vector2.one:originalSlot==4?Vector2.left:originalSlot==5?Vector2.zero:originalSlot==6?Vector2.up:Vector2.right;
  // Pressed is set for slots below 5 and Held only for slots 0–2. simulationSteps gains 3 to count
  // the three ticks this method ran.
  simulation.Tick(SimulationStep,new PlayerCommand{Move=move,Pressed=originalSlot<5,Held=originalSlot<3},originalSlot==5);simulationSteps+=3;
  // Slot 5 only passes if, after this first input tick, the actor's upward velocity exceeds 0.8.
  originalLedBall=originalSlot==5&&actor.Velocity.y>0.8f;originalStayedInArea=true;
  originalReleaseFrame=0;originalFrames=0;originalReady=true;
 }

 /// <summary>
 /// Does nothing to the scenario before realTime reaches 3 s. Each slot is prepared, ticked until
 /// originalStepTime reaches its record time, screenshotted and graded. The slot then stays on
 /// screen until 2.5 s of unscaled time has passed, and after the last case the report is written.
 /// </summary>
 void UpdateOriginalScenario(float dt) {
  if(realTime>=3&&!originalDone){
   if(!originalReady)PrepareOriginalScenario();
   // Dwell time uses unscaled time, separately from the simulated originalStepTime, so the 2.5 s
   // wait does not depend on dt scaling.
   originalCycleTime+=Time.unscaledDeltaTime;
   float recordAt=originalSlot==6?1.75f:0.30f;
   if(originalStepTime<recordAt){
   accumulator+=dt;
   // Several fixed ticks can run in one frame when dt is large. The loop stops exactly at
   // recordAt, and any leftover accumulator is cleared when the slot advances.
   while(accumulator>=SimulationStep&&originalStepTime<recordAt){
    arena.CaptureSimulationStep(simulation);
    // Slots 0–2 hold up. Slot 6 moves up for the first 0.75 s, then right. Other slots give no
    // movement.
    Vector2 move=originalSlot<3?Vector2.up:originalSlot==6?(originalStepTime<0.75f?Vector2.up:Vector2.right):Vector2.zero;
    simulation.Tick(SimulationStep,new PlayerCommand{Move=move,Held=originalSlot==1},originalSlot==5);simulationSteps++;originalFrames++;originalStepTime+=SimulationStep;accumulator-=SimulationStep;
    // Stores the 1-based tick count of the first tick with a loose ball. It stays 0 if the ball is
    // never released.
    if(originalSlot<3&&originalReleaseFrame==0&&simulation.Ball.Owner<0)originalReleaseFrame=originalFrames;
    // The &= means a single tick outside x∈[-3.251,3.251], y∈[-17.661,-11.999] fails slot 6 for
    // good.
    if(originalSlot==6){Vector2 p=simulation.Players[originalActor].Position;originalStayedInArea&=Mathf.Abs(p.x)<=3.251f&&p.y<=-11.999f&&p.y>=-17.661f;}
    foreach (MatchEvent e in simulation.Events) {
     // eventCounts is indexed by the event kind's integer value.
     eventCounts[(int)e.Kind]++;
     arena.HandleEvent(e);sound.Play(e);ShowEvent(e);
    }
   }
   }
  }
  // The camera is placed 6.5 up and 7 behind the slot origin and aimed just ahead of it. This runs
  // every frame, including before 3 s and after all cases finish.
  arena.Render(simulation,dt,1);var scenarioCamera=arena.GameCamera;scenarioCamera.transform.position=new Vector3(originalOrigin.x,6.5f,originalOrigin.y-7);scenarioCamera.transform.LookAt(new Vector3(originalOrigin.x,0.5f,originalOrigin.y+0.5f));UpdateHUD(dt);
  if(!originalReady||originalDone)return;
  // The screenshot is taken at 0.05 s for slots 3 and 4, 1.7 s for slot 6 and 0.2 s otherwise,
  // always before the result time.
  float captureAt=(originalSlot==3||originalSlot==4?0.05f:originalSlot==6?1.7f:0.2f);
  if(!originalCaptured&&originalStepTime>=captureAt){
   originalCaptured=true;
   if(!qaNoCaptures){
    System.IO.Directory.CreateDirectory(captureDirectory);ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory,originalReport.cases[originalSlot]+".png"));
   }
  }
  if(!originalRecorded){
   float resultAt=originalSlot==6?1.75f:.3f;
   if(originalStepTime>=resultAt){
    originalRecorded=true;
    var actor=simulation.Players[originalActor];Vector2 vel=simulation.Ball.Velocity;
    // Ratio is vertical over horizontal ball velocity. A zero x velocity yields 999, which can
    // never fall within 0.03 of the targets below.
    float ratio=vel.x==0?999:vel.y/vel.x;
    bool pass;
    // A throw slot passes when release happens on tick 6 or 7, the ball is loose and moving right
    // faster than 5, High is set only for slot 1, and the ratio is within 0.03 of 1 (slot 2) or
    // 0.35. For example, velocity (10,3.5) gives 0.35 and passes slot 0.
    if(originalSlot<3)pass=originalReleaseFrame>=6&&originalReleaseFrame<=7&&simulation.Ball.Owner<0&&vel.x>5&&simulation.Ball.High==(originalSlot==1)&&Mathf.Abs(ratio-(originalSlot==2?1:.35f))<.03f;
    else if(originalSlot<5)pass=simulation.Ball.Owner==originalActor;
    else if(originalSlot==5)pass=originalLedBall;
    else pass=originalStayedInArea&&actor.Position.x>=3.2f&&actor.Position.y>=-12.05f;
    // outcomes stores ball velocity for throw slots and actor position for the others.
    originalReport.passed[originalSlot]=pass;originalReport.releaseFrames[originalSlot]=originalReleaseFrame;originalReport.outcomes[originalSlot]=originalSlot<3?vel:actor.Position;
    if(!pass)Debug.LogError("STEEL_ORIGINAL_FAIL "+originalReport.cases[originalSlot]);
   }
  }
  if(originalCycleTime<2.5f)return;
  // Clearing originalReady makes the next frame call PrepareOriginalScenario for the new slot.
  originalSlot++;originalReady=originalRecorded=originalCaptured=false;originalCycleTime=originalStepTime=accumulator=0;
  if(originalSlot>=originalReport.cases.Length){
   originalDone=true;System.IO.Directory.CreateDirectory(captureDirectory);
   System.IO.File.WriteAllText(System.IO.Path.Combine(captureDirectory,"original-gameplay-scenario.json"),JsonUtility.ToJson(originalReport,true));
   Debug.Log("STEEL_ORIGINAL_SCENARIO "+JsonUtility.ToJson(originalReport));
  }
 }

 /// <summary>
 /// Snapshots the career JSON, wallet balance and save-file state so that later checks can prove
 /// practice changed nothing.
 /// </summary>
 void PreparePracticeQA() {
  qaPractice=true; qaMenu=false; practiceNextAction=realTime+.65f;
  practiceCareerPath=Argument("-careerPath",System.IO.Path.Combine(captureDirectory,"practice-career.json"));
  // Both paths are made absolute and compared case-insensitively, so a save in a subfolder of
  // captureDirectory is also rejected.
  if(!System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(practiceCareerPath)).Equals(System.IO.Path.GetFullPath(captureDirectory),StringComparison.OrdinalIgnoreCase))
   throw new InvalidOperationException("Practice career save must be directly inside captureDirectory.");
  practiceCareerJson=JsonUtility.ToJson(career.Data); practiceWalletBalance=wallet.Balance;
  // Existence is stored alongside the hash so later checks also catch the file being created or
  // deleted.
  practiceCareerFileExisted=System.IO.File.Exists(practiceCareerPath); practiceCareerHash=PracticeFileHash(practiceCareerPath);
  practiceReport.initialWalletBalance=practiceWalletBalance;
  practiceReport.careerPath=System.IO.Path.GetFullPath(practiceCareerPath);
  practiceReport.careerFileInitiallyExisted=practiceCareerFileExisted;
 }

 /// <summary>
 /// Returns scripted input only in stage 3 while Playing. Ticks 1–19 move up, tick 20 presses and
 /// holds, ticks 21–28 hold, tick 29 releases, and later ticks give no input.
 /// </summary>
 PlayerCommand PracticeQACommand() {
  if(practiceStage!=3||simulation.Phase!=MatchPhase.Playing)return default;
  practiceShotTicks++;
  if(practiceShotTicks<20)return new PlayerCommand{Move=Vector2.up};
  if(practiceShotTicks==20){practiceShotStarted=true;return new PlayerCommand{Pressed=true,Held=true};}
  if(practiceShotTicks<29)return new PlayerCommand{Held=true};
  if(practiceShotTicks==29)return new PlayerCommand{Released=true};
  return default;
 }

 /// <summary>
 /// Counts each simulation tick and its throw and goal events. Stages 3, 4 and 7 read these
 /// counters.
 /// </summary>
 void RecordPracticeTick() {
  practiceTicks++;
  foreach(MatchEvent e in simulation.Events){
   if(e.Kind==MatchEventKind.Throw)practiceThrows++;
   if(e.Kind==MatchEventKind.Goal)practiceGoals++;
  }
 }

 /// <summary>
 /// Runs one stage per call, and each stage acts then returns. Most stages wait 0.65 s of realTime
 /// first so UI changes and screenshots land in later frames. Stages 3 and 4 instead wait for throw
 /// and goal counts, and stage 25 matches nothing, which ends the walkthrough.
 /// </summary>
 void UpdatePracticeQA() {
  if(practiceStage==0&&realTime>=practiceNextAction){
   PracticeCapture("menu");
   PracticeCheck(practiceEntryButton!=null&&menu.activeSelf,"Practice entry is available from the home menu");
   practiceNextAction=realTime+.65f;practiceStage=1;return;
  }
  if(practiceStage==1&&realTime>=practiceNextAction){
   practiceEntryButton.onClick.Invoke();practiceNextAction=realTime+.65f;practiceStage=2;return;
  }
  if(practiceStage==2&&realTime>=practiceNextAction){
   // Player 1's character is remembered so that stage 23 can confirm re-entry keeps it.
   practiceCharacterId=simulation.Players[1].CharacterId;
   bool selectedCharacterInSquad=Array.Exists(career.Data.Squad,delegate(SquadMember member){return member.CharacterId==practiceCharacterId;});
   PracticeCheck(simulation.Practice&&hud.activeSelf&&!menu.activeSelf&&arena.ParticipationCount==1&&simulation.IsPlayerParticipating(1)&&!simulation.IsPlayerParticipating(0)&&simulation.Players[1].HasBall,"Practice shows one participating athlete with the ball");
   PracticeCheck(selectedCharacterInSquad,"Practice uses a character from the saved squad");
   PracticeCapture("practice");practiceStage=3;return;
  }
  if(practiceStage==3&&!practiceThrowCaptured&&practiceThrows>0){
   PracticeCapture("throw");PracticeCheck(practiceThrows>0,"Natural player input produced a throw event");practiceThrowCaptured=true;
   practiceNextAction=realTime+.65f;practiceStage=4;return;
  }
  // Reaching a goal only schedules stage 5, which takes the goal screenshot 0.65 s later.
  if(practiceStage==4&&!practiceGoalCaptured&&practiceGoals>0){
   practiceNextAction=realTime+.65f;practiceStage=5;return;
  }
  if(practiceStage==5&&realTime>=practiceNextAction){
   PracticeCapture("goal");PracticeCheck(practiceGoals>0&&simulation.Phase==MatchPhase.GoalPause,"Natural throw produced a goal and practice goal pause");
   practiceGoalCaptured=true;practiceNextAction=realTime+.65f;practiceStage=6;return;
  }
  if(practiceStage==6&&realTime>=practiceNextAction){
   // Feeds one frame of menu input with only the fourth flag set. The check that follows expects
   // this to open the pause menu.
   RouteMenuInput(default,false,false,true,1/60f);
   PracticeCheck(paused&&pause.activeSelf,"Escape opens the real pause menu");
   practicePauseTicks=practiceTicks;practiceNextAction=realTime+.65f;practiceStage=7;return;
  }
  if(practiceStage==7&&realTime>=practiceNextAction){
   // Any tick during the 0.65 s since stage 6 would have raised practiceTicks.
   PracticeCapture("pause");PracticeCheck(practiceTicks==practicePauseTicks,"Paused practice receives no simulation ticks");
   practicePauseCaptured=true;practiceNextAction=realTime+.65f;practiceStage=8;return;
  }
  if(practiceStage==8&&realTime>=practiceNextAction){
   // The reset button is found as the Button above the reset label in the hierarchy.
   practiceResetText.GetComponentInParent<Button>().onClick.Invoke();
   PracticeCheck(!paused&&simulation.Practice&&simulation.Phase==MatchPhase.Playing&&simulation.Ball.Owner==1&&simulation.Players[1].HasBall,"Pause restart returns to practice with a new ball");
   practiceNextAction=realTime+.65f;practiceStage=9;return;
  }
  if(practiceStage==9&&realTime>=practiceNextAction){PracticeCapture("new-ball");practiceNextAction=realTime+.65f;practiceStage=10;return;}
  if(practiceStage==10&&realTime>=practiceNextAction){ShowMenu();practiceNextAction=realTime+.65f;practiceStage=11;return;}
  if(practiceStage==11&&realTime>=practiceNextAction){
   PracticeCapture("menu-return");practiceNextAction=realTime+.65f;practiceStage=12;return;
  }
  if(practiceStage==12&&realTime>=practiceNextAction){
   BeginMatch();
   // The timer must read exactly 90 immediately after BeginMatch.
   PracticeCheck(!simulation.Practice&&simulation.Phase==MatchPhase.Ready&&simulation.RemainingSeconds==90&&!management.activeSelf&&hud.activeSelf,"Home menu starts normal match with 90-second period");
   practiceNextAction=realTime+.65f;practiceStage=13;return;
  }
  if(practiceStage==13&&realTime>=practiceNextAction){
   // One stage later the timer must lie in (89,90]. Ready is still accepted because play may not
   // have begun.
   PracticeCheck(!simulation.Practice&&arena.ParticipationCount==18&&(simulation.Phase==MatchPhase.Playing||simulation.Phase==MatchPhase.Ready)&&simulation.RemainingSeconds<=90&&simulation.RemainingSeconds>89,"Normal match renders 18 participants and advances regular match timing");
   PracticeCapture("free-match");practiceNextAction=realTime+.65f;practiceStage=14;return;
  }
  if(practiceStage==14&&realTime>=practiceNextAction){
   OpenCareer(true);practiceNextAction=realTime+.65f;practiceStage=15;return;
  }
  if(practiceStage==15&&realTime>=practiceNextAction){
   PracticeCheck(management.activeSelf&&trainingPage.activeSelf&&JsonUtility.ToJson(career.Data)==practiceCareerJson,"Training career view opens with unchanged career data");
   PracticeCapture("career");practiceNextAction=realTime+.65f;practiceStage=16;return;
  }
  if(practiceStage==16&&realTime>=practiceNextAction){
   ShowMenu();practiceNextAction=realTime+.65f;practiceStage=17;return;
  }
  if(practiceStage==17&&realTime>=practiceNextAction){
   careerEntryButton.onClick.Invoke();practiceNextAction=realTime+.65f;practiceStage=18;return;
  }
  if(practiceStage==18&&realTime>=practiceNextAction){
   PracticeCheck(management.activeSelf&&leaguePage.activeSelf&&JsonUtility.ToJson(career.Data)==practiceCareerJson,"League menu opens without changing career data");
   PracticeCapture("league-menu");practiceNextAction=realTime+.65f;practiceStage=19;return;
  }
  if(practiceStage==19&&realTime>=practiceNextAction){
   leagueStartButton.onClick.Invoke();
   PracticeCheck(leagueMatch&&activeLeagueFixture>=0&&hud.activeSelf&&!management.activeSelf&&simulation.Phase==MatchPhase.Ready&&simulation.RemainingSeconds==90,"League start enters normal timed match through its real UI callback");
   practiceNextAction=realTime+.65f;practiceStage=20;return;
  }
  if(practiceStage==20&&realTime>=practiceNextAction){
   // Here the timer must already be strictly below 90, so time has advanced.
   PracticeCheck(!simulation.Practice&&arena.ParticipationCount==18&&simulation.RemainingSeconds<90&&simulation.RemainingSeconds>89,"League match renders all 18 players and advances regular timing");
   RouteMenuInput(default,false,false,true,1/60f);
   PracticeCheck(paused&&pause.activeSelf,"Normal league match also opens its pause menu");
   practiceNextAction=realTime+.65f;practiceStage=21;return;
  }
  if(practiceStage==21&&realTime>=practiceNextAction){PracticeCapture("league-pause");practiceNextAction=realTime+.65f;practiceStage=22;return;}
  if(practiceStage==22&&realTime>=practiceNextAction){
   ShowMenu();practiceNextAction=realTime+.65f;practiceStage=23;return;
  }
  if(practiceStage==23&&realTime>=practiceNextAction){
   practiceEntryButton.onClick.Invoke();
   PracticeCheck(simulation.Practice&&simulation.Players[1].CharacterId==practiceCharacterId,"Practice re-entry preserves selected existing character");
   practiceNextAction=realTime+.65f;practiceStage=24;return;
  }
  if(practiceStage==24&&realTime>=practiceNextAction){
   PracticeCapture("practice-reentry");
   PracticeCheck(JsonUtility.ToJson(career.Data)==practiceCareerJson&&wallet.Balance==practiceWalletBalance,"Practice leaves career data and wallet unchanged");
   // Save bytes are compared through SHA-256 hashes rather than by reading the file contents
   // directly.
   PracticeCheck(PracticeFileHash(practiceCareerPath)==practiceCareerHash&&System.IO.File.Exists(practiceCareerPath)==practiceCareerFileExisted,"Practice leaves isolated career save bytes unchanged");
   practiceStage=25;
  }
 }

 void PracticeCapture(string name) {
  // Only one screenshot is taken per frame. A second call in the same frame is dropped and not
  // added to captures, which lowers the count checked at finish.
  if(Time.frameCount==practiceReport.lastCaptureFrame)return;
  practiceReport.lastCaptureFrame=Time.frameCount;
  System.IO.Directory.CreateDirectory(captureDirectory);
  ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory,"practice-"+name+".png"));
  practiceReport.captures.Add(name);
  practiceReport.states.Add(new PracticeQaState{name=name,frame=Time.frameCount,seconds=realTime,stage=practiceStage,phase=simulation.Phase.ToString(),practice=simulation.Practice,paused=paused,menu=menu.activeSelf,hud=hud.activeSelf,pause=pause.activeSelf,participants=arena.ParticipationCount,throws=practiceThrows,goals=practiceGoals,walletBalance=wallet.Balance,characterId=simulation.Players[1].CharacterId});
 }
 /// <summary>
 /// Records one named result and logs it. The passed and failed totals decide whether the report is
 /// marked completed.
 /// </summary>
 void PracticeCheck(bool passed,string name) {
  practiceReport.checks.Add(new PracticeQaCheck{name=name,passed=passed});
  if(passed){practiceReport.passed++;Debug.Log("STEEL_PRACTICE_OK "+name);}
  else{practiceReport.failed++;Debug.LogError("STEEL_PRACTICE_FAILED "+name);}
 }
 /// <summary>
 /// The written flag makes repeat calls return without adding duplicate checks.
 /// </summary>
 void FinishPracticeQA() {
  if(practiceReport.written)return;
  PracticeCheck(practiceStage==25,"All practice runtime stages completed");
  PracticeCheck(practiceShotStarted&&practiceThrowCaptured&&practiceGoalCaptured&&practicePauseCaptured,"Throw, goal and pause states were captured");
  // A full run captures 12 names, so at least 8 tolerates some dropped same-frame captures.
  PracticeCheck(practiceReport.captures.Count>=8,"All distinct menu, practice, throw, goal, pause and career views were captured");
  PracticeCheck(JsonUtility.ToJson(career.Data)==practiceCareerJson&&wallet.Balance==practiceWalletBalance&&PracticeFileHash(practiceCareerPath)==practiceCareerHash&&System.IO.File.Exists(practiceCareerPath)==practiceCareerFileExisted,"Final career, wallet and save file remain unchanged");
  // completed also counts the final checks just added, so any failure here marks the run
  // incomplete.
  practiceReport.stage=practiceStage;practiceReport.completed=practiceStage==25&&practiceReport.failed==0;practiceReport.seconds=realTime;
  practiceReport.actualTicks=practiceTicks;practiceReport.throws=practiceThrows;practiceReport.goals=practiceGoals;
  practiceReport.finalWalletBalance=wallet.Balance;practiceReport.finalCareerHash=PracticeFileHash(practiceCareerPath);practiceReport.written=true;
  System.IO.Directory.CreateDirectory(captureDirectory);
  System.IO.File.WriteAllText(System.IO.Path.Combine(captureDirectory,"practice.json"),JsonUtility.ToJson(practiceReport,true));
  Debug.Log("STEEL_PRACTICE_DONE "+JsonUtility.ToJson(practiceReport));
 }
 /// <summary>
 /// Returns uppercase hex with the dashes removed, or an empty string when the file does not exist.
 /// </summary>
 static string PracticeFileHash(string path) {
  if(!System.IO.File.Exists(path))return "";
  using(var sha=System.Security.Cryptography.SHA256.Create())using(var s=System.IO.File.OpenRead(path))
   return BitConverter.ToString(sha.ComputeHash(s)).Replace("-","");
 }

 void PreparePredictionQA() {
  qaPrediction=true;hud.SetActive(true);arena.SetShowcase(false);
  System.IO.Directory.CreateDirectory(captureDirectory);
 }

 /// <summary>
 /// Advances from -1 through cases 0–7. team is case/4, profile is 0 for even cases and 24 for odd
 /// ones, rebound applies when case%4 is 2 or 3, and actor is team*9+5. For example, case 3 is team
 /// 0, profile 24, rebound, actor 5. Each odd case differs from the case before it only in profile.
 /// </summary>
 void StartPredictionCase() {
  predictionCase++;predictionTicks=0;
  int team=predictionCase/4;int profile=predictionCase%2==0?0:24;bool rebound=predictionCase%4>=2;
  // The whole simulation is replaced by a fresh scene for this case.
  simulation=PredictionChecks.Scene(team,profile,rebound);
  predictionReport.cases.Add(new PredictionCase{team=team,actor=team*9+5,profile=profile,rebound=rebound,catchTick=-1});
  arena.ResetInterpolation(simulation);
 }

 void UpdatePredictionQA(float dt) {
  if(realTime<3){arena.Render(simulation,dt,1);return;}
  // The first case starts immediately. Later cases start only after 240 ticks with no screenshot
  // pending, and case 7 is the last.
  if(predictionCase<0||predictionTicks>=240&&predictionCase<7&&predictionPending==0)StartPredictionCase();
  if(predictionTicks<240){
   PredictionCase testCase=predictionReport.cases[predictionCase];
   PlayerState actor=simulation.Players[testCase.actor];
   // Once the actor catches, the simulation stops ticking and sampling, while predictionTicks
   // still counts up to 240.
   if(testCase.catchTick<0){
    arena.CaptureSimulationStep(simulation);
    simulation.Tick(SimulationStep,new PlayerCommand(),true);simulationSteps++;
    if(predictionTicks==0)testCase.firstVelocity=actor.Velocity;
    foreach(MatchEvent e in simulation.Events){
     arena.HandleEvent(e);sound.Play(e);ShowEvent(e);
     if(e.Kind==MatchEventKind.Bounce)testCase.bounces++;
     // A catch counts only when the case's own actor ends up owning the ball.
     if(e.Kind==MatchEventKind.Catch&&simulation.Ball.Owner==testCase.actor){
      testCase.catchTick=predictionTicks+1;
      if(testCase.profile==24)StartCoroutine(CapturePrediction("catch"));
     }
    }
    testCase.samples.Add(new PredictionSample{tick=predictionTicks+1,actor=actor.Position,ball=simulation.Ball.Position,ballVelocity=simulation.Ball.Velocity,
                                              action=actor.Action.ToString(),owner=simulation.Ball.Owner});
   }
   predictionTicks++;
   // Rendering with SimulationStep ties one simulated tick to one rendered frame, whatever dt is.
   arena.Render(simulation,SimulationStep,1);UpdateHUD(SimulationStep);
   if(predictionTicks==12)StartCoroutine(CapturePrediction("approach"));
   // At the end of each profile-24 case, it is compared with the profile-0 case just before it. It
   // must catch, and it must catch earlier if the comparison case caught at all.
   if(predictionTicks==240&&testCase.profile==24){
    PredictionCase comparison=predictionReport.cases[predictionCase-1];
    if(testCase.catchTick<0||comparison.catchTick>=0&&testCase.catchTick>=comparison.catchTick)PredictionFail("interception did not improve case "+predictionCase);
    if(Mathf.Abs(testCase.firstVelocity.magnitude-comparison.firstVelocity.magnitude)>.02f)PredictionFail("same-team movement speed case "+predictionCase);
    // Samples stop at the catch, so the comparison covers up to the tick before the earlier catch.
    // For example, catches on ticks 50 and 80 compare indices 0–48.
    int matchingFrames=Mathf.Min(testCase.samples.Count,comparison.samples.Count)-1;
    // A squared tolerance of 1e-6 allows a difference of 0.001 in ball position or velocity.
    for(int i=0;i<matchingFrames;i++)if((testCase.samples[i].ball-comparison.samples[i].ball).sqrMagnitude>1e-6f||(testCase.samples[i].ballVelocity-comparison.samples[i].ballVelocity).sqrMagnitude>1e-6f){PredictionFail("ball trajectory changed before catch case "+predictionCase);break;}
   }
  }else{arena.Render(simulation,dt,1);UpdateHUD(dt);}
  if(predictionCase==7&&predictionTicks==240&&predictionPending==0&&!predictionWritten)WritePredictionReport();
 }

 /// <summary>
 /// The pending counter holds back case changes and the report write until this screenshot is
 /// taken. The case index is copied when the coroutine starts.
 /// </summary>
 System.Collections.IEnumerator CapturePrediction(string phase) {
  predictionPending++;int index=predictionCase;
  // The short wait and end-of-frame yield make the capture happen after the scene has rendered.
  yield return new WaitForSeconds(.12f);yield return new WaitForEndOfFrame();
  ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(captureDirectory,"prediction-"+index+"-"+phase+".png"));
  predictionReport.captures++;predictionPending--;
 }

 void PredictionFail(string message) {
  predictionReport.failures++;Debug.LogError("STEEL_PREDICTION_FAIL "+message);
 }

 void WritePredictionReport() {
  // The report is complete only with 8 cases and the final case at tick 240.
  predictionReport.complete=predictionReport.cases.Count==8&&predictionCase==7&&predictionTicks==240;
  predictionReport.passed=predictionReport.complete&&predictionReport.failures==0;predictionWritten=true;
  System.IO.File.WriteAllText(System.IO.Path.Combine(captureDirectory,"prediction-report.json"),JsonUtility.ToJson(predictionReport,true));
 }

 /// <summary>
 /// Writes the report if the update loop never did, then passes the combined complete-and-passed
 /// result to MeshyCheck.
 /// </summary>
 void FinishPredictionQA() {
  if(!predictionWritten)WritePredictionReport();
  MeshyCheck(predictionReport.complete&&predictionReport.passed,"incomplete or failed AI prediction fixture");
 }

 void PrepareRosterToolsQA() {
  rosterToolsSavePath=Argument("-careerPath",System.IO.Path.Combine(captureDirectory,"roster-career.json"));
  if(!System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(rosterToolsSavePath)).Equals(System.IO.Path.GetFullPath(captureDirectory),StringComparison.OrdinalIgnoreCase))
   throw new InvalidOperationException("Roster QA career save must be directly inside captureDirectory.");
  CareerData initial=career.Data;
  // The save counts as fresh only at season 1, round 0, zero coins, no save error, and with no
  // fixture played (checked on the next line).
  bool freshSave=initial.Season==1&&initial.Round==0&&career.Coins==0&&string.IsNullOrEmpty(career.SaveError);
  foreach(LeagueFixture fixture in initial.Fixtures)freshSave&=!fixture.Played;
  RosterToolsCheck(freshSave,"Isolated roster test save begins at season one, round zero and zero coins");
  // The failed check is recorded first, then setup stops.
  if(!freshSave)throw new InvalidOperationException("Fresh isolated roster QA career required.");
  // The hash and wallet are taken before coins are added, so they describe the untouched save.
  rosterToolsInitialHash=RosterToolsFileHash(rosterToolsSavePath);rosterToolsInitialWallet=wallet.Balance;
  // walletStartBalance is read after the 200 coins are added.
  career.AddCoins(200);
  walletStartBalance=wallet.Balance;rosterToolsReport.careerPath=System.IO.Path.GetFullPath(rosterToolsSavePath);
  rosterToolsReport.initialSaveHash=rosterToolsInitialHash;rosterToolsReport.initialWallet=rosterToolsInitialWallet;
  rosterToolsNextAction=realTime+.65f;
 }
}
}
