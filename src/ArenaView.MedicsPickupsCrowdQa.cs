/*
 * Builds and animates hover medic robots that carry injured players off the field, builds and
 * animates floating bonus pickups, and offers camera and visibility helpers for inspecting the
 * stadium crowd. RenderMedic records where a player went down on the first injured frame it sees.
 * It then drives the robot from the time elapsed in the injury, returns the carried player's pose
 * through its ref and out parameters, and stores the patient position that RenderMedicPreview aims
 * its camera at. BuildPickups makes one hidden display per pickup kind for every slot, and
 * RenderPickups shows only the one that matches the simulated kind. The crowd helpers cache
 * renderers together with their original enabled flags on first use, so that hiding or isolating
 * them can later be undone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace RalbeLor{public sealed partial class ArenaView:MonoBehaviour{Vector3 medicPreviewCenter;Material pickupGreen;Mesh pickupShieldMesh;void BuildMedicRobot(Transform rig,int side){Transform unit=Group("Chrome medical hover robot",rig);unit.localPosition=new Vector3(0,0,side*1.34f);unit.localRotation=Quaternion.Euler(0,side>0?180:0,0);Armor("Armored white chassis",unit,new Vector3(0,1.2f,0),new Vector3(.66f,.44f,.72f),white);Armor("Chrome nose guard",unit,new Vector3(0,1.12f,.31f),new Vector3(.54f,.2f,.18f),brightSteel);Box("Dark scan visor",unit,new Vector3(0,1.34f,.374f),new Vector3(.43f,.105f,.025f),glass);Box("Cyan scanner",unit,new Vector3(0,1.35f,.394f),new Vector3(.3f,.025f,.018f),cyan);Box("Medical cross stem",unit,new Vector3(0,1.47f,-.08f),new Vector3(.1f,.025f,.27f),pickupGreen);Box("Medical cross arms",unit,new Vector3(0,1.47f,-.08f),new Vector3(.25f,.025f,.1f),pickupGreen);Sphere("Central lift core",unit,new Vector3(0,.91f,-.02f),new Vector3(.3f,.14f,.34f),cyan);for(int side2=-1;side2<=1;side2+=2){Armor("Thruster nacelle",unit,new Vector3(side2*.43f,1.02f,-.1f),new Vector3(.2f,.24f,.47f),metal);Sphere("Thruster glow",unit,new Vector3(side2*.43f,.89f,-.1f),new Vector3(.13f,.055f,.3f),edge);Sphere("Shoulder bearing",unit,new Vector3(side2*.34f,1.13f,.1f),Vector3.one*.13f,dark);Bar("Articulated rescue arm",unit,new Vector3(side2*.28f,1.08f,.12f),new Vector3(side2*.4f,.79f,.18f),.075f,brightSteel);Sphere("Arm elbow joint",unit,new Vector3(side2*.4f,.79f,.18f),Vector3.one*.11f,trim);Bar("Stretcher clamp",unit,new Vector3(side2*.4f,.79f,.18f),new Vector3(side2*.46f,.77f,.38f),.055f,white);Transform engine=Group("Engine rim",unit);engine.localPosition=new Vector3(side2*.43f,.91f,-.1f);Ring(engine,.12f,.025f,brightSteel,8);}}
/// <summary>
/// Phase is the time spent injured, clamped to 0..InjuryRecoverySeconds. Before phase 1 the robot
/// flies from its sideline spot to the wreck and sinks from 2.3 to -0.2. Until 2.2 it stays at the
/// wreck while the lift rises from 0.4 to 2.3. Until 3.65 it flies back. After that the rig is
/// hidden and the player is reported invisible at the sideline. For example, at phase 1.6 the lift
/// is 0.4+0.5×1.9=1.35, so the rig height is 0.75. The sideline x is ±15.4, following the sign of
/// the wreck's x, and x=0 counts as positive. If the rig or stretcher is missing, the method
/// returns with the defaults and leaves position unchanged.
/// </summary>
public void RenderMedic(PlayerState p,ref Vector2 position,ref Vector2 facing,out float lift,out bool carried,out bool visible){lift=0;carried=false;visible=true;if(p==null||p.Id<0||p.Id>=MedicCount)return;int i=p.Id;if(p.Action!=PlayerAction.Injured){medicCaptured[i]=false;medicRigs[i]?.gameObject.SetActive(false);return;}if(!medicCaptured[i]){medicOrigins[i]=p.Position;medicFacings[i]=facing.sqrMagnitude>.02f?facing.normalized:Vector2.up;if(Mathf.Abs(p.Position.y)>21.6f)medicFacings[i]=Vector2.right;medicCaptured[i]=true;}Vector2 wreck=medicOrigins[i];Vector2 medic=new Vector2(Mathf.Sign(wreck.x==0?1:wreck.x)*15.4f,Mathf.Clamp(wreck.y,-21.6f,21.6f));float phase=Mathf.Clamp(ArenaRules.InjuryRecoverySeconds-p.Recovery,0,ArenaRules.InjuryRecoverySeconds);Transform rig=medicRigs[i],bed=medicStretchers[i];if(!rig||!bed)return;rig.gameObject.SetActive(phase<3.65f);Vector2 robot=phase<1?Vector2.Lerp(medic,wreck,phase):phase<2.2f?wreck:Vector2.Lerp(wreck,medic,Mathf.Clamp01((phase-2.2f)/1.45f));float liftOut=phase<1?0:phase<2.2f?Mathf.Lerp(.4f,2.3f,(phase-1)/1.2f):2.3f;float height=phase<1?Mathf.Lerp(2.3f,-.2f,Mathf.SmoothStep(0,1,phase)):liftOut-.6f;rig.position=new Vector3(robot.x,height,robot.y);rig.rotation=Quaternion.LookRotation(new Vector3(medicFacings[i].x,0,medicFacings[i].y),Vector3.up);bed.gameObject.SetActive(phase>=1);medicPreviewCenter=new Vector3(robot.x,Mathf.Max(0,liftOut),robot.y);if(phase>=1&&phase<3.65f){carried=true;lift=liftOut;position=robot;facing=medicFacings[i];}else if(phase>=3.65f){visible=false;carried=true;position=medic;lift=2.3f;}else{position=medicOrigins[i];facing=medicFacings[i];}medicPatientPositions[i]=At(position,lift);}
/// <summary>
/// Aims the camera at the first injured player among the first PlayerCount slots, using the
/// position RenderMedic stored for it. This only works after Render has run RenderMedic, which the
/// call above performs first. With no patient, the camera falls back to player 5 at ground level
/// when that player exists; otherwise it keeps the last stored centre. The camera sits 5.5 up and 6
/// back from a point 0.7 above that centre.
/// </summary>
public void RenderMedicPreview(MatchSimulation sim,float dt){if(sim==null||sim.Players==null)return;Render(sim,dt,1);int patient=-1;for(int i=0;i<sim.Players.Length&&i<PlayerCount;i++)if(patient<0&&sim.Players[i].Action==PlayerAction.Injured)patient=i;if(GameCamera==null)return;if(patient>=0)medicPreviewCenter=medicPatientPositions[patient];else if(sim.Players.Length>5)medicPreviewCenter=At(sim.Players[5].Position,0);Vector3 center=medicPreviewCenter+Vector3.up*.7f;gameCameraTransform.position=center+new Vector3(0,5.5f,-6);gameCameraTransform.LookAt(center);}
/// <summary>
/// Each slot gets a root holding five displays, indexed by the integer value of PickupKind. Ring
/// colours follow the kind: 0 gold, 1 blue, 2 green, 3 lime, anything else violet. The icons are a
/// coin, a shield, a cross capsule, sprint chevrons and a clock. The coin primitive's collider is
/// destroyed so it carries no physics. Every display and root starts inactive. BuildMedicRobot
/// reads pickupGreen, which is assigned here, so this method must run first for the medical crosses
/// to get that material.
/// </summary>
void BuildPickups(){Material goldAlloy=Lit("Bonus gold alloy",new Color(.78f,.49f,.12f),.92f,.88f);pickupGreen=Unlit("Health bonus green",new Color(.12f,.9f,.42f));Material blue=Unlit("Armor bonus blue",new Color(.2f,.58f,1));Material ceramic=Lit("Medical ceramic",new Color(.8f,.85f,.82f),.3f,.78f);Material lime=Unlit("Sprint bonus lime",new Color(.75f,1,.2f));Material violet=Unlit("Slow bonus violet",new Color(.8f,.35f,1));pickupShieldMesh=MakePickupShield();for(int pickup=0;pickup<pickupRoots.Length;pickup++){Transform root=pickupRoots[pickup]=Group("Random match bonus",transform);for(int kind=0;kind<5;kind++){Transform display=pickupDisplays[pickup,kind]=Group(((PickupKind)kind).ToString(),root);Ring(display,.44f,.035f,kind==3?lime:kind==2?pickupGreen:kind==1?blue:kind==0?gold:violet,16);Transform icon=pickupIcons[pickup,kind]=Group("Floating bonus icon",display);if(kind==0){var coin=GameObject.CreatePrimitive(PrimitiveType.Cylinder);coin.name="Embossed gold coin";coin.transform.SetParent(icon,false);coin.transform.localRotation=Quaternion.Euler(90,0,0);coin.transform.localScale=new Vector3(.65f,.045f,.65f);UnityEngine.Object.Destroy(coin.GetComponent<Collider>());coin.GetComponent<Renderer>().sharedMaterial=goldAlloy;Transform rim=Ring(icon,.3f,.028f,gold,24);rim.localPosition=new Vector3(0,0,-.05f);rim.localRotation=Quaternion.Euler(90,0,0);Box("Coin emblem upper",icon,new Vector3(0,.14f,-.055f),new Vector3(.25f,.045f,.025f),copper);Box("Coin emblem stem",icon,new Vector3(-.105f,0,-.055f),new Vector3(.045f,.28f,.025f),copper);Box("Coin emblem lower",icon,new Vector3(0,-.14f,-.055f),new Vector3(.25f,.045f,.025f),copper);}else if(kind==1){Transform shield=Group("Chrome armor shield",icon);shield.gameObject.AddComponent<MeshFilter>().sharedMesh=pickupShieldMesh;shield.gameObject.AddComponent<MeshRenderer>().sharedMaterial=brightSteel;Box("Shield blue inset",icon,new Vector3(0,.02f,-.075f),new Vector3(.12f,.44f,.035f),blue);Box("Shield crest",icon,new Vector3(0,.16f,-.075f),new Vector3(.42f,.075f,.035f),blue);}else if(kind==2){Box("Medical capsule",icon,Vector3.zero,new Vector3(.62f,.54f,.16f),ceramic);Box("Health cross vertical",icon,new Vector3(0,0,-.095f),new Vector3(.105f,.37f,.035f),pickupGreen);Box("Health cross horizontal",icon,new Vector3(0,0,-.095f),new Vector3(.37f,.105f,.035f),pickupGreen);}else if(kind==3){for(int wing=0;wing<2;wing++){float x=-.17f+wing*.34f;Box("Sprint arrow upper",icon,new Vector3(x,.12f,0),new Vector3(.3f,.09f,.06f),lime).localRotation=Quaternion.Euler(0,0,-40);Box("Sprint arrow lower",icon,new Vector3(x,-.12f,0),new Vector3(.3f,.09f,.06f),lime).localRotation=Quaternion.Euler(0,0,40);}}else{Ring(icon,.3f,.035f,violet,20).localRotation=Quaternion.Euler(90,0,0);Box("Slow clock minute",icon,new Vector3(0,.1f,0),new Vector3(.055f,.25f,.06f),violet);Box("Slow clock hour",icon,new Vector3(.09f,0,0),new Vector3(.23f,.055f,.06f),violet);}display.gameObject.SetActive(false);}root.gameObject.SetActive(false);}}
/// <summary>
/// Reads simulation.Pickups by slot index up to pickupRoots.Length, so the simulation must hold at
/// least that many entries. A pickup shows steadily while more than 3 seconds remain. After that it
/// blinks, staying on for 0.28 of every 0.4-second cycle. The icon bobs at 0.72±0.08 and faces the
/// camera's forward with a ±22° yaw wobble. Adding the slot index to both sine phases keeps
/// neighbouring pickups out of step.
/// </summary>
void RenderPickups(MatchSimulation simulation){for(int i=0;i<pickupRoots.Length;i++){PickupState pickup=simulation.Pickups[i];bool visible=pickup.Active&&(pickup.RemainingSeconds>3||Mathf.Repeat(showTime,.4f)<.28f);pickupRoots[i].gameObject.SetActive(visible);if(!visible)continue;pickupRoots[i].position=At(pickup.Position,.04f);for(int kind=0;kind<5;kind++){bool active=kind==(int)pickup.Kind;pickupDisplays[i,kind].gameObject.SetActive(active);if(!active)continue;Transform icon=pickupIcons[i,kind];icon.localPosition=new Vector3(0,.72f+Mathf.Sin(showTime*3+i)*.08f,0);icon.rotation=Quaternion.LookRotation(gameCameraTransform.forward,Vector3.up)*Quaternion.Euler(0,Mathf.Sin(showTime*1.6f+i)*22,0);}}}
/// <summary>
/// Places a fixed overhead camera with a 42° field of view looking at the arena centre. It then
/// calls RenderPickups, so the icons billboard against this camera's new orientation rather than
/// the previous one.
/// </summary>
public void RenderPickupPreview(MatchSimulation simulation,float dt){Render(simulation,dt,1);GameCamera.fieldOfView=42;gameCameraTransform.position=new Vector3(0,8,-8);gameCameraTransform.LookAt(new Vector3(0,.3f,0));RenderPickups(simulation);}
/// <summary>
/// Extrudes a five-point shield outline into a slab 0.12 thick. Vertices 0–4 form the front face at
/// z=-0.06, and vertices 5–9 form the back face at z=+0.06. Each face is a fan of three triangles
/// around its first vertex, and the back fan reverses the winding so it faces the other way. The
/// five side quads add ten triangles. That makes 16 triangles, which is exactly the 48 indices
/// allocated. Because vertices are shared between faces and sides, RecalculateNormals averages the
/// normals across those edges.
/// </summary>
static Mesh MakePickupShield(){Vector2[] outline={new Vector2(-.30f,.30f),new Vector2(.30f,.30f),new Vector2(.34f,-.02f),new Vector2(0,-.40f),new Vector2(-.34f,-.02f)};Vector3[] vertices=new Vector3[10];for(int i=0;i<5;i++){vertices[i]=new Vector3(outline[i].x,outline[i].y,-.06f);vertices[i+5]=new Vector3(outline[i].x,outline[i].y,.06f);}int[] triangles=new int[48];int t=0;for(int i=1;i<4;i++){triangles[t++]=0;triangles[t++]=i;triangles[t++]=i+1;triangles[t++]=5;triangles[t++]=i+6;triangles[t++]=i+5;}for(int i=0;i<5;i++){int next=(i+1)%5;triangles[t++]=i;triangles[t++]=i+5;triangles[t++]=next;triangles[t++]=next;triangles[t++]=i+5;triangles[t++]=next+5;}Mesh mesh=new Mesh{name="Original bonus shield",vertices=vertices,triangles=triangles};mesh.RecalculateNormals();mesh.RecalculateBounds();return mesh;}
        public int StadiumSpectatorCount{get;private set;}
        public int StadiumCrowdRendererCount{get;private set;}
        public int StadiumCrowdVertexCount{get;private set;}
        public int MeshyCrowdFanCount=>meshyCrowdFans.Count;
        public MeshyCrowdFan GetMeshyCrowdFan(int index)=>meshyCrowdFans[index];
        /// <summary>
        /// Running totals that only this class can set. Callers read them to check how often the
        /// crowd was updated or skipped.
        /// </summary>
        public long CrowdLogicalUpdates{get;private set;}
        public long CrowdPoseUpdates{get;private set;}
        public long CrowdHiddenSkips{get;private set;}
        public long CrowdPauseSkips{get;private set;}
        public long CrowdFrozenSkips{get;private set;}
        /// <summary>
        /// Moves a perspective camera 2.5 in front of a fan, 0.55 to the right and 0.55 up, looking
        /// at a point 0.36 above the seat centre. It does nothing when there is no camera or the
        /// index is out of range.
        /// </summary>
        public void RenderMeshyCrowdCloseup(int index){if(GameCamera==null||index<0||index>=meshyCrowdFans.Count)return;MeshyCrowdFan fan=meshyCrowdFans[index];Vector3 focus=fan.SeatCenter+Vector3.up*.36f;GameCamera.orthographic=false;GameCamera.fieldOfView=55;gameCameraTransform.position=focus+fan.transform.forward*2.5f+fan.transform.right*.55f+Vector3.up*.55f;gameCameraTransform.LookAt(focus);}
        /// <summary>Neutral side-on camera angle on a crowd fan's seat.</summary>
        public void RenderMeshyCrowdProfile(int index){if(GameCamera==null||index<0||index>=meshyCrowdFans.Count)return;MeshyCrowdFan fan=meshyCrowdFans[index];Vector3 focus=fan.SeatCenter+Vector3.up*.35f;GameCamera.orthographic=false;GameCamera.fieldOfView=55;gameCameraTransform.position=focus+fan.transform.right*3.1f+fan.transform.forward*.45f+Vector3.up*.18f;gameCameraTransform.LookAt(focus);}
        /// <summary>
        /// Stays zero until SetCrowdQaStaticHidden first fills the cache.
        /// </summary>
        public int CrowdQaStaticRendererCount=>crowdQaStaticRenderers.Count;
        /// <summary>
        /// Counts cached renderers whose current enabled flag matches the one recorded when the
        /// cache was filled. After un-hiding, this equals the number of renderers that still exist,
        /// since destroyed entries are skipped.
        /// </summary>
        public int CrowdQaStaticRestoredCount{get{int restored=0;for(int i=0;i<crowdQaStaticRenderers.Count;i++)if(crowdQaStaticRenderers[i]!=null&&crowdQaStaticRenderers[i].enabled==crowdQaStaticStates[i])restored++;return restored;}}
        /// <summary>
        /// The first call snapshots every MeshRenderer under "Industrial arena", including inactive
        /// ones, along with its enabled flag. Repeating the current state changes nothing and
        /// returns the count from the last hide, or 0 when shown. Hiding disables every cached
        /// renderer and returns how many had originally been enabled; showing restores the snapshot
        /// and returns 0. For example, with 10 renderers of which 7 were enabled, hide returns 7,
        /// hide again returns 7, and show returns 0.
        /// </summary>
        public int SetCrowdQaStaticHidden(bool hidden){if(!crowdQaStaticFound){crowdQaStaticFound=true;Transform arenaRoot=transform.Find("Industrial arena");if(arenaRoot!=null)foreach(MeshRenderer renderer in arenaRoot.GetComponentsInChildren<MeshRenderer>(true)){crowdQaStaticRenderers.Add(renderer);crowdQaStaticStates.Add(renderer.enabled);}}if(crowdQaStaticHidden==hidden)return hidden?crowdQaHiddenEnabledCount:0;crowdQaStaticHidden=hidden;int count=0;for(int i=0;i<crowdQaStaticRenderers.Count;i++)if(crowdQaStaticRenderers[i]!=null){crowdQaStaticRenderers[i].enabled=!hidden&&crowdQaStaticStates[i];if(hidden&&crowdQaStaticStates[i])count++;}crowdQaHiddenEnabledCount=count;return count;}
        /// <summary>Name histogram of the static renderers, sorted ordinally.</summary>
        public string[] CrowdQaStaticNameCounts(){var counts=new Dictionary<string,int>();for(int i=0;i<crowdQaStaticRenderers.Count;i++)if(crowdQaStaticRenderers[i]!=null){string name=crowdQaStaticRenderers[i].gameObject.name;counts.TryGetValue(name,out int c);counts[name]=c+1;}var lines=new List<string>();foreach(var pair in counts)lines.Add(pair.Key+": "+pair.Value);lines.Sort(StringComparer.Ordinal);return lines.ToArray();}
        /// <summary>Show the seat pad, seat back and foot deck nearest a fan (only while the static scene is hidden).</summary>
        public int SetCrowdQaSeatSupportsVisible(int index){if(index<0||index>=meshyCrowdFans.Count||!crowdQaStaticHidden)return 0;MeshyCrowdFan fan=meshyCrowdFans[index];MeshRenderer seat=null,back=null,foot=null;float seatDistance=float.PositiveInfinity,backDistance=float.PositiveInfinity,footDistance=float.PositiveInfinity;Vector3 backTarget=fan.SeatCenter-fan.transform.forward*.25f+Vector3.up*.22f;Vector3 footTarget=fan.SeatCenter+fan.transform.forward*.4f+Vector3.down*.46f;foreach(MeshRenderer renderer in crowdQaStaticRenderers){if(renderer==null)continue;if(renderer.gameObject.name=="Individual seat pad"){float d=Vector3.Distance(renderer.transform.position,fan.SeatCenter);if(d<seatDistance){seat=renderer;seatDistance=d;}}else if(renderer.gameObject.name=="Individual seat back"){float d=Vector3.Distance(renderer.transform.position,backTarget);if(d<backDistance){back=renderer;backDistance=d;}}else if(renderer.gameObject.name=="Meshy crowd terrace foot deck"){float d=Vector3.Distance(renderer.transform.position,footTarget);if(d<footDistance){foot=renderer;footDistance=d;}}}if(seat!=null)seat.enabled=true;if(back!=null)back.enabled=true;if(foot!=null)foot.enabled=true;return(seat!=null?1:0)+(back!=null?1:0)+(foot!=null?1:0);}
        /// <summary>Show only one fan's skinned renderers; a negative index shows all of them.</summary>
        public void SetCrowdQaIsolatedFan(int index){if(crowdQaSkins.Count==0){for(int i=0;i<meshyCrowdFans.Count;i++)foreach(SkinnedMeshRenderer renderer in meshyCrowdFans[i].GetComponentsInChildren<SkinnedMeshRenderer>()){crowdQaSkins.Add(renderer);crowdQaSkinOwners.Add(i);crowdQaSkinStates.Add(renderer.enabled);}}if(index==crowdQaVisibleFan)return;crowdQaVisibleFan=index;for(int i=0;i<crowdQaSkins.Count;i++)if(crowdQaSkins[i]!=null)crowdQaSkins[i].enabled=crowdQaSkinStates[i]&&(index<0||crowdQaSkinOwners[i]==index);}
}}
