/*
 * Provides geometry helpers and two QA passes for skinned characters. The crowd pass measures how
 * far each baked crowd mesh has moved from a stored baseline. At the end it restores the arena's
 * hidden static renderers, checks the gathered measurements and capture counts against fixed
 * limits, and writes the report as JSON. The feet pass first records, for each squad source model
 * in an unanimated instance, which vertex indices form the heel and toe of each sole. It then
 * lines up eighteen sliding players, steps them through timed action phases and compares their
 * live lowest boot points with the recorded heel and toe vertices. PrepareMeshyFeetQA must run
 * before UpdateMeshyFeetQA, because sampling reads the identities and the reused bake mesh that it
 * creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Casts a ray along the x axis through a point given as (y, z). The triangle is flattened
        /// onto the YZ plane, barycentric weights sb and sc are found for the point, and x is
        /// interpolated from those weights. It returns false with x set to 0 when the flattened
        /// triangle has no area or the point lies outside it.
        /// </summary>
        private static bool TryPalmX(PalmTriangle triangle, Vector2 point, out float x)
        {
            Vector2 a = new Vector2(triangle.a.y, triangle.a.z), b = new Vector2(triangle.b.y, triangle.b.z), c = new Vector2(triangle.c.y, triangle.c.z);
            // Twice the signed area of the flattened triangle. It is the shared denominator that
            // turns the two sub-areas into barycentric weights.
            float scale = PalmCross(b - a, c - a);
            x = 0f;
            if (Mathf.Abs(scale) < 1e-9f) return false;
            float sb = PalmCross(point - a, c - a) / scale, sc = PalmCross(b - a, point - a) / scale;
            // The 0.0001 slack keeps points that lie exactly on an edge or vertex inside the
            // triangle despite float rounding. Without it, neighbouring triangles could both miss
            // a point on their shared edge.
            if (sb < -0.0001f || sc < -0.0001f || sb + sc > 1.0001f) return false;
            // Example: with sb = 0.25 and sc = 0.5, the result is a.x plus a quarter of (b.x −
            // a.x) plus half of (c.x − a.x).
            x = triangle.a.x + sb * (triangle.b.x - triangle.a.x) + sc * (triangle.c.x - triangle.a.x);
            return true;
        }

        /// <summary>
        /// Intersects segment a→b with segment c→d. t is the fraction along a→b and u the fraction
        /// along c→d. Both must lie in [0, 1], so touching endpoints count as crossing. Parallel or
        /// collinear segments give a near-zero denominator and return false with point set to zero.
        /// </summary>
        private static bool PalmEdgesCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 point)
        {
            Vector2 r = b - a, s = d - c;
            float denominator = PalmCross(r, s);
            point = Vector2.zero;
            if (Mathf.Abs(denominator) < 1e-9f) return false;
            float t = PalmCross(c - a, s) / denominator, u = PalmCross(c - a, r) / denominator;
            if (t < 0f || t > 1f || u < 0f || u > 1f) return false;
            point = a + r * t;
            return true;
        }

        /// <summary>
        /// Z component of the 3D cross product of two 2D vectors. It is positive when b turns
        /// counter-clockwise from a and zero when they are parallel.
        /// </summary>
        private static float PalmCross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

        /// <summary>
        /// Returns how vertical the main spread direction of the points is, as |cos| of its angle
        /// to world up, in [0, 1]. It returns −1 when there are fewer than three points or when the
        /// centroid is not above y = 0.
        /// </summary>
        private static float PrincipalFingerUp(List<Vector3> points)
        {
            if (points.Count < 3) return -1f;
            Vector3 center = Vector3.zero;
            foreach (Vector3 point in points) center += point;
            center /= points.Count;
            if (Vector3.Dot(center, Vector3.up) <= 0f) return -1f;
            // xx, yy and zz are the columns of the scatter matrix of the points about their
            // centroid. Because that matrix is symmetric, dotting each column with axis gives the
            // matrix applied to axis.
            Vector3 axis = Vector3.up, xx = Vector3.zero, yy = Vector3.zero, zz = Vector3.zero;
            foreach (Vector3 point in points)
            {
                Vector3 d = point - center;
                xx += d * d.x; yy += d * d.y; zz += d * d.z;
            }
            // Power iteration starting from world up. Twenty-four multiply-and-normalise steps
            // turn axis toward the direction of largest spread whenever the start has some
            // component along it.
            for (int iteration = 0; iteration < 24; iteration++)
                axis = new Vector3(Vector3.Dot(xx, axis), Vector3.Dot(yy, axis), Vector3.Dot(zz, axis)).normalized;
            return Mathf.Abs(Vector3.Dot(axis, Vector3.up));
        }

        /// <summary>
        /// Total skinning weight that one vertex gives to a bone, summed over all four slots, so
        /// repeated slots add together. A negative bone index yields 0.
        /// </summary>
        private static float HandWeight(BoneWeight weight, int bone)
        {
            if (bone < 0) return 0f;
            return (weight.boneIndex0 == bone ? weight.weight0 : 0f) + (weight.boneIndex1 == bone ? weight.weight1 : 0f)
                + (weight.boneIndex2 == bone ? weight.weight2 : 0f) + (weight.boneIndex3 == bone ? weight.weight3 : 0f);
        }

        /// <summary>
        /// Bakes the crowd renderer at this index and finds the largest distance any vertex has
        /// moved from its stored baseline. It returns true only when that distance exceeds 0.005
        /// units. It returns false when either the renderer or the baseline is null.
        /// </summary>
        private bool SampleCrowdDeformation(int index)
        {
            if (crowdSkin[index] == null || crowdSkinBaseline[index] == null) return false;
            Mesh baked = new Mesh();
            crowdSkin[index].BakeMesh(baked, true);
            Vector3[] vertices = baked.vertices;
            float maxDelta = 0f;
            // When the baked vertex count differs from the baseline, maxDelta stays at 0 and the
            // source counts as not moving.
            if (vertices.Length == crowdSkinBaseline[index].Length)
                for (int i = 0; i < vertices.Length; i++) maxDelta = Mathf.Max(maxDelta, Vector3.Distance(vertices[i], crowdSkinBaseline[index][i]));
            // The bake creates a new Mesh on every call, so it is destroyed here to avoid building
            // up mesh objects across samples.
            Destroy(baked);
            crowdReport.maxSkinVertexMovement = Mathf.Max(crowdReport.maxSkinVertexMovement, maxDelta);
            if (maxDelta <= 0.005f) return false;
            // crowdDeformed latches per source, so deformingSources counts distinct sources rather
            // than samples. This is why the final check can require exactly 24.
            if (!crowdDeformed[index]) { crowdDeformed[index] = true; crowdReport.deformingSources++; }
            return true;
        }

        /// <summary>
        /// Ends the crowd QA run. With -qaClapTransitionsOnly it writes only the probe report and
        /// skips every check and the arena restore.
        /// </summary>
        private void FinishMeshyCrowdQA()
        {
            if (HasArgument("-qaClapTransitionsOnly"))
            {
                File.WriteAllText(Path.Combine(captureDirectory, "meshy-crowd-probe.json"), JsonUtility.ToJson(crowdReport, true));
                return;
            }
            // Un-hides the static arena renderers and clears fan isolation (−1) before counting
            // restored renderers. The restoration check needs the restored count to equal the
            // total.
            arena.SetCrowdQaStaticHidden(false);
            arena.SetCrowdQaIsolatedFan(-1);
            crowdReport.staticRendererCount = arena.CrowdQaStaticRendererCount;
            crowdReport.staticRestoredRenderers = arena.CrowdQaStaticRestoredCount;
            crowdReport.staticRendererNames = arena.CrowdQaStaticNameCounts();
            CrowdCheck(crowdReport.staticRendererCount > 0 && crowdReport.staticHiddenRenderers > 0 && crowdReport.staticRestoredRenderers == crowdReport.staticRendererCount, "QA static arena restoration failed");
            CrowdCheck(crowdReport.goalPauseObserved, "actual goal pause not observed");
            CrowdCheck(crowdReport.maxPelvisDrift < 0.001f, "seated pelvis moved");
            CrowdCheck(crowdReport.maxFootDrift < 0.001f, "seated foot moved");
            CrowdCheck(crowdReport.maxHandMovement > 0.03f, "actual hands did not cheer");
            CrowdCheck(crowdReport.minClapSignedSeparation > 0.025f, "clapping wrists cross the body center");
            CrowdCheck(crowdReport.minClapWristAboveChest > 0.02f, "clapping wrists stay below chest");
            CrowdCheck(crowdReport.minClapWristDistance < 0.17f && crowdReport.maxClapWristDistance > 0.24f, "clapping wrists do not close and reopen");
            CrowdCheck(crowdReport.visibleGoalDeformingSources > 0, "no visible skinned crowd source deformed at actual goal");
            CrowdCheck(crowdReport.deformingSources == 24, "all 24 skinned sources must deform when cheering");
            CrowdCheck(crowdReport.maxHandSideReach < 0.45f, "crowd hands enter neighboring seats");
            // These totals follow from the capture layout below: 24 seats times 8 clap frames
            // gives 192, and 24 times 6 transition frames plus 2 seats times 37 cycle frames gives
            // 144 + 74 = 218.
            CrowdCheck(crowdGameCaptured && crowdLeftCaptured && crowdRightCaptured && crowdBeforeCaptured == 24
                && crowdAfterCaptured == 24 && crowdMotionCaptured == 32 && crowdProfileCaptured == 24 && crowdClapCaptured == 192, "crowd views incomplete");
            CrowdCheck(crowdTransitionsSampled && crowdTransitionCaptured == 218, "temporal clap evidence incomplete");
            // Builds the full list of capture file names. There are 3 overview shots, 72 per-seat
            // before/cheer/profile shots, 32 motion frames, 192 clap frames, 144 transition frames
            // and 74 cycle frames, 517 in total. Seat 5, clap frame 3 gives "crowd05-clap-03.png".
            List<string> expectedCaptures = new List<string>{"meshy-crowd-game.png","meshy-crowd-left.png","meshy-crowd-right.png"};
            for (int seat=1; seat<=24; seat++)
            {
                string prefix = "crowd" + seat.ToString("00");
                expectedCaptures.Add(prefix + "-before.png"); expectedCaptures.Add(prefix + "-cheer.png"); expectedCaptures.Add(prefix + "-profile.png");
            }
            for (int i=0; i<32; i++) expectedCaptures.Add("meshy-crowd-motion-" + i.ToString("00") + ".png");
            for (int seat=1; seat<=24; seat++) for (int i=0; i<8; i++) expectedCaptures.Add("crowd" + seat.ToString("00") + "-clap-" + i.ToString("00") + ".png");
            for (int seat=1; seat<=24; seat++) for (int i=0;i<6;i++) expectedCaptures.Add("crowd" + seat.ToString("00") + "-transition-" + i.ToString("00") + ".png");
            foreach (int seat in new[]{13,22}) for (int i=0;i<37;i++) expectedCaptures.Add("crowd" + seat.ToString("00") + "-cycle-" + i.ToString("00") + ".png");
            List<string> missingCaptures = new List<string>();
            // Checks the capture directory for each file, so the report reflects what is actually
            // on disk and not only the in-memory counters.
            foreach (string name in expectedCaptures) if (!File.Exists(Path.Combine(captureDirectory, name))) missingCaptures.Add(name);
            crowdReport.captureFilesExpected = expectedCaptures.Count; crowdReport.captureFilesPresent = expectedCaptures.Count - missingCaptures.Count; crowdReport.missingCaptureFiles = missingCaptures.ToArray();
            CrowdCheck(missingCaptures.Count == 0, "missing crowd captures: " + string.Join(", ", crowdReport.missingCaptureFiles));
            crowdReport.beforeCaptures = crowdBeforeCaptured; crowdReport.cheerCaptures = crowdAfterCaptured; crowdReport.motionFrames = crowdMotionCaptured; crowdReport.profileCaptures = crowdProfileCaptured; crowdReport.clapCaptures = crowdClapCaptured;
            File.WriteAllText(Path.Combine(captureDirectory, "meshy-crowd.json"), JsonUtility.ToJson(crowdReport, true));
        }

        /// <summary>
        /// Records a failed check. The failure counter always increases, but only the first 12
        /// messages are logged, so a badly broken run does not flood the log.
        /// </summary>
        private void CrowdCheck(bool pass, string message)
        {
            if (pass) return;
            crowdReport.failures++;
            if (crowdReport.failures <= 12) Debug.LogError("STEEL_CROWD_FAIL " + message);
        }

        /// <summary>
        /// Sets up the feet QA scene. The boundary flag also turns on diagnostics. The sole
        /// identities are calibrated before the players are posed.
        /// </summary>
        private void PrepareMeshyFeetQA()
        {
            qaMeshyFeet = true;
            qaMeshyFeetBoundary = HasArgument("-qaMeshyFeetBoundary");
            qaMeshyFeetDiagnostics = HasArgument("-qaMeshyFeetDiagnostics") || qaMeshyFeetBoundary;
            feetBake = new Mesh();
            PrepareNeutralSoleIdentities();
            // Places two teams of nine in a 3×3 grid. x is −5, 0 or 5. The home row at z is −3, 2
            // or 7, and the away team is shifted +2. Example: i = 13 gives x = 0 and z = −3 + 5 +
            // 2 = 4, facing down.
            for (int i=0; i<18; i++)
            {
                PlayerState player = simulation.Players[i];
                // Players i and i + 9 share a character, so each sampled pair compares the same
                // model on both teams.
                player.CharacterId = FeetSquad[i % 9];
                player.Position = new Vector2((i % 3 - 1) * 5f, -3f + i % 9 / 3 * 5f + (i < 9 ? 0f : 2f));
                player.Velocity = Vector2.zero; player.Facing = i < 9 ? Vector2.up : Vector2.down;
                // Every player is held in a slide. UpdateMeshyFeetQA later overrides ActionTime
                // and Recovery each frame to step through the phases.
                player.Action = PlayerAction.Slide; player.ActionTime = .25f; player.Recovery = .3f; player.HasBall = false;
            }
            // The ball has no owner and is parked at (15, 15), away from the grid.
            simulation.Ball.Owner = -1; simulation.Ball.Position = new Vector2(15f, 15f);
            arena.ResetInterpolation(simulation);
        }

        /// <summary>
        /// For each squad source, bakes an unanimated, height-scaled instance of the catalog model.
        /// It records the renderer and vertex indices that form each sole's heel and toe, together
        /// with each renderer's name and vertex count. Live meshes are later matched against these
        /// by index.
        /// </summary>
        private void PrepareNeutralSoleIdentities()
        {
            MeshyMatchCatalog catalog = Resources.Load<MeshyMatchCatalog>("MeshyMatch/Team");
            for (int i=0;i<feetSoleIdentities.Length;i++)
            {
                MeshySoleIdentity identity = new MeshySoleIdentity { sourceIndex = i, characterId = FeetSquad[i], feet = new[] { new MeshySoleFootIdentity(), new MeshySoleFootIdentity() } };
                feetSoleIdentities[i] = identity;
                // A missing catalog, entry or model marks both feet with the same reason and
                // leaves the slot's identity uncalibrated.
                if (catalog == null || catalog.Entries == null || i >= catalog.Entries.Length || catalog.Entries[i] == null || catalog.Entries[i].Model == null)
                {
                    identity.failureReason = "catalogModelMissing"; identity.feet[0].failureReason = identity.feet[1].failureReason = "catalogModelMissing"; continue;
                }
                MeshyMatchCatalog.Entry entry = catalog.Entries[i]; identity.name = entry.Name;
                // Use a disabled source-model instance, never a scene placeholder.
                GameObject holder = new GameObject("QA neutral sole source"); GameObject instance = UnityEngine.Object.Instantiate(entry.Model, holder.transform);
                Renderer[] allRenderers = instance.GetComponentsInChildren<Renderer>(true); SkinnedMeshRenderer[] renderers = instance.GetComponentsInChildren<SkinnedMeshRenderer>(); Animator animator = instance.GetComponent<Animator>();
                // Renderers are hidden and the animator is cleared and disabled so that the bake
                // shows the model's own pose, unaffected by any controller.
                foreach (Renderer item in allRenderers) item.enabled = false;
                if (animator != null) { animator.runtimeAnimatorController = null; animator.applyRootMotion = false; animator.enabled = false; }
                if (allRenderers.Length == 0 || renderers.Length == 0 || animator == null || !animator.isHuman) { identity.failureReason = "neutralRendererOrHumanoidMissing"; identity.feet[0].failureReason = identity.feet[1].failureReason = identity.failureReason; DestroyImmediate(holder); continue; }
                // The merged bounds of all renderers give the model's full height. Scaling by
                // entry.Height over that height, with a 0.01 floor against a flat model, and then
                // lifting by the scaled distance from the bounds' bottom to the holder puts the
                // lowest point on the holder's level. Example: a height of 1.8 over bounds 0.9
                // tall gives scale 2.
                Bounds bounds = allRenderers[0].bounds; for (int j=1;j<allRenderers.Length;j++) bounds.Encapsulate(allRenderers[j].bounds);
                float scale = entry.Height/Mathf.Max(.01f,bounds.size.y); instance.transform.localScale *= scale; instance.transform.localPosition += Vector3.up*(-(bounds.min.y-holder.transform.position.y)*scale);
                Transform[] feet = { animator.GetBoneTransform(HumanBodyBones.LeftFoot), animator.GetBoneTransform(HumanBodyBones.RightFoot) };
                List<NeutralBootVertex>[] points = { new List<NeutralBootVertex>(), new List<NeutralBootVertex>() };
                identity.rendererVertexCounts = new int[renderers.Length]; identity.rendererNames = new string[renderers.Length]; Mesh neutralBake = new Mesh(); List<Vector3> neutralVertices = new List<Vector3>(24000);
                for (int ri=0; ri<renderers.Length; ri++)
                {
                    // neutralBake and neutralVertices are reused for every renderer. The vertex
                    // count is stored so later live bakes can confirm that the same vertex layout
                    // is being indexed.
                    SkinnedMeshRenderer renderer = renderers[ri]; identity.rendererNames[ri] = renderer.name; renderer.BakeMesh(neutralBake,true); neutralBake.GetVertices(neutralVertices); identity.rendererVertexCounts[ri]=neutralVertices.Count;
                    for (int vi=0; vi<neutralVertices.Count; vi++)
                    {
                        Vector3 p=renderer.transform.TransformPoint(neutralVertices[vi]);
                        for (int side=0; side<2; side++)
                        {
                            if (feet[side]==null) continue;
                            Vector3 delta=p-feet[side].position;
                            // The boot region is vertices within 0.23 of the foot bone and at most
                            // 0.08 above it. A vertex nearer the other foot is left to that foot.
                            // A vertex exactly equidistant goes to both feet.
                            if (delta.sqrMagnitude>.23f*.23f || delta.y>.08f) continue;
                            if (feet[1-side]!=null && (p-feet[1-side].position).sqrMagnitude<delta.sqrMagnitude) continue;
                            // depth is the offset along the holder's forward axis. Negative values
                            // are behind the foot bone and positive values are toward the toe.
                            points[side].Add(new NeutralBootVertex(ri, vi, p, Vector3.Dot(delta, holder.transform.forward)));
                        }
                    }
                }
                DestroyImmediate(neutralBake);
                for (int side=0; side<2; side++) identity.feet[side]=SelectNeutralSole(points[side],side==0?"left":"right");
                // The identity counts as calibrated only if both feet pass. Otherwise a summary
                // reason replaces any per-foot detail at the identity level.
                identity.calibrated=identity.feet[0].calibrated&&identity.feet[1].calibrated; if (!identity.calibrated) identity.failureReason="oneOrBothFootSelectionsFailed";
                DestroyImmediate(holder);
            }
            feetReport.soleIdentities = feetSoleIdentities;
        }

        /// <summary>
        /// Picks heel and toe vertices from one foot's neutral boot region. The sole band is every
        /// vertex within 12 mm of the boot's lowest point. Heel is the rear quarter of that band's
        /// depth span and toe is the front quarter.
        /// </summary>
        private MeshySoleFootIdentity SelectNeutralSole(List<NeutralBootVertex> neutral, string side)
        {
            MeshySoleFootIdentity result=new MeshySoleFootIdentity{side=side,neutralBootCount=neutral.Count}; if(neutral.Count==0){result.failureReason="bootRegionEmpty";return result;}
            result.minimumY=float.PositiveInfinity;result.neutralBootRear=float.PositiveInfinity;result.neutralBootFront=float.NegativeInfinity;
            foreach(NeutralBootVertex vertex in neutral){result.minimumY=Mathf.Min(result.minimumY,vertex.point.y);result.neutralBootRear=Mathf.Min(result.neutralBootRear,vertex.depth);result.neutralBootFront=Mathf.Max(result.neutralBootFront,vertex.depth);}
            result.neutralBootSpan=result.neutralBootFront-result.neutralBootRear;result.neutralSoleRear=float.PositiveInfinity;result.neutralSoleFront=float.NegativeInfinity;
            foreach(NeutralBootVertex vertex in neutral) if(vertex.point.y<=result.minimumY+.012f){result.neutralSoleCount++;result.neutralSoleRear=Mathf.Min(result.neutralSoleRear,vertex.depth);result.neutralSoleFront=Mathf.Max(result.neutralSoleFront,vertex.depth);}
            // Example: a sole running from −0.08 to 0.16 gives heelBand = −0.02 and toeBand =
            // 0.10.
            if(result.neutralSoleCount==0){result.failureReason="neutral12mmSoleBandEmpty";return result;}result.neutralSoleSpan=result.neutralSoleFront-result.neutralSoleRear;float heelBand=Mathf.Lerp(result.neutralSoleRear,result.neutralSoleFront,.25f),toeBand=Mathf.Lerp(result.neutralSoleRear,result.neutralSoleFront,.75f);
            List<SoleVertexId> heel=new List<SoleVertexId>(),toe=new List<SoleVertexId>();foreach(NeutralBootVertex vertex in neutral) if(vertex.point.y<=result.minimumY+.012f){if(vertex.depth<=heelBand)heel.Add(new SoleVertexId(vertex.rendererIndex,vertex.vertexIndex));if(vertex.depth>=toeBand)toe.Add(new SoleVertexId(vertex.rendererIndex,vertex.vertexIndex));}
            // Calibration needs at least three heel and three toe vertices, a boot depth span
            // above zero, and a sole span of at least half the boot span, so a sole band covering
            // only a small patch is rejected.
            result.heel=heel.ToArray();result.toe=toe.ToArray();result.calibrated=heel.Count>=3&&toe.Count>=3&&result.neutralBootSpan>0f&&result.neutralSoleSpan>=result.neutralBootSpan*.5f;
            // Reasons are appended with semicolons, so one foot can report several failures
            // together.
            if(heel.Count<3)result.failureReason+="heelPointsBelow3;";if(toe.Count<3)result.failureReason+="toePointsBelow3;";if(result.neutralBootSpan<=0f)result.failureReason+="wholeBootSpanMissing;";else if(result.neutralSoleSpan<result.neutralBootSpan*.5f)result.failureReason+="soleSpanBelowHalfBootSpan;";return result;
        }

        /// <summary>
        /// Runs each frame. After a 5-second settle it spends 2.5 s on each of the nine characters,
        /// moves the camera, starts one capture per character, and samples both team copies of the
        /// current character every 0.1 s.
        /// </summary>
        private void UpdateMeshyFeetQA(float dt)
        {
            float cycle=Mathf.Repeat(Mathf.Max(0f,realTime-5f),2.5f);
            // Each 2.5 s cycle holds phase 0 for one second, then phases 1–5 for 0.3 s each.
            // Example: cycle 1.7 gives 1 + (int)(0.7/0.3) = 3. The clamp keeps the final window at
            // 5.
            int phase=cycle<1f?0:Mathf.Min(5,1+(int)((cycle-1f)/.3f));
            if(qaMeshyFeetDiagnostics&&feetDiagnosticFrozenPhase>=0)phase=feetDiagnosticFrozenPhase;
            // Each phase maps to a fixed action progress. Recovery drops to 0.035 only in phase 5,
            // and every player gets the same values.
            float progress=phase==0?.25f:phase==1?.035f:phase==2?.075f:phase==3?.15f:phase==4?.35f:.48f;
            foreach(PlayerState player in simulation.Players){player.ActionTime=progress;player.Recovery=phase==5?.035f:.3f;}
            // Rendering with dt 0 during the first five seconds shows the poses without advancing
            // time.
            arena.Render(simulation, realTime<5f ? 0f : dt, 1f);
            if(realTime<5f)return;
            // id is the 2.5 s window index, capped at 8, so the last character stays in view after
            // the sweep. In diagnostics mode the camera team shifts the focus by 9 to the other
            // team's copy.
            int id=Mathf.Min(8,(int)((realTime-5f)/2.5f)),focus=id+(qaMeshyFeetDiagnostics?feetDiagnosticCameraTeam*9:0);
            PlayerState focusPlayer=simulation.Players[focus];
            arena.GameCamera.fieldOfView=36f;
            MeshyMatchAthlete boundaryFocus;
            // In boundary mode the camera frames the left foot of the last squad member on the
            // chosen team from the actor's left side, slightly behind and above, aimed 4 cm below
            // the foot.
            if(qaMeshyFeetBoundary&&feetBoundaryCameraTeam>=0&&arena.TryGetMeshyActor(8+feetBoundaryCameraTeam*9,out boundaryFocus))
            {
                Transform boundaryFoot=boundaryFocus.Bone(HumanBodyBones.LeftFoot);
                if(boundaryFoot!=null)
                {
                    arena.GameCamera.transform.position=boundaryFoot.position
                        -boundaryFocus.transform.right*.62f-boundaryFocus.transform.forward*.10f+Vector3.up*.05f;
                    arena.GameCamera.transform.LookAt(boundaryFoot.position+Vector3.down*.04f);
                }
            }
            else
            {
                // Player positions are 2D ground coordinates, so Position.y is used as world z
                // here.
                arena.GameCamera.transform.position=new Vector3(focusPlayer.Position.x+3.2f,2.2f,focusPlayer.Position.y+3.5f);
                arena.GameCamera.transform.LookAt(new Vector3(focusPlayer.Position.x+.4f,.7f,focusPlayer.Position.y));
            }
            // The capture coroutine starts only when the window index changes, so each character
            // is captured once. Samples are then limited to one per 0.1 s of real time.
            if(id!=feetStage){feetStage=id;feetReport.stages++;StartCoroutine(CaptureMeshyFeet(id));}if(realTime<nextFeetSample)return;nextFeetSample=realTime+.1f;
            SampleSkinnedBoot(id,feetReport.players[id],phase);SampleSkinnedBoot(id+9,feetReport.players[id+9],phase);
            // Diagnostic phase captures happen only for the last character, once per phase, and
            // never while another diagnostic capture is running.
            if(qaMeshyFeetDiagnostics&&id==8&&!feetDiagnosticCaptureBusy&&!feetDiagnosticCapturedPhases[phase])
            {
                feetDiagnosticCapturedPhases[phase]=true;
                StartCoroutine(CaptureSenaFeetPhase(phase));
            }
        }

        /// <summary>
        /// Bakes every skinned renderer of one actor and updates its boot report in two ways. It
        /// measures the lowest boot point and the raw heel/toe heights found from the live
        /// geometry, and it reads the calibrated heel/toe vertex indices through
        /// SampleFixedSoleVertices. Results are bucketed by phase.
        /// </summary>
        private void SampleSkinnedBoot(int id, MeshyBootReport result, int phase)
        {
            MeshyMatchAthlete actor; if (!arena.TryGetMeshyActor(id, out actor)) { feetReport.missingActors++; return; }
            // Renderer arrays are cached per actor id after the first lookup.
            SkinnedMeshRenderer[] renderers; if (!feetRenderers.TryGetValue(id, out renderers)) { renderers = actor.GetComponentsInChildren<SkinnedMeshRenderer>(); feetRenderers.Add(id, renderers); }
            result.characterId = simulation.Players[id].CharacterId; result.samples++; result.phaseSamples[phase]++;
            float[] lowest = { float.PositiveInfinity, float.PositiveInfinity }, heel = { float.PositiveInfinity, float.PositiveInfinity }, toe = { float.PositiveInfinity, float.PositiveInfinity };
            float[,] fixedMinimum={{float.PositiveInfinity,float.PositiveInfinity},{float.PositiveInfinity,float.PositiveInfinity}};int[,] fixedCounts=new int[2,2];
            int sourceIndex=MeshyMatchAthlete.ResolveSourceIndex(simulation.Players[id].CharacterId);MeshySoleIdentity identity=sourceIndex>=0&&sourceIndex<feetSoleIdentities.Length?feetSoleIdentities[sourceIndex]:null;bool calibratedSource=identity!=null&&identity.calibrated;
            // The calibrated indices are valid only if the renderer count matches the neutral
            // model. A mismatch is counted once here and blocks the fixedSoleSamples count.
            bool fixedMismatch=calibratedSource&&renderers.Length!=identity.rendererVertexCounts.Length;if(fixedMismatch)result.missingFixedSoleVertices++;
            Transform[] feet = { actor.Bone(HumanBodyBones.LeftFoot), actor.Bone(HumanBodyBones.RightFoot) };
            Vector3 forward = actor.transform.forward; bootPoints[0].Clear(); bootPoints[1].Clear();
            if(qaMeshyFeetDiagnostics){diagnosticBootPoints[0].Clear();diagnosticBootPoints[1].Clear();}
            for (int ri = 0; ri < renderers.Length; ri++)
            {
                SkinnedMeshRenderer renderer = renderers[ri]; renderer.BakeMesh(feetBake, true); feetBake.GetVertices(feetVertices);
                // HashSet.Add returns true only the first time, so each renderer instance is
                // audited once per run.
                if(feetCoordinateAuditedRenderers.Add(renderer.GetInstanceID())){feetReport.coordinateAudits.Add(AuditMeshyCoordinates(id,renderer,feetVertices));feetCoordinateAuditedActors[id]=true;}
                // Fixed vertices are read only when this renderer's position, name and baked
                // vertex count all match the neutral calibration. Otherwise the index lists could
                // point at the wrong vertices.
                if(calibratedSource){if(ri>=identity.rendererVertexCounts.Length||feetVertices.Count!=identity.rendererVertexCounts[ri]||renderer.name!=identity.rendererNames[ri]){result.missingFixedSoleVertices++;fixedMismatch=true;}else SampleFixedSoleVertices(identity,ri,renderer,feetVertices,fixedMinimum,fixedCounts);}
                Mesh diagnosticMesh=qaMeshyFeetDiagnostics?renderer.sharedMesh:null;BoneWeight[] diagnosticWeights=diagnosticMesh!=null&&diagnosticMesh.isReadable?diagnosticMesh.boneWeights:null;string diagnosticStatus=diagnosticMesh==null?"sourceMeshMissing":!diagnosticMesh.isReadable?"sourceMeshUnreadable":"available";Transform[] diagnosticBones=qaMeshyFeetDiagnostics?renderer.bones:null;
                for (int i = 0; i < feetVertices.Count; i++)
                {
                    // Vertices with a NaN or infinite height are counted and skipped so that they
                    // cannot become the lowest point.
                    Vector3 world = renderer.transform.TransformPoint(feetVertices[i]); if (float.IsNaN(world.y) || float.IsInfinity(world.y)) { feetReport.nonFiniteVertices++; continue; }
                    for (int side = 0; side < 2; side++) if (feet[side]!=null)
                    {
                        // Uses the same region rule as the neutral calibration, distance 0.23,
                        // height 0.08 and nearer foot wins, so live and neutral boot regions
                        // match.
                        Vector3 delta=world-feet[side].position;if(delta.sqrMagnitude>.23f*.23f||delta.y>.08f)continue;int other=1-side;if(feet[other]!=null&&(world-feet[other].position).sqrMagnitude<delta.sqrMagnitude)continue;lowest[side] = Mathf.Min(lowest[side], world.y);bootPoints[side].Add(world);
                        if(qaMeshyFeetDiagnostics)diagnosticBootPoints[side].Add(new BootVertex(world,renderer.name,i,diagnosticWeights,diagnosticBones,diagnosticStatus));
                    }
                }
            }
            for (int side = 0; side < 2; side++)
            {
                // A foot bone with no boot vertices nearby leaves lowest infinite. It is counted
                // as a missing region and that side is skipped.
                if (float.IsInfinity(lowest[side])) { result.missingBootRegions++; continue; }
                // Heel and toe bands here are the rear and front quarters of the whole live boot
                // depth along the actor's forward axis, not a sole band. heel and toe then take
                // the lowest height found in each band.
                float heelRear=float.PositiveInfinity,toeFront=float.NegativeInfinity;foreach(Vector3 point in bootPoints[side]){float depth=Vector3.Dot(point-feet[side].position,forward);heelRear=Mathf.Min(heelRear,depth);toeFront=Mathf.Max(toeFront,depth);}float rawHeelBand=Mathf.Lerp(heelRear,toeFront,.25f),rawToeBand=Mathf.Lerp(heelRear,toeFront,.75f);foreach(Vector3 point in bootPoints[side]){float depth=Vector3.Dot(point-feet[side].position,forward);if(depth<=rawHeelBand)heel[side]=Mathf.Min(heel[side],point.y);if(depth>=rawToeBand)toe[side]=Mathf.Min(toe[side],point.y);}result.minimumSoleY=Mathf.Min(result.minimumSoleY, lowest[side]);result.maximumSoleY=Mathf.Max(result.maximumSoleY, lowest[side]);
                if (float.IsInfinity(heel[side]) || float.IsInfinity(toe[side])) result.missingHeelToeRegions++; else result.maximumHeelToeDifference = Mathf.Max(result.maximumHeelToeDifference, Mathf.Abs(heel[side] - toe[side]));
            }
            // Compares the fixed-vertex counts with the calibration. Any shortfall or surplus is
            // added to missingFixedSoleVertices. An uncalibrated source expects 0 and reads none,
            // so each side lands in missingFixedSoleRegions instead. Sides with both regions
            // present update the overall heel/toe ranges and the current phase's bucket.
            bool countsMatch=calibratedSource&&!fixedMismatch;for(int side=0;side<2;side++){int expectedHeel=calibratedSource?identity.feet[side].heel.Length:0,expectedToe=calibratedSource?identity.feet[side].toe.Length:0;if(fixedCounts[side,0]!=expectedHeel||fixedCounts[side,1]!=expectedToe){result.missingFixedSoleVertices+=Mathf.Abs(expectedHeel-fixedCounts[side,0])+Mathf.Abs(expectedToe-fixedCounts[side,1]);countsMatch=false;}if(fixedCounts[side,0]==0||fixedCounts[side,1]==0){result.missingFixedSoleRegions++;countsMatch=false;continue;}float spread=Mathf.Abs(fixedMinimum[side,0]-fixedMinimum[side,1]);result.maximumFixedSoleHeelToeDifference=Mathf.Max(result.maximumFixedSoleHeelToeDifference,spread);result.minimumFixedHeelY=Mathf.Min(result.minimumFixedHeelY,fixedMinimum[side,0]);result.maximumFixedHeelY=Mathf.Max(result.maximumFixedHeelY,fixedMinimum[side,0]);result.minimumFixedToeY=Mathf.Min(result.minimumFixedToeY,fixedMinimum[side,1]);result.maximumFixedToeY=Mathf.Max(result.maximumFixedToeY,fixedMinimum[side,1]);MeshyFixedSoleFootPhase bucket=result.fixedSolePhases[phase].feet[side];bucket.samples++;bucket.minimumHeelY=Mathf.Min(bucket.minimumHeelY,fixedMinimum[side,0]);bucket.maximumHeelY=Mathf.Max(bucket.maximumHeelY,fixedMinimum[side,0]);bucket.minimumToeY=Mathf.Min(bucket.minimumToeY,fixedMinimum[side,1]);bucket.maximumToeY=Mathf.Max(bucket.maximumToeY,fixedMinimum[side,1]);bucket.maximumHeelToeDifference=Mathf.Max(bucket.maximumHeelToeDifference,spread);}
            // A sample counts as a full fixed-sole sample only when the source is calibrated, the
            // renderer layout matches, and every heel and toe count on both feet is exact.
            if(countsMatch)result.fixedSoleSamples++;
            if(qaMeshyFeetDiagnostics)RecordFootDiagnostics(id,phase,actor,feet,lowest,heel,toe,fixedMinimum,fixedCounts);
        }
    }
}
