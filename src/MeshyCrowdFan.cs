/*
 * Seats a humanoid crowd figure on a bench and animates its upper body procedurally while its
 * Animator is disabled. Initialize must run first. It caches humanoid bones and rest rotations and
 * normalizes scale and placement to the seat. It then either fits scale, height and leg angles by
 * baking the skinned mesh and measuring body and sole heights, or reuses the fit cached for the
 * same source name. Callers then drive Advance or AdvanceProduction, which move a clock and a
 * cheer countdown and repose arms, chest and head, and Cheer starts that countdown. Offsets
 * derived from the fan index keep neighbouring fans clapping, waving and flicking out of step.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using UnityEngine;

namespace RalbeLor {
public sealed class MeshyCrowdFan:MonoBehaviour{
/// <summary>
/// Static, so it is shared by every fan and keyed by source name: the first fan of a source pays
/// for the mesh-sampling fit and later fans of that source reuse it.
/// </summary>
private static readonly Dictionary<string,SeatedPose> SeatedPoses=new Dictionary<string,SeatedPose>();
/// <summary>
/// Legs holds left thighDown, left shinForward, right thighDown and right shinForward in x, y, z
/// and w. HeightOffset is the vertical shift and ScaleMultiplier the extra scale that the fit added
/// on top of the initial height normalization.
/// </summary>
private struct SeatedPose{public Vector4 Legs;public float HeightOffset;public float ScaleMultiplier;}
[Serializable]private sealed class HandBasisCatalog{public HandBasisEntry[] entries;}
[Serializable]private sealed class HandBasisEntry{
public string source;public Vector3 leftFinger,rightFinger,leftNormal,rightNormal;public float leftDepth,rightDepth;
}
/// <summary>
/// Loaded lazily on first use and shared by all fans.
/// </summary>
private static Dictionary<string,HandBasisEntry> handBases;
private Transform pelvis,leftThigh,rightThigh,leftShin,rightShin,leftFoot,rightFoot,leftShoulder,rightShoulder,leftElbow,rightElbow,leftHand,rightHand,chest,head;
/// <summary>
/// Every entry is a local rotation except the two foot entries, which are world rotations captured
/// after the facing rotation so that SetLeg can keep the shoes level.
/// </summary>
private Quaternion leftShoulderRest,rightShoulderRest,leftElbowRest,rightElbowRest,leftHandRest,rightHandRest,chestRest,headRest,leftFootRestWorld,rightFootRestWorld;
private HandBasisEntry handBasis;
private float clock,cheerTime,cheerDuration,leftAnatomicalSide,poseIntervalElapsed;
private bool poseForced,wasVisible;
private SkinnedMeshRenderer[] visibleSkins;
/// <summary>
/// variant selects the arm routine: 0 claps, 1 waves the right arm, 2 waves both arms, 3 keeps the
/// arms at rest.
/// </summary>
private int variant,fanIndex;
public string SourceName{get;private set;}
public Vector3 PelvisPosition{get{return pelvis.position;}}
public Vector3 LeftFootPosition{get{return leftFoot.position;}}
public Vector3 RightFootPosition{get{return rightFoot.position;}}

public Vector3 LeftHandPosition{get{return leftHand.position;}}
public Vector3 RightHandPosition{get{return rightHand.position;}}
public Quaternion LeftHandRotation{get{return leftHand.rotation;}}
public Quaternion RightHandRotation{get{return rightHand.rotation;}}
public Vector3 LeftElbowPosition{get{return leftElbow.position;}}
public Vector3 RightElbowPosition{get{return rightElbow.position;}}
public Vector3 LeftFingerDirection{get{return leftHand.rotation*handBasis.leftFinger;}}
public Vector3 RightFingerDirection{get{return rightHand.rotation*handBasis.rightFinger;}}
public Vector3 LeftPalmNormal{get{return leftHand.rotation*handBasis.leftNormal;}}
public Vector3 RightPalmNormal{get{return rightHand.rotation*handBasis.rightNormal;}}
/// <summary>
/// The palm depth is stored in unscaled units and is multiplied by the x component of the world
/// scale, so it is correct only when that scale is uniform.
/// </summary>
public float LeftPalmDepth{get{return handBasis.leftDepth*Mathf.Abs(transform.lossyScale.x);}}

public float RightPalmDepth{get{return handBasis.rightDepth*Mathf.Abs(transform.lossyScale.x);}}
/// <summary>
/// This is the hand origin pushed out along the palm normal by the palm depth, which is the point
/// that meets the other palm during a clap.
/// </summary>
public Vector3 LeftPalmSurfacePosition{get{return leftHand.position+LeftPalmNormal*LeftPalmDepth;}}
public Vector3 RightPalmSurfacePosition{get{return rightHand.position+RightPalmNormal*RightPalmDepth;}}
public float ChestHeight{get{return chest.position.y;}}public Vector3 LeftKneePosition{get{return leftShin.position;}}
public Vector3 RightKneePosition{get{return rightShin.position;}}
public Vector3 LeftThighPosition{get{return leftThigh.position;}}
public Vector3 RightThighPosition{get{return rightThigh.position;}}
public Vector3 SeatCenter{get;private set;}
public float FootSupportY{get;private set;}
public Vector4 LegPose{get;private set;}
public float SeatedScaleMultiplier{get;private set;}
/// <summary>
/// side picks which way the fan faces, and index drives the variant, the phase offsets and the pose
/// stagger. The call throws if the hand basis, the humanoid rig, any required bone, a plausible
/// height or a sole surface is missing.
/// </summary>
public void Initialize(MeshyCrowdCatalog.Entry entry,Vector3 seat,int side,int index){
var animator=GetComponent<Animator>();
SourceName=entry.Name;
handBasis=GetHandBasis(SourceName);
if(animator==null||animator.avatar==null||!animator.avatar.isValid||!animator.avatar.isHuman)throw new InvalidOperationException("Meshy crowd needs a valid Humanoid: "+entry.Name);
pelvis=Bone(animator,HumanBodyBones.Hips);leftThigh=Bone(animator,HumanBodyBones.LeftUpperLeg);rightThigh=Bone(animator,HumanBodyBones.RightUpperLeg);
leftShin=Bone(animator,HumanBodyBones.LeftLowerLeg);rightShin=Bone(animator,HumanBodyBones.RightLowerLeg);
leftShoulder=Bone(animator,HumanBodyBones.LeftUpperArm);rightShoulder=Bone(animator,HumanBodyBones.RightUpperArm);
leftElbow=Bone(animator,HumanBodyBones.LeftLowerArm);
rightElbow=Bone(animator,HumanBodyBones.RightLowerArm);
leftHand=Bone(animator,HumanBodyBones.LeftHand);rightHand=Bone(animator,HumanBodyBones.RightHand);
// UpperChest is optional in Unity humanoids, so the code falls back to Chest, and only that
// fallback throws when it is missing.
chest=animator.GetBoneTransform(HumanBodyBones.UpperChest)??Bone(animator,HumanBodyBones.Chest);head=Bone(animator,HumanBodyBones.Head);
leftFoot=Bone(animator,HumanBodyBones.LeftFoot);rightFoot=Bone(animator,HumanBodyBones.RightFoot);
// Height is measured from the head to the mean foot height. For example, a rig measuring 1.72 is
// scaled by about 0.90 on the next lines so that it stands 1.55 tall.
float height=Mathf.Abs(head.position.y-(leftFoot.position.y+rightFoot.position.y)*0.5f);
if(height<0.5f)throw new InvalidOperationException("Invalid Meshy crowd height: "+entry.Name);
animator.applyRootMotion=false;animator.enabled=false;
transform.rotation=Quaternion.Euler(0,side<0?90:-90,0);
// Multiplying the existing scale keeps any scale the prefab already had.
transform.localScale*=1.55f/height;
// This moves the whole figure so that the pelvis sits 0.34 above the seat point.
transform.position+=seat+Vector3.up*0.34f-pelvis.position;
SeatCenter=seat;
// The step for the feet lies 0.43 below the seat.
FootSupportY=seat.y-0.43f;
Quaternion leftThighRest=leftThigh.localRotation,rightThighRest=rightThigh.localRotation;
Quaternion leftShinRest=leftShin.localRotation,rightShinRest=rightShin.localRotation;
leftFootRestWorld=leftFoot.rotation;rightFootRestWorld=rightFoot.rotation;
leftShoulderRest=leftShoulder.localRotation;rightShoulderRest=rightShoulder.localRotation;leftElbowRest=leftElbow.localRotation;rightElbowRest=rightElbow.localRotation;
leftHandRest=leftHand.localRotation;rightHandRest=rightHand.localRotation;
chestRest=chest.localRotation;headRest=head.localRotation;
fanIndex=index;
// index%4 values 0 and 1 clap, 3 rests, and 2 alternates by row. For example, index 2 gives
// variant 1 and index 6 (row 1) gives variant 2.
int deterministicVariant=index%4;variant=deterministicVariant<2?0:(deterministicVariant==2?1+(index/4)%2:3);
// The result is +1 or -1 and tells whether the rig's left shoulder lies along transform.right. The
// clap targets use it so that each hand stays on its own side whichever way the fan faces.
leftAnatomicalSide=Mathf.Sign(Vector3.Dot(leftShoulder.position-rightShoulder.position,transform.right));
clock=index*1.31f;
// These are eight offsets of 0.004166667 s that spread first repose times across one 1/30 s
// interval. For example, index 5 starts at about 0.021 s.
poseIntervalElapsed=(index%8)*0.004166667f;
Advance(0);
var skins=GetComponentsInChildren<SkinnedMeshRenderer>();visibleSkins=skins;SeatedPose sp;
// Cache miss: the first fan of this source fits the pose and then stores it.
if(!SeatedPoses.TryGetValue(entry.Name,out sp)){
var sample=new Mesh();Vector3 beforeInference=transform.position;
sp.ScaleMultiplier=1;
for(int calibration=0;calibration<3;calibration++){
// This must be set before SampleSeatBody, whose sampling band scales by it and would otherwise
// collapse to zero height on a fresh component.
SeatedScaleMultiplier=sp.ScaleMultiplier;
// First localize the complete seated body. The two shoe soles are then
// solved jointly, so the rendered low point is fixed under both shoes
// instead of inferring separate support samples from the right leg.
SetLeg(leftThigh,leftShin,leftFoot,leftThighRest,leftShinRest,0,0);
SetLeg(rightThigh,rightShin,rightFoot,rightThighRest,rightShinRest,0,0);
float bodyClearance=SampleSeatBody(skins,sample);
float soleBeforeTransform=(SampleSole(leftFoot,skins,sample)+SampleSole(rightFoot,skins,sample))*0.5f;
float measuredSpan=bodyClearance-soleBeforeTransform;
if(float.IsInfinity(bodyClearance)||float.IsInfinity(soleBeforeTransform)||
   measuredSpan<0.2f)throw new InvalidOperationException("Invalid crowd seat-to-sole span: "+SourceName+" body="+
   bodyClearance+" sole="+soleBeforeTransform+" pelvis="+pelvis.position.y);
// The target span is seat plus 0.0575 down to the step plus 0.01, which comes to 0.4775. For
// example, a measured span of 0.5 at multiplier 1 gives scale 0.955, and the result is clamped to
// 0.8 to 1.2.
float scale=Mathf.Clamp(sp.ScaleMultiplier*(SeatCenter.y+0.0575f-FootSupportY-0.01f)/measuredSpan,0.8f,1.2f);
// Dividing by the previous multiplier makes the total extra scale equal scale, not compound across
// the passes.
transform.localScale*=scale/sp.ScaleMultiplier;sp.ScaleMultiplier=scale;SeatedScaleMultiplier=scale;
// Positional clearance changes the bent legs. Relevel after each scale
// estimate; three passes keeps seat clearance convergent for scaled rigs.
transform.position+=Vector3.up*(SeatCenter.y+0.0575f-SampleSeatBody(skins,sample));
}
// This re-solves the legs and nudges the height up to six times, stopping once the body's low
// point lies within 3 mm of the seat target. Each nudge is capped at 12 cm.
for(int calibration=0;calibration<6;calibration++){
sp.Legs=SolveBothLegs(leftThighRest,rightThighRest,leftShinRest,rightShinRest,skins,sample);
float error=SeatCenter.y+0.0575f-SampleSeatBody(skins,sample);
if(Mathf.Abs(error)<0.003f)break;
transform.position+=Vector3.up*Mathf.Clamp(error,-0.12f,0.12f);
}
// The leg solve can leave the shoes below the step. Re-level the complete
// seated geometry from the solved pose and rescale until both soles clear it.
for(int seatLevel=0;seatLevel<8;seatLevel++){
sp.Legs=SolveBothLegs(leftThighRest,rightThighRest,leftShinRest,rightShinRest,skins,sample);
transform.position+=Vector3.up*(SeatCenter.y+0.0575f-SampleSeatBody(skins,sample));
// The smaller of the two sole heights above the step decides. A value no lower than -1.5 cm is
// accepted.
float minClearance=Mathf.Min(SampleSole(leftFoot,skins,sample),SampleSole(rightFoot,skins,sample))-FootSupportY;
if(minClearance>=-0.015f)break;
float scaleHeadroom=SeatCenter.y+0.0575f-FootSupportY-0.01f;
// This shrinks in proportion to the overshoot. For example, with minClearance -0.05 the scale
// becomes the multiplier times 0.4775/0.5375, about 0.888.
float scale=Mathf.Clamp(sp.ScaleMultiplier*scaleHeadroom/(scaleHeadroom+0.01f-minClearance),0.8f,1.2f);
transform.localScale*=scale/sp.ScaleMultiplier;sp.ScaleMultiplier=scale;SeatedScaleMultiplier=scale;
transform.position+=Vector3.up*(SeatCenter.y+0.0575f-SampleSeatBody(skins,sample));
}
// The offset is measured from the position after the initial placement, so a cache hit reproduces
// it by adding the same shift.
sp.HeightOffset=transform.position.y-beforeInference.y;SeatedPoses.Add(entry.Name,sp);
UnityEngine.Object.Destroy(sample);
}else{transform.localScale*=sp.ScaleMultiplier;transform.position+=Vector3.up*sp.HeightOffset;}
SetLeg(leftThigh,leftShin,leftFoot,leftThighRest,leftShinRest,sp.Legs.x,sp.Legs.y);
SetLeg(rightThigh,rightShin,rightFoot,rightThighRest,rightShinRest,sp.Legs.z,sp.Legs.w);LegPose=sp.Legs;SeatedScaleMultiplier=sp.ScaleMultiplier;
// Every material slot is replaced with the entry's single material, and shadows and offscreen
// skinning are turned off.
foreach(var renderer in skins){var materials=renderer.sharedMaterials;for(int i=0;i<materials.Length;i++)materials[i]=entry.Material;renderer.sharedMaterials=materials;
renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;renderer.updateWhenOffscreen=false;}
Advance(0);
}
/// <summary>
/// The duration grows with the variant. For example, variant 3 cheers for 3.4 s. poseForced makes
/// the next AdvanceProduction repose regardless of its rate limit.
/// </summary>
public void Cheer(){cheerDuration=2.8f+variant*0.2f;cheerTime=cheerDuration;poseForced=true;}
private Vector4 SolveBothLegs(Quaternion leftThighRest,Quaternion rightThighRest,Quaternion leftShinRest,Quaternion rightShinRest,SkinnedMeshRenderer[] skins,Mesh sample){
Vector2 left=SolveLeg(leftThigh,leftShin,leftFoot,leftThighRest,leftShinRest,skins,sample);
Vector2 right=SolveLeg(rightThigh,rightShin,rightFoot,rightThighRest,rightShinRest,skins,sample);
return new Vector4(left.x,left.y,right.x,right.y);
}
/// <summary>
/// The sample is a rectangle 0.59 deep and 0.67 wide around SeatCenter in the fan's own axes,
/// restricted to a band from the pelvis down 0.36 times SeatedScaleMultiplier. The method returns
/// positive infinity when no vertex qualifies, which Initialize rejects.
/// </summary>
private float SampleSeatBody(SkinnedMeshRenderer[] skins,Mesh sample){
// Only the body footprint over the seat, in a band below the pelvis, counts,
// so the soles do not define the body-clearance solution.
float lowest=float.PositiveInfinity;
for(int renderer=0;renderer<skins.Length;renderer++){
// Every call re-bakes every renderer into the shared scratch mesh, so the cost grows with vertex
// count, and it reflects whatever bone rotations are currently set.
skins[renderer].BakeMesh(sample,true);
foreach(Vector3 local in sample.vertices){
Vector3 point=skins[renderer].transform.TransformPoint(local),relative=point-SeatCenter;
float along=Vector3.Dot(relative,transform.forward),across=Vector3.Dot(relative,transform.right);
if(Mathf.Abs(along)<0.295f&&Mathf.Abs(across)<0.335f&&point.y<pelvis.position.y&&point.y>pelvis.position.y-0.36f*SeatedScaleMultiplier)lowest=Mathf.Min(lowest,point.y);
}
}
return lowest;
}
/// <summary>
/// The result is (thighDown, shinForward) with the leg left in that pose. thighDown is the thigh's
/// downward slope per unit forward, where 0.13 is about 7 degrees and 1 is 45 degrees. shinForward
/// is in degrees forward from vertical.
/// </summary>
private Vector2 SolveLeg(Transform thigh,Transform shin,Transform foot,Quaternion thighRest,Quaternion shinRest,SkinnedMeshRenderer[] skins,Mesh sample){
float step=FootSupportY+0.01f,thighDown=0.13f,shinForward=0;
// Start from the calibrated thigh pitch, then bisect toward the step.
SetLeg(thigh,shin,foot,thighRest,shinRest,thighDown,shinForward);
var soleY=SampleSole(foot,skins,sample);
if(float.IsInfinity(soleY))throw new InvalidOperationException("No skinned crowd shoe surface: "+SourceName);
if(soleY<step){
// The sole is below the step: lift the thigh first, and if a level thigh
// is still too low, pitch the shin forward instead.
thighDown=0;SetLeg(thigh,shin,foot,thighRest,shinRest,thighDown,shinForward);
if(SampleSole(foot,skins,sample)>=step){
// Eight halvings of a 0.13-wide interval narrow it to about 0.0005. Keeping lower leaves the sole
// just above the step.
float lower=0,upper=0.13f;
for(int i=0;i<8;i++){thighDown=(lower+upper)*0.5f;SetLeg(thigh,shin,foot,thighRest,shinRest,thighDown,shinForward);
if(SampleSole(foot,skins,sample)>step)lower=thighDown;else upper=thighDown;}
thighDown=lower;
}else{
// Eight halvings of a 29.5 degree range resolve to about 0.12 degrees. If the sole never rises to
// the step, upper stays at 29.5.
float lower=0,upper=29.5f;
for(int i=0;i<8;i++){shinForward=(lower+upper)*0.5f;SetLeg(thigh,shin,foot,thighRest,shinRest,thighDown,shinForward);
if(SampleSole(foot,skins,sample)<step)lower=shinForward;else upper=shinForward;}
shinForward=upper;
}
}
else{
// The sole is still above the step: pitch the thigh further down until it
// reaches the step.
float lower=0.13f,upper=1;
// Keeping upper leaves the sole at or just below the step. If the sole stays above the step even
// at 1, the search returns the limit 1.
for(int i=0;i<8;i++){thighDown=(lower+upper)*0.5f;SetLeg(thigh,shin,foot,thighRest,shinRest,thighDown,shinForward);
if(SampleSole(foot,skins,sample)>step)lower=thighDown;else upper=thighDown;}
thighDown=upper;
}
SetLeg(thigh,shin,foot,thighRest,shinRest,thighDown,shinForward);
return new Vector2(thighDown,shinForward);
}
/// <summary>
/// The rotations restart from rest on every call, so repeated sweeps do not accumulate. The foot's
/// world rotation is restored last, because rotating the thigh and shin also carries the foot.
/// </summary>
private void SetLeg(Transform thigh,Transform shin,Transform foot,Quaternion thighRest,Quaternion shinRest,float thighDown,float shinForward){
thigh.localRotation=thighRest;shin.localRotation=shinRest;
RotateToward(thigh,shin,transform.forward+Vector3.down*thighDown);
// An angle of 0 points the shin straight down, and positive angles swing the ankle forward and up.
float angle=shinForward*Mathf.Deg2Rad;RotateToward(shin,foot,transform.forward*Mathf.Sin(angle)+Vector3.down*Mathf.Cos(angle));
// Preserve a level shoe plate while sweeping the legs.
foot.rotation=foot==leftFoot?leftFootRestWorld:rightFootRestWorld;
}
private float SampleSole(Transform foot,SkinnedMeshRenderer[] skins,Mesh sample){
// Summarise only Meshy's bottom shoe surface. Make the footprint local to
// each foot, so this is a foot-only support plane rather than the minimum
// across the whole rigid leg or the opposite shoe.
float lower=float.PositiveInfinity;Vector3 own=foot.position,other=foot==leftFoot?rightFoot.position:leftFoot.position;
for(int renderer=0;renderer<skins.Length;renderer++){
skins[renderer].BakeMesh(sample,true);
foreach(Vector3 local in sample.vertices){
Vector3 point=skins[renderer].transform.TransformPoint(local);
float ownX=point.x-own.x,ownZ=point.z-own.z,otherX=point.x-other.x,otherZ=point.z-other.z;
if(ownX*ownX+ownZ*ownZ<0.04f&&ownX*ownX+ownZ*ownZ<=otherX*otherX+otherZ*otherZ&&point.y<pelvis.position.y)lower=Mathf.Min(lower,point.y);
}
}
return lower;
}
/// <summary>
/// Advance(0) skips the clock but still reposes, which Initialize uses to apply the starting pose.
/// </summary>
public void Advance(float dt){AdvanceClock(dt);ApplyUpperBodyPose();}
public void ApplyClapQaPhase(float phase){ApplyClapQaMoment(0.75f,phase);}
/// <summary>
/// This temporarily forces a clap at a given time into a 3 s cheer and picks clock so that the clap
/// phase t in ApplyUpperBodyPose equals phase for every fan. All the overridden state is restored
/// afterwards. For example, elapsed 0.75 gives a full raise of 0.77 to 0.95 depending on
/// fanIndex%4.
/// </summary>
public void ApplyClapQaMoment(float elapsed,float phase){
float oldClock=clock,oldCheer=cheerTime,oldDuration=cheerDuration;int oldVariant=variant;
variant=0;cheerDuration=3;cheerTime=Mathf.Clamp(3-elapsed,0,cheerDuration);clock=fanIndex*1.31f+(phase-fanIndex/4*0.35f-fanIndex%4*0.08f)/7.5f;
ApplyUpperBodyPose();clock=oldClock;cheerTime=oldCheer;cheerDuration=oldDuration;variant=oldVariant;
}
/// <summary>
/// Returns 0 when no repose happened, 1 when the arms were reposed, and 2 when all skins were
/// culled. The clock still advances in the frozen and culled cases.
/// </summary>
public int AdvanceProduction(float dt,bool fullRate,bool freezePose){
if(dt<=0)return 0;
AdvanceClock(dt);if(freezePose)return 0;
if(fullRate){ApplyUpperBodyPose();poseForced=false;return 1;}
// A Unity Renderer is visible only after culling by some camera.
bool visible=false;for(int i=0;i<visibleSkins.Length;i++)if(visibleSkins[i]!=null&&visibleSkins[i].isVisible){visible=true;break;}
if(!visible){wasVisible=false;return 2;}
// Keep expression responsive while cheering, but repose the fans at a
// lower rate otherwise.
float posePeriod=cheerTime>0?1f/60f:1f/30f;poseIntervalElapsed+=dt;
// The modulo keeps the remainder, so the average rate holds. A fan that becomes visible again is
// reposed at once instead of showing a stale pose.
if(!wasVisible||poseForced||poseIntervalElapsed>=posePeriod){ApplyUpperBodyPose();poseIntervalElapsed%=posePeriod;poseForced=false;wasVisible=true;return 1;}
wasVisible=true;return 0;
}
private void AdvanceClock(float dt){
if(dt<=0)return;
bool wasCheering=cheerTime>0;clock+=dt;cheerTime=Mathf.Max(0,cheerTime-dt);
// When a cheer ends, the next repose is forced so the arms drop promptly even under rate limiting.
if(wasCheering&&cheerTime==0)poseForced=true;
}
private void ApplyUpperBodyPose(){
bool cheering=cheerTime>0;float breathe=Mathf.Sin(clock*2.4f);
// The raise eases in over the first 0.65 s of the cheer and out over the last 0.8 s.
float earlyRaise=cheering?Mathf.SmoothStep(0,1,(cheerDuration-cheerTime)/0.65f)*Mathf.SmoothStep(0,1,cheerTime/0.8f):0;
// The period varies per row. For example, fanIndex 9 is in row 2, giving 12 + 2*1.3 = 14.6 s.
// Subtracting the starting clock offset keeps flickClock non-negative for the % operator.
float flickPeriod=12+(fanIndex/4)%5*1.3f,flickClock=(clock-fanIndex*1.31f+(fanIndex/4)*2.17f)%flickPeriod;
float flick=variant!=3&&flickClock<3.2f?Mathf.SmoothStep(0,1,flickClock/0.65f)*Mathf.SmoothStep(0,1,(3.2f-flickClock)/0.8f):0;
// The larger of the cheer raise and the idle flick wins, scaled per seat from 0.77 to 0.95.
float raise=Mathf.Max(earlyRaise,flick)*(0.77f+0.06f*(fanIndex%4));
// Every arm joint is reset to rest first because RotateToward and OrientClappingHand apply
// relative rotations.
leftShoulder.localRotation=leftShoulderRest;rightShoulder.localRotation=rightShoulderRest;
leftElbow.localRotation=leftElbowRest;rightElbow.localRotation=rightElbowRest;
leftHand.localRotation=leftHandRest;rightHand.localRotation=rightHandRest;
chest.localRotation=chestRest*Quaternion.Euler(2f*raise,0,2f*breathe*raise);
head.localRotation=headRest*Quaternion.Euler(Mathf.Sin(clock*1.7f)*2.5f+raise*2,Mathf.Sin(clock*1.1f)*3,0);
// resting aims the upper arms and lowered aims the forearms in the default pose, with a slow
// forward sway.
Vector3 resting=transform.forward*(0.38f+0.03f*Mathf.Sin(clock*1.3f))+Vector3.down*0.85f;
Vector3 lowered=transform.forward*0.48f+Vector3.down*0.35f;
if(variant==0){
PoseArm(leftShoulder,leftElbow,leftHand,resting,lowered);
PoseArm(rightShoulder,rightElbow,rightHand,resting,lowered);
// Clapping sweeps mesh-derived palm planes outward and back through
// contact. Row offsets create a rolling wave across the fans.
if(raise>0){
// The IK pose is reached fully once raise exceeds about 0.71. For example, raise 0.5 gives ramp
// 0.784.
float ramp=Mathf.SmoothStep(0,1,raise*1.4f);
Quaternion oldL=leftShoulder.localRotation,oldR=rightShoulder.localRotation,oldLE=leftElbow.localRotation,oldRE=rightElbow.localRotation,oldLH=leftHand.localRotation,oldRH=rightHand.localRotation;
// At 7.5 rad/s one clap cycle lasts about 0.84 s. Row and seat offsets shift the phase of each
// fan.
float t=(clock-fanIndex*1.31f)*7.5f+(fanIndex/4)*0.35f+(fanIndex%4)*0.08f;
// Cosine gives slow close/open dwell and is mirrored about time zero,
// so the synchronized pair has no discontinuity.
float opening=Mathf.Clamp01(((1-Mathf.Cos(t))*0.5f-0.04f)/0.96f);
// At opening 0 the hand origins sit apart by both palm depths plus 6 mm, and never less than 3.5 cm.
// They open by up to 26 cm more.
float gap=Mathf.Max(0.035f,LeftPalmDepth+RightPalmDepth+0.006f)+0.26f*opening;
// The clap is centred 0.28 in front of and 0.18 above the chest.
Vector3 targetCenter=chest.position+transform.forward*0.28f+Vector3.up*0.18f;
Vector3 leftTarget=targetCenter+transform.right*(leftAnatomicalSide*gap*0.5f),rightTarget=targetCenter-transform.right*(leftAnatomicalSide*gap*0.5f);
// IK keeps the left/right palm planes beside the centreline in front of
// the chest; the bent elbows move rather than the hands.
PoseArmToHand(leftShoulder,leftElbow,leftHand,leftTarget,transform.right*leftAnatomicalSide+Vector3.down*0.5f+transform.forward*0.30f);
PoseArmToHand(rightShoulder,rightElbow,rightHand,rightTarget,-transform.right*leftAnatomicalSide+Vector3.down*0.5f+transform.forward*0.30f);
Vector3 fingerUp=Vector3.up+transform.forward*0.15f;
OrientClappingHand(leftHand,handBasis.leftNormal,handBasis.leftFinger,-transform.right*leftAnatomicalSide,fingerUp);
OrientClappingHand(rightHand,handBasis.rightNormal,handBasis.rightFinger,transform.right*leftAnatomicalSide,fingerUp);
// This blends each joint's local rotation from the resting pose toward the clap pose by ramp, so
// the hands rise gradually.
leftShoulder.localRotation=Quaternion.Slerp(oldL,leftShoulder.localRotation,ramp);rightShoulder.localRotation=Quaternion.Slerp(oldR,rightShoulder.localRotation,ramp);
leftElbow.localRotation=Quaternion.Slerp(oldLE,leftElbow.localRotation,ramp);rightElbow.localRotation=Quaternion.Slerp(oldRE,rightElbow.localRotation,ramp);
leftHand.localRotation=Quaternion.Slerp(oldLH,leftHand.localRotation,ramp);rightHand.localRotation=Quaternion.Slerp(oldRH,rightHand.localRotation,ramp);
}
return;
}
// One-hand wave and two-hand wave.
Vector3 leftUpper=resting,rightUpper=resting,leftLower=lowered,rightLower=lowered;
// Variant 3 skips both branches and keeps both arms at rest.
if(variant==1){rightUpper=Vector3.Lerp(resting,transform.forward*0.2f+Vector3.up*0.8f+transform.right*0.1f,raise);rightLower=Vector3.Lerp(lowered,Vector3.up+transform.forward*0.1f,raise);}
else if(variant==2){leftUpper=Vector3.Lerp(resting,transform.forward*0.25f+Vector3.up*0.8f-transform.right*0.08f,raise);
rightUpper=Vector3.Lerp(resting,transform.forward*0.25f+Vector3.up*0.8f+transform.right*0.08f,raise);leftLower=Vector3.Lerp(lowered,Vector3.up+transform.forward*0.15f,raise);rightLower=Vector3.Lerp(lowered,Vector3.up+transform.forward*0.15f,raise);}
PoseArm(leftShoulder,leftElbow,leftHand,leftUpper,leftLower);
PoseArm(rightShoulder,rightElbow,rightHand,rightUpper,rightLower);
}
/// <summary>
/// This is the single point that turns a missing humanoid bone into a named error.
/// </summary>
private static Transform Bone(Animator animator,HumanBodyBones bone){var result=animator.GetBoneTransform(bone);if(result==null)throw new InvalidOperationException("Missing crowd bone "+bone);return result;}
private static HandBasisEntry GetHandBasis(string source){
if(handBases==null){
TextAsset asset=Resources.Load<TextAsset>("MeshyCrowd/HandBasis");if(asset==null)throw new InvalidOperationException("Missing crowd hand basis asset");
var catalog=JsonUtility.FromJson<HandBasisCatalog>(asset.text);if(catalog==null||catalog.entries==null)throw new InvalidOperationException("Invalid crowd hand basis asset");
// Names match exactly and case-sensitively, and a duplicate source name makes Add throw.
handBases=new Dictionary<string,HandBasisEntry>(StringComparer.Ordinal);foreach(var item in catalog.entries)handBases.Add(item.source,item);
}
HandBasisEntry result;if(!handBases.TryGetValue(source,out result))throw new InvalidOperationException("Missing crowd hand basis: "+source);
return result;
}
private static void PoseArm(Transform shoulder,Transform elbow,Transform hand,Vector3 upper,Vector3 lower){RotateToward(shoulder,elbow,upper);RotateToward(elbow,hand,lower);}
// Planar two-bone IK. Hand position is authoritative; elbow closest to the
// bend hint is selected.
private static void PoseArmToHand(Transform shoulder,Transform elbow,Transform hand,Vector3 target,Vector3 bendHint){
// The bone lengths are read from the current pose, so the result follows the rig's real
// proportions at its current scale.
float l1=Vector3.Distance(shoulder.position,elbow.position),l2=Vector3.Distance(elbow.position,hand.position);
Vector3 raw=target-shoulder.position;
if(raw.sqrMagnitude<1e-6f)return;
// The reach is clamped 1 mm inside what the two bones can span, so an unreachable target leaves
// the hand on the shoulder-to-target line short of it.
float distance=Mathf.Clamp(raw.magnitude,Mathf.Abs(l1-l2)+1e-3f,l1+l2-1e-3f);
// a is the elbow's distance along the shoulder-to-target axis by the law of cosines. For example,
// l1 0.3, l2 0.25 and distance 0.4 give a of about 0.234 and an offset of about 0.187.
Vector3 axis=raw.normalized;target=shoulder.position+axis*distance;float a=(l1*l1-l2*l2+distance*distance)/(2f*distance);
Vector3 planeHint=Vector3.ProjectOnPlane(bendHint,axis).normalized;
// If the hint is parallel to the axis, the projection vanishes and the code picks a horizontal
// perpendicular instead.
if(planeHint.sqrMagnitude<1e-6f)planeHint=Vector3.Cross(axis,Vector3.up).normalized;
Vector3 elbowTarget=shoulder.position+axis*a+planeHint*Mathf.Sqrt(Mathf.Max(0,l1*l1-a*a));
RotateToward(shoulder,elbow,elbowTarget-shoulder.position);RotateToward(elbow,hand,target-elbow.position);
}

// Solve hand roll as well as pitch: compare this rig's measured local palm
// and finger-tip axes with the requested world planes and apply the delta
// about the current hand origin.
private static void OrientClappingHand(Transform hand,Vector3 localPalmNormal,Vector3 localFinger,Vector3 towardOtherPalm,Vector3 fingerUp){
Quaternion current=Quaternion.LookRotation(hand.rotation*localPalmNormal,hand.rotation*localFinger);
Quaternion desired=Quaternion.LookRotation(towardOtherPalm,fingerUp);
// Pre-multiplying the world delta turns the hand about its own origin, so the IK position is kept
// while both the palm and the finger axes line up.
hand.rotation=desired*Quaternion.Inverse(current)*hand.rotation;
}
/// <summary>
/// The joint's world rotation turns so that the child's offset points along direction. The call
/// does nothing when either vector is shorter than 1 mm.
/// </summary>
private static void RotateToward(Transform joint,Transform child,Vector3 direction){Vector3 current=child.position-joint.position;if(current.sqrMagnitude>0.000001f&&direction.sqrMagnitude>0.000001f)joint.rotation=Quaternion.FromToRotation(current,direction)*joint.rotation;}
}
}
