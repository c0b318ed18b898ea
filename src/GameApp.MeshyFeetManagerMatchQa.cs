/*
 * Runs QA checks and captures for the skinned athletes, the squad manager screen and the start of
 * a match. During the feet checks, per-frame sampling fills the diagnosticInitial and
 * diagnosticWorst arrays and feetBoundarySamples. The CaptureSenaFeetPhase coroutine reads those
 * samples to place markers and save screenshots, and FinishMeshyFeetQA later scores feetReport and
 * writes the JSON reports. The manager check selects one squad slot per two seconds, checks what
 * the UI shows against the squad data, and logs any mismatch. PrepareMeshyMatchQA starts a match
 * and then hands control to at most one QA mode, chosen by command-line argument.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.IO;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// For each side (0 and 1) and part (0 heel, 1 toe), this reads the identity's sole vertex
        /// ids that belong to this renderer and fall inside the vertex list, converts each one to
        /// world space, and lowers minimumY[side,part] while raising the count. Non-finite heights
        /// are skipped. Results build up in the caller's arrays, so calling it once per renderer
        /// gathers all renderers, and minimumY keeps its starting value until a lower height
        /// arrives.
        /// </summary>
        private static void SampleFixedSoleVertices(MeshySoleIdentity identity,int rendererIndex,SkinnedMeshRenderer renderer,List<Vector3> vertices,float[,] minimumY,int[,] counts){for(int side=0;side<2;side++)for(int part=0;part<2;part++){foreach(SoleVertexId id in part==0?identity.feet[side].heel:identity.feet[side].toe)if(id.rendererIndex==rendererIndex&&id.vertexIndex>=0&&id.vertexIndex<vertices.Count){float y=renderer.transform.TransformPoint(vertices[id.vertexIndex]).y;if(!float.IsNaN(y)&&!float.IsInfinity(y)){minimumY[side,part]=Mathf.Min(minimumY[side,part],y);counts[side,part]++;}}}}
        /// <summary>
        /// Checks that the supplied vertices, put through the renderer's full TransformPoint, land
        /// where Unity's own baked mesh puts them. BakeMesh with useScale false leaves out the
        /// transform's scale, so the baked point is rebuilt with position and rotation only.
        /// Passing needs equal, nonzero counts, only finite points, a finite scale, and a largest
        /// gap of at most 0.0001 world units.
        /// </summary>
        private static MeshyCoordinateAudit AuditMeshyCoordinates(int actorIndex,SkinnedMeshRenderer renderer,List<Vector3> scaledVertices){
            MeshyCoordinateAudit audit=new MeshyCoordinateAudit{actorIndex=actorIndex,renderer=renderer.name,actualScale=renderer.transform.lossyScale,vertexCount=scaledVertices.Count};
            Mesh baked=new Mesh();
            renderer.BakeMesh(baked,false);
            List<Vector3> unityVertices=new List<Vector3>(scaledVertices.Count);
            baked.GetVertices(unityVertices);
            // An empty vertex list or a count that differs from the bake fails the audit here,
            // even if every compared point matches.
            audit.passed=unityVertices.Count==scaledVertices.Count&&scaledVertices.Count>0;
            // Only the shared prefix is compared when the counts differ; the audit has already
            // failed in that case.
            for(int i=0;i<Mathf.Min(scaledVertices.Count,unityVertices.Count);i++){
                Vector3 transformed=renderer.transform.TransformPoint(scaledVertices[i]);
                Vector3 unity=renderer.transform.position+renderer.transform.rotation*unityVertices[i];
                // Non-finite points are counted and skipped, so a NaN or infinite distance never
                // reaches the running maximum.
                if(!FiniteMeshyPoint(transformed)||!FiniteMeshyPoint(unity)){audit.nonFiniteVertices++;audit.passed=false;continue;}
                audit.maximumWorldDelta=Mathf.Max(audit.maximumWorldDelta,Vector3.Distance(transformed,unity));
            }
            // The &= keeps any failure set earlier, such as a count mismatch.
            audit.passed&=audit.nonFiniteVertices==0&&FiniteMeshyPoint(audit.actualScale)&&!float.IsNaN(audit.maximumWorldDelta)&&!float.IsInfinity(audit.maximumWorldDelta)&&audit.maximumWorldDelta<=0.0001f;
            // The baked mesh is a temporary object made on each call, so it is released here.
            UnityEngine.Object.Destroy(baked);
            return audit;
        }
        private static bool FiniteMeshyPoint(Vector3 point){return !float.IsNaN(point.x)&&!float.IsInfinity(point.x)&&!float.IsNaN(point.y)&&!float.IsInfinity(point.y)&&!float.IsNaN(point.z)&&!float.IsInfinity(point.z);}
        /// <summary>
        /// Builds one diagnostic record for player id at a given phase. The minimum, heel and toe
        /// arrays are indexed by side. fixedSoleY and fixedSoleCount use the [side, part] layout
        /// filled by SampleFixedSoleVertices. The boot points for each side are read from
        /// diagnosticBootPoints, which must already hold this frame's vertices.
        /// </summary>
        private void RecordFootDiagnostics(int id,int phase,MeshyMatchAthlete actor,Transform[] bones,float[] minimum,float[] heel,float[] toe,float[,] fixedSoleY,int[,] fixedSoleCount){
            PlayerState player=simulation.Players[id];
            MeshyFootDiagnostic sample=new MeshyFootDiagnostic{playerIndex=id,team=actor.Team,characterId=player.CharacterId,sourceCharacterId=actor.SourceCharacterId,phase=phase,sampleKind="first",action=player.Action.ToString(),actionTime=player.ActionTime,recovery=player.Recovery,time=realTime,feet=new MeshyFootRegion[2]};
            float maximumDifference=0f;
            for(int side=0;side<2;side++){
                Transform ankle=bones[side];
                // Missing bones become zero positions and an identity rotation, so the record is
                // still written.
                Transform hip=actor.Bone(side==0?HumanBodyBones.LeftUpperLeg:HumanBodyBones.RightUpperLeg);
                MeshyFootRegion footSample=new MeshyFootRegion{
                    side=side==0?"left":"right",
                    anklePosition=ankle!=null?ankle.position:Vector3.zero,
                    hipPosition=hip!=null?hip.position:Vector3.zero,
                    rotationRelativeActor=ankle!=null?Quaternion.Inverse(actor.transform.rotation)*ankle.rotation:Quaternion.identity,
                    soleY=minimum[side],heelY=heel[side],toeY=toe[side],
                    fixedHeelY=fixedSoleY[side,0],fixedToeY=fixedSoleY[side,1],
                    fixedHeelCount=fixedSoleCount[side,0],fixedToeCount=fixedSoleCount[side,1],
                    regionCount=diagnosticBootPoints[side].Count
                };
                // The fixed-vertex difference is set only when both heel and toe saw at least one
                // vertex; otherwise it keeps its default.
                if(footSample.fixedHeelCount>0&&footSample.fixedToeCount>0)footSample.fixedHeelToeDifference=Mathf.Abs(footSample.fixedHeelY-footSample.fixedToeY);
                // Depth is each boot point's distance along the actor's forward axis, measured
                // from the ankle. The rear quarter of that span counts as heel and the front
                // quarter as toe. Example: rear -0.1 and front 0.2 give heelLimit -0.025 and
                // toeStart 0.125.
                if(ankle!=null&&footSample.regionCount>0){
                    float rear=float.PositiveInfinity,front=float.NegativeInfinity;
                    foreach(BootVertex v in diagnosticBootPoints[side]){float depth=Vector3.Dot(v.point-ankle.position,actor.transform.forward);rear=Mathf.Min(rear,depth);front=Mathf.Max(front,depth);}
                    float heelLimit=Mathf.Lerp(rear,front,0.25f),toeStart=Mathf.Lerp(rear,front,0.75f);
                    foreach(BootVertex v in diagnosticBootPoints[side]){
                        float depth=Vector3.Dot(v.point-ankle.position,actor.transform.forward);
                        // Exact float equality finds the vertex that gave each minimum passed in.
                        // When several vertices share that height, the last one in the list is
                        // kept.
                        if(v.point.y==minimum[side])footSample.soleMinimum=v.ToExtremum();
                        if(depth<=heelLimit){footSample.heelCount++;if(v.point.y==heel[side])footSample.heelMinimum=v.ToExtremum();}
                        if(depth>=toeStart){footSample.toeCount++;if(v.point.y==toe[side])footSample.toeMinimum=v.ToExtremum();}
                    }
                    // Infinite heel or toe values mean that region had no sample, so no difference
                    // is stored and the foot adds nothing to maximumDifference, which stays 0 if
                    // neither foot qualifies.
                    if(!float.IsInfinity(heel[side])&&!float.IsInfinity(toe[side])){footSample.heelToeDifference=Mathf.Abs(heel[side]-toe[side]);footSample.toeMinusHeel=toe[side]-heel[side];maximumDifference=Mathf.Max(maximumDifference,footSample.heelToeDifference);}
                }
                sample.feet[side]=footSample;
            }
            sample.maximumHeelToeDifference=maximumDifference;
            // The first record for each [id, phase] stays as "first". A later record replaces the
            // worst only when its difference is strictly larger, so ties keep the earlier one. The
            // first record can also be the worst, and then it keeps the "first" kind.
            if(diagnosticInitial[id,phase]==null)diagnosticInitial[id,phase]=sample;
            if(diagnosticWorst[id,phase]==null||maximumDifference>diagnosticWorst[id,phase].maximumHeelToeDifference){if(!ReferenceEquals(diagnosticInitial[id,phase],sample))sample.sampleKind="worst";diagnosticWorst[id,phase]=sample;}
            // Only ids 8 and 17 get a boundary sample; id/9 maps them to teams 0 and 1. Each team
            // is sampled once, in phase 2, from the side-0 ankle.
            if(qaMeshyFeetBoundary&&phase==2&&(id==8||id==17)&&feetBoundarySamples[id/9]==null)RecordSenaBoundary(id/9,actor,bones[0]);
        }
        /// <summary>
        /// Collects every side-0 boot point with its forward depth from the ankle and keeps the
        /// three points matching SenaTrackedVertices on renderer "char1" as tracked. It then splits
        /// the depth range around the rear-quarter cutoff into ten bands of 0.005 each.
        /// </summary>
        private void RecordSenaBoundary(int team,MeshyMatchAthlete actor,Transform ankle){
            if(ankle==null)return;
            MeshyFootBoundarySample sample=new MeshyFootBoundarySample{team=team,phase=2,anklePosition=ankle.position,forward=actor.transform.forward,points=new List<MeshyBoundaryPoint>(diagnosticBootPoints[0].Count),tracked=new MeshyBoundaryPoint[3],bands=new MeshyBoundaryBand[10]};
            sample.rear=float.PositiveInfinity;sample.front=float.NegativeInfinity;
            foreach(BootVertex source in diagnosticBootPoints[0]){
                float depth=Vector3.Dot(source.point-ankle.position,sample.forward);
                var point=new MeshyBoundaryPoint{renderer=source.RendererName,vertexIndex=source.VertexIndex,worldPosition=source.point,depth=depth};
                sample.points.Add(point);
                sample.rear=Mathf.Min(sample.rear,depth);sample.front=Mathf.Max(sample.front,depth);
                if(point.renderer=="char1"&&point.vertexIndex==SenaTrackedVertices[0])sample.tracked[0]=point;
                if(point.renderer=="char1"&&point.vertexIndex==SenaTrackedVertices[1])sample.tracked[1]=point;
                if(point.renderer=="char1"&&point.vertexIndex==SenaTrackedVertices[2])sample.tracked[2]=point;
            }
            // The cutoff uses the same 25% interpolation as the heel limit in
            // RecordFootDiagnostics, so the bands sit around that heel boundary.
            sample.cutoff=Mathf.Lerp(sample.rear,sample.front,0.25f);
            for(int band=0;band<sample.bands.Length;band++){
                // Band b covers cutoff+(b-5)*0.005 up to cutoff+(b-4)*0.005. Together the bands
                // span cutoff-0.025 to cutoff+0.025, with band 5 starting exactly at the cutoff.
                var bandSample=new MeshyBoundaryBand{startDepth=sample.cutoff+(band-5)*0.005f,endDepth=sample.cutoff+(band-4)*0.005f};
                // Each band includes its start depth and excludes its end depth. minimumY takes
                // the first point it sees, then any lower one. lowCount counts points at or below
                // 0.025 world height.
                foreach(MeshyBoundaryPoint point in sample.points)if(!(point.depth<bandSample.startDepth)&&!(point.depth>=bandSample.endDepth)){if(bandSample.count==0||point.worldPosition.y<bandSample.minimumY)bandSample.minimumY=point.worldPosition.y;bandSample.count++;if(point.worldPosition.y<=0.025f)bandSample.lowCount++;}
                sample.bands[band]=bandSample;
            }
            feetBoundarySamples[team]=sample;
        }
        /// <summary>
        /// Sets the busy flag and frozen phase, then takes a standard image for each team in turn.
        /// Each `yield return null` lets one frame render with the new camera team before the
        /// capture is queued, and the end-of-frame wait lets that capture finish. Boundary images
        /// follow only when both teams have samples, with markers moved before the frame that
        /// renders them. The shared flags are reset at the end.
        /// </summary>
        private System.Collections.IEnumerator CaptureSenaFeetPhase(int phase)
        {
            feetDiagnosticCaptureBusy=true;
            feetDiagnosticFrozenPhase=phase;
            feetDiagnosticCameraTeam=0;
            yield return null;
            CaptureSenaFeetImage(phase,0,false);
            yield return new WaitForEndOfFrame();
            feetDiagnosticCameraTeam=1;
            yield return null;
            CaptureSenaFeetImage(phase,1,false);
            yield return new WaitForEndOfFrame();
            if(qaMeshyFeetBoundary&&phase==2&&feetBoundarySamples[0]!=null&&feetBoundarySamples[1]!=null)
            {
                CreateSenaBoundaryMarkers();
                feetBoundaryCameraTeam=0;
                PositionSenaBoundaryMarkers(0);
                yield return null;
                CaptureSenaFeetImage(phase,0,true);
                yield return new WaitForEndOfFrame();
                feetBoundaryCameraTeam=1;
                PositionSenaBoundaryMarkers(1);
                yield return null;
                CaptureSenaFeetImage(phase,1,true);
                yield return new WaitForEndOfFrame();
                // -1 clears the boundary camera team before the markers are destroyed.
                feetBoundaryCameraTeam=-1;
                DestroySenaBoundaryMarkers();
            }
            feetDiagnosticCameraTeam=0;
            feetDiagnosticFrozenPhase=-1;
            feetDiagnosticCaptureBusy=false;
        }
        /// <summary>
        /// Both team values map to player 8 or 17, the same players sampled by the boundary code.
        /// Example: phase 2, team 1, boundary gives "feet-sena-warm-phase-2-boundary.png". The
        /// player state and camera pose are recorded next to each file name.
        /// </summary>
        private void CaptureSenaFeetImage(int phase,int team,bool boundary)
        {
            string file="feet-sena-"+(team==0?"blue":"warm")+"-phase-"+phase+(boundary?"-boundary":"")+".png";
            PlayerState player=simulation.Players[8+team*9];
            feetDiagnosticImages.Add(new MeshyFeetImage{file=file,team=team,playerIndex=8+team*9,phase=phase,view=boundary?"boundary":"standard",action=player.Action.ToString(),actionTime=player.ActionTime,recovery=player.Recovery,time=realTime,cameraPosition=arena.GameCamera.transform.position,cameraRotation=arena.GameCamera.transform.rotation});
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory,file));
        }
        /// <summary>
        /// Makes one small sphere per marker slot. Each slot uses a colour and a tracked vertex id,
        /// so there can be at most three slots. Only the colour properties the chosen shader
        /// exposes are set, and emission is boosted eight times.
        /// </summary>
        private void CreateSenaBoundaryMarkers(){
            Color[] colours={Color.green,Color.red,Color.cyan};
            // If neither shader is found, the spheres keep their default material and no material
            // is tracked for cleanup.
            Shader markerShader=Shader.Find("HDRP/Unlit")??Shader.Find("Unlit/Color");
            for(int i=0;i<feetBoundaryMarkers.Length;i++){
                feetBoundaryMarkers[i]=GameObject.CreatePrimitive(PrimitiveType.Sphere);
                feetBoundaryMarkers[i].name="QA Sena boot vertex "+SenaTrackedVertices[i];
                feetBoundaryMarkers[i].transform.localScale=Vector3.one*0.018f;
                if(markerShader!=null){
                    feetBoundaryMarkerMaterials[i]=new Material(markerShader);
                    if(feetBoundaryMarkerMaterials[i].HasProperty("_UnlitColor"))feetBoundaryMarkerMaterials[i].SetColor("_UnlitColor",colours[i]);
                    if(feetBoundaryMarkerMaterials[i].HasProperty("_BaseColor"))feetBoundaryMarkerMaterials[i].SetColor("_BaseColor",colours[i]);
                    if(feetBoundaryMarkerMaterials[i].HasProperty("_Color"))feetBoundaryMarkerMaterials[i].SetColor("_Color",colours[i]);
                    if(feetBoundaryMarkerMaterials[i].HasProperty("_EmissiveColor"))feetBoundaryMarkerMaterials[i].SetColor("_EmissiveColor",colours[i]*8f);
                    feetBoundaryMarkers[i].GetComponent<Renderer>().material=feetBoundaryMarkerMaterials[i];
                }
                // The primitive's collider is removed so the marker can't take part in physics
                // during capture.
                UnityEngine.Object.Destroy(feetBoundaryMarkers[i].GetComponent<Collider>());
            }
        }
        /// <summary>
        /// A tracked vertex that wasn't found hides its marker. The others sit 0.015 above the
        /// vertex so the sphere doesn't sink into the boot.
        /// </summary>
        private void PositionSenaBoundaryMarkers(int team){
            for(int i=0;i<feetBoundaryMarkers.Length;i++){
                MeshyBoundaryPoint point=feetBoundarySamples[team].tracked[i];
                feetBoundaryMarkers[i].SetActive(point!=null);
                if(point!=null)feetBoundaryMarkers[i].transform.position=point.worldPosition+Vector3.up*0.015f;
            }
        }
        /// <summary>
        /// The null checks let this run more than once; FinishMeshyFeetQA calls it again after the
        /// capture coroutine may already have done so.
        /// </summary>
        private void DestroySenaBoundaryMarkers(){
            for(int i=0;i<feetBoundaryMarkers.Length;i++)
            {
                if(feetBoundaryMarkers[i]!=null)UnityEngine.Object.Destroy(feetBoundaryMarkers[i]);
                if(feetBoundaryMarkerMaterials[i]!=null)UnityEngine.Object.Destroy(feetBoundaryMarkerMaterials[i]);
            }
        }
        /// <summary>
        /// The 0.6 second wait gives the pose time to settle before the end-of-frame screenshot for
        /// this stage.
        /// </summary>
        private System.Collections.IEnumerator CaptureMeshyFeet(int stage)
        {
            yield return new WaitForSeconds(0.6f);
            yield return new WaitForEndOfFrame();
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory,"feet-"+stage+".png"));
        }
        /// <summary>
        /// Scores the feet run. The fixture must have nine stages, no missing actors and only
        /// finite vertices, and every coordinate audit must pass. It then judges each player,
        /// writes meshy-feet.json, and writes the optional diagnostics and boundary reports.
        /// </summary>
        private void FinishMeshyFeetQA()
        {
            bool accept=HasArgument("-qaMeshyFeetAccept");
            MeshyCheck(feetReport.stages==9&&feetReport.missingActors==0&&feetReport.nonFiniteVertices==0,"invalid real-skin feet fixture");
            bool coordinatesPass=true;foreach(bool actorPass in feetCoordinateAuditedActors)coordinatesPass&=actorPass;foreach(MeshyCoordinateAudit audit in feetReport.coordinateAudits)coordinatesPass&=audit.passed;
            MeshyCheck(coordinatesPass,"invalid real-skin feet coordinates");
            foreach(MeshyBootReport player in feetReport.players)
            {
                // Every phase must have at least one sample, and in every fixed-sole phase each of
                // the two feet must have at least one.
                bool phasePass=true;foreach(int samples in player.phaseSamples)phasePass&=samples>0;
                bool fixedPhasePass=true;foreach(MeshyFixedSolePhase phase in player.fixedSolePhases)fixedPhasePass&=phase.feet[0].samples>0&&phase.feet[1].samples>0;
                int sourceIndex=MeshyMatchAthlete.ResolveSourceIndex(player.characterId);
                // The player's source index must point to a calibrated sole identity inside the
                // array.
                bool identityPass=sourceIndex>=0&&sourceIndex<feetSoleIdentities.Length&&feetSoleIdentities[sourceIndex]!=null&&feetSoleIdentities[sourceIndex].calibrated;
                // A player passes only with at least 15 samples of each kind, no missing regions
                // or vertices, sole, heel and toe heights inside [-0.025, 0.045], and a fixed
                // heel-to-toe gap of at most 0.045.
                player.passed=player.samples>=15&&player.fixedSoleSamples>=15&&identityPass&&player.missingBootRegions==0&&player.missingFixedSoleRegions==0&&player.missingFixedSoleVertices==0&&phasePass&&fixedPhasePass&&player.minimumSoleY>=-0.025f&&player.maximumSoleY<=0.045f&&player.minimumFixedHeelY>=-0.025f&&player.maximumFixedHeelY<=0.045f&&player.minimumFixedToeY>=-0.025f&&player.maximumFixedToeY<=0.045f&&player.maximumFixedSoleHeelToeDifference<=0.045f;
                if(!player.passed)feetReport.failedPlayers++;
            }
            // Failed players are always counted in the report, but they count as a check failure
            // only with -qaMeshyFeetAccept.
            if(accept)MeshyCheck(feetReport.failedPlayers==0,"actual skinned tackle boots not grounded");
            File.WriteAllText(Path.Combine(captureDirectory,"meshy-feet.json"),JsonUtility.ToJson(feetReport,true));
            if(qaMeshyFeetDiagnostics){
                MeshyFootDiagnosticReport diagnostics=new MeshyFootDiagnosticReport{images=feetDiagnosticImages};
                // Walks 18 players by 6 phases. It adds the first record, then the worst record
                // only when it is a different object, so no record appears twice.
                for(int id=0;id<18;id++)
                    for(int phase=0;phase<6;phase++){
                        MeshyFootDiagnostic initial=diagnosticInitial[id,phase];
                        MeshyFootDiagnostic worst=diagnosticWorst[id,phase];
                        if(initial!=null)diagnostics.samples.Add(initial);
                        if(worst!=null&&!ReferenceEquals(worst,initial))diagnostics.samples.Add(worst);
                    }
                File.WriteAllText(Path.Combine(captureDirectory,"meshy-feet-diagnostics.json"),JsonUtility.ToJson(diagnostics,true));
            }
            if(qaMeshyFeetBoundary){
                MeshyFootBoundaryReport boundary=new MeshyFootBoundaryReport();
                foreach(MeshyFootBoundarySample sample in feetBoundarySamples)if(sample!=null)boundary.samples.Add(sample);
                File.WriteAllText(Path.Combine(captureDirectory,"meshy-feet-boundary.json"),JsonUtility.ToJson(boundary,true));
                DestroySenaBoundaryMarkers();
            }
            Destroy(feetBake);
        }
        /// <summary>
        /// Turns on manager QA, records whether the skinned athletes are enabled and whether the
        /// new portrait atlas is being accepted, applies the career squad to the simulation,
        /// renders once, and opens the career screen.
        /// </summary>
        private void PrepareMeshyManagerQA()
        {
            qaMeshyManager=true;
            meshyManagerReport.meshyEnabled=MeshyAthletesEnabled;
            meshyManagerReport.acceptNewAtlas=HasArgument("-qaMeshyManagerAccept");
            career.ApplyTo(simulation,1,false);
            arena.ResetInterpolation(simulation);
            arena.Render(simulation,0f,1f);
            OpenCareer(true);
        }
        private void UpdateMeshyManagerQA(float dt)
        {
            // Moves to a new slot every two seconds after the first second. Example: realTime 0.5
            // gives -1 and does nothing, and 5.2 gives floor(2.1) = 2. The clamp holds it at 8
            // afterwards, and the stage check captures each slot only once.
            int stage=Mathf.Clamp(Mathf.FloorToInt((realTime-1f)/2f),-1,8);
            if(stage<0||stage==meshyManagerStage)return;
            meshyManagerStage=stage;
            // Clicking the squad button through its event drives the same selection path the UI
            // uses, so the labels and portraits read below show the result.
            squadButtons[stage].onClick.Invoke();
            SquadMember displayed=career.Data.Squad[stage];
            CharacterProfile profile=CharacterRoster.Get(displayed.CharacterId);
            RawImage portrait=squadPortraits[stage];
            MeshyManagerEntry entry=meshyManagerReport.entries[stage];
            entry.characterId=displayed.CharacterId;entry.profileName=profile.Name;entry.displayedName=squadDetail.text;
            entry.cardTexture=portrait.texture!=null?portrait.texture.name:"";entry.selectedTexture=selectedPortrait.texture!=null?selectedPortrait.texture.name:"";
            entry.cardUV=portrait.uvRect.ToString();entry.selectedUV=selectedPortrait.uvRect.ToString();
            entry.speed=displayed.Speed;entry.throwing=displayed.Throw;entry.impact=displayed.Impact;
            entry.speedText=trainingStatValues[0].text;entry.throwText=trainingStatValues[1].text;entry.impactText=trainingStatValues[2].text;
            entry.sourceIndex=MeshyMatchAthlete.ResolveSourceIndex(displayed.CharacterId);
            MeshyMatchAthlete actor;
            // The model name comes from the first child of the actor's visual root, when an actor
            // exists for this slot.
            if(arena.TryGetMeshyActor(stage,out actor)){entry.sourceCharacterId=actor.SourceCharacterId;entry.modelName=actor.VisualRoot.GetChild(0).name;}
            // The slot fails if it isn't selected, the detail text lacks the upper-case profile
            // name, the simulation or actor shows a different character, or either portrait is
            // empty.
            if(selectedSquad!=stage||!squadDetail.text.Contains(profile.Name.ToUpperInvariant())||simulation.Players[stage].CharacterId!=displayed.CharacterId||entry.sourceCharacterId!=displayed.CharacterId||portrait.texture==null||selectedPortrait.texture==null)
            {meshyManagerReport.failures++;Debug.LogError("STEEL_MESHY_MANAGER_FAIL identity "+stage);}
            if(meshyManagerReport.acceptNewAtlas)
            {
                // Expects a 3×3 grid read left to right, top row first. Example: sourceIndex 5
                // gives x = 2/3 and y = 1-(2/3) = 1/3, with each cell 1/3 on a side.
                Rect expected=new Rect((entry.sourceIndex%3)/3f,1f-((entry.sourceIndex/3+1)/3f),1f/3f,1f/3f);
                if(trainingPortraitAtlas==null||trainingPortraitAtlas.name!="MeshyTrainingPortraits"||trainingPortraitAtlas.width!=1536||trainingPortraitAtlas.height!=1536||portrait.texture!=trainingPortraitAtlas||selectedPortrait.texture!=trainingPortraitAtlas||portrait.uvRect!=expected||selectedPortrait.uvRect!=expected)
                {meshyManagerReport.failures++;Debug.LogError("STEEL_MESHY_MANAGER_FAIL portrait "+stage);}
            }
            entry.file="meshy-manager-"+stage.ToString("00")+".png";
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory,entry.file));
            meshyManagerReport.captured++;
        }
        private void FinishMeshyManagerQA()
        {
            // A run fails unless the skinned athletes were enabled and exactly nine slots were
            // captured.
            if(!meshyManagerReport.meshyEnabled||meshyManagerReport.captured!=9)meshyManagerReport.failures++;
            File.WriteAllText(Path.Combine(captureDirectory,"meshy-manager.json"),JsonUtility.ToJson(meshyManagerReport,true));
            if(meshyManagerReport.failures>0)Debug.LogError("STEEL_MESHY_MANAGER_FAIL count="+meshyManagerReport.failures);
        }
        /// <summary>
        /// Starts a match, advances it one step with an empty command, and checks that it reached
        /// Playing before any mode is chosen. Only the first matching QA argument in this order
        /// runs; the default path finds the ball and records whether the skinned athletes are
        /// enabled.
        /// </summary>
        private void PrepareMeshyMatchQA()
        {
            BeginMatch();
            simulation.Tick(SimulationStep,default(PlayerCommand),false);
            MeshyCheck(simulation.Phase==MatchPhase.Playing,"fixture did not enter Playing phase");
            Directory.CreateDirectory(captureDirectory);
            hud.SetActive(false);
            if(HasArgument("-qaPrediction"))
            {
                PreparePredictionQA();
                return;
            }
            if(HasArgument("-qaAggression"))
            {
                PrepareAggressionQA();
                return;
            }
            if(HasArgument("-qaContactSkills"))
            {
                PrepareContactSkillsQA();
                return;
            }
            if(HasArgument("-qaMultiplierPassage"))
            {
                PrepareMultiplierPassageQA();
                return;
            }
            if(HasArgument("-qaMultiplierContest"))
            {
                PrepareMultiplierContestQA();
                return;
            }
            if(HasArgument("-qaStarCycle"))
            {
                PrepareStarCycleQA();
                return;
            }
            if(HasArgument("-qaArenaFeedback"))
            {
                PrepareArenaFeedbackQA();
                return;
            }
            if(HasArgument("-qaUserFeedback"))
            {
                PrepareUserFeedbackQA();
                return;
            }
            if(HasArgument("-qaKeeperShots"))
            {
                PrepareKeeperShotsQA();
                return;
            }
            if(HasArgument("-qaTackleChain"))
            {
                PrepareTackleChainQA();
                return;
            }
            if(HasArgument("-qaBallHandoff"))
            {
                PrepareBallHandoffQA();
                return;
            }
            if(HasArgument("-qaBallReadability"))
            {
                PrepareBallReadabilityQA();
                return;
            }
            if(HasArgument("-qaArenaReflection"))
            {
                PrepareArenaReflectionQA();
                return;
            }
            if(HasArgument("-qaMeshyPortraitExport"))
            {
                PrepareMeshyPortraitQA();
                return;
            }
            if(HasArgument("-qaMeshyManager"))
            {
                PrepareMeshyManagerQA();
                return;
            }
            if(HasArgument("-qaMeshyMedic"))
            {
                PrepareMeshyMedicQA();
                return;
            }
            if(HasArgument("-qaMeshyFeet"))
            {
                PrepareMeshyFeetQA();
                return;
            }
            if(HasArgument("-qaMeshySurface"))
            {
                PrepareMeshySurfaceQA();
                return;
            }
            // If several objects are named "Flux ball", the last one found is kept.
            foreach(Transform child in arena.GetComponentsInChildren<Transform>(true))if(child.name=="Flux ball"){meshyBall=child;}
            meshyReport.enabled=MeshyAthletesEnabled;
        }
        /// <summary>
        /// Every failure is counted, but only the first twelve are logged, which keeps long runs
        /// readable.
        /// </summary>
        private void MeshyCheck(bool pass,string message)
        {
            if(pass)return;
            meshyReport.failures++;
            if(meshyReport.failures<=12)Debug.LogError("STEEL_MESHY_FAIL "+message);
        }
    }
}
