/*
 * Shows one gameplay player as a humanoid model from a catalog: a team-tinted copy of the model is
 * built, its animation is advanced by hand, and the pose is then corrected each frame against a
 * simple proxy skeleton. Create sets the parent, catalog and team, and SetCharacter must run
 * before anything else; until it has built a valid humanoid, Ready stays false and the public pose
 * methods do nothing. SetCharacter scales the model, caches bones, measures the feet from the
 * skinned mesh and builds a graph that only moves when Evaluate is called. UpdatePose then drives
 * that graph from distance travelled, copies the figure transform onto the pose root, and
 * overrides the torso, arms and legs. FitToMedicBed keeps its measured offsets until ResetMedicFit
 * clears them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace RalbeLor {
public sealed class MeshyMatchAthlete : MonoBehaviour {
	public const float HeightScale = 1f;
	/// <summary>
	/// State hashes used with Play and CrossFade; locomotionState always holds one of these two.
	/// </summary>
	private static readonly int Walk = Animator.StringToHash("Walk");
	private static readonly int Run = Animator.StringToHash("Run");
	/// <summary>
	/// Index is the catalog entry index and value is the character id that entry shows;
	/// ResolveSourceIndex does the reverse lookup, so id 6 gives entry 2.
	/// </summary>
	private static readonly int[] InitialSquad = { 18, 0, 6, 12, 24, 30, 36, 42, 2 };
	/// <summary>
	/// Indexed by a roster silhouette and gives a catalog entry for characters not listed in
	/// InitialSquad.
	/// </summary>
	private static readonly int[] SilhouetteSource = { 1, 2, 3, 0, 4, 5, 6, 7 };
	/// <summary>
	/// Ground speed per catalog entry at which the clip plays at its own rate; UpdatePose divides
	/// the measured speed by this, so nine values match the nine entries.
	/// </summary>
	private static readonly float[] WalkStanceSpeeds = {
		1.4596f, 1.3285f, 1.4953f, 1.3667f, 1.4419f, 1.3860f, 1.6308f, 1.5364f, 1.4109f
	};
	private static readonly float[] RunStanceSpeeds = {
		4.4314f, 4.0736f, 4.5746f, 4.1244f, 4.2733f, 4.2204f, 4.9206f, 4.7084f, 4.1000f
	};
	/// <summary>
	/// Set once by Create and read on every SetCharacter call.
	/// </summary>
	private MeshyMatchCatalog catalog;
	/// <summary>
	/// A per-instance copy owned by this component, destroyed on a model switch and in OnDestroy.
	/// </summary>
	private Material teamMaterial;
	/// <summary>
	/// Uses manual time, so it is valid only after a successful SetCharacter and moves only inside
	/// Evaluate calls.
	/// </summary>
	private PlayableGraph graph;
	private AnimatorControllerPlayable controller;
	private Transform model;
	/// <summary>
	/// Container created for each model; UpdatePose resets its local transform from the figure
	/// every frame, which undoes any lowering or lifting from the previous frame.
	/// </summary>
	private Transform poseRoot;
	private Transform spine, neck;
	private Transform leftUpperArm, leftLowerArm, leftHand;
	private Transform rightUpperArm, rightLowerArm, rightHand;
	private Transform leftUpperLeg, leftLowerLeg, leftFoot;
	private Transform rightUpperLeg, rightLowerLeg, rightFoot;
	/// <summary>
	/// Fixed order of left upper leg, lower leg and foot, then the same on the right;
	/// recoveryLocomotion uses the same six slots.
	/// </summary>
	private Transform[] recoveryLegs;
	private readonly Quaternion[] recoveryLocomotion = new Quaternion[6];
	/// <summary>
	/// Results of CalibrateTackleFeet, read only by SolveTackleFeet while tackleFeetReady is true.
	/// </summary>
	private Vector3 leftSoleOffset, rightSoleOffset;
	private Quaternion leftFlatFoot, rightFlatFoot;
	private float leftUpperLength, leftLowerLength, rightUpperLength, rightLowerLength;
	private float leftFootSide, rightFootSide, leftFootForward, rightFootForward;
	private bool tackleFeetReady;
	private bool medicFitReady;
	private float medicHeightOffset, medicLengthOffset;
	/// <summary>
	/// Stays -1 until a model is fully built, so a failed build is retried on the next SetCharacter
	/// call with the same id.
	/// </summary>
	private int sourceIndex = -1;
	private Renderer[] renderers;
	private Vector2 lastPosition;
	private bool positionReady;
	/// <summary>
	/// True while the neutral walk frame is held, so the Walk restart happens only once when the
	/// player stops.
	/// </summary>
	private bool idlePose;
	private int locomotionState;
	public Animator Animator { get; private set; }
	public Transform VisualRoot { get { return poseRoot; } }
	public int Team { get; private set; }
	/// <summary>Source character id represented by the rendered silhouette.</summary>
	public int SourceCharacterId { get; private set; } = -1;
	/// <summary>True when the character is shown with another character's model.</summary>
	public bool BorrowedVisual { get; private set; }
	/// <summary>
	/// Nearly every method returns early when this is false, including after a model fails
	/// validation.
	/// </summary>
	public bool Ready { get { return Animator != null && Animator.isHuman && renderers != null && renderers.Length > 0; } }
	/// <summary>
	/// Checks only the first renderer, since they are all set up together.
	/// </summary>
	public bool Visible { get { return Ready && gameObject.activeInHierarchy && renderers[0].enabled; } }
	/// <summary>
	/// Each limb position falls back to this object's position when the bone is missing, so callers
	/// always get a point.
	/// </summary>
	public Vector3 LeftHandPosition {
		get { return leftHand != null ? leftHand.position : transform.position; }
	}
	public Vector3 RightHandPosition {
		get { return rightHand != null ? rightHand.position : transform.position; }
	}
	/// <summary>
	/// Midpoint of the two hands, each with the same fallback.
	/// </summary>
	public Vector3 CatchPosition {
		get { return (LeftHandPosition + RightHandPosition) * 0.5f; }
	}
	public Vector3 LeftFootPosition {
		get { return leftFoot != null ? leftFoot.position : transform.position; }
	}
	public Vector3 RightFootPosition {
		get { return rightFoot != null ? rightFoot.position : transform.position; }
	}
	/// <summary>
	/// The athlete has no model until SetCharacter is called, so Ready is false here.
	/// </summary>
	public static MeshyMatchAthlete Create(Transform parent, int team, MeshyMatchCatalog catalog) {
		MeshyMatchAthlete athlete = new GameObject("Meshy match visual").AddComponent<MeshyMatchAthlete>();
		athlete.transform.SetParent(parent, false);
		athlete.catalog = catalog;
		athlete.Team = team;
		return athlete;
	}
	/// <summary>
	/// Returns null before a model is ready and for bones the avatar does not map, so callers must
	/// allow for null.
	/// </summary>
	public Transform Bone(HumanBodyBones bone) { return Ready ? Animator.GetBoneTransform(bone) : null; }
	/// <summary>
	/// Unknown ids and indexes outside the catalog change nothing. A known index updates the
	/// identity properties, and if it is the current model it stops there. Otherwise the old model
	/// is replaced.
	/// </summary>
	public void SetCharacter(int characterId) {
		int index = ResolveSourceIndex(characterId);
		if (index < 0 || catalog.Entries == null || index >= catalog.Entries.Length) return;
		SourceCharacterId = InitialSquad[index];
		// For example, id 6 gives entry 2 and is not borrowed, while a roster character sent to
		// entry 1 reports id 0 and is borrowed.
		BorrowedVisual = InitialSquad[index] != characterId;
		if (index == sourceIndex) return;
		ResetMedicFit();
		MeshyMatchCatalog.Entry entry = catalog.Entries[index];
		if (entry == null || entry.Model == null || entry.Controller == null || entry.Material == null) return;
		// Destroy takes effect later in the frame, so the old pose is hidden first to keep both
		// models from showing at once.
		if (poseRoot != null) { poseRoot.gameObject.SetActive(false); Destroy(poseRoot.gameObject); }
		if (graph.IsValid()) graph.Destroy();
		if (teamMaterial != null) Destroy(teamMaterial);
		// Cleared before the build so that an early return below leaves no index that seems
		// loaded.
		sourceIndex = -1;
		poseRoot = new GameObject("Meshy pose").transform;
		poseRoot.SetParent(transform, false);
		model = Object.Instantiate(entry.Model, poseRoot).transform;
		model.name = entry.Name;
		renderers = model.GetComponentsInChildren<Renderer>(true);
		Animator = model.GetComponent<Animator>();
		// On failure Animator is cleared, which keeps Ready false although the renderer array
		// still points at destroyed objects.
		if (renderers.Length == 0 || Animator == null || Animator.avatar == null || !Animator.avatar.isValid || !Animator.isHuman) {
			Destroy(poseRoot.gameObject); poseRoot = null; Animator = null; return;
		}
		// Team 0 is cyan; every other team value is amber.
		teamMaterial = new Material(entry.Material) { name = entry.Name + (Team == 0 ? " cyan match" : " amber match") };
		// White base colour lets the team texture show without a tint; emission values above 1
		// give an HDR glow.
		teamMaterial.SetColor("_BaseColor", Color.white);
		Texture2D uniform = Team == 0 ? entry.CyanBaseColor : entry.AmberBaseColor;
		if (uniform != null) teamMaterial.SetTexture("_BaseColorMap", uniform);
		if (entry.TeamMask != null) teamMaterial.SetTexture("_MaskMap", entry.TeamMask);
		teamMaterial.SetColor("_EmissiveColor", Team == 0 ? new Color(0.015f, 2.2f, 2.8f) : new Color(3f, 0.65f, 0.015f));
		// All renderers share the single team material and are moved to layer 10.
		for (int i = 0; i < renderers.Length; i++) {
			renderers[i].sharedMaterial = teamMaterial;
			renderers[i].gameObject.layer = 10;
		}
		Bounds bounds = renderers[0].bounds;
		for (int i = 1; i < renderers.Length; i++) bounds.Encapsulate(renderers[i].bounds);
		// Scales the combined bounds to the entry height; for example bounds 1.8 high with Height
		// 1.9 gives a scale of about 1.056. The Max guard stops a flat mesh from dividing by zero.
		float scale = entry.Height * HeightScale / Mathf.Max(0.01f, bounds.size.y);
		model.localScale *= scale;
		// The bounds were measured before scaling, so the gap below the root is scaled too: a
		// bottom 0.1 below the root with scale 2 is lifted by 0.2.
		model.localPosition += Vector3.up * (-(bounds.min.y - poseRoot.position.y) * scale);
		// Playable output below owns every humanoid target. Keeping the Avatar but
		// removing its source controller stops a matching Meshy clip from taking
		// over the bones behind the gameplay layer each frame.
		Animator.runtimeAnimatorController = null;
		Animator.applyRootMotion = false;
		// Bones keep updating off screen, so hand and foot positions stay current for gameplay.
		Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		Animator.enabled = true;
		// Bones must be cached before calibration reads them, and calibration samples the pose the
		// model had when it was created, before the graph first writes to it.
		CacheBones();
		CalibrateTackleFeet();
		graph = PlayableGraph.Create("Meshy match manual animation");
		// Time moves only through Evaluate in UpdatePose and ResetMotion.
		graph.SetTimeUpdateMode(DirectorUpdateMode.Manual);
		controller = AnimatorControllerPlayable.Create(graph, entry.Controller);
		AnimationPlayableOutput output = AnimationPlayableOutput.Create(graph, "Humanoid", Animator);
		output.SetSourcePlayable(controller);
		graph.Play();
		// Move the mixer once so the exact source clips become real humanoid targets
		// before the first rendered frame, instead of flashing the bind pose.
		controller.Play(Walk, 0, 0.1f);
		// A zero step applies the pose without moving time forward.
		graph.Evaluate(0f);
		sourceIndex = index;
		locomotionState = Walk;
		ResetMotion();
	}
	/// <summary>
	/// A direct squad match wins; otherwise the roster silhouette chooses an entry, and ids outside
	/// the roster return -1.
	/// </summary>
	public static int ResolveSourceIndex(int characterId) {
		for (int i = 0; i < InitialSquad.Length; i++) if (InitialSquad[i] == characterId) return i;
		if (characterId < 0 || characterId >= CharacterRoster.Count) return -1;
		var p = CharacterRoster.Get(characterId);
		// Variant 2 of silhouette 0 gets the last entry; every other character goes through the
		// silhouette table.
		return p.Silhouette == 0 && p.Variant == 2 ? 8 : SilhouetteSource[p.Silhouette];
	}
	private void CacheBones() {
		// Uses the chest when it is mapped and falls back to the spine.
		spine = Bone(HumanBodyBones.Chest) ?? Bone(HumanBodyBones.Spine);
		neck = Bone(HumanBodyBones.Neck);
		leftUpperArm = Bone(HumanBodyBones.LeftUpperArm); leftLowerArm = Bone(HumanBodyBones.LeftLowerArm); leftHand = Bone(HumanBodyBones.LeftHand);
		rightUpperArm = Bone(HumanBodyBones.RightUpperArm); rightLowerArm = Bone(HumanBodyBones.RightLowerArm); rightHand = Bone(HumanBodyBones.RightHand);
		leftUpperLeg = Bone(HumanBodyBones.LeftUpperLeg); leftLowerLeg = Bone(HumanBodyBones.LeftLowerLeg); leftFoot = Bone(HumanBodyBones.LeftFoot);
		rightUpperLeg = Bone(HumanBodyBones.RightUpperLeg); rightLowerLeg = Bone(HumanBodyBones.RightLowerLeg); rightFoot = Bone(HumanBodyBones.RightFoot);
		recoveryLegs = new[] { leftUpperLeg, leftLowerLeg, leftFoot, rightUpperLeg, rightLowerLeg, rightFoot };
	}
	/// <summary>
	/// Measures leg lengths and the sole shape of each foot, and sets tackleFeetReady only when
	/// both feet succeed; legs with any bone shorter than 2 cm are rejected.
	/// </summary>
	private void CalibrateTackleFeet() {
		tackleFeetReady = false;
		if (leftUpperLeg == null || leftLowerLeg == null || leftFoot == null || rightUpperLeg == null || rightLowerLeg == null || rightFoot == null) return;
		leftUpperLength = Vector3.Distance(leftUpperLeg.position, leftLowerLeg.position);
		leftLowerLength = Vector3.Distance(leftLowerLeg.position, leftFoot.position);
		rightUpperLength = Vector3.Distance(rightUpperLeg.position, rightLowerLeg.position);
		rightLowerLength = Vector3.Distance(rightLowerLeg.position, rightFoot.position);
		if (Mathf.Min(leftUpperLength, leftLowerLength, rightUpperLength, rightLowerLength) < 0.02f) return;
		// Sample the real skinned mesh before applying any runtime motion.
		List<Vector3> leftPoints = new List<Vector3>();
		List<Vector3> rightPoints = new List<Vector3>();
		// One scratch mesh is reused for every renderer and destroyed afterwards.
		Mesh baked = new Mesh();
		for (int r = 0; r < renderers.Length; r++) {
			SkinnedMeshRenderer skinned = renderers[r] as SkinnedMeshRenderer;
			if (skinned == null) continue;
			skinned.BakeMesh(baked, true);
			Vector3[] vertices = baked.vertices;
			for (int v = 0; v < vertices.Length; v++) {
				Vector3 world = skinned.transform.TransformPoint(vertices[v]);
				Vector3 lo = world - leftFoot.position, ro = world - rightFoot.position;
				// Keep only vertices close to and not far above each foot bone.
				if (lo.sqrMagnitude < 0.23f * 0.23f && lo.y < 0.08f) leftPoints.Add(leftFoot.InverseTransformPoint(world));
				if (ro.sqrMagnitude < 0.23f * 0.23f && ro.y < 0.08f) rightPoints.Add(rightFoot.InverseTransformPoint(world));
			}
		}
		Destroy(baked);
		Quaternion heading = FlatHeading();
		// Because of the short-circuit, the right foot is measured only if the left foot succeeds.
		tackleFeetReady = CalibrateFoot(leftFoot, leftPoints, heading, out leftFlatFoot, out leftSoleOffset)
			&& CalibrateFoot(rightFoot, rightPoints, heading, out rightFlatFoot, out rightSoleOffset);
		// Remember the neutral stance as the base of the tackle pose.
		leftFootSide = Vector3.Dot(leftFoot.position - transform.position, transform.right);
		rightFootSide = Vector3.Dot(rightFoot.position - transform.position, transform.right);
		leftFootForward = Vector3.Dot(leftFoot.position - transform.position, transform.forward);
		rightFootForward = Vector3.Dot(rightFoot.position - transform.position, transform.forward);
	}
	/// <summary>
	/// Needs at least 8 sampled points. It rotates the actual foot bone as a side effect, and the
	/// graph later overwrites that rotation. It returns the levelled rotation relative to the flat
	/// heading, so it can be applied again under any later heading.
	/// </summary>
	private bool CalibrateFoot(Transform foot, List<Vector3> points, Quaternion heading, out Quaternion flatRotation, out Vector3 soleOffset) {
		flatRotation = Quaternion.identity;
		soleOffset = Vector3.zero;
		if (points.Count < 8) return false;
		Vector3 localForward = heading * Vector3.forward;
		Vector3 localSide = heading * Vector3.right;
		// Up to four passes measure heel/toe contact heights and pitch the foot
		// about its side axis to level them, at most 20 degrees per pass.
		for (int pass = 0; pass < 4; pass++) {
			float minForward = float.PositiveInfinity, maxForward = float.NegativeInfinity;
			for (int i = 0; i < points.Count; i++) {
				// TransformVector ignores position, so this is the point's forward distance from
				// the foot origin.
				float f = Vector3.Dot(foot.TransformVector(points[i]), localForward);
				minForward = Mathf.Min(minForward, f); maxForward = Mathf.Max(maxForward, f);
			}
			// The heel zone is the rear quarter and the toe zone the front quarter; a forward
			// range of -0.05 to 0.15 gives limits of 0 and 0.1.
			float heelStart = Mathf.Lerp(minForward, maxForward, 0.25f), toeStart = Mathf.Lerp(minForward, maxForward, 0.75f);
			float heelY = float.PositiveInfinity, toeY = float.PositiveInfinity, heelForward = 0f, toeForward = 0f;
			for (int i = 0; i < points.Count; i++) {
				Vector3 world = foot.TransformPoint(points[i]);
				float f = Vector3.Dot(world - foot.position, localForward);
				if (f <= heelStart && world.y < heelY) { heelY = world.y; heelForward = f; }
				if (f >= toeStart && world.y < toeY) { toeY = world.y; toeForward = f; }
			}
			// Stops when the two contacts are under 3 cm apart or already level within 2 mm.
			if (toeForward - heelForward < 0.030f || Mathf.Abs(toeY - heelY) < 0.002f) break; // small/noisy foot mesh
			// A toe 0.02 higher over 0.2 gives about 5.7 degrees; a positive angle about the side
			// axis tips the forward axis down, which lowers the toe.
			float angle = Mathf.Atan2(toeY - heelY, toeForward - heelForward) * Mathf.Rad2Deg;
			foot.rotation = Quaternion.AngleAxis(Mathf.Clamp(angle, -20f, 20f), localSide) * foot.rotation;
		}
		flatRotation = Quaternion.Inverse(heading) * foot.rotation;
		// The model's feet are not pivoted at the sole. Capture the lowest
		// sampled point in the bone's local frame.
		float lowest = float.PositiveInfinity;
		// After levelling, the lowest point in foot-local space becomes the sole offset used to
		// plant the foot.
		for (int i = 0; i < points.Count; i++) { float y = foot.TransformPoint(points[i]).y; if (y < lowest) { lowest = y; soleOffset = points[i]; } }
		return !float.IsNaN(lowest) && !float.IsInfinity(lowest);
	}
	/// <summary>
	/// Returns the horizontal facing, with world forward as the fallback when this object faces
	/// straight up or down.
	/// </summary>
	private Quaternion FlatHeading() {
		Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
		return Quaternion.LookRotation(forward.sqrMagnitude > 0.0001f ? forward : Vector3.forward, Vector3.up);
	}
	/// <summary>Rewinds the locomotion animation to its neutral start.</summary>
	public void ResetMotion() {
		ResetMedicFit();
		positionReady = false;
		idlePose = true;
		if (!Ready) return;
		locomotionState = Walk;
		controller.Play(Walk, 0, 0.1f);
		graph.Evaluate(0f);
	}
	/// <summary>
	/// Makes the next FitToMedicBed measure the mesh again.
	/// </summary>
	public void ResetMedicFit() {
		medicFitReady = false;
		medicHeightOffset = medicLengthOffset = 0f;
	}
	/// <summary>Lays the posed model onto a bed: centred along it and resting on its top.</summary>
	public void FitToMedicBed(Transform bed) {
		if (!Ready || bed == null) return;
		// For these characters, stretch both legs along the bed with a slight upward tilt.
		if (SourceCharacterId == 18 || SourceCharacterId == 12 || SourceCharacterId == 30 ||
			SourceCharacterId == 36 || SourceCharacterId == 2) {
			// The tilt adds tan 3 degrees, about 0.052, of rise for each unit along the bed.
			Vector3 shinWithMattress = bed.forward + bed.up * Mathf.Tan(3f * Mathf.Deg2Rad);
			Align(leftUpperLeg, leftLowerLeg, shinWithMattress);
			Align(leftLowerLeg, leftFoot, shinWithMattress);
			Align(rightUpperLeg, rightLowerLeg, shinWithMattress);
			Align(rightLowerLeg, rightFoot, shinWithMattress);
		}
		// Measuring happens once, and the offsets are reused until ResetMedicFit.
		if (!medicFitReady) {
			float lowestY = float.PositiveInfinity, minForward = float.PositiveInfinity, maxForward = float.NegativeInfinity;
			Mesh baked = new Mesh();
			List<Vector3> localPoints = new List<Vector3>(24000);
			for (int r = 0; r < renderers.Length; r++) {
				SkinnedMeshRenderer skinned = renderers[r] as SkinnedMeshRenderer;
				if (skinned == null) continue;
				skinned.BakeMesh(baked, true);
				// GetVertices replaces the list contents on each pass.
				baked.GetVertices(localPoints);
				foreach (Vector3 local in localPoints) {
					Vector3 world = skinned.transform.TransformPoint(local);
					if (float.IsNaN(world.x) || float.IsInfinity(world.x) || float.IsNaN(world.y) || float.IsInfinity(world.y) ||
						float.IsNaN(world.z) || float.IsInfinity(world.z)) continue;
					lowestY = Mathf.Min(lowestY, world.y);
					float fore = Vector3.Dot(world - bed.position, bed.forward);
					minForward = Mathf.Min(minForward, fore); maxForward = Mathf.Max(maxForward, fore);
				}
			}
			Destroy(baked);
			// With no finite vertex the fit is skipped and medicFitReady stays false, so the next
			// call tries again.
			if (float.IsInfinity(lowestY)) return;
			// Bed-local height 0.5 is taken as the top, plus 1 cm; a top at 0.6 with the lowest
			// vertex at 0.05 gives a lift of 0.56.
			medicHeightOffset = bed.TransformPoint(Vector3.up * 0.5f).y + 0.01f - lowestY;
			// Moves the mesh's midpoint along the bed onto the bed origin: a range of -0.8 to 1.0
			// gives -0.1.
			medicLengthOffset = -(minForward + maxForward) * 0.5f;
			medicFitReady = true;
		}
		poseRoot.position += Vector3.up * medicHeightOffset + bed.forward * medicLengthOffset;
	}
	/// <summary>
	/// Order matters: animation first, then the root placement, then torso, arms and legs, then the
	/// recovery blend and the floor clamp, so each step corrects the result of the one before it.
	/// </summary>
	public void UpdatePose(PlayerState player, Vector2 position, float dt,
		Transform figure, Transform proxyTorso,
		Transform proxyLeftArm, Transform proxyLeftElbow,
		Transform proxyRightArm, Transform proxyRightElbow,
		Transform proxyLeftLeg, Transform proxyLeftKnee, Transform proxyLeftAnkle,
		Transform proxyRightLeg, Transform proxyRightKnee, Transform proxyRightAnkle) {
		if (!Ready) return;
		// Speed from planar simulation positions; large jumps count as teleports.
		float speed = 0f;
		if (positionReady && dt > 0f) {
			float travelled = Vector2.Distance(position, lastPosition);
			// Moves of 2 units or more count as 0 speed; 0.05 over 0.02 s gives 2.5, which plays
			// Walk.
			if (travelled < 2f) speed = travelled / dt;
		}
		lastPosition = position;
		positionReady = true;
		// Deliberately no root motion: gameplay drives `position`. Animation advances
		// only while motion occurs; standing still holds the neutral walk frame.
		bool locomotion = player.Action == PlayerAction.Idle || player.Action == PlayerAction.Run;
		// Below 0.12 the walk clip is held at normalized time 0.1.
		if (locomotion && dt > 0f && speed < 0.12f) {
			if (!idlePose) { controller.Play(Walk, 0, 0.1f); locomotionState = Walk; idlePose = true; }
			graph.Evaluate(0f);
		} else if (locomotion && dt > 0f) {
			// Speeds above 3 use Run and all others use Walk; the cross-fade starts the new state
			// from its beginning.
			int requested = speed > 3f ? Run : Walk;
			if (idlePose) idlePose = false;
			if (requested != locomotionState) {
				controller.CrossFade(requested, 0.14f, 0, 0f);
				locomotionState = requested;
			}
			// Advance the clip by ground travelled relative to the measured stance
			// speed so the feet stay in step through speed changes.
			float stance = requested == Run ? RunStanceSpeeds[sourceIndex] : WalkStanceSpeeds[sourceIndex];
			// With entry 0 walking at 2.9192, time moves forward by twice dt.
			graph.Evaluate(dt * speed / stance);
		} else graph.Evaluate(0f);
		bool recovering = player.Action == PlayerAction.Stunned && player.Recovery < 0.11f;
		// Captured before the proxy overrides below, so that the blend at the end can return the
		// legs to the animated pose.
		if (recovering) for (int i = 0; i < recoveryLegs.Length; i++) recoveryLocomotion[i] = recoveryLegs[i].localRotation;
		// Follow the proxy figure, then align the animated skeleton against the
		// gameplay proxy.
		poseRoot.localPosition = figure.localPosition;
		poseRoot.localRotation = figure.localRotation;
		// Arms follow the proxy for every action except idle or run; a carried ball during
		// locomotion takes the carry branch instead.
		bool alignArmsToProxy = !locomotion || player.HasBall;
		Align(spine, neck, proxyTorso.up);
		if (locomotion && player.HasBall && spine != null) {
			// A carried ball rides the chest; both arms converge on it from their
			// own side to avoid scissored elbows.
			Vector3 carry = spine.position + transform.forward * 0.30f + Vector3.up * 0.025f;
			AimArm(leftUpperArm, leftLowerArm, leftHand, carry - transform.right * 0.20f, -1f);
			AimArm(rightUpperArm, rightLowerArm, rightHand, carry + transform.right * 0.20f, 1f);
		} else if (alignArmsToProxy) {
			Align(leftUpperArm, leftLowerArm, proxyLeftElbow.position - proxyLeftArm.position);
			// The forearm aims at a point fixed in the proxy elbow's local frame.
			Align(leftLowerArm, leftHand, proxyLeftElbow.TransformPoint(new Vector3(0f, -0.23f, 0.07f)) - proxyLeftElbow.position);
			Align(rightUpperArm, rightLowerArm, proxyRightElbow.position - proxyRightArm.position);
			Align(rightLowerArm, rightHand, proxyRightElbow.TransformPoint(new Vector3(0f, -0.23f, 0.07f)) - proxyRightElbow.position);
		}
		// Jump is not locomotion, so the hands were just set to the proxy pose; that pose is the
		// blend start. Recovery 0.055 gives t = 0.5.
		if (player.Action == PlayerAction.Jump && player.HasBall && player.Recovery < 0.11f && spine != null) {
			// Ease the hands from their live positions toward the carry position
			// over the final part of the recovery.
			float t = Mathf.SmoothStep(0f, 1f, 1f - Mathf.Clamp01(player.Recovery / 0.11f));
			Vector3 carry = spine.position + transform.forward * 0.30f + Vector3.up * 0.025f;
			AimArm(leftUpperArm, leftLowerArm, leftHand, Vector3.Lerp(LeftHandPosition, carry - transform.right * 0.20f, t), -1f);
			AimArm(rightUpperArm, rightLowerArm, rightHand, Vector3.Lerp(RightHandPosition, carry + transform.right * 0.20f, t), 1f);
		}
		// A calibrated slide plants the feet; other non-locomotion actions copy the proxy legs,
		// and locomotion keeps the animated legs.
		if (player.Action == PlayerAction.Slide && tackleFeetReady) SolveTackleFeet(player);
		else if (!locomotion) {
			Align(leftUpperLeg, leftLowerLeg, proxyLeftKnee.position - proxyLeftLeg.position);
			Align(leftLowerLeg, leftFoot, proxyLeftAnkle.position - proxyLeftKnee.position);
			Align(rightUpperLeg, rightLowerLeg, proxyRightKnee.position - proxyRightLeg.position);
			Align(rightLowerLeg, rightFoot, proxyRightAnkle.position - proxyRightKnee.position);
		}
		if (recovering) {
			// Blend the legs back toward the locomotion rotations captured this frame.
			float t = Mathf.SmoothStep(0f, 1f, 1f - Mathf.Clamp01(player.Recovery / 0.11f));
			for (int i = 0; i < recoveryLegs.Length; i++)
				recoveryLegs[i].localRotation = Quaternion.Slerp(recoveryLegs[i].localRotation, recoveryLocomotion[i], t);
		}
		// Skipped during a planted slide, because that solve sets the sole height itself and may
		// lower the root.
		if (player.Action != PlayerAction.Slide || !tackleFeetReady) KeepFeetAboveFloor();
	}
	/// <summary>
	/// Puts each sole on the ground near its neutral stance: the left foot reaches forward up to
	/// 20% of its leg length and the right draws back up to 16%, each at least 13% of its leg
	/// length out to its own side.
	/// </summary>
	private void SolveTackleFeet(PlayerState player) {
		Quaternion heading = FlatHeading();
		Vector3 forward = heading * Vector3.forward, side = heading * Vector3.right;
		float leftLimit = leftUpperLength + leftLowerLength, rightLimit = rightUpperLength + rightLowerLength;
		// The leg extension ramps in at the start of the slide and eases out over recovery.
		float drive = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(player.ActionTime / 0.09f));
		float finish = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(player.Recovery / 0.11f));
		// The drive ramps over the first 0.09 of ActionTime and the finish falls as Recovery drops
		// below 0.11; at ActionTime 0.045 the drive is 0.5.
		float extension = drive * finish;
		Vector3 leftTarget = transform.position + side * Mathf.Min(leftFootSide, -leftLimit * 0.13f) +
			forward * (leftFootForward + leftLimit * 0.20f * extension);
		Vector3 rightTarget = transform.position + side * Mathf.Max(rightFootSide, rightLimit * 0.13f) +
			forward * (rightFootForward - rightLimit * 0.16f * extension);
		leftTarget.y = rightTarget.y = 0.02f;
		Quaternion leftPlanted = heading * leftFlatFoot, rightPlanted = heading * rightFlatFoot;
		// Subtracting the rotated, scaled sole offset puts the sole point on the target instead of
		// the bone pivot.
		Vector3 leftAnkle = leftTarget - leftPlanted * Vector3.Scale(leftSoleOffset, leftFoot.lossyScale);
		Vector3 rightAnkle = rightTarget - rightPlanted * Vector3.Scale(rightSoleOffset, rightFoot.lossyScale);
		float required = Mathf.Max(RequiredLowering(leftUpperLeg.position, leftAnkle, leftLimit),
							RequiredLowering(rightUpperLeg.position, rightAnkle, rightLimit));
		// Lower the whole pose, up to 0.25 m, so both legs can reach their targets.
		if (required > 0f) poseRoot.position += Vector3.down * Mathf.Min(required, 0.25f);
		SolveTackleLeg(leftUpperLeg, leftLowerLeg, leftFoot, leftUpperLength, leftLowerLength, leftAnkle, leftPlanted, forward - side * 0.20f);
		SolveTackleLeg(rightUpperLeg, rightLowerLeg, rightFoot, rightUpperLength, rightLowerLength, rightAnkle, rightPlanted, forward + side * 0.20f);
	}
	/// <summary>
	/// Returns how far the hip must drop for a leg of the given reach, less 5 mm, to span the gap.
	/// Reach 0.9 with 0.3 horizontal allows a 0.843 drop, so a hip 0.95 above the ankle needs
	/// 0.107.
	/// </summary>
	private static float RequiredLowering(Vector3 hip, Vector3 ankle, float reach) {
		float dx = ankle.x - hip.x, dz = ankle.z - hip.z, horizontal = dx * dx + dz * dz;
		float vertical = Mathf.Sqrt(Mathf.Max(0f, (reach - 0.005f) * (reach - 0.005f) - horizontal));
		return Mathf.Max(0f, hip.y - ankle.y - vertical);
	}
	/// <summary>
	/// Two-bone solve that keeps the measured bone lengths. When the ankle is out of reach, the
	/// knee is placed for the clamped distance and the shin still points at the ankle.
	/// </summary>
	private static void SolveTackleLeg(Transform hip, Transform knee, Transform foot, float upperLength,
			float lowerLength, Vector3 ankle, Quaternion flatRotation, Vector3 bendDirection) {
		Vector3 toTarget = ankle - hip.position;
		float distance = toTarget.magnitude;
		if (distance < 0.001f) return;
		Vector3 targetAxis = toTarget / distance;
		distance = Mathf.Clamp(distance, Mathf.Abs(upperLength - lowerLength) + 0.005f,
			upperLength + lowerLength - 0.005f);
		Vector3 bend = Vector3.ProjectOnPlane(bendDirection, targetAxis);
		// Falls back to world right when the bend hint lies along the leg.
		if (bend.sqrMagnitude < 0.0001f) bend = Vector3.ProjectOnPlane(Vector3.right, targetAxis);
		bend.Normalize();
		// Circle-circle intersection places the knee; measured bone lengths are preserved.
		float axial = (upperLength * upperLength + distance * distance - lowerLength * lowerLength) / (2f * distance);
		float radial = Mathf.Sqrt(Mathf.Max(0f, upperLength * upperLength - axial * axial));
		Vector3 kneeTarget = hip.position + targetAxis * axial + bend * radial;
		Align(hip, knee, kneeTarget - hip.position);
		Align(knee, foot, ankle - knee.position);
		// Set last, because the bone rotations above move the foot.
		foot.rotation = flatRotation;
	}
	/// <summary>
	/// Same two-bone solve as the legs, but it measures the arm lengths each call; side is -1 for
	/// left and 1 for right.
	/// </summary>
	private void AimArm(Transform upper, Transform lower, Transform hand, Vector3 target, float side) {
		if (upper == null || lower == null || hand == null) return;
		float upperLength = Vector3.Distance(upper.position, lower.position), lowerLength = Vector3.Distance(lower.position, hand.position);
		Vector3 toTarget = target - upper.position;
		float distance = Mathf.Clamp(toTarget.magnitude, Mathf.Abs(upperLength - lowerLength) + 0.005f, upperLength + lowerLength - 0.005f);
		Vector3 axis = toTarget.normalized;
		// Elbows bend outward and downward, away from the body.
		Vector3 bend = transform.right * side + Vector3.down * 0.55f;
		bend = Vector3.ProjectOnPlane(bend, axis).normalized;
		float along = (upperLength * upperLength + distance * distance - lowerLength * lowerLength) / (2f * distance);
		float lift = Mathf.Sqrt(Mathf.Max(0f, upperLength * upperLength - along * along));
		Vector3 elbow = upper.position + axis * along + bend * lift;
		Align(upper, lower, elbow - upper.position);
		Align(lower, hand, target - lower.position);
	}
	private void KeepFeetAboveFloor() {
		if (leftFoot == null || rightFoot == null) return;
		// Feet never sink through the pitch.
		float lowest = Mathf.Min(leftFoot.position.y, rightFoot.position.y);
		// Lifts the whole pose by the shortfall: a foot bone at 0.01 raises it by 0.015. It checks
		// bone pivots, not the sole.
		if (lowest < 0.025f) poseRoot.position += Vector3.up * (0.025f - lowest);
	}
	/// <summary>
	/// Turns the bone by the smallest rotation that points its child along the target and keeps the
	/// child's distance; twist about that axis is not set, and near-zero vectors are skipped.
	/// </summary>
	private static void Align(Transform bone, Transform child, Vector3 target) {
		if (bone == null || child == null || target.sqrMagnitude < 0.0001f) return;
		Vector3 current = child.position - bone.position;
		if (current.sqrMagnitude < 0.0001f) return;
		bone.rotation = Quaternion.FromToRotation(current, target) * bone.rotation;
	}
	/// <summary>
	/// The pose root is a child of this object, so only the graph and the material need explicit
	/// release.
	/// </summary>
	void OnDestroy() {
		if (graph.IsValid()) graph.Destroy();
		if (teamMaterial != null) Destroy(teamMaterial);
	}
}
}
