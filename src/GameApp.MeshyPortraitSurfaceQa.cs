/*
 * Runs two scripted capture passes over the match's Meshy athlete models and writes each pass's
 * result as a JSON report next to its screenshots in captureDirectory. The portrait pass poses the
 * squad once, then, driven by realTime, isolates one blue slot per two-second window on camera
 * layer 8, frames its head and chest, checks its identity and requests a screenshot. The surface
 * pass stages one actor per timed stage and runs a coroutine that audits identity and camera pose,
 * bakes skinned meshes onto hidden colliders, picks camera-facing helmet and shoulder triangles,
 * and samples their base and mask textures. Each Prepare method must run before its Update calls.
 * Surface stages hand off through shared fields: surfaceCapturePending blocks new stages while a
 * coroutine runs, and FinishSurfaceStage releases it and sets surfaceNextStageTime.
 */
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
        /// Puts the simulation into a fixed portrait pose: the career squad is applied, no one
        /// holds the ball, every player is idle and facing down, and the scene is rendered once
        /// with that state.
        /// </summary>
        void PrepareMeshyPortraitQA()
        {
            qaMeshyPortraitExport = true;
            portraitExportReport.meshyEnabled = MeshyAthletesEnabled;
            career.ApplyTo(simulation, 1, false);
            arena.ResetInterpolation(simulation);
            arena.SetShowcase(false);
            // The ball is parked at (0, 12) with the non-squad slots, away from the squad line at
            // y -3.
            simulation.Ball.Owner = -1;
            simulation.Ball.Position = new Vector2(0f, 12f);
            for (int i = 0; i < simulation.Players.Length; i++)
            {
                PlayerState player = simulation.Players[i];
                // Slots 0-8, the ones the portrait pass captures, share the point (0, -3). Every
                // other slot stands at (0, 12).
                player.Position = new Vector2(0f, i < 9 ? -3f : 12f);
                player.Facing = Vector2.down;
                player.Velocity = Vector2.zero;
                player.Action = PlayerAction.Idle;
            }
            // Reset again after moving the players, so the render below does not blend from the
            // poses they had before this method.
            arena.ResetInterpolation(simulation);
            arena.Render(simulation, 0f, 1f);
            // Stored as a plain string, for example "1920x1080".
            portraitExportReport.resolution = Screen.width.ToString() + "x"
                + Screen.height.ToString();
        }

        /// <summary>
        /// Called each frame. Every call re-renders, forces a perspective, solid-background,
        /// no-antialiasing view that draws only layer 8, and moves only the current target's
        /// renderers onto that layer. Framing, the identity check and the screenshot run once per
        /// target.
        /// </summary>
        void UpdateMeshyPortraitQA(float dt)
        {
            // Each blue slot gets a two-second window after a one-second lead-in. realTime 0.5
            // gives floor(-0.25) = -1, so there is no target. Times from 1 up to 3 give 0, and 5.2
            // gives floor(2.1) = 2. Anything from 17 on is clamped to 8.
            int target = Mathf.Clamp(Mathf.FloorToInt((realTime - 1f) / 2f), -1, 8);
            arena.Render(simulation, 0f, 1f);
            Camera camera = arena.GameCamera;
            camera.orthographic = false;
            camera.fieldOfView = 34f;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = new Color(0.018f, 0.033f, 0.047f);
            // Only layer 8 is drawn, so the ground, the ball and the athletes left on layer 0 drop
            // out of the shot.
            camera.cullingMask = 1 << 8;
            HDAdditionalCameraData cameraData = camera
                .GetComponent<HDAdditionalCameraData>();
            // HDRP takes its clear colour and antialiasing from HDAdditionalCameraData, so both
            // are set here as well as on the Camera.
            cameraData.clearColorMode
                = HDAdditionalCameraData.ClearColorMode.Color;
            cameraData.backgroundColorHDR
                = camera.backgroundColor;
            cameraData.antialiasing
                = HDAdditionalCameraData.AntialiasingMode.None;
            // This also runs before any target exists. With target -1, every actor's renderers go
            // to layer 0, leaving an empty frame.
            for (int i = 0; i < 9; i++)
            {
                MeshyMatchAthlete actor;
                if (!arena.TryGetMeshyActor(i, out actor))
                    continue;
                foreach (Renderer item in actor.VisualRoot.GetComponentsInChildren<Renderer>(true))
                    item.gameObject.layer = i == target ? 8 : 0;
            }
            // portraitExportStage holds the last target processed. This makes the per-slot work
            // happen once, even though target stays the same for about two seconds of frames.
            if (target < 0 || target == portraitExportStage)
                return;

            portraitExportStage = target;
            // The expected character for a slot is read from the squad at the same index. The
            // identity check below compares the actor against it.
            int id = career.Data.Squad[target].CharacterId;
            MeshyMatchAthlete claimedActor;
            if (!arena.TryGetMeshyActor(target, out claimedActor))
            {
                portraitExportReport.failures++;
                Debug.LogError("STEEL_MESHY_PORTRAIT_FAIL missing actor " + target);
                return;
            }
            // Entries are addressed by slot index, so portraitExportReport.entries must already
            // hold at least nine elements. The entry is filled before the identity check, so a
            // failed slot still records what was found.
            MeshyPortraitExportEntry entry = portraitExportReport.entries[target];
            entry.characterId = id;
            entry.profileName = CharacterRoster.Get(id).Name;
            entry.sourceCharacterId = claimedActor.SourceCharacterId;
            entry.modelName = claimedActor.VisualRoot.GetChild(0).name;
            {
                Transform head = claimedActor.Bone(HumanBodyBones.Head);
                Transform chest = claimedActor.Bone(HumanBodyBones.Chest)
                    ?? claimedActor.Bone(HumanBodyBones.Spine);
                if (head != null && chest != null)
                {
                    // LerpUnclamped with t 1.2 extrapolates 20% past the chest, away from the
                    // head. Head y 1.7 and chest y 1.3 give focus y 1.7 + 1.2 × (1.3 − 1.7) =
                    // 1.22, a little below the chest bone.
                    Vector3 focus = Vector3.LerpUnclamped(
                        head.position, chest.position, 1.2f);
                    // The camera sits 2.15 units out along the visual root's forward axis and
                    // looks back at the focus. If either bone is missing, the camera is not moved
                    // here.
                    arena.GameCamera.transform.position = focus
                        + claimedActor.VisualRoot.forward * 2.15f;
                    arena.GameCamera.transform.LookAt(focus);
                }
            }
            // A slot fails if its actor is not Ready, is not on team 0, or shows a different
            // source character than the squad expects. The failure is counted and no screenshot is
            // taken.
            if (!claimedActor.Ready || claimedActor.Team != 0 || claimedActor.SourceCharacterId != id)
            {
                portraitExportReport.failures++;
                Debug.LogError("STEEL_MESHY_PORTRAIT_FAIL identity " + target);
                return;
            }

            // File names are zero-padded by slot, so slot 3 gives meshy-portrait-03.png.
            entry.file = "meshy-portrait-" + target.ToString("00") + ".png";
            // CaptureScreenshot writes at the end of the frame, so the image reflects this frame's
            // camera and layer changes. The captured counter therefore counts requests made.
            ScreenCapture.CaptureScreenshot(Path.Combine(captureDirectory, entry.file));
            portraitExportReport.captured++;
        }

        /// <summary>
        /// Nine is the number of slots the update steps through, so a skipped or failed slot also
        /// adds one failure here. Meshy mode being off adds one as well. The report is then written
        /// as indented JSON, and the failure total is logged when it is above zero.
        /// </summary>
        void FinishMeshyPortraitQA()
        {
            if (!portraitExportReport.meshyEnabled || portraitExportReport.captured != 9)
                portraitExportReport.failures++;
            File.WriteAllText(Path.Combine(captureDirectory, "meshy-portrait-export.json"),
                JsonUtility.ToJson(portraitExportReport, true));
            if (portraitExportReport.failures > 0)
                Debug.LogError("STEEL_MESHY_PORTRAIT_FAIL count="
                    + portraitExportReport.failures);
        }

        /// <summary>
        /// Sets up the surface pass: mode flags from the command line, descriptive report strings,
        /// and an identity swap so that each amber actor i+9 should show the same character as blue
        /// actor i.
        /// </summary>
        void PrepareMeshySurfaceQA()
        {
            qaMeshySurface = true;
            // Roster mode implies pilot mode. UpdateMeshySurfaceQA tests both flags to pick its
            // stage limit and its target mapping.
            surfaceGpuMode = HasArgument("-qaMeshySurfaceGpu");
            surfaceRosterMode = HasArgument("-qaMeshySurfaceRoster");
            surfacePilotMode = HasArgument("-qaMeshySurfacePilot") || surfaceRosterMode;
            surfaceReport.meshyEnabled = MeshyAthletesEnabled;
            surfaceReport.camera
                = "ArenaView.GameCamera, ordinary Render(simulation, 0f), unchanged stadium lighting";
            surfaceReport.textureReadback
                = "GPU Graphics.Blit into 1024x1024 ARGB32, implicit source LOD/filtering; ReadPixels once per unique map; reported RGBA is the downsampled readback value, not original 4K texel";
            surfaceReport.visibility
                = "Candidate triangle barycenters select raster pixels. Each unique pixel center is ray-tested against BakeMesh(useScale:true) skins; hit barycentrics supply UV0 and world position. Region labels are recomputed at that hit. Other scene occluders, temporal jitter and GPU raster coverage are not proven by this test.";
            if (!surfaceReport.meshyEnabled)
                SurfaceFail("Meshy athlete mode is required");
            // The original amber IDs are saved in surfaceOriginalCharacterIds before being
            // overwritten. AuditSurfaceActor later checks each actor's SourceCharacterId against
            // these staged IDs.
            for (int i = 0; i < 9; i++)
            {
                surfaceOriginalCharacterIds[i] = simulation.Players[i + 9].CharacterId;
                simulation.Players[i + 9].CharacterId
                    = simulation.Players[i].CharacterId;
            }
            surfaceReport.pairing
                = "QA-only amber CharacterId staged to match blue slot 0-8, original IDs restored in Finish";
            // GPU mode replaces the camera and visibility descriptions. It also saves the HDRP
            // camera's antialiasing and custom frame settings, so the originals are on hand to be
            // put back.
            if (surfaceGpuMode)
            {
                surfaceReport.camera
                    = "GPU-only two-actor experiment; ordinary arena camera and stadium lighting; five isolated render states per actor";
                surfaceReport.visibility
                    = "UV checker records expected red/green texel parity at geometrically validated pixel centers. At least two channel-dominance matches per actor gate GPU correspondence; edge coverage, mip behavior, and final visual quality are not inferred.";
                surfaceGpuCamera = arena.GameCamera.GetComponent<HDAdditionalCameraData>();
                if (surfaceGpuCamera == null)
                {
                    SurfaceFail("missing HDRP camera data");
                }
                else
                {
                    surfaceOriginalAA = surfaceGpuCamera.antialiasing;
                    surfaceOriginalCustomFrames = surfaceGpuCamera.customRenderingSettings;
                    surfaceOriginalFrameSettings = surfaceGpuCamera.renderingPathCustomFrameSettings;
                    surfaceOriginalFrameMask
                        = surfaceGpuCamera.renderingPathCustomFrameSettingsOverrideMask;
                }
            }
            // Only interpolation is reset here. Actors are positioned per stage by
            // StageSurfaceActor.
            arena.ResetInterpolation(simulation);
        }

        /// <summary>
        /// Advances the surface pass one stage at a time. A stage starts only when no capture
        /// coroutine is pending and realTime has reached surfaceNextStageTime. FinishSurfaceStage
        /// sets that time 1.3 s after the previous stage.
        /// </summary>
        void UpdateMeshySurfaceQA(float dt)
        {
            if (surfaceGpuMode)
            {
                UpdateMeshySurfaceGpuQA();
                return;
            }
            const int lastFullStage = 19;
            // Stage limits: roster mode stops after stage 17, pilot mode after stage 3, and the
            // full pass after stage 19.
            if (surfaceStage >= (surfaceRosterMode ? 17 : surfacePilotMode ? 3 : lastFullStage) && !surfaceCapturePending)
                return;
            if (surfaceCapturePending || realTime < surfaceNextStageTime)
                return;
            int next = surfaceStage + 1;
            // Pilot-only mode shoots actors 0, 1, 9 and 10, since next 2 becomes 2 + 7 = 9.
            // Otherwise stages 0-17 map straight to actors 0-17, and stages 18 and 19 wrap to
            // actors 0 and 1.
            int target = surfacePilotMode && !surfaceRosterMode
                ? next < 2 ? next : next + 7
                : next < 18 ? next : next - 18;
            // Stages 18 and 19 of the full pass re-shoot actors 0 and 1 unlit, to pair with their
            // lit stages 0 and 1.
            bool unlit = !surfacePilotMode && next >= 18;
            StageSurfaceActor(target);
            if (next != surfaceStage)
            {
                // Materials are restored before SetSurfaceUnlit runs, so an unlit override from
                // the previous stage does not carry into this one.
                RestoreSurfaceMaterials();
                surfaceStage = next;
                // This timestamp starts the settle wait that the coroutine enforces before
                // capturing in pilot mode.
                if (surfacePilotMode)
                    surfacePilotAppliedAt = realTime;
                if (unlit)
                    SetSurfaceUnlit(target);
                // The pending flag blocks further stages until FinishSurfaceStage clears it at the
                // end of the coroutine.
                if (!surfaceCapturePending)
                {
                    surfaceCapturePending = true;
                    StartCoroutine(CaptureSurfaceStage(next, target, unlit));
                }
            }
        }

        /// <summary>
        /// Stacks every player on (0, -3), facing up, with no motion or ball, and puts the ball
        /// aside at (8, -3). After rendering, it hides every skinned renderer and team floor cue
        /// except the target's. All 18 actors then stand on the same spot, but only one can be
        /// seen.
        /// </summary>
        void StageSurfaceActor(int target)
        {
            for (int i = 0; i < simulation.Players.Length; i++)
            {
                PlayerState player = simulation.Players[i];
                player.Position = new Vector2(0f, -3f);
                player.Velocity = Vector2.zero;
                player.Facing = Vector2.up;
                player.Action = PlayerAction.Idle;
                player.ActionTime = 0f;
                player.HasBall = false;
            }
            simulation.Ball.Owner = -1;
            simulation.Ball.Position = new Vector2(8f, -3f);
            simulation.Ball.Velocity = Vector2.zero;
            simulation.Ball.Height = 0.16f;
            arena.ResetInterpolation(simulation);
            arena.Render(simulation, 0f, 1f);
            // Covers slots 0-17 and skips slots with no actor. Cues are found by path, for example
            // slot 7 uses "Athlete 07/Team floor cue".
            for (int i = 0; i < 18; i++)
            {
                MeshyMatchAthlete actor;
                if (!arena.TryGetMeshyActor(i, out actor))
                    continue;
                foreach (SkinnedMeshRenderer item in
                    actor.VisualRoot.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    item.enabled = i == target;
                }
                Transform cue = arena.transform.Find(
                    "Athlete " + i.ToString("00") + "/Team floor cue");
                if (cue != null)
                    cue.gameObject.SetActive(i == target);
            }
        }

        /// <summary>
        /// Returns null when the actor is missing or not Ready, so the caller skips probing.
        /// Otherwise it records identity, camera pose and screen size into the entry before running
        /// the ball audit.
        /// </summary>
        MeshyMatchAthlete AuditSurfaceActor(SurfaceEntry entry, int id)
        {
            MeshyMatchAthlete actor;
            if (!arena.TryGetMeshyActor(id, out actor) || !actor.Ready)
            {
                SurfaceFail("missing actor " + id);
                return null;
            }
            entry.sourceCharacterId = actor.SourceCharacterId;
            // The comparison is with the simulation's staged CharacterId, so amber actors must
            // carry the blue IDs copied in PrepareMeshySurfaceQA.
            if (actor.SourceCharacterId != simulation.Players[id].CharacterId)
                SurfaceFail("staged identity mismatch actor " + id);
            entry.identity = actor.VisualRoot.GetChild(0).name;
            // The camera pose is stored so that an unlit stage can prove it matches the lit stage
            // it is paired with.
            entry.cameraPosition = arena.GameCamera.transform.position;
            entry.cameraRotation = arena.GameCamera.transform.rotation;
            entry.width = Screen.width;
            entry.height = Screen.height;
            AuditSurfaceBall(actor, entry);
            return actor;
        }

        /// <summary>
        /// Coroutine for one stage. It waits, builds a SurfaceEntry, audits the actor, then probes
        /// it (lit) or copies the paired lit samples (unlit), and grabs the frame. It always ends
        /// in FinishSurfaceStage, so the pass moves on even after failures.
        /// </summary>
        System.Collections.IEnumerator CaptureSurfaceStage(int stage, int id, bool unlit)
        {
            if (surfacePilotMode)
            {
                // Waits at least 1.05 s after the stage was applied, so the settle check below (at
                // least 1 s) passes in the normal flow.
                while (realTime - surfacePilotAppliedAt < 1.05f)
                    yield return null;
            }
            // Waiting for end of frame lets the screenshot and the screen-space probes see the
            // frame rendered with this stage's staging.
            yield return new WaitForEndOfFrame();
            SurfaceEntry entry = new SurfaceEntry();
            entry.stage = stage;
            entry.actorId = id;
            // Integer division gives team 0 for actors 0-8 and team 1 for actors 9-17.
            entry.team = id / 9;
            entry.comparison = unlit ? "unlit" : "ordinaryLit";
            entry.file = "surface-" + stage.ToString("00") + ".png";
            entry.configuredAA = arena.GameCamera
                .GetComponent<HDAdditionalCameraData>().antialiasing.ToString();
            if (surfacePilotMode)
            {
                entry.settledSeconds = realTime - surfacePilotAppliedAt;
                if (entry.settledSeconds < 1f)
                    SurfaceFail("ordinary state not settled " + stage);
            }
            // A null actor skips probing and pairing, but the frame is still captured and the
            // stage still finishes.
            MeshyMatchAthlete actor = AuditSurfaceActor(entry, id);
            if (actor != null)
            {
                if (!unlit)
                {
                    ProbeSurface(actor, entry);
                }
                else
                {
                    // entries gets one element per stage, so index id is the id-th stage recorded.
                    // For stages 18 and 19, that is the lit shot of actors 0 and 1 when recording
                    // began at stage 0.
                    SurfaceEntry paired = surfaceReport.entries[id];
                    entry.comparisonSourceStage = paired.stage;
                    Transform head = actor.Bone(HumanBodyBones.Head);
                    // Head height is measured in actor space, so the comparison does not depend on
                    // where the actor stands. It is NaN when there is no head bone.
                    entry.headBoneY = head != null
                        ? actor.transform.InverseTransformPoint(head.position).y : float.NaN;
                    entry.pairedHeadDelta = Mathf.Abs(entry.headBoneY - paired.headBoneY);
                    // The limits are 0.001 units of camera travel, 0.01 degrees of rotation and
                    // 0.001 units of head height. Beyond any of them, the copied pixel samples
                    // would not point at the same surface.
                    if (Vector3.Distance(entry.cameraPosition, paired.cameraPosition) > 0.001f
                        || Quaternion.Angle(entry.cameraRotation, paired.cameraRotation) > 0.01f
                        || entry.pairedHeadDelta > 0.001f)
                        SurfaceFail("paired camera or head pose moved actor " + id);
                    // Unlit stages reuse the lit stage's sample pixels and texel values instead of
                    // probing again, so the two frames are compared at the same pixels.
                    CopyPairedSamples(entry, paired);
                }
            }
            // The frame is taken after the samples are in place, so ReadSurfaceFramePixels
            // receives both. The texture is destroyed once encoded. A missing frame is recorded as
            // a failure, but the stage still finishes.
            var frame = ScreenCapture.CaptureScreenshotAsTexture();
            if (frame != null)
            {
                ReadSurfaceFramePixels(entry, frame);
                File.WriteAllBytes(Path.Combine(captureDirectory, entry.file),
                    frame.EncodeToPNG());
                Destroy(frame);
            }
            else
            {
                SurfaceFail("missing frame " + stage);
            }
            FinishSurfaceStage(entry);
        }

        /// <summary>Records a captured stage and schedules the next one.</summary>
        void FinishSurfaceStage(SurfaceEntry entry)
        {
            // The whole report is rewritten after every stage, so the JSON on disk covers every
            // stage finished so far.
            surfaceReport.entries.Add(entry);
            File.WriteAllText(Path.Combine(captureDirectory, "meshy-surface.json"),
                JsonUtility.ToJson(surfaceReport, true));
            ClearSurfaceGeometry();
            // Clearing the flag lets UpdateMeshySurfaceQA start the next stage once realTime
            // passes the new surfaceNextStageTime.
            surfaceCapturePending = false;
            surfaceNextStageTime = realTime + 1.3f;
        }

        /// <summary>A new copy of each paired sample's probe, for an entry read at the same pixels.</summary>
        static void CopyPairedSamples(SurfaceEntry entry, SurfaceEntry paired)
        {
            foreach (SurfaceSample sample in paired.samples)
            {
                entry.samples.Add(new SurfaceSample {
                    region = sample.region, triangle = sample.triangle,
                    uv = sample.uv, screen = sample.screen,
                    world = sample.world, baseRgba = sample.baseRgba,
                    maskRgba = sample.maskRgba, visible = sample.visible });
            }
        }

        /// <summary>
        /// Builds the screen-space sample set for one lit actor. For each skinned renderer it bakes
        /// the current pose, records map bindings and transform diagnostics, and puts the baked
        /// mesh on a hidden MeshCollider. It then labels camera-facing, on-screen triangle centres
        /// by height band and thins them to at most 48 per renderer and region. It keeps the ones
        /// that pass the visibility and pixel-hit checks and reads their base and mask texels.
        /// </summary>
        void ProbeSurface(MeshyMatchAthlete actor, SurfaceEntry entry)
        {
            SkinnedMeshRenderer[] skins = actor.VisualRoot
                .GetComponentsInChildren<SkinnedMeshRenderer>(true);
            // Renderer records are indexed like the skins. The later loops treat surfaceSkins
            // index r as entry.renderers index r, which only holds when surfaceSkins is empty at
            // the start of this call.
            entry.renderers = new SurfaceRenderer[skins.Length];
            if (skins.Length < 1)
                SurfaceFail("missing skinned renderers actor " + entry.actorId);
            float top = float.NegativeInfinity;
            float bottom = float.PositiveInfinity;
            for (int i = 0; i < skins.Length; i++)
            {
                SkinnedMeshRenderer skin = skins[i];
                // Two bakes are made. The scaled bake (useScale true) becomes the collider and the
                // sampling geometry. The unscaled bake only feeds the bounds diagnostics and is
                // destroyed after them.
                Mesh baked = new Mesh();
                skin.BakeMesh(baked, true);
                Mesh unscaled = new Mesh();
                skin.BakeMesh(unscaled, false);
                Mesh source = skin.sharedMesh;
                Vector2[] uv = baked.uv;
                // UV0 must have one coordinate per baked vertex. The triangle loop below skips any
                // skin where this does not hold.
                if (uv == null || uv.Length != baked.vertexCount)
                    SurfaceFail("missing UV0 " + entry.actorId + "/" + skin.name);
                Vector2 uvMin = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
                Vector2 uvMax = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
                if (uv != null)
                {
                    foreach (Vector2 coordinate in uv)
                    {
                        uvMin = Vector2.Min(uvMin, coordinate);
                        uvMax = Vector2.Max(uvMax, coordinate);
                    }
                }
                // An empty UV set leaves uvMin at +∞ and uvMax at −∞, so the Length check is what
                // catches it. Otherwise a UV rectangle whose diagonal is under 0.01 counts as
                // collapsed.
                if (uv == null || uv.Length == 0 || (uvMax - uvMin).sqrMagnitude < 0.0001f)
                    SurfaceFail("collapsed UV0 " + entry.actorId + "/" + skin.name);
                Material material = skin.sharedMaterial;
                // Maps are looked up by HDRP Lit property names, and a missing binding is a
                // failure. Numeric properties below fall back to -1, and tiling falls back to
                // zero, so absent values stand out in the report.
                Texture baseMap = material != null && material.HasProperty("_BaseColorMap")
                    ? material.GetTexture("_BaseColorMap") : null;
                Texture maskMap = material != null && material.HasProperty("_MaskMap")
                    ? material.GetTexture("_MaskMap") : null;
                if (baseMap == null || maskMap == null)
                    SurfaceFail("missing actual map binding " + entry.actorId + "/" + skin.name);
                entry.renderers[i] = new SurfaceRenderer
                {
                    name = skin.name,
                    sourceMesh = source != null ? source.name : "",
                    material = material != null ? material.name : "",
                    shader = material != null && material.shader != null ? material.shader.name : "",
                    baseMap = baseMap != null ? baseMap.name : "",
                    maskMap = maskMap != null ? maskMap.name : "",
                    vertexCount = baked.vertexCount,
                    uvCount = uv != null ? uv.Length : 0,
                    submeshCount = baked.subMeshCount,
                    uvMin = uvMin,
                    uvMax = uvMax,
                    baseWidth = baseMap != null ? baseMap.width : 0,
                    baseHeight = baseMap != null ? baseMap.height : 0,
                    maskWidth = maskMap != null ? maskMap.width : 0,
                    maskHeight = maskMap != null ? maskMap.height : 0,
                    baseMipCount = baseMap is Texture2D base2D ? base2D.mipmapCount : 0,
                    maskMipCount = maskMap is Texture2D mask2D ? mask2D.mipmapCount : 0,
                    baseColor = material != null && material.HasProperty("_BaseColor")
                        ? material.GetColor("_BaseColor") : Color.clear,
                    baseScale = material != null && material.HasProperty("_BaseColorMap")
                        ? material.GetTextureScale("_BaseColorMap") : Vector2.zero,
                    baseOffset = material != null && material.HasProperty("_BaseColorMap")
                        ? material.GetTextureOffset("_BaseColorMap") : Vector2.zero,
                    maskScale = material != null && material.HasProperty("_MaskMap")
                        ? material.GetTextureScale("_MaskMap") : Vector2.zero,
                    maskOffset = material != null && material.HasProperty("_MaskMap")
                        ? material.GetTextureOffset("_MaskMap") : Vector2.zero,
                    materialId = material != null && material.HasProperty("_MaterialID")
                        ? material.GetFloat("_MaterialID") : -1f,
                    metallicRemapMin = material != null && material.HasProperty("_MetallicRemapMin")
                        ? material.GetFloat("_MetallicRemapMin") : -1f,
                    metallicRemapMax = material != null && material.HasProperty("_MetallicRemapMax")
                        ? material.GetFloat("_MetallicRemapMax") : -1f,
                    smoothnessRemapMin = material != null && material.HasProperty("_SmoothnessRemapMin")
                        ? material.GetFloat("_SmoothnessRemapMin") : -1f,
                    smoothnessRemapMax = material != null && material.HasProperty("_SmoothnessRemapMax")
                        ? material.GetFloat("_SmoothnessRemapMax") : -1f,
                    maskKeyword = material != null && material.IsKeywordEnabled("_MASKMAP")
                };
                // The diagnostics place the skin's bounds and both bakes in actor space. Each bake
                // is mapped once with the skin's full transform and once with position and
                // rotation only, showing which mix of bake scale and transform scale matches the
                // actor.
                SurfaceRenderer record = entry.renderers[i];
                record.skinPosition = skin.transform.position;
                record.skinRotation = skin.transform.rotation;
                record.skinLossyScale = skin.transform.lossyScale;
                record.actorLossyScale = actor.transform.lossyScale;
                record.skinLocalScale = skin.transform.localScale;
                record.modelRootLocalScale = actor.VisualRoot.GetChild(0).localScale;
                record.skinParentLocalScale = skin.transform.parent != null
                    ? skin.transform.parent.localScale : Vector3.one;
                record.skinWorldBounds = skin.bounds;
                record.skinWorldBoundsInActor = SurfaceBoxBounds(skin.bounds,
                    actor.transform.InverseTransformPoint);
                record.skinLocalBoundsInActor = SurfaceBoxBounds(skin.localBounds,
                    p => actor.transform.InverseTransformPoint(skin.transform.TransformPoint(p)));
                record.bakeFalseLocalBounds = unscaled.bounds;
                record.bakeTrueLocalBounds = baked.bounds;
                record.bakeFalseTransformInActor = SurfaceVertexBounds(unscaled.vertices,
                    p => actor.transform.InverseTransformPoint(skin.transform.TransformPoint(p)));
                record.bakeFalseNoScaleInActor = SurfaceVertexBounds(unscaled.vertices,
                    p => actor.transform.InverseTransformPoint(
                        skin.transform.position + skin.transform.rotation * p));
                record.bakeTrueTransformInActor = SurfaceVertexBounds(baked.vertices,
                    p => actor.transform.InverseTransformPoint(skin.transform.TransformPoint(p)));
                record.bakeTrueNoScaleInActor = SurfaceVertexBounds(baked.vertices,
                    p => actor.transform.InverseTransformPoint(
                        skin.transform.position + skin.transform.rotation * p));
                Destroy(unscaled);
                // The probe copies the skin's world pose, with lossyScale as its local scale, and
                // holds the scaled bake in a MeshCollider. HideAndDontSave keeps it out of the
                // hierarchy and out of saved scenes.
                GameObject probe = new GameObject("QA baked surface collider");
                probe.hideFlags = HideFlags.HideAndDontSave;
                probe.transform.SetPositionAndRotation(skin.transform.position, skin.transform.rotation);
                probe.transform.localScale = skin.transform.lossyScale;
                MeshCollider collider = probe.AddComponent<MeshCollider>();
                collider.sharedMesh = baked;
                Vector3[] vertices = baked.vertices;
                // top and bottom are the highest and lowest baked vertices across all skins, in
                // actor-local y. They define the height bands used for region labels.
                foreach (Vector3 vertex in vertices)
                {
                    Vector3 local = actor.transform.InverseTransformPoint(
                        skin.transform.TransformPoint(vertex));
                    top = Mathf.Max(top, local.y);
                    bottom = Mathf.Min(bottom, local.y);
                }
                // The baked mesh is kept rather than destroyed, because the collider and the
                // triangle loop still use it.
                surfaceSkins.Add(new SurfaceSkin {
                    renderer = skin, mesh = baked, collider = collider, probe = probe,
                    vertices = vertices, uv = uv, triangles = baked.triangles,
                    baseMap = baseMap, maskMap = maskMap });
            }
            entry.geometryTop = top;
            entry.geometryBottom = bottom;
            entry.headBoneY = actor.Bone(HumanBodyBones.Head) != null
                ? actor.transform.InverseTransformPoint(actor.Bone(HumanBodyBones.Head).position).y
                : float.NaN;
            // Labels are trusted only if the geometry top comes within 0.1 of the head bone. With
            // no head bone, headBoneY is NaN, the comparison is false, and labels count as
            // untrusted.
            entry.regionLabelsTrusted = top >= entry.headBoneY - 0.1f;
            if (!entry.regionLabelsTrusted)
                SurfaceFail("baked geometry top below head bone actor " + entry.actorId
                    + "; region labels untrusted");
            // An infinite top means no vertices were seen. A height under 0.3 units is also
            // rejected, and sampling is skipped.
            if (float.IsInfinity(top) || top - bottom < 0.3f)
            {
                SurfaceFail("invalid baked geometry " + entry.actorId);
                return;
            }
            float height = top - bottom;
            for (int index = 0; index < surfaceSkins.Count; index++)
            {
                SurfaceSkin surface = surfaceSkins[index];
                if (surface.uv == null || surface.uv.Length != surface.vertices.Length)
                    continue;
                for (int t = 0; t + 2 < surface.triangles.Length; t += 3)
                {
                    int i0 = surface.triangles[t];
                    int i1 = surface.triangles[t + 1];
                    int i2 = surface.triangles[t + 2];
                    // Triangle centres are taken from the baked vertices and moved to world space
                    // through the renderer transform, three indices per triangle.
                    Vector3 centre = surface.renderer.transform.TransformPoint(
                        (surface.vertices[i0] + surface.vertices[i1] + surface.vertices[i2]) / 3f);
                    Vector3 local = actor.transform.InverseTransformPoint(centre);
                    // level is the centre's normalized height. With bottom 0 and top 2, y 1.8
                    // gives 0.9, which is above 0.87 and so topHelmet. y 1.5 gives 0.75, which is
                    // outerShoulder only if |x| > 0.14 in actor space. Lower centres are dropped.
                    float level = (local.y - bottom) / height;
                    string region = level > 0.87f ? "topHelmet"
                        : level > 0.7f && Mathf.Abs(local.x) > 0.14f ? "outerShoulder" : null;
                    if (region == null)
                        continue;
                    // The face normal comes from the triangle winding in mesh space and is turned
                    // into world space. A triangle is kept only if it faces the camera position.
                    Vector3 normal = Vector3.Cross(surface.vertices[i1] - surface.vertices[i0],
                        surface.vertices[i2] - surface.vertices[i0]);
                    normal = surface.renderer.transform.TransformDirection(normal).normalized;
                    if (Vector3.Dot(normal, arena.GameCamera.transform.position - centre) <= 0f)
                        continue;
                    Vector3 screen = arena.GameCamera.WorldToScreenPoint(centre);
                    // Points behind the camera (z ≤ 0) or within 2 pixels of any screen edge are
                    // dropped.
                    if (screen.z <= 0f || screen.x < 2f || screen.y < 2f
                        || screen.x >= Screen.width - 2 || screen.y >= Screen.height - 2)
                        continue;
                    // The candidate UV is the mean of the three vertex UVs, which is the UV at the
                    // barycentre.
                    surfaceCandidates.Add(new SurfaceCandidate {
                        rendererIndex = index, triangle = t / 3, region = region, point = centre,
                        uv = (surface.uv[i0] + surface.uv[i1] + surface.uv[i2]) / 3f,
                        screen = screen });
                }
            }
            string[] regions = { "topHelmet", "outerShoulder" };
            for (int r = 0; r < surfaceSkins.Count; r++)
            {
                foreach (string region in regions)
                {
                    List<SurfaceCandidate> matches = surfaceCandidates.FindAll(
                        p => p.rendererIndex == r && p.region == region);
                    // candidateCount adds up every match for the renderer across both regions,
                    // before any thinning.
                    entry.renderers[r].candidateCount += matches.Count;
                    int count = Mathf.Min(48, matches.Count);
                    for (int n = 0; n < count; n++)
                    {
                        // Picks are evenly spaced. With 120 matches and count 48, n × 120 / 48 in
                        // integer math gives indices 0, 2, 5, 7, 10, and so on. With 30 matches,
                        // every one is taken.
                        SurfaceCandidate candidate = matches[n * matches.Count / count];
                        // SurfacePixelHit takes the candidate by ref, so the uv, point and screen
                        // values used below are the ones it leaves in the candidate.
                        if (!SurfaceVisible(candidate) || !SurfacePixelHit(actor, entry, ref candidate))
                            continue;
                        // Only one sample is kept per floored screen pixel in an entry, across all
                        // renderers and regions.
                        if (entry.samples.Exists(s =>
                            Mathf.FloorToInt(s.screen.x) == Mathf.FloorToInt(candidate.screen.x)
                            && Mathf.FloorToInt(s.screen.y) == Mathf.FloorToInt(candidate.screen.y)))
                            continue;
                        SurfaceSkin surface = surfaceSkins[r];
                        Texture2D baseTexture = ReadSurfaceMap(surface.baseMap);
                        Texture2D maskTexture = ReadSurfaceMap(surface.maskMap);
                        if (baseTexture == null || maskTexture == null)
                            continue;
                        // The UV is mapped through the material's tiling and offset, then wrapped
                        // into [0, 1). uv.x 0.6 with scale 2 and offset 0 gives 1.2, which is read
                        // at 0.2.
                        Vector2 baseUv = Vector2.Scale(candidate.uv, entry.renderers[r].baseScale)
                            + entry.renderers[r].baseOffset;
                        Color32 baseRgba = baseTexture.GetPixelBilinear(
                            Mathf.Repeat(baseUv.x, 1f), Mathf.Repeat(baseUv.y, 1f));
                        Vector2 maskUv = Vector2.Scale(candidate.uv, entry.renderers[r].maskScale)
                            + entry.renderers[r].maskOffset;
                        Color32 maskRgba = maskTexture.GetPixelBilinear(
                            Mathf.Repeat(maskUv.x, 1f), Mathf.Repeat(maskUv.y, 1f));
                        // The colours from GetPixelBilinear are converted to Color32, so the
                        // stored RGBA values are 0-255 per channel.
                        entry.samples.Add(new SurfaceSample {
                            region = region, triangle = candidate.triangle,
                            uv = candidate.uv, screen = candidate.screen,
                            world = candidate.point, baseRgba = baseRgba,
                            maskRgba = maskRgba, visible = true });
                        entry.renderers[r].visibleCount++;
                    }
                }
            }
            // At least three samples are required in total, across all renderers and regions of
            // this actor.
            if (entry.samples.Count < 3)
                SurfaceFail("fewer than three occlusion-validated samples actor " + entry.actorId);
        }
    }
}
