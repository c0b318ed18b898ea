/*
 * Runs scripted QA scenarios inside GameApp for the league career, league training, the full match
 * cycle and a medic contact setup. The league and training runners are stage machines: each stage
 * waits for realTime to pass a threshold, then either invokes UI callbacks or calls the career API
 * directly. Each result is recorded as a named pass/fail check, and screenshots go to
 * captureDirectory. When realTime comes within 0.2 s of qaDuration, each runner writes its JSON
 * report once, guarded by a written flag. All of them share the career, wallet, simulation and UI
 * panel fields of the class.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Checks that a started league match gives every opponent player, indices 9 to 17, the
        /// multiplier 1 + level*0.02 for speed, throw and impact of the opposing club. For example,
        /// level 3 gives 1.06. The match has started but is not recorded yet, so NextPlayerFixture
        /// still returns that fixture.
        /// </summary>
        void CheckStartedLeagueOpponent(){
            LeagueFixture next=career.NextPlayerFixture();
            // Club 0 is the player's own club, so the opponent is whichever side of the fixture is
            // not 0.
            int opponentClub=next.Home==0?next.Away:next.Home;
            // Starts from the difficulty match, and each &= below can only turn the result false,
            // never back to true.
            bool strengthsApplied=simulation.Difficulty==difficulty;
            for(int playerRole=0;playerRole<9;playerRole++){
                PlayerState opponent=simulation.Players[playerRole+9];
                strengthsApplied&=Mathf.Abs(opponent.SpeedTraining-(1+career.OpponentTrainingLevel(opponentClub,TrainingKind.Speed)*0.02f))<0.0001f;
                strengthsApplied&=Mathf.Abs(opponent.ThrowTraining-(1+career.OpponentTrainingLevel(opponentClub,TrainingKind.Throw)*0.02f))<0.0001f;
                strengthsApplied&=Mathf.Abs(opponent.ImpactTraining-(1+career.OpponentTrainingLevel(opponentClub,TrainingKind.Impact)*0.02f))<0.0001f;
            }
            LeagueOverviewCheck(strengthsApplied,"Started league match applies displayed bonuses to all nine opponent players independently of difficulty "+simulation.Difficulty);
        }
        /// <summary>
        /// Each branch needs both its stage number and a realTime threshold, so at most one stage
        /// runs per call, roughly one second apart from 3 s to 16 s. Stages 14 to 16 run only when
        /// qaLeagueStrengths is set.
        /// </summary>
        void UpdateLeagueOverviewQA(){
            if(leagueOverviewStage==0&&realTime>=3){
                LeagueOverviewCheck(Path.GetFullPath(leagueOverviewSave)==Path.GetFullPath(Path.Combine(captureDirectory,"league-career.json")),"Save uses isolated capture directory path");
                LeagueOverviewCheck(career.Data.Season==1&&career.Data.Round==0&&career.Coins==24,"Fresh career starts at season one with 24 test coins");
                careerEntryButton.onClick.Invoke();
                LeagueOverviewCheck(management.activeSelf&&leaguePage.activeSelf&&career.Data.Round==0,"Career entry callback opens round zero league");
                leagueOverviewStage=1;
            }else if(leagueOverviewStage==1&&realTime>=4){
                CaptureLeagueOverview("leagueSummary");
                leagueOverviewStage=2;
            }else if(leagueOverviewStage==2&&realTime>=5){
                int fixtureIndex=career.NextPlayerFixture().Index;
                string feedback;
                // Records a 34:26 result for the player's next fixture directly through the career
                // API, bypassing a real match.
                LeagueOverviewCheck(career.CompleteRound(fixtureIndex,34,26,out feedback),"Career API completes synthetic 34:26 fixture: "+feedback);
                OpenCareer(false);
                LeagueFixture fixture=career.Data.Fixtures[fixtureIndex];
                LeagueStanding ownStanding=Array.Find(career.Standings(),item=>item.Club==0);
                // The stored score is from the home side's view. If club 0 was home, HomeScore is
                // 34 and AwayScore is 26; otherwise the two are swapped. A win must also add
                // exactly 3 points.
                LeagueOverviewCheck(career.Data.Round==1&&fixture.Played&&fixture.HomeScore==(fixture.Home==0?34:26)&&fixture.AwayScore==(fixture.Home==0?26:34)&&ownStanding.Wins==1&&ownStanding.Points==3,"Played fixture score and three-point win appear in league model");
                leagueOverviewStage=3;
            }else if(leagueOverviewStage==3&&realTime>=6){
                CaptureLeagueOverview("roundSummary");
                leagueOverviewStage=4;
            }else if(leagueOverviewStage==4&&realTime>=7){
                // Switches to the training tab, selects squad athlete 1, buys speed training, then
                // returns to the league tab. The check below expects 24 - 3 = 21 coins and speed
                // level 1.
                trainingTabButton.onClick.Invoke();
                squadButtons[1].onClick.Invoke();
                trainingButtons[0].onClick.Invoke();
                leagueTabButton.onClick.Invoke();
                LeagueOverviewCheck(career.Coins==21&&career.Data.Squad[1].Speed==1&&career.Data.Round==1,"Training callback spends three coins and retains league round");
                leagueOverviewStage=5;
            }else if(leagueOverviewStage==5&&realTime>=8){
                // Rebuilds the career from the same save file to mimic a reload. The wallet is
                // rebuilt too because it is constructed from the career object.
                career=new CareerProgress(leagueOverviewSave,0);wallet=new CoinWallet(career);
                OpenCareer(false);
                LeagueOverviewCheck(career.Coins==21&&career.Data.Squad[1].Speed==1&&career.Data.Round==1,"Reload preserves coins, training and completed round");
                leagueOverviewStage=6;
            }else if(leagueOverviewStage==6&&realTime>=9){
                CaptureLeagueOverview("reloaded");
                leagueOverviewStage=7;
            }else if(leagueOverviewStage==7&&realTime>=10){
                // Pauses right after the start callback so the match cannot advance while the
                // checks below inspect it.
                leagueStartButton.onClick.Invoke();paused=true;
                LeagueOverviewCheck(leagueMatch&&activeLeagueFixture==career.NextPlayerFixture().Index&&hud.activeSelf&&!management.activeSelf&&paused,"League callback starts next authoritative fixture and pauses match");
                // One purchased speed level on athlete 1 should give 1 + 1*0.02 = 1.02 in the live
                // simulation.
                LeagueOverviewCheck(Mathf.Abs(simulation.Players[1].SpeedTraining-1.02f)<0.0001f,"Purchased speed training applies to real league match");
                if(qaLeagueStrengths)CheckStartedLeagueOpponent();
                leagueOverviewStage=8;
            }else if(leagueOverviewStage==8&&realTime>=11){
                ShowMenu();OpenCareer(false);
                LeagueOverviewCheck(career.Data.Round==1&&career.Coins==21,"Returning to league does not record another round or spend coins");
                leagueOverviewStage=9;
            }else if(leagueOverviewStage==9&&realTime>=12){
                CaptureLeagueOverview("returned");
                leagueOverviewStage=10;
            }else if(leagueOverviewStage==10&&realTime>=13){
                // Plays out every remaining fixture as 0:0 through the API. A rejected round
                // throws, which aborts the scenario instead of looping forever.
                ShowMenu();string feedback;
                while(!career.SeasonCompleted){
                    int fixtureIndex=career.NextPlayerFixture().Index;
                    if(!career.CompleteRound(fixtureIndex,0,0,out feedback))throw new InvalidOperationException(feedback);
                }
                OpenCareer(false);
                // The check expects coins and training to be unchanged at 21 and level 1 after the
                // synthetic rounds.
                LeagueOverviewCheck(leagueSummary.text.Contains("SAISON BEENDET")&&career.Coins==21&&career.Data.Squad[1].Speed==1,"Synthetic save fixtures reach season-end overview without claiming played matches");
                leagueOverviewStage=11;
            }else if(leagueOverviewStage==11&&realTime>=14){
                CaptureLeagueOverview("seasonComplete");
                leagueOverviewStage=12;
            }else if(leagueOverviewStage==12&&realTime>=15){
                // Once the season is complete, the league start button acts as the next-season
                // callback.
                leagueStartButton.onClick.Invoke();
                LeagueOverviewCheck(career.Data.Season==2&&career.Data.Round==0&&career.Coins==21&&career.Data.Squad[1].Speed==1&&leaguePage.activeSelf,"Next-season callback opens season two round zero and retains wallet and training");
                leagueOverviewStage=13;
            }else if(leagueOverviewStage==13&&realTime>=16){
                CaptureLeagueOverview("newSeason");
                leagueOverviewStage=14;
            }else if(qaLeagueStrengths&&leagueOverviewStage==14&&realTime>=16.5f){
                string feedback;
                while(!career.SeasonCompleted){int fixtureIndex=career.NextPlayerFixture().Index;if(!career.CompleteRound(fixtureIndex,0,0,out feedback))throw new InvalidOperationException(feedback);}
                OpenCareer(false);
                // Stores the season-two training levels of opponent clubs 1 to 5 for the three
                // kinds cast from 0 to 2, so season three can be compared against them.
                for(int slot=1;slot<=5;slot++)for(int stat=0;stat<3;stat++)leagueStrengthSeason2[slot-1,stat]=career.OpponentTrainingLevel(slot,(TrainingKind)stat);
                LeagueOverviewCheck(career.Data.Season==2&&career.SeasonCompleted,"Synthetic 0:0 fixtures complete isolated season two");
                leagueOverviewStage=15;
            }else if(qaLeagueStrengths&&leagueOverviewStage==15&&realTime>=17){
                leagueStartButton.onClick.Invoke();OpenCareer(false);
                LeagueOverviewCheck(career.Data.Season==3&&career.Data.Round==0&&!career.SeasonCompleted,"Next-season callback opens isolated season three");
                CheckLeagueStrengthApplication();
                // Each level must rise by exactly one, capped at 5. For example, 2 becomes 3,
                // while 5 stays 5.
                for(int slot=1;slot<=5;slot++)for(int stat=0;stat<3;stat++){int level=career.OpponentTrainingLevel(slot,(TrainingKind)stat);LeagueOverviewCheck(level==Math.Min(5,leagueStrengthSeason2[slot-1,stat]+1),"Season three training increases by one up to cap for club "+slot+" stat "+stat);}
                leagueOverviewStage=16;
            }else if(qaLeagueStrengths&&leagueOverviewStage==16&&realTime>=18){
                CaptureLeagueOverview("seasonThree");leagueOverviewStage=17;
            }
            // The report is written once, in the final 0.2 s of qaDuration; later calls return
            // early because of the written flag.
            if(realTime<qaDuration-0.2f||leagueOverviewReport.written)return;
            // Captures taken are leagueSummary, roundSummary, reloaded, returned, seasonComplete
            // and newSeason (6), plus seasonThree in strength mode (7), with final stages 14 or
            // 17.
            LeagueOverviewCheck(leagueOverviewStage==(qaLeagueStrengths?17:14)&&leagueOverviewReport.states.Count==(qaLeagueStrengths?7:6),"Complete league overview scenario and expected captured states");
            leagueOverviewReport.stage=leagueOverviewStage;leagueOverviewReport.coins=career.Coins;leagueOverviewReport.season=career.Data.Season;leagueOverviewReport.round=career.Data.Round;leagueOverviewReport.nativeInputTested=false;leagueOverviewReport.written=true;
            File.WriteAllText(Path.Combine(captureDirectory,"league-overview-report.json"),JsonUtility.ToJson(leagueOverviewReport,true));
        }
        /// <summary>
        /// A fresh run refuses an existing save so results start from a clean career. A reload run
        /// reuses it. The starting balance is recorded before the 30 test coins are added, and they
        /// are added only on a fresh run.
        /// </summary>
        void PrepareLeagueTrainingQA(){qaMenu=false;leagueTrainingReload=HasArgument("-qaLeagueTrainingReload");leagueTrainingSave=Argument("-leagueCareerPath",Path.Combine(captureDirectory,"career.json"));if(!leagueTrainingReload&&File.Exists(leagueTrainingSave))throw new InvalidOperationException("Fresh isolated league-training save required.");career=new CareerProgress(leagueTrainingSave,0);wallet=new CoinWallet(career);walletStartBalance=career.Coins;if(!leagueTrainingReload)career.AddCoins(30);ShowMenu();}
        /// <summary>
        /// Counts the outcome in the report and logs it with a searchable prefix; a failure logs as
        /// an error.
        /// </summary>
        void LeagueTrainingCheck(bool success,string name){if(success){leagueTrainingReport.passed++;Debug.Log("STEEL_LEAGUE_TRAINING_OK "+name);}else{leagueTrainingReport.failed++;Debug.LogError("STEEL_LEAGUE_TRAINING_FAILED "+name);}}
        /// <summary>
        /// Compares all nine opponents, indices 9 to 17; throwing is checked against ThrowTraining.
        /// </summary>
        bool AmberTrainingMatches(float speed,float throwing,float impact){for(int current=9;current<18;current++)if(Mathf.Abs(simulation.Players[current].SpeedTraining-speed)>0.0001f||Mathf.Abs(simulation.Players[current].ThrowTraining-throwing)>0.0001f||Mathf.Abs(simulation.Players[current].ImpactTraining-impact)>0.0001f)return false;return true;}
        /// <summary>
        /// Athlete 1 is expected to hold exactly one level in each of the three kinds, so every
        /// multiplier is 1.02.
        /// </summary>
        bool OwnTrainingMatches()=>Mathf.Abs(simulation.Players[1].SpeedTraining-1.02f)<0.0001f&&Mathf.Abs(simulation.Players[1].ThrowTraining-1.02f)<0.0001f&&Mathf.Abs(simulation.Players[1].ImpactTraining-1.02f)<0.0001f;
        void CaptureLeagueTraining(string name){Directory.CreateDirectory(captureDirectory);ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory,name+".png"));}
        /// <summary>
        /// Fresh runs step through stages 0 to 6 at 3, 5, 7, 11, 15, 19 and 23 s. Reload runs skip
        /// from stage 1 straight to 4 and then use 9, 11 and 13 s. Both finish at stage 7.
        /// </summary>
        void UpdateLeagueTrainingQA()
        {
            if(leagueTrainingStage==0&&realTime>=3){
                // Drives the career entry through menu selection and submit rather than invoking
                // the click callback directly.
                SelectMenuButton(careerEntryButton);SendMenuSubmit(false);
                LeagueTrainingCheck(management.activeSelf&&leaguePage.activeSelf,"Return opens league entry");
                // The fresh season-one preview must show +2/+6/+4 %, matching the multipliers
                // 1.02/1.06/1.04 checked in stage 2. A reload must show the capped season-seven
                // values.
                LeagueTrainingCheck(roundSummary.text.Contains(leagueTrainingReload?"Tempo +8%":"Tempo +2%")&&roundSummary.text.Contains(leagueTrainingReload?"Wurf +10%":"Wurf +6%")&&roundSummary.text.Contains(leagueTrainingReload?"Tackle +10%":"Tackle +4%"),"Opponent bonuses visible for current fixture");
                LeagueTrainingCheck(careerMessage.text.Contains("2 Saisons")&&careerMessage.text.Contains("5"),"Training cadence and cap explained");
                CaptureLeagueTraining(leagueTrainingReload?"reloaded-league":"season-one-league");
                leagueTrainingStage++;
            }else if(leagueTrainingStage==1&&realTime>=5){
                if(leagueTrainingReload){
                    LeagueTrainingCheck(career.Data.Season==7&&career.Data.Round==0&&career.Coins==21&&career.Data.Squad[1].Speed==1&&career.Data.Squad[1].Throw==1&&career.Data.Squad[1].Impact==1,"New process preserves season seven, training and coins");
                    // In reload mode the match is started here, so the stage jumps to 4, which
                    // skips pressing start again (see the fresh-only start in stage 4).
                    SelectMenuButton(leagueStartButton);SendMenuSubmit(false);LeagueTrainingCheck(AmberTrainingMatches(1.08f,1.10f,1.10f)&&OwnTrainingMatches()&&leagueMatch,"Reloaded season bonuses applied to actual match");leagueTrainingStage=4;
                }else{
                    // Selects athlete 1 and buys all three training kinds; the check expects 21
                    // coins and level 1 in each kind.
                    OpenCareer(true);squadButtons[1].onClick.Invoke();for(int kind=0;kind<3;kind++)trainingButtons[kind].onClick.Invoke();
                    LeagueTrainingCheck(career.Coins==21&&career.Data.Squad[1].Speed==1&&career.Data.Squad[1].Throw==1&&career.Data.Squad[1].Impact==1,"Training keeps existing prices and selected athlete");OpenCareer(false);leagueTrainingStage++;
                }
            }else if(leagueTrainingStage==2&&realTime>=7){
                SelectMenuButton(leagueStartButton);SendMenuSubmit(false);LeagueTrainingCheck(leagueMatch&&hud.activeSelf&&AmberTrainingMatches(1.02f,1.06f,1.04f),"Season-one bonuses applied to all nine real opponents");LeagueTrainingCheck(OwnTrainingMatches(),"Own trained multipliers remain authoritative");leagueTrainingStage++;
            }else if(leagueTrainingStage==3&&realTime>=11){
                ShowMenu();
                // Advances from season 1 to 7 by playing 10 rounds of 0:0 and then starting the
                // next season, six times. Any rejected call throws.
                while(career.Data.Season<7){
                    for(int i=0;i<10;i++)
                    {
                        string feedback;
                        if(!career.CompleteRound(career.NextPlayerFixture().Index,0,0,out feedback))throw new InvalidOperationException(feedback);
                    }
                    string feedback2;
                    if(!career.StartNextSeason(out feedback2))throw new InvalidOperationException(feedback2);
                }
                // Clears the fixture index left by the match started in stage 2 before the
                // overview is reopened.
                activeLeagueFixture=-1;OpenCareer(false);
                LeagueTrainingCheck(career.Data.Season==7&&career.Coins==21&&career.Data.Squad[1].Speed==1,"Season progression preserves purchased training and coins");
                // Season-seven bonuses must match the multipliers 1.08, 1.10 and 1.10 that stage 4
                // checks in the real match.
                LeagueTrainingCheck(roundSummary.text.Contains("Tempo +8%")&&roundSummary.text.Contains("Wurf +10%")&&roundSummary.text.Contains("Tackle +10%"),"Season-seven preview matches capped bonuses");
                CaptureLeagueTraining("season-seven-league");leagueTrainingStage++;
            }else if(leagueTrainingStage==4&&realTime>=(leagueTrainingReload?9:15)){
                if(!leagueTrainingReload){SelectMenuButton(leagueStartButton);SendMenuSubmit(false);}
                LeagueTrainingCheck(AmberTrainingMatches(1.08f,1.10f,1.10f)&&OwnTrainingMatches()&&leagueMatch,"Season-seven actual match uses preview bonuses and retained squad");CaptureLeagueTraining("season-seven-match");leagueTrainingStage++;
            }else if(leagueTrainingStage==5&&realTime>=(leagueTrainingReload?11:19)){
                // A free match started from the menu must reset every opponent multiplier to 1
                // while athlete 1 keeps 1.02.
                ShowMenu();BeginMatch();LeagueTrainingCheck(!leagueMatch&&AmberTrainingMatches(1,1,1)&&OwnTrainingMatches(),"Free match clears league opponent bonuses and retains own training");leagueTrainingStage++;
            }else if(leagueTrainingStage==6&&realTime>=(leagueTrainingReload?13:23)){
                // Reloads with 999 as the constructor's second argument. The check expects the
                // save's 21 coins to remain, so that value must not be added to an existing save.
                ShowMenu();career=new CareerProgress(leagueTrainingSave,999);wallet=new CoinWallet(career);
                OpenCareer(false);LeagueTrainingCheck(career.Data.Schema==1&&career.Data.Season==7&&career.Coins==21&&career.Data.Squad[1].Speed==1,"Schema-one save reloads without importing extra coins");CaptureLeagueTraining("saved-league");leagueTrainingStage++;
            }
            if(realTime<qaDuration-0.2f||leagueTrainingReport.written)return;
            // Writes the training report once, including the mode, the final season and the coins.
            LeagueTrainingCheck(leagueTrainingStage==7,"Requested league training scenario complete");leagueTrainingReport.written=true;leagueTrainingReport.reload=leagueTrainingReload;leagueTrainingReport.nativeInputTested=false;leagueTrainingReport.season=career.Data.Season;leagueTrainingReport.coins=career.Coins;File.WriteAllText(Path.Combine(captureDirectory,"league-training-report.json"),JsonUtility.ToJson(leagueTrainingReport,true));
        }
        /// <summary>
        /// Apart from phase logging and half-second sampling, this is event driven. The stages
        /// advance 0, then 6 (result settled), then 1 (rematch ready), then 2 (paused), then 3
        /// (main menu chosen), then 4 (home checked), then 5. Each stage transition returns early,
        /// so only one happens per call.
        /// </summary>
        void UpdateMatchCycleQA()
        {
            // Logs and snapshots every change of phase or half into phaseTransitions.
            if(simulation.Phase!=cycleObservedPhase||simulation.Half!=cycleObservedHalf){cycleObservedPhase=simulation.Phase;cycleObservedHalf=simulation.Half;MatchCycleSnapshot("phase-transition");Debug.Log("STEEL_MATCH_CYCLE phase="+simulation.Phase+" half="+simulation.Half+" time="+realTime.ToString("0.0"));}
            if(realTime>=cycleNextSample){cycleNextSample=realTime+.5f;matchCycleReport.samples.Add(CycleState("sample"));}
            // Requires a frame after the latest transition snapshot so the halftime text has had a
            // frame to render before its opacity is checked.
            if(!cycleHalfTimeCaptured&&simulation.Phase==MatchPhase.HalfTime&&eventText.text=="HALBZEIT"&&timer.text.Contains("HALBZEIT 1")&&Time.frameCount>matchCycleReport.phaseTransitions[matchCycleReport.phaseTransitions.Count-1].frame){CycleCheck(eventText.color.a>=.99f,"Halftime message opacity is at least 0.99");cycleHalfTimeCaptured=true;MatchCycleCapture("half-time");}
            if(!cycleSecondHalfCaptured&&simulation.Phase==MatchPhase.Playing&&simulation.Half==2&&timer.text.Contains("HALBZEIT 2")){CycleCheck(timer.text.Contains("HALBZEIT 2"),"Second-half timer label is 2. HALBZEIT");cycleSecondHalfCaptured=true;MatchCycleCapture("second-half-playing");}
            // Counts the finished match once and starts the 2 s settle timer for the result check.
            if(!cycleResultEntryCaptured&&simulation.Phase==MatchPhase.Finished&&result.activeSelf){cycleResultEntryCaptured=true;qaMatches++;cycleResultTime=realTime;MatchCycleCapture("result-entry",true);}
            // Formats the score with two digits per side, for example 7 and 12 become "07 : 12",
            // and requires that exact text in the result panel.
            if(cycleStage==0&&cycleResultEntryCaptured&&realTime>=cycleResultTime+2){string score=simulation.Score[0].ToString("00")+" : "+simulation.Score[1].ToString("00");CycleCheck(result.activeSelf&&resultText.text.Contains(score),"Result is visible and shows actual score");Button action=resultActionText.GetComponentInParent<Button>();CycleCheck(EventSystem.current.currentSelectedGameObject==action.gameObject&&resultActionText.text=="REVANCHE","REVANCHE is default result focus");cycleResultSettledCaptured=true;MatchCycleCapture("result-settled",true);cycleStage=6;return;}
            // Waits for a frame after the last capture, then submits REVANCHE through the menu
            // input path rather than a direct click.
            if(cycleStage==6&&Time.frameCount>cycleLastEventFrame&&result.activeSelf){SelectMenuButton(MenuButton(result,"REVANCHE"));RouteMenuInput(default(PadInput),true,false,false,1f/60f);cycleStage=1;Debug.Log("STEEL_MATCH_CYCLE rematch submitted at "+realTime.ToString("0.0"));return;}
            if(cycleStage==1&&simulation.Phase==MatchPhase.Ready&&!result.activeSelf){cycleRematchTime=realTime;CycleCheck(simulation.Score[0]==0&&simulation.Score[1]==0&&hud.activeSelf&&!result.activeSelf&&!paused,"Rematch starts Ready with zero score and visible HUD");cycleRematchCaptured=true;MatchCycleCapture("rematch-ready");cycleStage=2;return;}
            // After 3 s of rematch the clock must have advanced below 90 s remaining. A cancel
            // input is then routed and must open the pause panel.
            if(cycleStage==2&&realTime>=cycleRematchTime+3){CycleCheck(simulation.ElapsedSeconds>0&&simulation.RemainingSeconds<90&&(simulation.Phase==MatchPhase.Playing||simulation.Phase==MatchPhase.GoalPause)&&hud.activeSelf&&!result.activeSelf,"Rematch advances playing time within three seconds");RouteMenuInput(default(PadInput),false,false,true,1f/60f);CycleCheck(paused&&pause.activeSelf,"Cancel opens pause during rematch");cyclePauseCaptured=true;MatchCycleCapture("rematch-paused");cycleStage=3;return;}
            if(cycleStage==3&&Time.frameCount>cycleLastEventFrame&&pause.activeSelf){Button exitButton=MenuButton(pause,"HAUPTMENÜ");SelectMenuButton(exitButton);RouteMenuInput(default(PadInput),true,false,false,1f/60f);cycleStage=4;return;}
            // Home must show only the menu with LIGA & TRAINING focused. With -qaCycleCompletion,
            // qaDuration is cut to 0.8 s after this point.
            if(cycleStage==4&&menu.activeSelf){Button selected=EventSystem.current.currentSelectedGameObject==null?null:EventSystem.current.currentSelectedGameObject.GetComponent<Button>();CycleCheck(menu.activeSelf&&!hud.activeSelf&&!result.activeSelf&&!pause.activeSelf&&!management.activeSelf,"Home appears with HUD, result and pause panels closed");CycleCheck(selected==careerEntryButton&&selected.GetComponentInChildren<Text>().text=="LIGA & TRAINING","Home default focus is LIGA & TRAINING");cycleHomeCaptured=true;MatchCycleCapture("home");cycleStage=5;Debug.Log("STEEL_MATCH_CYCLE home verified at "+realTime.ToString("0.0"));if(HasArgument("-qaCycleCompletion"))qaDuration=realTime+0.8f;}
        }
        /// <summary>
        /// Snapshots simulation and UI state into a report entry. The focused button is named by
        /// its child Text, falling back to the object name, or is empty when nothing is selected.
        /// arenaActive is true only when the game is unpaused and no overlay panel is open.
        /// </summary>
        MatchCycleState CycleState(string kind)
        {
            GameObject selectedObject=EventSystem.current==null?null:EventSystem.current.currentSelectedGameObject;
            return new MatchCycleState{kind=kind,seconds=realTime,frame=Time.frameCount,phase=simulation.Phase.ToString(),half=simulation.Half,remainingSeconds=simulation.RemainingSeconds,elapsedSeconds=simulation.ElapsedSeconds,score=new int[]{simulation.Score[0],simulation.Score[1]},hudTimer=timer.text,eventMessage=eventText.text,eventAlpha=eventText.color.a,backdropAlpha=eventBackdrop.color.a,resultText=resultText.text,resultButton=resultActionText.text,focusedButton=selectedObject==null?"":selectedObject.GetComponentInChildren<Text>()?.text??selectedObject.name,menu=menu.activeSelf,hud=hud.activeSelf,pause=pause.activeSelf,result=result.activeSelf,paused=paused,arenaActive=!paused&&!menu.activeSelf&&!management.activeSelf&&!help.activeSelf&&!options.activeSelf};
        }
        void MatchCycleSnapshot(string kind){matchCycleReport.phaseTransitions.Add(CycleState(kind));}
        /// <summary>
        /// Returns without capturing if a capture already happened this frame. Only the first call
        /// in a frame is recorded, and it sets the frame that other stages wait to pass.
        /// </summary>
        void MatchCycleCapture(string name,bool feet=false)
        {
            if(Time.frameCount==cycleLastEventFrame)return;cycleLastEventFrame=Time.frameCount;
            MatchCycleState state=CycleState("capture:"+name);state.screenshot=name+".png";
            // Optionally stores the left and right foot positions of actor 0 when the arena has
            // that actor.
            if(feet&&arena.TryGetMeshyActor(0,out MeshyMatchAthlete actor)){state.actorId=0;state.leftFoot=actor.LeftFootPosition;state.rightFoot=actor.RightFootPosition;state.hasFootPositions=true;}
            // Each capture is added to both the captures list and the samples list, so samples
            // also contain the capture moments.
            matchCycleReport.captures.Add(state);matchCycleReport.samples.Add(state);
            Directory.CreateDirectory(captureDirectory);ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory,state.screenshot));
            Debug.Log("STEEL_MATCH_CYCLE capture="+state.screenshot+" phase="+state.phase+" half="+state.half);
        }
        void CycleCheck(bool passed,string name){matchCycleReport.checks.Add(new MatchCycleCheck{name=name,passed=passed});if(passed){matchCycleReport.passed++;Debug.Log("STEEL_MATCH_CYCLE_OK "+name);}else{matchCycleReport.failed++;Debug.LogError("STEEL_MATCH_CYCLE_FAILED "+name);}}
        /// <summary>
        /// Adds final checks for each milestone flag. completed also requires failed == 0, which
        /// includes any failures added by these final checks.
        /// </summary>
        void FinishMatchCycleQA()
        {
            if(matchCycleReport.written)return;
            CycleCheck(cycleHalfTimeCaptured,"Natural first-half halftime captured");CycleCheck(cycleSecondHalfCaptured,"Natural second-half play captured");CycleCheck(cycleResultEntryCaptured&&cycleResultSettledCaptured&&cycleRematchCaptured,"Natural finished result and result action completed");CycleCheck(cycleRematchCaptured,"Rematch Ready state captured");CycleCheck(cyclePauseCaptured,"Rematch pause state captured");CycleCheck(cycleHomeCaptured&&cycleStage==5,"Home return completed");
            matchCycleReport.completed=cycleHalfTimeCaptured&&cycleSecondHalfCaptured&&cycleResultEntryCaptured&&cycleResultSettledCaptured&&cycleRematchCaptured&&cyclePauseCaptured&&cycleHomeCaptured&&cycleStage==5&&matchCycleReport.failed==0;
            matchCycleReport.seconds=realTime;matchCycleReport.finalState=CycleState("final");matchCycleReport.written=true;
            Directory.CreateDirectory(captureDirectory);File.WriteAllText(Path.Combine(captureDirectory,"match-cycle.json"),JsonUtility.ToJson(matchCycleReport,true));Debug.Log("STEEL_MATCH_CYCLE_DONE "+JsonUtility.ToJson(matchCycleReport));
        }
        /// <summary>
        /// Sets up one tackle per team for contact-injury tests. Every player is stunned with
        /// Recovery 30 and parked in a column at x = ∓7, with y running from -12 to 8 in steps of
        /// 2.5 by role.
        /// </summary>
        void StartMedicContacts()
        {
            simulation.StartMatch(1);simulation.Tick(SimulationStep,default(PlayerCommand),false);
            foreach(PlayerState player in simulation.Players){player.Action=PlayerAction.Stunned;player.Recovery=30;player.Position=new Vector2(player.Team==0?-7:7,-12+player.Role*2.5f);player.Velocity=Vector2.zero;player.HasBall=false;}
            // The ball is left ownerless and still at (0,10), away from the contacts.
            simulation.Ball.Owner=-1;simulation.Ball.Position=new Vector2(0,10);simulation.Ball.Velocity=Vector2.zero;
            for(int team=0;team<2;team++)
            {
                // Team 0 uses tackler 5 against target 10, and team 1 uses tackler 14 against
                // target 1. Each target starts 0.45 units to the right of its tackler, sliding
                // with 0.34 recovery left. The tackler gets Health 1 and Armor 0.
                PlayerState tackler=simulation.Players[team==0?5:14],target=simulation.Players[team==0?10:1];
                tackler.Position=new Vector2(team==0?-2:2,0);tackler.Health=1;tackler.Armor=0;
                target.Position=tackler.Position+Vector2.right*0.45f;target.Action=PlayerAction.Slide;target.Recovery=0.34f;
            }
            // The second tick resolves the contacts; simulationSteps adds 2 to account for both
            // ticks of this setup.
            simulation.Tick(SimulationStep,default(PlayerCommand),false);simulationSteps+=2;
            // Each event of that tick is counted by kind, played and shown, and injuries are also
            // counted for the medic report.
            foreach(MatchEvent ev in simulation.Events){if(ev.Kind==MatchEventKind.Injury)medicReport.contactInjuries++;eventCounts[(int)ev.Kind]++;sound.Play(ev);ShowEvent(ev);}
            // Resets the arena's interpolation after positions were set directly on the
            // simulation.
            arena.ResetInterpolation(simulation);
        }
    }
}
