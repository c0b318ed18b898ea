/*
 * Creates the arena's camera and the building blocks of its scene: helpers that parent beveled
 * boxes, spheres, bars and segmented rings under the view, procedural shared meshes for panels and
 * armor, a builder that merges many ellipsoids into one crowd mesh, and the setup of each
 * athlete's root hierarchy. Box is the common path: Armor, Bar and Ring all go through it, so they
 * share its mesh assignment and its recording of fixed geometry. Box reads the bevelMesh field, so
 * that field must hold a mesh before boxes are made if they are to render. OnDestroy releases the
 * meshes, materials and textures made at runtime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace RalbeLor
{
    public sealed partial class ArenaView : MonoBehaviour
    {
        /// <summary>
        /// The medic arrays are parallel and all sized MedicCount, so one medic index addresses its
        /// rig, stretcher, bed, origin, facing, patient position and capture flag.
        /// </summary>
        readonly Transform[] medicRigs = new Transform[MedicCount];
        readonly Transform[] medicStretchers = new Transform[MedicCount];
        readonly Transform[] medicBeds = new Transform[MedicCount];
        readonly Vector2[] medicOrigins = new Vector2[MedicCount];
        readonly Vector2[] medicFacings = new Vector2[MedicCount];
        readonly Vector3[] medicPatientPositions = new Vector3[MedicCount];
        readonly bool[] medicCaptured = new bool[MedicCount];
        readonly Transform[] pickupRoots = new Transform[3];
        /// <summary>
        /// Indexed by pickup root first (0 to 2), then by slot (0 to 4), matching pickupRoots.
        /// </summary>
        readonly Transform[,] pickupIcons = new Transform[3, 5];
        readonly Transform[,] pickupDisplays = new Transform[3, 5];
        readonly List<Mesh> stadiumCrowdMeshes = new List<Mesh>();
        readonly List<MeshyCrowdFan> meshyCrowdFans = new List<MeshyCrowdFan>();
        /// <summary>
        /// Static renderers and their stored states are parallel lists, so entries must be added
        /// and removed in pairs.
        /// </summary>
        readonly List<MeshRenderer> crowdQaStaticRenderers = new List<MeshRenderer>();
        readonly List<bool> crowdQaStaticStates = new List<bool>();
        /// <summary>
        /// Skins, owners and skin states form a second set of parallel lists sharing one index.
        /// </summary>
        readonly List<SkinnedMeshRenderer> crowdQaSkins = new List<SkinnedMeshRenderer>();
        readonly List<int> crowdQaSkinOwners = new List<int>();
        readonly List<bool> crowdQaSkinStates = new List<bool>();
        /// <summary>
        /// Starts at -1, outside any list index.
        /// </summary>
        int crowdQaVisibleFan = -1;
        /// <summary>
        /// Every non-null entry is destroyed in OnDestroy, so materials created at runtime belong
        /// here.
        /// </summary>
        readonly List<Material> ownedMaterials = new List<Material>();
        /// <summary>
        /// Filled by Box only for objects parented directly to fixedGeometryParent.
        /// </summary>
        readonly List<GameObject> fixedGeometry = new List<GameObject>();
        int lastBallAttachment = -2;
        readonly Vector3[] ballTrailPoints = new Vector3[4];
        /// <summary>
        /// Both slots are destroyed in OnDestroy when set.
        /// </summary>
        readonly Texture2D[] ballTextures = new Texture2D[2];
        /// <summary>
        /// Ten slots, each holding a renderer array assigned later; the inner arrays start null.
        /// </summary>
        Renderer[][] starRenderers = new Renderer[10][];
        bool[] starVisualState = new bool[10];
        Transform[] multipliers = new Transform[2];
        Transform[] chargers = new Transform[4];
        Transform[] warps = new Transform[4];
        Transform[] domes = new Transform[2];
        Material[] teamBody = new Material[2];
        Material[] teamLight = new Material[2];
        Material[] personalAccent = new Material[6];
        readonly Vector2[] previousPlayerPositions = new Vector2[PlayerCount];
        readonly Vector2[] previousPlayerFacing = new Vector2[PlayerCount];

        void BuildCamera()
        {
            var camera = new GameObject("Arena camera");
            camera.transform.SetParent(transform, false);
            GameCamera = camera.AddComponent<Camera>();
            // Clears bits 8 and 9 from the culling mask, so objects on layers 8 and 9 are not
            // drawn by this camera.
            GameCamera.cullingMask &= ~((1 << 8) | (1 << 9));
            camera.AddComponent<AudioListener>();
            GameCamera.orthographic = true;
            // Orthographic size is half the visible height in world units, so the view is 11.2
            // units tall.
            GameCamera.orthographicSize = 5.6f;
            // Field of view has no effect while the camera is orthographic.
            GameCamera.fieldOfView = 42f;
            GameCamera.nearClipPlane = 0.1f;
            GameCamera.farClipPlane = 120f;
            GameCamera.clearFlags = CameraClearFlags.SolidColor;
            GameCamera.backgroundColor = new Color(.012f, .023f, .036f);
            var hdCamera = camera.GetComponent<HDAdditionalCameraData>();
            // The component is fetched first and only added when absent, so a second HD camera
            // data component is never attached.
            if (hdCamera == null) hdCamera = camera.AddComponent<HDAdditionalCameraData>();
            hdCamera.antialiasing = HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing;
            // Custom frame settings are only read when this flag is on.
            hdCamera.customRenderingSettings = true;
            hdCamera.renderingPathCustomFrameSettings.SetEnabled(FrameSettingsField.SSR, true);
            // The override mask bit must be set as well; without it the SSR value set above is
            // ignored and the default frame settings apply.
            hdCamera.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.SSR] = true;
            gameCameraTransform = camera.transform;
        }

        /// <summary>
        /// Creates an empty named object; passing false to SetParent keeps its local transform at
        /// identity under the parent.
        /// </summary>
        Transform Group(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        /// <summary>
        /// Assigns the shared mesh and material without instancing, so every box drawn with one
        /// material shares it.
        /// </summary>
        Transform Box(string name, Transform parent, Vector3 position, Vector3 scale, Material material)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.transform.localScale = scale;
            go.AddComponent<MeshFilter>().sharedMesh = bevelMesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            // Only direct children of fixedGeometryParent are recorded; boxes inside a sub-group
            // under it are not.
            if (parent == fixedGeometryParent) fixedGeometry.Add(go);
            return go.transform;
        }

        /// <summary>
        /// Builds through Box and then swaps the mesh to armorMesh, so armor pieces under
        /// fixedGeometryParent are also recorded in fixedGeometry.
        /// </summary>
        Transform Armor(string name, Transform parent, Vector3 position, Vector3 scale, Material material)
        {
            var armorPiece = Box(name, parent, position, scale, material);
            armorPiece.GetComponent<MeshFilter>().sharedMesh = armorMesh;
            return armorPiece;
        }

        Transform Sphere(string name, Transform parent, Vector3 position, Vector3 scale, Material material)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.transform.localScale = scale;
            // The sphere primitive comes with a collider; it is removed so these spheres are
            // visual only, and Destroy takes effect at the end of the frame.
            Destroy(go.GetComponent<Collider>());
            go.GetComponent<Renderer>().sharedMaterial = material;
            return go.transform;
        }

        /// <summary>
        /// Centres a box at the midpoint, stretches its local Y to the segment length and turns Y
        /// along the segment; from (0,0,0) to (0,0,2) gives centre (0,0,1), Y scale 2 and up
        /// pointing along +Z, with width used for both X and Z.
        /// </summary>
        Transform Bar(string name, Transform parent, Vector3 from, Vector3 to, float width, Material material)
        {
            var box = Box(name, parent, (from + to) * .5f, new Vector3(width, (to - from).magnitude, width), material);
            box.up = to - from;
            return box;
        }

        /// <summary>
        /// Places count boxes evenly on a circle in the parent's XZ plane, each half a step past a
        /// multiple of 360/count; with count 4 and radius 1 the segments sit at 45, 135, 225 and
        /// 315 degrees. A count of zero returns an empty group.
        /// </summary>
        Transform Ring(Transform parent, float radius, float width, Material material, int count)
        {
            var ring = Group("Segmented ring", parent);
            for (var i = 0; i < count; i++)
            {
                var angle = (i + .5f) * Mathf.PI * 2f / count;
                var position = new Vector3(Mathf.Sin(angle) * radius, 0f, Mathf.Cos(angle) * radius);
                // Segment length is the arc per segment times 0.87, leaving a 13% gap between
                // neighbours.
                var segment = Box("Light segment", ring, position, new Vector3(width, .025f, Mathf.PI * 2f * radius / count * .87f), material);
                // The yaw equals the segment's angle in degrees plus 90, which turns the box's
                // local Z from radial to tangent to the circle.
                segment.localRotation = Quaternion.Euler(0f, i * 360f / count + 180f / count + 90f, 0f);
            }
            return ring;
        }

        /// <summary>
        /// Maps a 2D floor position onto the XZ plane at the given height; (3,4) at height 1
        /// becomes (3,1,4).
        /// </summary>
        static Vector3 At(Vector2 position, float height) => new Vector3(position.x, height, position.y);

        /// <summary>
        /// Builds a unit cube spanning -0.5 to 0.5 with chamfered edges and corners inset to 0.415;
        /// each face has its own vertices, so recalculated normals are flat per face.
        /// </summary>
        static Mesh MakeBevelMesh()
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            const float lo = .415f, hi = .5f;
            void Face(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
            {
                var start = vertices.Count;
                vertices.Add(a); vertices.Add(b); vertices.Add(c); vertices.Add(d);
                // Each face contributes four vertices and two triangles, (0,1,2) and (0,2,3).
                triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
            }
            // principal faces
            for (var axis = 0; axis < 3; axis++)
            for (var sign = -1; sign <= 1; sign += 2)
            {
                var normal = Vector3.zero; normal[axis] = sign * hi;
                var u = Vector3.zero; u[(axis + 1) % 3] = lo;
                var v = Vector3.zero; v[(axis + 2) % 3] = lo;
                // Negative faces reverse the vertex order so both sides wind outward.
                if (sign > 0) Face(normal - u - v, normal + u - v, normal + u + v, normal - u + v);
                else Face(normal - u - v, normal - u + v, normal + u + v, normal + u - v);
            }
            // twelve 45-degree edge mitres
            for (var axis = 0; axis < 3; axis++)
            for (var first = -1; first <= 1; first += 2)
            for (var second = -1; second <= 1; second += 2)
            {
                var a = (axis + 1) % 3;
                var b = (axis + 2) % 3;
                var p00 = Vector3.zero; var p01 = Vector3.zero; var p11 = Vector3.zero; var p10 = Vector3.zero;
                p00[axis] = p01[axis] = -lo;
                p11[axis] = p10[axis] = lo;
                p00[a] = p10[a] = first * hi; p01[a] = p11[a] = first * lo;
                p00[b] = p10[b] = second * lo; p01[b] = p11[b] = second * hi;
                // Each mitre is a strip along one edge joining the two adjacent principal faces;
                // the winding flips when the two signs differ so the strip still faces outward.
                if (first == second) Face(p00, p01, p11, p10);
                else Face(p00, p10, p11, p01);
            }
            // eight corner planes
            for (var x = -1; x <= 1; x += 2)
            for (var y = -1; y <= 1; y += 2)
            for (var z = -1; z <= 1; z += 2)
            {
                // Corners are triangles passed as quads whose fourth vertex repeats the first, so
                // the second triangle of each is degenerate; the sign product picks the outward
                // winding.
                if (x * y * z > 0)
                    Face(new Vector3(x * hi, y * lo, z * lo), new Vector3(x * lo, y * hi, z * lo),
                        new Vector3(x * lo, y * lo, z * hi), new Vector3(x * hi, y * lo, z * lo));
                else
                    Face(new Vector3(x * hi, y * lo, z * lo), new Vector3(x * lo, y * lo, z * hi),
                        new Vector3(x * lo, y * hi, z * lo), new Vector3(x * hi, y * lo, z * lo));
            }
            // In total 6 faces, 12 mitres and 8 corners give 104 vertices and 52 triangles, 8 of
            // them degenerate.
            var mesh = new Mesh { name = "Shared beveled armor and panel mesh" };
            var uvs = new List<Vector2>(vertices.Count);
            // Planar UVs from X and Z map the top and bottom across 0 to 1; side faces reuse those
            // coordinates and are stretched.
            for (var i = 0; i < vertices.Count; i++) uvs.Add(new Vector2(vertices[i].x + .5f, vertices[i].z + .5f));
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            // Tangents are computed after UVs and normals are set, since both feed the tangent
            // calculation.
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Builds a 10-by-12 latitude/longitude shell of height 1 with 143 vertices and 240
        /// triangles; the last sector column repeats the first so the seam closes.
        /// </summary>
        static Mesh MakeArmorMesh()
        {
            const int stacks = 10, sectors = 12;
            var vertices = new List<Vector3>((stacks + 1) * (sectors + 1));
            var triangles = new List<int>(stacks * sectors * 6);
            for (var stack = 0; stack <= stacks; stack++)
            {
                var latitude = Mathf.PI * stack / stacks;
                // Raising the sine to 0.78 widens the profile toward the poles, e.g. a sine of 0.5
                // gives about 0.58. Max with zero keeps Pow off the tiny negative sine float
                // returns at the bottom pole, which would give NaN.
                var radius = Mathf.Pow(Mathf.Max(0f, Mathf.Sin(latitude)), 0.78f) * 0.5f;
                var y = Mathf.Cos(latitude) * 0.5f;
                for (var sector = 0; sector <= sectors; sector++)
                {
                    var longitude = Mathf.PI * 2f * sector / sectors;
                    vertices.Add(new Vector3(Mathf.Sin(longitude) * radius, y, Mathf.Cos(longitude) * radius));
                }
            }
            for (var stack = 0; stack < stacks; stack++)
            for (var sector = 0; sector < sectors; sector++)
            {
                var a = stack * (sectors + 1) + sector;
                var b = a + 1;
                var c = a + sectors + 1;
                var d = c + 1;
                triangles.Add(a); triangles.Add(c); triangles.Add(b);
                triangles.Add(b); triangles.Add(c); triangles.Add(d);
            }
            for (var i = 0; i < vertices.Count; i++)
            {
                var v = vertices[i];
                // Any NaN or infinite vertex aborts mesh creation with its index rather than
                // producing a broken mesh.
                if (float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z) || float.IsInfinity(v.x) || float.IsInfinity(v.y) || float.IsInfinity(v.z))
                    throw new System.InvalidOperationException("Armor mesh contains a non-finite vertex at index " + i);
            }
            // This mesh has no UVs or tangents, unlike the bevel mesh.
            var mesh = new Mesh { name = "Shared faceted anatomical armor" };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Meshes, materials and textures created in code are not freed when their objects are
        /// destroyed, so each one made at runtime is released here.
        /// </summary>
        void OnDestroy()
        {
            foreach (var mesh in stadiumCrowdMeshes) Destroy(mesh);
            for (var i = 0; i < ownedMaterials.Count; i++)
                if (ownedMaterials[i] != null) Destroy(ownedMaterials[i]);
            if (bevelMesh != null) Destroy(bevelMesh);
            if (industrialPanelMesh != null) Destroy(industrialPanelMesh);
            if (goalHousingMesh != null) Destroy(goalHousingMesh);
            if (armorMesh != null) Destroy(armorMesh);
            if (pickupShieldMesh != null) Destroy(pickupShieldMesh);
            if (reflectionMap != null) Destroy(reflectionMap);
            for (var i = 0; i < ballTextures.Length; i++)
                if (ballTextures[i] != null) Destroy(ballTextures[i]);
            if (ballTrailTexture != null) Destroy(ballTrailTexture);
        }

        /// <summary>
        /// Merges many ellipsoids into one mesh for a single material, copying a unit-sphere
        /// template built once in the constructor.
        /// </summary>
        sealed class CrowdMeshBuilder
        {
            const int EllipsoidSides = 8;
            const int EllipsoidRings = 6;

            public Material Material { get; }
            readonly string name;
            readonly List<Vector3> vertices = new List<Vector3>();
            readonly List<int> triangles = new List<int>();
            readonly Vector3[] unitVertices;
            readonly int[] unitTriangles;

            public CrowdMeshBuilder(string name, Material material)
            {
                this.name = name;
                Material = material;
                // The template has 7 rings of 9 vertices (63 in all) and 96 triangles; its
                // diameter is 1, so scaling by size gives the full extents.
                var localVertices = new List<Vector3>((EllipsoidRings + 1) * (EllipsoidSides + 1));
                var localTriangles = new List<int>(EllipsoidRings * EllipsoidSides * 6);
                for (var ring = 0; ring <= EllipsoidRings; ring++)
                {
                    var latitude = Mathf.PI * ring / EllipsoidRings;
                    var y = Mathf.Cos(latitude) * .5f;
                    var radius = Mathf.Sin(latitude) * .5f;
                    for (var side = 0; side <= EllipsoidSides; side++)
                    {
                        var longitude = Mathf.PI * 2f * side / EllipsoidSides;
                        localVertices.Add(new Vector3(Mathf.Sin(longitude) * radius, y, Mathf.Cos(longitude) * radius));
                    }
                }
                for (var ring = 0; ring < EllipsoidRings; ring++)
                for (var side = 0; side < EllipsoidSides; side++)
                {
                    var a = ring * (EllipsoidSides + 1) + side;
                    var b = a + 1;
                    var c = a + EllipsoidSides + 1;
                    var d = c + 1;
                    localTriangles.Add(a); localTriangles.Add(c); localTriangles.Add(b);
                    localTriangles.Add(b); localTriangles.Add(c); localTriangles.Add(d);
                }
                unitVertices = localVertices.ToArray();
                unitTriangles = localTriangles.ToArray();
            }

            public void AddEllipsoid(Vector3 center, Quaternion rotation, Vector3 size)
            {
                // Indices are offset by the vertex count before this ellipsoid, so a second
                // ellipsoid's indices start at 63.
                var firstVertex = vertices.Count;
                for (var i = 0; i < unitVertices.Length; i++)
                    vertices.Add(center + rotation * Vector3.Scale(unitVertices[i], size));
                for (var i = 0; i < unitTriangles.Length; i++)
                    triangles.Add(firstVertex + unitTriangles[i]);
            }

            /// <summary>
            /// Aligns the ellipsoid's Y axis with the bone and lengthens it by the larger width so
            /// the rounded ends overlap the joints; start (0,0,0), end (0,1,0) and widths 0.1 and
            /// 0.2 give centre (0,0.5,0) and size (0.1,1.2,0.2).
            /// </summary>
            public void AddBone(Vector3 start, Vector3 end, float widthA, float widthB)
            {
                var axis = end - start;
                var rotation = Quaternion.FromToRotation(Vector3.up, axis.normalized);
                var middle = (start + end) * .5f;
                AddEllipsoid(middle, rotation, new Vector3(widthA, axis.magnitude + Mathf.Max(widthA, widthB), widthB));
            }

            public Mesh Build()
            {
                // Returns null when nothing was added, so callers must handle a missing mesh.
                if (vertices.Count == 0) return null;
                var mesh = new Mesh { name = name };
                mesh.SetVertices(vertices);
                mesh.SetTriangles(triangles, 0);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                return mesh;
            }
        }

        sealed partial class Athlete
        {
            readonly ArenaView view;
            readonly Transform root;
            readonly Transform footprint;
            int characterId = -1;
            readonly Transform figure;
            readonly Transform injuryMarker;
            readonly Transform teamCue;
            /// <summary>
            /// True only for ids below PlayerCount.
            /// </summary>
            readonly bool matchActor;
            MeshyMatchAthlete meshy;
            Transform torso, head, leftArm, rightArm, leftLeg, rightLeg;
            Transform leftKnee, rightKnee, leftElbow, rightElbow, leftAnkle, rightAnkle;
            public Vector2 Position { get; private set; }
            Vector2 lastPosition;
            float stridePhase, motionSpeed, previousSpeed, heading, torsoLean, bank;
            float throwFollow;
            Quaternion leftShoulderPose, rightShoulderPose, leftElbowPose, rightElbowPose, torsoPose;
            Vector3 torsoPositionPose;
            /// <summary>
            /// 1 when the figure stands upright, 0 when lying on its side, -1 when upside down.
            /// </summary>
            public float UprightAlignment => Vector3.Dot(figure.up, Vector3.up);
            /// <summary>
            /// DeltaAngle turns stored angles into signed degrees, so a knee at 350 reads as -10;
            /// the root's yaw is passed unchanged.
            /// </summary>
            public Vector3 MotionSample => new Vector3(Mathf.DeltaAngle(0f, leftKnee.localEulerAngles.x), Mathf.DeltaAngle(0f, torso.localEulerAngles.x), root.eulerAngles.y);
            public Quaternion RightShoulderRotation => rightArm.localRotation;
            /// <summary>
            /// Only a Meshy athlete that reports Ready is exposed; otherwise the code falls back to
            /// the armored rig.
            /// </summary>
            public MeshyMatchAthlete Meshy => meshy != null && meshy.Ready ? meshy : null;
            /// <summary>
            /// Without a ready Meshy athlete, the catch point is the midpoint of points 0.23 below
            /// and 0.07 ahead of each elbow.
            /// </summary>
            public Vector3 DiveCatchPosition => Meshy != null
                ? Meshy.CatchPosition
                : (leftElbow.TransformPoint(new Vector3(0f, -.23f, .07f))
                    + rightElbow.TransformPoint(new Vector3(0f, -.23f, .07f))) * .5f;
            public Vector3 ThrowHandPosition => Meshy != null ? Meshy.RightHandPosition : rightElbow.TransformPoint(new Vector3(0f, -.23f, .07f));
            int Team { get; }
            Vector3 leftStanceSole, rightStanceSole, leftLastSole, rightLastSole;
            bool motionReady, upperPoseReady, wasThrow, feetReady, leftWasStance, rightWasStance, leftPlanted, rightPlanted;
            public FootSample SampleFoot(bool left)
            {
                var ankle = left ? leftAnkle : rightAnkle;
                // The sole point comes from SoleOffset in the ankle's local space; the planted
                // flag is whichever side was asked for.
                return new FootSample { soleWorld = ankle.TransformPoint(SoleOffset), ankleWorld = ankle.position, planted = left ? leftPlanted : rightPlanted };
            }

            public void SetVisible(bool visible)
            {
                root.gameObject.SetActive(visible);
            }

            /// <summary>
            /// Lift is added to the root's current position, so repeated calls without
            /// repositioning accumulate height.
            /// </summary>
            public void SetEvacuation(float lift, bool carried, bool visible)
            {
                SetVisible(visible);
                root.position += Vector3.up * lift;
                footprint.gameObject.SetActive(!carried);
                // The team cue exists only for match actors built with a catalog, hence the null
                // check; it also stays hidden in showcase mode.
                if (teamCue != null) teamCue.gameObject.SetActive(!carried && !view.showcase);
            }

            public Athlete(ArenaView view, int id, int team)
            {
                this.view = view;
                matchActor = id < PlayerCount;
                // Ids are formatted with two digits, so id 3 becomes "Athlete 03".
                root = view.Group("Athlete " + id.ToString("00"), view.transform);
                // A sphere squashed to 0.01 high serves as a flat floor shadow.
                footprint = view.Sphere("Footprint", root, new Vector3(0f, .015f, 0f), new Vector3(.48f, .01f, .48f), view.shadow);
                if (matchActor && view.meshyCatalog != null)
                {
                    teamCue = view.Group("Team floor cue", root);
                    teamCue.localPosition = Vector3.up * .03f;
                    var cue = teamCue.gameObject.AddComponent<LineRenderer>();
                    cue.useWorldSpace = false;
                    cue.loop = true;
                    cue.alignment = LineAlignment.View;
                    // Twenty points on a looped line form a 0.31-radius circle, 0.03 above the
                    // floor, drawn in the team light material and facing the camera.
                    cue.positionCount = 20;
                    cue.widthMultiplier = .04f;
                    cue.sharedMaterial = view.teamLight[team];
                    cue.shadowCastingMode = ShadowCastingMode.Off;
                    cue.receiveShadows = false;
                    for (var i = 0; i < 20; i++)
                    {
                        var angle = i * Mathf.PI * 2f / 20f;
                        cue.SetPosition(i, new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * .31f);
                    }
                }
                figure = view.Group("Armored figure", root);
                injuryMarker = view.Group("Injury medical cross", root);
                injuryMarker.localPosition = new Vector3(0f, 1.72f, 0f);
                view.Box("Medical cross horizontal", injuryMarker, Vector3.zero, new Vector3(.4f, .085f, .035f), view.injuryRed);
                view.Box("Medical cross vertical", injuryMarker, Vector3.zero, new Vector3(.085f, .4f, .035f), view.injuryRed);
                // The cross starts hidden above the head at 1.72 and is shown later.
                injuryMarker.gameObject.SetActive(false);
                Team = team;
            }
        }
    }
}
