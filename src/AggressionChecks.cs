/*
 * Runs fixed-seed MatchSimulation scenarios that compare an aggressive secondary AI (character 30)
 * with a control one (character 0), and collects failure messages rather than throwing. Scene
 * builds a frozen layout where only the acting secondary, two teammates and the opposing secondary
 * are not injured. The targeting and guard checks tick two such scenes once each and compare the
 * actor's velocity. The tackle check rebuilds a similar layout over many seeds and looks for a
 * slide and a Tackle event.
 */
using UnityEngine;
namespace RalbeLor {
public static class AggressionChecks {
 /// <summary>
 /// One simulation step at 60 Hz, used for every Tick in these checks.
 /// </summary>
 const float DT=1f/60;
 /// <summary>
 /// Returns an empty array when every check passes; the tackle check covers both teams at
 /// difficulties 0, 1 and 2, so six combinations.
 /// </summary>
 public static string[] Run(){var errors=new System.Collections.Generic.List<string>();for(int team=0;team<2;team++){CheckSecondaryTargeting(errors,team);CheckPriorityGuards(errors,team);}for(int team=0;team<2;team++)for(int difficulty=0;difficulty<3;difficulty++)CheckTackleInitiation(errors,team,difficulty);return errors.ToArray();}
 /// <summary>
 /// The actor is the team's secondary, id team*9+5. The control velocity must have x below zero,
 /// the aggressive one x above zero, toward the defender at x 1.2. Their speeds may differ by at
 /// most 0.02, which is comparable because SpeedTraining cancels each character's speed multiplier.
 /// </summary>
 static void CheckSecondaryTargeting(System.Collections.Generic.List<string>errors,int team){var low=Scene(0,team);var high=Scene(30,team);low.Tick(DT,default,true);high.Tick(DT,default,true);int id=team*9+5;var controlVelocity=low.Players[id].Velocity;var aggressiveVelocity=high.Players[id].Velocity;if(controlVelocity.x>=0||aggressiveVelocity.x<=0||Mathf.Abs(controlVelocity.magnitude-aggressiveVelocity.magnitude)>.02f)errors.Add("Team "+team+" secondary aggressive profile did not approach the nearest opponent at ordinary movement speed.");}
 /// <summary>
 /// Each case applies the same change to both scenes and requires aggression to make no difference.
 /// In the keeper case the secondary is injured and the keeper (id team*9) takes its character, so
 /// the keeper carries the control/aggressive difference and is the player compared.
 /// </summary>
 static void CheckPriorityGuards(System.Collections.Generic.List<string>errors,int team){int actor=team*9+5;CheckSameMovement(errors,team,"primary chaser",sim=>{sim.Players[team*9+3].Action=sim.Players[team*9+4].Action=PlayerAction.Stunned;});CheckSameMovement(errors,team,"keeper",sim=>{sim.Players[actor].Action=PlayerAction.Injured;var keeper=sim.Players[team*9];keeper.CharacterId=sim.Players[actor].CharacterId;keeper.SpeedTraining=1f/CharacterRoster.Get(keeper.CharacterId).SpeedMultiplier;keeper.Position=Vector2.zero;keeper.Recovery=0;keeper.Action=PlayerAction.Idle;sim.Ball.Position=new Vector2(0,3);},team*9);int enemy=(1-team)*9+5;CheckSameMovement(errors,team,"unavailable target",sim=>sim.Players[enemy].Action=PlayerAction.Injured);CheckSameMovement(errors,team,"stunned target",sim=>{sim.Players[enemy].Action=PlayerAction.Stunned;sim.Players[enemy].Recovery=100;});CheckSameMovement(errors,team,"low energy",sim=>sim.Players[actor].Energy=9);CheckSameMovement(errors,team,"nearby ball",sim=>sim.Ball.Position=new Vector2(1,0));CheckSameMovement(errors,team,"own recovery",sim=>sim.Players[actor].Recovery=2);CheckSameMovement(errors,team,"own carrier",sim=>{sim.Ball.Owner=actor;sim.Ball.LastTeam=team;sim.Players[actor].HasBall=true;});}
 /// <summary>
 /// prepare runs after Scene and before the single tick; an actorId of -1 selects the secondary. A
 /// limit of 0.0025 on the squared difference allows a velocity gap of up to 0.05.
 /// </summary>
 static void CheckSameMovement(System.Collections.Generic.List<string>errors,int team,string guard,System.Action<MatchSimulation>prepare,int actorId=-1){var control=Scene(0,team);var aggressive=Scene(30,team);prepare(control);prepare(aggressive);control.Tick(DT,default,true);aggressive.Tick(DT,default,true);if(actorId<0)actorId=team*9+5;var a=control.Players[actorId].Velocity;var b=aggressive.Players[actorId].Velocity;if((a-b).sqrMagnitude>.0025f)errors.Add("Aggression changed team "+team+" AI movement despite the "+guard+" priority.");}
 /// <summary>
 /// Seed 7301 and two warm-up ticks make both scenes identical apart from characterId. The ball is
 /// parked free at (6,10) with PickupLock 1000 so nobody takes it. Every player is placed on a grid
 /// and injured, for example id 7 at (-4.5,-0.5). The actor is then reset to idle at the origin.
 /// </summary>
 static MatchSimulation Scene(int characterId,int team){var sim=new MatchSimulation(7301);sim.StartMatch(1);sim.Tick(DT,default,true);sim.Tick(DT,default,true);sim.Ball.Owner=-1;sim.Ball.LastTeam=-1;sim.Ball.Position=new Vector2(6,10);sim.Ball.Velocity=Vector2.zero;sim.Ball.PickupLock=1000;foreach(var p in sim.Players){p.Position=new Vector2(-7.5f+p.Id%6*3,-11+p.Id/6*10.5f);p.Velocity=Vector2.zero;p.HasBall=false;p.Action=PlayerAction.Injured;p.Recovery=100;}var a=sim.Players[team*9+5];a.CharacterId=characterId;a.Role=5;a.Position=Vector2.zero;a.Action=PlayerAction.Idle;a.Recovery=0;a.SpeedTraining=1f/CharacterRoster.Get(characterId).SpeedMultiplier;
  // Teammates 3 and 4 stand idle near the ball but are held by Recovery 100; the opposing
  // secondary at (1.2,0) is the only opponent not injured, also idle with Recovery 100.
  sim.Players[team*9+3].Position=new Vector2(6,8);sim.Players[team*9+4].Position=new Vector2(4,8);sim.Players[team*9+3].Action=sim.Players[team*9+4].Action=PlayerAction.Idle;sim.Players[team*9+3].Recovery=sim.Players[team*9+4].Recovery=100;var defender=sim.Players[(1-team)*9+5];defender.Position=new Vector2(1.2f,0);defender.Action=PlayerAction.Idle;defender.Recovery=100;return sim;}
 /// <summary>
 /// Tries seeds 81000 through 83047 and stops once both flags are set; the slide and the Tackle
 /// event may come from different seeds.
 /// </summary>
 static void CheckTackleInitiation(System.Collections.Generic.List<string>errors,int team,int difficulty){bool any=false;bool contact=false;for(int i=0;i<2048&&!(any&&contact);i++){bool localContact;any|=TackleAttempt(81000+i,difficulty,team,out localContact);contact|=localContact;}if(!any||!contact)errors.Add("Aggressive secondary AI did not initiate and complete a tackle for team "+team+" at difficulty "+difficulty+" within the fixed seed set.");}
 /// <summary>
 /// Same layout as Scene but with the given seed and difficulty and character 30; returns true when
 /// one tick leaves the actor in Slide.
 /// </summary>
 static bool TackleAttempt(int seed,int difficulty,int team,out bool contact){var sim=new MatchSimulation(seed);sim.StartMatch(difficulty);sim.Tick(DT,default,true);sim.Tick(DT,default,true);int actorId=team*9+5,opponentId=(1-team)*9+5;foreach(var p in sim.Players){p.Position=new Vector2(-7.5f+p.Id%6*3,-11+p.Id/6*10.5f);p.Velocity=Vector2.zero;p.HasBall=false;p.Action=PlayerAction.Injured;p.Recovery=100;}var a=sim.Players[actorId];a.CharacterId=30;a.Role=5;a.Position=Vector2.zero;a.Action=PlayerAction.Idle;a.Recovery=0;a.SpeedTraining=1f/CharacterRoster.Get(a.CharacterId).SpeedMultiplier;var first = sim.Players[team*9+3];
  // The opponent stands at x 0.69, closer than the 1.2 used in Scene; contact is set when that
  // tick emits a Tackle event for the actor's team.
  var second = sim.Players[team*9+4];first.Position=new Vector2(6,8);second.Position=new Vector2(4,8);first.Action=second.Action=PlayerAction.Idle;first.Recovery=second.Recovery=100;var b=sim.Players[opponentId];b.Position=new Vector2(.69f,0);b.Action=PlayerAction.Idle;b.Recovery=100;b.HasBall=false;sim.Ball.Owner=-1;sim.Ball.LastTeam=-1;sim.Ball.Position=new Vector2(6,10);sim.Ball.Velocity=Vector2.zero;sim.Ball.PickupLock=1000;sim.Tick(DT,default,true);contact=false;foreach(var e in sim.Events)if(e.Kind==MatchEventKind.Tackle&&e.Team==team)contact=true;return a.Action==PlayerAction.Slide;}
}
}
