using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace RalbeLor
{
    public sealed partial class GameApp : MonoBehaviour
    {
        /// <summary>
        /// Counts the failure and logs it. The run goes on, so one report lists every failure.
        /// </summary>
        void SurfaceFail(string message)
        {
            surfaceReport.failures++;
            Debug.LogError("STEEL_MESHY_SURFACE_FAIL " + message);
        }

        /// <summary>
        /// Puts back what the run changed: amber CharacterIds, materials and, in GPU mode, the
        /// camera's antialiasing and frame settings. Each flag is read back after the restore.
        /// </summary>
        void FinishMeshySurfaceQA()
        {
            RestoreSurfaceMaterials();
            SurfaceRestoration restoration = surfaceReport.restoration;
            restoration.materialsRestored = true;
            for (int i = 0; i < 18; i++)
            {
                MeshyMatchAthlete actor;
                if (surfaceUnlit != null && arena.TryGetMeshyActor(i, out actor))
                    foreach (SkinnedMeshRenderer skin in
                        actor.VisualRoot.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                        restoration.materialsRestored &= skin.sharedMaterial != surfaceUnlit;
            }
            restoration.rosterIdsRestored = true;
            for (int i = 0; i < 9; i++)
            {
                simulation.Players[i + 9].CharacterId = surfaceOriginalCharacterIds[i];
                restoration.rosterIdsRestored &=
                    simulation.Players[i + 9].CharacterId == surfaceOriginalCharacterIds[i];
            }
            // Only GPU mode touches the camera. Without its camera data nothing was changed, so
            // the flags hold.
            HDAdditionalCameraData camera = surfaceGpuCamera;
            if (camera != null)
            {
                camera.antialiasing = surfaceOriginalAA;
                camera.customRenderingSettings = surfaceOriginalCustomFrames;
                camera.renderingPathCustomFrameSettings = surfaceOriginalFrameSettings;
                camera.renderingPathCustomFrameSettingsOverrideMask = surfaceOriginalFrameMask;
            }
            uint post = (uint)FrameSettingsField.Postprocess;
            restoration.aaRestored = camera == null || camera.antialiasing == surfaceOriginalAA;
            restoration.customFramesRestored = camera == null
                || camera.customRenderingSettings == surfaceOriginalCustomFrames;
            restoration.postFlagRestored = camera == null
                || camera.renderingPathCustomFrameSettings.IsEnabled(FrameSettingsField.Postprocess)
                == surfaceOriginalFrameSettings.IsEnabled(FrameSettingsField.Postprocess);
            restoration.postMaskRestored = camera == null
                || camera.renderingPathCustomFrameSettingsOverrideMask.mask[post]
                == surfaceOriginalFrameMask.mask[post];
            if (!restoration.materialsRestored || !restoration.rosterIdsRestored || !restoration.aaRestored
                || !restoration.customFramesRestored || !restoration.postFlagRestored || !restoration.postMaskRestored)
                SurfaceFail("restoration incomplete");
            // One entry per stage: GPU 2 actors x 5 states, roster 0-17, pilot 0-3, full 0-19.
            int expected = surfaceGpuMode ? 10 : surfaceRosterMode ? 18 : surfacePilotMode ? 4 : 20;
            if (surfaceReport.entries.Count != expected)
                SurfaceFail("incomplete fixture " + surfaceReport.entries.Count + "/" + expected);
            File.WriteAllText(Path.Combine(captureDirectory, "meshy-surface.json"),
                JsonUtility.ToJson(surfaceReport, true));
            if (surfaceReport.failures > 0)
                Debug.LogError("STEEL_MESHY_SURFACE_FAIL count=" + surfaceReport.failures);
        }

        /// <summary>
        /// GPU mode: blue actor 0, then its amber twin 9, each through five render states applied
        /// from the saved camera settings: 0 ordinary, 1 antialiasing off, 2 also post-processing
        /// off by a custom frame override, 3 also unlit with the actor's base colour map, 4 unlit
        /// with the red/green UV checker. State 0 probes the samples; states 1-4 read the same
        /// pixels.
        /// </summary>
        void UpdateMeshySurfaceGpuQA()
        {
            const int states = 5;
            if (surfaceGpuCamera == null || surfaceCapturePending || realTime < surfaceNextStageTime
                || surfaceStage >= 2 * states - 1)
                return;
            int next = surfaceStage + 1;
            int target = next < states ? 0 : 9;
            int state = next % states;
            // Staged as in the ordinary mode.
            StageSurfaceActor(target);
            // Each state starts from the saved camera and the actor's own materials, so it differs
            // from state 0 only by the changes listed above.
            RestoreSurfaceMaterials();
            surfaceGpuCamera.antialiasing = state >= 1
                ? HDAdditionalCameraData.AntialiasingMode.None : surfaceOriginalAA;
            surfaceGpuCamera.customRenderingSettings = state >= 2 || surfaceOriginalCustomFrames;
            surfaceGpuCamera.renderingPathCustomFrameSettings = surfaceOriginalFrameSettings;
            surfaceGpuCamera.renderingPathCustomFrameSettingsOverrideMask = surfaceOriginalFrameMask;
            if (state >= 2)
            {
                surfaceGpuCamera.renderingPathCustomFrameSettingsOverrideMask
                    .mask[(uint)FrameSettingsField.Postprocess] = true;
                surfaceGpuCamera.renderingPathCustomFrameSettings
                    .SetEnabled(FrameSettingsField.Postprocess, false);
            }
            if (state >= 3)
                SetSurfaceUnlit(target);
            if (state == 4 && surfaceUnlit != null)
            {
                if (surfaceUvMap == null)
                {
                    // 16 x 16 texels alternating red and green; point filtering keeps each texel
                    // one flat colour.
                    surfaceUvMap = new Texture2D(16, 16, TextureFormat.RGBA32, false)
                        { name = "QA UV checker", filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Repeat };
                    for (int y = 0; y < 16; y++)
                        for (int x = 0; x < 16; x++)
                            surfaceUvMap.SetPixel(x, y, (x + y) % 2 == 0 ? Color.red : Color.green);
                    surfaceUvMap.Apply(false, false);
                }
                surfaceUnlit.SetTexture("_UnlitColorMap", surfaceUvMap);
                surfaceUnlit.SetTextureScale("_UnlitColorMap", Vector2.one);
                surfaceUnlit.SetTextureOffset("_UnlitColorMap", Vector2.zero);
            }
            surfaceStage = next;
            surfaceGpuAppliedAt = realTime;
            surfaceCapturePending = true;
            StartCoroutine(Capture());

            System.Collections.IEnumerator Capture()
            {
                // As in pilot mode the state settles for at least 1.05 s, and the frame is read
                // once it is finished.
                while (realTime - surfaceGpuAppliedAt < 1.05f)
                    yield return null;
                yield return new WaitForEndOfFrame();
                SurfaceEntry entry = new SurfaceEntry
                {
                    stage = next, actorId = target, team = target / 9,
                    comparison = new[] { "ordinaryLit", "noAA", "noPostprocess", "unlitBase", "unlitUvChecker" }[state],
                    file = "surface-" + next.ToString("00") + ".png",
                    settledSeconds = realTime - surfaceGpuAppliedAt,
                    configuredAA = surfaceGpuCamera.antialiasing.ToString(),
                    customFrameSettings = surfaceGpuCamera.customRenderingSettings
                };
                // "default" unless a custom frame override decides post-processing.
                entry.postprocessSetting = !entry.customFrameSettings
                    || !surfaceGpuCamera.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.Postprocess]
                    ? "default"
                    : surfaceGpuCamera.renderingPathCustomFrameSettings.IsEnabled(FrameSettingsField.Postprocess) ? "on" : "off";
                MeshyMatchAthlete actor = AuditSurfaceActor(entry, target);
                if (actor != null)
                {
                    // The binding is read back from the skins: lit states keep the team material,
                    // state 3 shows its base map unlit and state 4 the checker.
                    SkinnedMeshRenderer[] skins = actor.VisualRoot.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                    Material bound = skins.Length > 0 ? skins[0].sharedMaterial : null;
                    bool unlit = bound != null && bound == surfaceUnlit;
                    string property = unlit ? "_UnlitColorMap" : "_BaseColorMap";
                    Texture map = bound != null && bound.HasProperty(property) ? bound.GetTexture(property) : null;
                    Material original = surfaceOriginalMaterials != null && surfaceOriginalMaterials.Length > 0
                        ? surfaceOriginalMaterials[0] : null;
                    Texture expected = state == 4 ? surfaceUvMap
                        : original != null && original.HasProperty("_BaseColorMap") ? original.GetTexture("_BaseColorMap") : null;
                    entry.boundShader = bound != null && bound.shader != null ? bound.shader.name : "";
                    entry.boundMap = map != null ? map.name : "";
                    entry.boundAsExpected = map != null && unlit == (state >= 3) && (state < 3 || map == expected)
                        && Array.TrueForAll(skins, s => s.sharedMaterial == bound);
                    if (!entry.boundAsExpected)
                        SurfaceFail("unexpected material binding stage " + next);
                    if (state == 0)
                    {
                        ProbeSurface(actor, entry);
                    }
                    else
                    {
                        // Later states reuse the state-0 samples, so every state is read at the
                        // same pixels; the camera must not have moved in between.
                        SurfaceEntry paired = surfaceReport.entries.Find(e => e.stage == next - state);
                        if (paired == null)
                        {
                            SurfaceFail("missing state 0 entry actor " + target);
                        }
                        else
                        {
                            entry.comparisonSourceStage = paired.stage;
                            if (Vector3.Distance(entry.cameraPosition, paired.cameraPosition) > 0.001f
                                || Quaternion.Angle(entry.cameraRotation, paired.cameraRotation) > 0.01f)
                                SurfaceFail("paired camera moved actor " + target);
                            CopyPairedSamples(entry, paired);
                        }
                    }
                }
                Texture2D frame = ScreenCapture.CaptureScreenshotAsTexture();
                if (frame != null)
                {
                    ReadSurfaceFramePixels(entry, frame);
                    if (state == 4 && surfaceUvMap != null)
                    {
                        foreach (SurfaceSample sample in entry.samples)
                        {
                            // The checker texel under UV0 is red or green. The frame pixel matches
                            // when the same channel dominates it by more than 0.05.
                            sample.uvExpectedRgba = surfaceUvMap.GetPixel(
                                Mathf.FloorToInt(Mathf.Repeat(sample.uv.x, 1f) * surfaceUvMap.width),
                                Mathf.FloorToInt(Mathf.Repeat(sample.uv.y, 1f) * surfaceUvMap.height));
                            sample.uvMatch = Mathf.Abs(sample.frameRgba.r - sample.frameRgba.g) > 0.05f
                                && (sample.frameRgba.r > sample.frameRgba.g) == (sample.uvExpectedRgba.r > sample.uvExpectedRgba.g);
                            entry.uvCompared++;
                            if (sample.uvMatch)
                                entry.uvMatches++;
                        }
                        if (entry.uvMatches < 2)
                            SurfaceFail("UV checker not matched on GPU actor " + target);
                    }
                    File.WriteAllBytes(Path.Combine(captureDirectory, entry.file), frame.EncodeToPNG());
                    Destroy(frame);
                }
                else
                {
                    SurfaceFail("missing frame " + next);
                }
                FinishSurfaceStage(entry);
            }
        }

        void RestoreSurfaceMaterials()
        {
            if (surfaceSelectedRenderers == null)
                return;
            for (int i = 0; i < surfaceSelectedRenderers.Length; i++)
                if (surfaceSelectedRenderers[i] != null)
                    surfaceSelectedRenderers[i].sharedMaterial = surfaceOriginalMaterials[i];
            surfaceSelectedRenderers = null;
            surfaceOriginalMaterials = null;
        }

        /// <summary>
        /// Swaps every skin of the actor to surfaceUnlit, keeping the originals for
        /// RestoreSurfaceMaterials. An athlete's skins share one team material, so its base colour
        /// map and tiling become the unlit map.
        /// </summary>
        void SetSurfaceUnlit(int actorId)
        {
            RestoreSurfaceMaterials();
            MeshyMatchAthlete actor;
            if (!arena.TryGetMeshyActor(actorId, out actor))
            {
                SurfaceFail("missing unlit actor " + actorId);
                return;
            }
            if (surfaceUnlit == null)
            {
                surfaceUnlit = new Material(Shader.Find("HDRP/Unlit") ?? Shader.Find("Unlit/Color"))
                    { name = "QA surface unlit" };
                if (surfaceUnlit.HasProperty("_UnlitColor"))
                    surfaceUnlit.SetColor("_UnlitColor", Color.white);
            }
            surfaceSelectedRenderers = actor.VisualRoot.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            surfaceOriginalMaterials = new Material[surfaceSelectedRenderers.Length];
            for (int i = 0; i < surfaceSelectedRenderers.Length; i++)
            {
                Material original = surfaceOriginalMaterials[i] = surfaceSelectedRenderers[i].sharedMaterial;
                if (i == 0 && original != null && original.HasProperty("_BaseColorMap"))
                {
                    surfaceUnlit.SetTexture("_UnlitColorMap", original.GetTexture("_BaseColorMap"));
                    surfaceUnlit.SetTextureScale("_UnlitColorMap", original.GetTextureScale("_BaseColorMap"));
                    surfaceUnlit.SetTextureOffset("_UnlitColorMap", original.GetTextureOffset("_BaseColorMap"));
                }
                surfaceSelectedRenderers[i].sharedMaterial = surfaceUnlit;
            }
        }

        /// <summary>
        /// Records the ball and the actor's screen rectangle (its skin bounds' projected corners).
        /// Separation is the pixel gap between the ball's screen disc and that rectangle; at zero
        /// or below, the ball may cover sampled pixels and the stage fails.
        /// </summary>
        void AuditSurfaceBall(MeshyMatchAthlete actor, SurfaceEntry entry)
        {
            Camera camera = arena.GameCamera;
            Transform ball = arena.transform.Find("Flux ball");
            Transform shell = ball != null ? ball.Find("Solid spherical shell") : null;
            entry.ballOwner = simulation.Ball.Owner;
            entry.ballRadius = shell != null ? shell.lossyScale.x * 0.5f : ArenaRules.BallRadius;
            entry.ballWorld = ball != null ? ball.position
                : new Vector3(simulation.Ball.Position.x, simulation.Ball.Height, simulation.Ball.Position.y);
            entry.ballScreen = camera.WorldToScreenPoint(entry.ballWorld);
            Vector2 min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            Vector2 max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
            foreach (SkinnedMeshRenderer skin in actor.VisualRoot.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                Bounds bounds = skin.bounds;
                for (int corner = 0; corner < 8; corner++)
                {
                    Vector3 screen = camera.WorldToScreenPoint(new Vector3(
                        (corner & 1) != 0 ? bounds.max.x : bounds.min.x,
                        (corner & 2) != 0 ? bounds.max.y : bounds.min.y,
                        (corner & 4) != 0 ? bounds.max.z : bounds.min.z));
                    if (screen.z <= 0f)
                        continue;
                    min = Vector2.Min(min, screen);
                    max = Vector2.Max(max, screen);
                }
            }
            entry.actorScreenMin = min;
            entry.actorScreenMax = max;
            // The disc's radius in pixels is the screen distance to a point one ball radius up
            // the camera's vertical.
            Vector2 centre = entry.ballScreen;
            float radius = Vector2.Distance(centre,
                camera.WorldToScreenPoint(entry.ballWorld + camera.transform.up * entry.ballRadius));
            Vector2 nearest = Vector2.Max(min, Vector2.Min(max, centre));
            entry.ballActorSeparationPixels = Vector2.Distance(centre, nearest) - radius;
            if (entry.ballOwner >= 0)
                SurfaceFail("ball owned during stage actor " + entry.actorId);
            if (entry.ballScreen.z > 0f && min.x <= max.x && entry.ballActorSeparationPixels <= 0f)
                SurfaceFail("ball overlaps actor " + entry.actorId);
        }

        /// <summary>
        /// Reads the frame at each sample's pixel. Screen positions are in the entry's screen
        /// size; a frame of another size is scaled to it.
        /// </summary>
        void ReadSurfaceFramePixels(SurfaceEntry entry, Texture2D frame)
        {
            float scaleX = entry.width > 0 ? frame.width / (float)entry.width : 1f;
            float scaleY = entry.height > 0 ? frame.height / (float)entry.height : 1f;
            foreach (SurfaceSample sample in entry.samples)
            {
                sample.frameX = Mathf.Clamp(Mathf.FloorToInt(sample.screen.x * scaleX), 0, frame.width - 1);
                sample.frameY = Mathf.Clamp(Mathf.FloorToInt(sample.screen.y * scaleY), 0, frame.height - 1);
                sample.frameRgba = frame.GetPixel(sample.frameX, sample.frameY);
            }
        }

        /// <summary>
        /// Destroys the stage's probe colliders and baked meshes and empties both lists.
        /// </summary>
        void ClearSurfaceGeometry()
        {
            foreach (SurfaceSkin skin in surfaceSkins)
            {
                if (skin.probe != null)
                    Destroy(skin.probe);
                if (skin.mesh != null)
                    Destroy(skin.mesh);
            }
            surfaceSkins.Clear();
            surfaceCandidates.Clear();
        }

        /// <summary>
        /// Visible when no baked skin lies more than 5 mm in front of the candidate's barycentre
        /// along the camera ray to it.
        /// </summary>
        bool SurfaceVisible(SurfaceCandidate candidate)
        {
            Vector3 eye = arena.GameCamera.transform.position;
            Vector3 toPoint = candidate.point - eye;
            Ray ray = new Ray(eye, toPoint);
            RaycastHit hit;
            foreach (SurfaceSkin skin in surfaceSkins)
                if (skin.collider != null && skin.collider.Raycast(ray, out hit, toPoint.magnitude - 0.005f))
                    return false;
            return true;
        }

        /// <summary>
        /// Casts through the centre of the candidate's pixel. The nearest skin hit must be on the
        /// candidate's own renderer and carry the same region label; its barycentrics then give the
        /// candidate's point and UV0.
        /// </summary>
        bool SurfacePixelHit(MeshyMatchAthlete actor, SurfaceEntry entry, ref SurfaceCandidate candidate)
        {
            Camera camera = arena.GameCamera;
            Vector3 pixel = new Vector3(Mathf.Floor(candidate.screen.x) + 0.5f, Mathf.Floor(candidate.screen.y) + 0.5f, 0f);
            Ray ray = camera.ScreenPointToRay(pixel);
            RaycastHit nearest = default(RaycastHit);
            int owner = -1;
            for (int i = 0; i < surfaceSkins.Count; i++)
            {
                RaycastHit hit;
                if (surfaceSkins[i].collider != null && surfaceSkins[i].collider.Raycast(ray, out hit,
                    owner < 0 ? float.PositiveInfinity : nearest.distance))
                {
                    nearest = hit;
                    owner = i;
                }
            }
            if (owner < 0 || owner != candidate.rendererIndex)
                return false;
            SurfaceSkin surface = surfaceSkins[owner];
            int t = nearest.triangleIndex * 3;
            if (t < 0 || t + 2 >= surface.triangles.Length || surface.uv == null)
                return false;
            int i0 = surface.triangles[t], i1 = surface.triangles[t + 1], i2 = surface.triangles[t + 2];
            Vector3 b = nearest.barycentricCoordinate;
            Vector3 world = surface.renderer.transform.TransformPoint(
                surface.vertices[i0] * b.x + surface.vertices[i1] * b.y + surface.vertices[i2] * b.z);
            // The same labels as ProbeSurface, taken at the hit.
            Vector3 local = actor.transform.InverseTransformPoint(world);
            float level = (local.y - entry.geometryBottom) / (entry.geometryTop - entry.geometryBottom);
            string region = level > 0.87f ? "topHelmet"
                : level > 0.7f && Mathf.Abs(local.x) > 0.14f ? "outerShoulder" : null;
            if (region != candidate.region)
                return false;
            candidate.triangle = nearest.triangleIndex;
            candidate.region = region;
            candidate.point = world;
            candidate.uv = surface.uv[i0] * b.x + surface.uv[i1] * b.y + surface.uv[i2] * b.z;
            candidate.screen = new Vector3(pixel.x, pixel.y, camera.WorldToScreenPoint(world).z);
            return true;
        }

        static Bounds SurfaceBoxBounds(Bounds box, Func<Vector3, Vector3> map)
        {
            Bounds result = new Bounds(map(box.min), Vector3.zero);
            for (int corner = 1; corner < 8; corner++)
                result.Encapsulate(map(new Vector3(
                    (corner & 1) != 0 ? box.max.x : box.min.x,
                    (corner & 2) != 0 ? box.max.y : box.min.y,
                    (corner & 4) != 0 ? box.max.z : box.min.z)));
            return result;
        }

        /// <summary>
        /// No vertices give empty bounds at the origin.
        /// </summary>
        static Bounds SurfaceVertexBounds(Vector3[] vertices, Func<Vector3, Vector3> map)
        {
            if (vertices == null || vertices.Length == 0)
                return new Bounds();
            Bounds result = new Bounds(map(vertices[0]), Vector3.zero);
            for (int i = 1; i < vertices.Length; i++)
                result.Encapsulate(map(vertices[i]));
            return result;
        }

        /// <summary>
        /// Blits the map into a 1024 x 1024 ARGB32 target and reads it back once; later calls for
        /// the same map return the cached copy.
        /// </summary>
        Texture2D ReadSurfaceMap(Texture map)
        {
            if (map == null)
                return null;
            Texture2D readback;
            if (surfaceReadbacks.TryGetValue(map, out readback))
                return readback;
            RenderTexture target = RenderTexture.GetTemporary(1024, 1024, 0, RenderTextureFormat.ARGB32);
            RenderTexture previous = RenderTexture.active;
            Graphics.Blit(map, target);
            RenderTexture.active = target;
            readback = new Texture2D(1024, 1024, TextureFormat.RGBA32, false) { name = map.name + " QA readback" };
            readback.ReadPixels(new Rect(0f, 0f, 1024f, 1024f), 0, 0);
            readback.Apply(false, false);
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(target);
            surfaceReadbacks[map] = readback;
            surfaceReport.mapReadbacks++;
            return readback;
        }

        /// <summary>
        /// Puts motion actor 1 at the position, idle with nothing pending, and parks everyone else
        /// stunned out of play, so only the actor moves, is selected and catches. A character id
        /// of -1 keeps the current one; resetHeading turns the actor to face up, heading 0.
        /// </summary>
        void StageMotionActor(Vector2 position, bool withBall, bool resetHeading, int characterId)
        {
            // Ticks until the match is in play (one tick after the ready phase), so no later
            // kickoff resets the staged positions.
            for (int i = 0; i < 240 && simulation.Phase != MatchPhase.Playing; i++)
                simulation.Tick(SimulationStep, default(PlayerCommand), false);
            foreach (PlayerState player in simulation.Players)
            {
                // Keepers wait in their own box, the others along the side lines 3 apart.
                player.Position = player.IsKeeper ? new Vector2(0f, player.Team == 0 ? -20f : 20f)
                    : new Vector2(player.Team == 0 ? -11f : 11f, (player.Role - 4.5f) * 3f);
                player.Velocity = Vector2.zero;
                player.Action = PlayerAction.Stunned;
                player.Recovery = 100f;
                player.HasBall = false;
            }
            PlayerState actor = simulation.Players[1];
            if (characterId >= 0)
                actor.CharacterId = characterId;
            actor.Position = position;
            actor.ThrowDirection = Vector2.zero;
            actor.Action = PlayerAction.Idle;
            actor.ActionTime = actor.Recovery = 0f;
            if (resetHeading)
                actor.Facing = Vector2.up;
            BallState ball = simulation.Ball;
            ball.Velocity = Vector2.zero;
            ball.High = false;
            ball.Charge = 0;
            if (withBall)
            {
                actor.HasBall = true;
                ball.Owner = 1;
                ball.LastTeam = 0;
                ball.Position = actor.Position + actor.Facing * 0.43f;
                ball.Height = 1.05f;
                ball.PickupLock = 0f;
            }
            else
            {
                // Parked loose and locked, so nobody catches it before the next staging.
                ball.Owner = -1;
                ball.Position = new Vector2(7f, 10f);
                ball.Height = 0.16f;
                ball.PickupLock = 100f;
            }
            // A teleport: the render restarts from the staged pose, and no foot slip is measured
            // across it.
            arena.ResetInterpolation(simulation);
            motionFeetSampled = false;
        }

        /// <summary>
        /// Samples actor 1's soles after each render: their lowest height, highest lift and slip. A
        /// sole planted at this and the previous sample must not slide (slip is its ground move);
        /// one planted now but not before is a contact of the window's profile.
        /// </summary>
        void SampleMotionFeet(int recoveryIndex)
        {
            ArenaView.FootSample left = arena.SampleAthleteFoot(1, true);
            ArenaView.FootSample right = arena.SampleAthleteFoot(1, false);
            if (!FiniteFoot(left) || !FiniteFoot(right))
            {
                motionReport.finiteFeet = false;
                motionFeetSampled = false;
                Debug.LogError("STEEL_MOTION_FAIL non-finite foot");
                return;
            }
            motionReport.minimumSoleHeight = Mathf.Min(motionReport.minimumSoleHeight,
                Mathf.Min(left.soleWorld.y, right.soleWorld.y));
            motionReport.maximumFootLift = Mathf.Max(motionReport.maximumFootLift,
                Mathf.Max(left.soleWorld.y, right.soleWorld.y));
            for (int side = 0; side < 2 && motionFeetSampled; side++)
            {
                ArenaView.FootSample foot = side == 0 ? left : right;
                ArenaView.FootSample previous = side == 0 ? motionLeftFoot : motionRightFoot;
                if (foot.planted && previous.planted)
                {
                    motionReport.plantedSamples++;
                    Vector3 slip = foot.soleWorld - previous.soleWorld;
                    motionReport.maximumPlantedSlip = Mathf.Max(motionReport.maximumPlantedSlip,
                        new Vector2(slip.x, slip.z).magnitude);
                }
                else if (foot.planted && recoveryIndex >= 0 && recoveryIndex < motionReport.profileContacts.Length)
                {
                    motionReport.profileContacts[recoveryIndex]++;
                }
            }
            motionLeftFoot = left;
            motionRightFoot = right;
            motionFeetSampled = true;
        }

        static bool FiniteFoot(ArenaView.FootSample foot)
        {
            return FiniteMeshyPoint(foot.soleWorld) && FiniteMeshyPoint(foot.ankleWorld);
        }
    }
}
