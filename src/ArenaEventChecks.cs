/*
 * Checks arena scoring on MatchSimulation: dome hits for each dome, team and multiplier level,
 * charging at every charger, and the penalty when the opposing team hits a star. Each case starts
 * from FreeBall, steps once and inspects Score, Ball state and Events, returning failure messages.
 */
using UnityEngine;
namespace RalbeLor {
public static class ArenaEventChecks {
 /// <summary>
 /// Dome points are 2 plus the multiplier level, so level 2 gives 4. The ball must bounce back and
 /// drop its charge without a Charge event. A star hit by the opposing team costs 2, taking a score
 /// of 2 to 0.
 /// </summary>
 public static string[] Run(){var errors=new System.Collections.Generic.List<string>();for(int d=0;d<2;d++)for(int team=0;team<2;team++)for(int level=0;level<3;level++){var sim=FreeBall();sim.Multipliers[team]=level;sim.Ball.Position=ArenaRules.Domes[d]+Vector2.left*.9f;sim.Ball.Velocity=Vector2.right*15;sim.Ball.PickupLock=1;sim.Ball.LastTeam=team;sim.Tick(4f/120,default,false);int expected=2+level,dome=0,consumed=0;foreach(var e in sim.Events){if(e.Kind.ToString()=="Dome"){dome++;if(e.Team!=team||e.Points!=expected)errors.Add("dome event team/points");}if(e.Kind==MatchEventKind.Charge)consumed++;}if(sim.Score[team]!=expected||sim.Ball.Charge!=0||sim.Ball.Velocity.x>=0||dome!=1||consumed!=0)errors.Add("dome score/charge/bounce/events: "+d+"/"+team+"/"+level);}for(int i=0;i<ArenaRules.Chargers.Length;i++){int team=i%2;var sim=FreeBall();sim.Ball.Position=ArenaRules.Chargers[i];sim.Ball.LastTeam=team;sim.Tick(1f/60,default,false);int pickups=0,dome=0;foreach(var e in sim.Events){if(e.Kind==MatchEventKind.Charge)pickups++;if(e.Kind.ToString()=="Dome")dome++;}if(sim.Ball.Charge!=1||sim.Score[team]!=0||pickups!=1||dome!=0)errors.Add("charger regression: "+i);}for(int team=0;team<2;team++){var sim=FreeBall();sim.Score[team]=2;sim.Stars[team,0]=true;sim.Ball.Position=ArenaRules.StarPosition(team,0);sim.Ball.LastTeam=1-team;sim.Tick(1f/60,default,false);int penalties=0;foreach(var e in sim.Events)if(e.Kind==MatchEventKind.Star&&e.Team==team&&e.Points==-2)penalties++;if(sim.Score[team]!=0||sim.Stars[team,0]||penalties!=1)errors.Add("opposing star removal regression: "+team);}return errors.ToArray();}
 /// <summary>
 /// Moves every player to its team's side at x -10 or 10, spreads them along y by role and injures
 /// them so only the ball acts; the ball is left free at the origin at height 0.16, not High.
 /// </summary>
 static MatchSimulation FreeBall(){var sim=new MatchSimulation(42);sim.StartMatch(1);sim.Tick(1f/60,default,false);foreach(var p in sim.Players){p.Position=new Vector2(p.Team==0?-10:10,(p.Role-4)*3);p.Action=PlayerAction.Injured;p.Recovery=100;p.Velocity=Vector2.zero;p.HasBall=false;}sim.Ball.Owner=-1;sim.Ball.Position=Vector2.zero;sim.Ball.Velocity=Vector2.zero;sim.Ball.Height=.16f;sim.Ball.High=false;return sim;}
}
}
