/*
 * Builds the arena's procedural steel enclosure and sets up the pool of medic extraction rigs.
 * BuildIndustrialEnclosure derives a family of HDRP steel materials and dimmed emissive copies
 * first. It then lays the plate floor through BuildReferenceFloor, adds two side walls and two end
 * walls through BuildIndustrialWall and BuildWallLamp, builds the goal housings at both ends, and
 * finishes with flat court guide lines. Every piece of geometry is an IndustrialBox parented under
 * the given architecture transform. The medic members share the medicRigs, medicCaptured and
 * medicPatientPositions arrays. BuildMedics fills the rigs and leaves them inactive, and
 * ResetMedics hides them again and clears their captured flags.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace RalbeLor {
public sealed partial class ArenaView : MonoBehaviour {
    /// <summary>
    /// Creates every material before any geometry, because the wall and goal loops below pass them
    /// around by reference. Materials built from an already tuned material, such as
    /// secondaryEnclosureSteel from enclosureSteel, pick up its colour and surface values unless
    /// they are overridden afterwards.
    /// </summary>
    void BuildIndustrialEnclosure(Transform architecture) {
        InitializeIndustrialMesh();
        Texture2D woven = Resources.Load<Texture2D>("Art/MatchReferenceSteel");
        Material enclosureSteel = EnclosureSteel(floor, "Goal service steel", woven, 11.5f, 1.25f);
        enclosureSteel.SetColor("_BaseColor", new Color(1.2f, 1.2f, 1.2f));
        enclosureSteel.SetFloat("_Metallic", 0.82f);
        enclosureSteel.SetFloat("_Smoothness", 0.82f);
        enclosureSteel.SetFloat("_SmoothnessRemapMin", 0.45f);
        enclosureSteel.SetFloat("_SmoothnessRemapMax", 0.74f);
        // ValidateMaterial runs after each batch of SetColor and SetFloat calls so HDRP refreshes
        // the material's keywords and passes for the new values. Any new property change needs the
        // same follow-up call.
        HDMaterial.ValidateMaterial(enclosureSteel);
        // Falls back to the woven texture when the brushed albedo is not present in Resources, so
        // brushedSteel is never a missing asset here.
        Texture2D brushedSteel = Resources.Load<Texture2D>("Art/IndustrialSteelAlbedo") ?? woven;
        Material secondaryEnclosureSteel = EnclosureSteel(enclosureSteel, "Side service deck steel", brushedSteel, 2.35625f, 48.425f);
        Material floorEnclosureSteel = EnclosureSteel(enclosureSteel, "End service floor steel", brushedSteel, 28.1125f, 3.7375002f);
        foreach (Material material in new[] { secondaryEnclosureSteel, floorEnclosureSteel }) {
            material.SetColor("_BaseColor", new Color(1.12f, 1.12f, 1.12f));
            material.SetFloat("_Metallic", 0.9f); material.SetFloat("_Smoothness", 0.74f);
            HDMaterial.ValidateMaterial(material);
        }
        // This argument repeats BuildIndustrialWall's panel arithmetic. For the 29.6 side wall,
        // RoundToInt(29.6 / 2.7) = 11 panels of 2.691, and the armor is 0.16 narrower, giving
        // 2.531. Multiplying by 23.4 / 14.4 = 1.625 gives about 4.11. If the wall widths, the 2.7
        // panel target or the inset change, this value must change with them.
        Material sideWallArmor = EnclosureSteel(enclosureSteel, "Side wall armor steel", woven,
            (29.6f / Mathf.RoundToInt(29.6f / 2.7f) - 0.16f) * 23.4f / 14.4f, 1.66f);
        sideWallArmor.SetColor("_BaseColor", new Color(1.05f, 1.05f, 1.05f));
        sideWallArmor.SetFloat("_Metallic", 0.76f); sideWallArmor.SetFloat("_Smoothness", 0.64f);
        sideWallArmor.SetFloat("_SmoothnessRemapMax", 0.68f); HDMaterial.ValidateMaterial(sideWallArmor);
        // The same derivation for the 18.2 end wall: RoundToInt(6.74) = 7 panels of 2.6, minus
        // 0.16 gives 2.44, and times 13 / 8 gives about 3.97.
        Material endWallArmor = EnclosureSteel(sideWallArmor, "End wall armor steel", woven,
            (18.2f / Mathf.RoundToInt(18.2f / 2.7f) - 0.16f) * 13.0f / 8.0f, 1.66f);
        // The lower panels use a 0.3 inset, matching the "Wall lower armor panel" width of
        // panelWidth - 0.3 in BuildIndustrialWall. The side wall result is (2.691 - 0.3) * 1.625,
        // about 3.89.
        Material sideLowerWallSteel = EnclosureSteel(sideWallArmor, "Side lower wall steel", woven,
            (29.6f / Mathf.RoundToInt(29.6f / 2.7f) - 0.3f) * 23.4f / 14.4f,
            1.45f);
        Material endLowerWallSteel = EnclosureSteel(endWallArmor, "End lower wall steel", woven,
            (18.2f / Mathf.RoundToInt(18.2f / 2.7f) - 0.3f) * 13.0f / 8.0f,
            1.45f);
        // Equals 23.4 / 14.4 and 13 / 8 in the armor values above. All worn materials scale their
        // first argument by it, so changing it alters every worn part together.
        float wearRepeatScale = 1.625f;
        Material wornWallSteel = EnclosureSteel(floor, "Worn dark wall support steel", woven, 0.24f * wearRepeatScale, 6.35f);
        wornWallSteel.SetColor("_BaseColor", new Color(0.92f, 0.95f, 0.98f));
        wornWallSteel.SetFloat("_Metallic", 0.86f);
        wornWallSteel.SetFloat("_Smoothness", 0.60f);
        wornWallSteel.SetFloat("_SmoothnessRemapMax", 0.64f);
        HDMaterial.ValidateMaterial(wornWallSteel);
        Material wallBeamSteel = EnclosureSteel(wornWallSteel, "Worn horizontal wall beam steel", woven, 2.55f * wearRepeatScale, 0.17f);
        Material wallJointSteel = EnclosureSteel(wornWallSteel, "Worn compact wall joint steel", woven, 0.3f * wearRepeatScale, 0.30f);
        // 7.0769234 is the goal housing's lateralLength (8.25 - 1.1730769), so this value follows
        // the housing length defined further down.
        Material wornGoalSteel = EnclosureSteel(enclosureSteel,
            "Worn goal housing steel", brushedSteel,
            7.0769234f * wearRepeatScale, 1.25f);
        wornGoalSteel.SetColor("_BaseColor", new Color(1.10f, 1.13f, 1.16f));
        wornGoalSteel.SetFloat("_Metallic", 0.84f);
        wornGoalSteel.SetFloat("_Smoothness", 0.66f);
        wornGoalSteel.SetFloat("_SmoothnessRemapMax",
            0.68f);
        HDMaterial.ValidateMaterial(wornGoalSteel);
        Material metallicDark = Lit("Dark brushed goal service edges",
            new Color(0.30f, 0.34f, 0.37f), 0.90f, 0.63f);
        Material wornGoalPost = EnclosureSteel(wornGoalSteel,
            "Worn vertical goal service steel", woven,
            0.22f * wearRepeatScale, 1.46f);
        wornGoalPost.SetColor("_BaseColor", new Color(1.35f, 1.38f, 1.40f));
        HDMaterial.ValidateMaterial(wornGoalPost);
        Material darkMachinedEdge = Lit("Dark machined steel highlights",
            new Color(0.30f, 0.34f, 0.37f), 0.90f, 0.63f);
        Material wallLampHousing = EnclosureSteel(wornWallSteel,
            "Worn steel wall lamp housing", woven,
            0.3f * wearRepeatScale, 1.05f);
        Material wallLampGlass = Lit("Wall lamp black glass",
            new Color(0.008f, 0.014f, 0.019f), 0.42f, 0.82f);
// Wall lights are recessed, softer projections of the cyan and amber
        // rail colours, deliberately subordinate to the floor-edge lights.
        Material wallCyan = new Material(cyan) { name = "Recessed wall cyan" };
        Material wallAmber = new Material(amber) { name = "Recessed wall amber" };
        ownedMaterials.Add(wallCyan); ownedMaterials.Add(wallAmber);
        wallCyan.SetColor("_EmissiveColor", cyan.GetColor("_EmissiveColor") * 0.30f);
        wallAmber.SetColor("_EmissiveColor", amber.GetColor("_EmissiveColor") * 0.30f);
        HDMaterial.ValidateMaterial(wallCyan); HDMaterial.ValidateMaterial(wallAmber);
        Material lampCyan = new Material(cyan) { name = "Cyan wall lamp core" };
        Material lampAmber = new Material(amber) { name = "Amber wall lamp core" };
        ownedMaterials.Add(lampCyan); ownedMaterials.Add(lampAmber);
        lampCyan.SetColor("_EmissiveColor", cyan.GetColor("_EmissiveColor") * 0.65f);
        lampAmber.SetColor("_EmissiveColor", amber.GetColor("_EmissiveColor") * 0.65f);
        HDMaterial.ValidateMaterial(lampCyan); HDMaterial.ValidateMaterial(lampAmber);
        Material hazardPaint = Lit("Industrial hazard paint",
            new Color(0.44f, 0.22f, 0.055f), 0.30f, 0.42f);
        // The floor plates and their bolts are created before the walls, under the same
        // architecture parent.
        BuildReferenceFloor(architecture, woven);
        // side takes only the values -1 and +1. A rotation of +90 on the -X wall and -90 on the +X
        // wall turns each wall's local +Z toward the arena centre. BuildIndustrialWall relies on
        // this, placing its backing at negative z and all visible detail at positive z.
        for (int side = -1; side <= 1; side += 2) {
            Transform wall = Group("Industrial side enclosure", architecture);
            wall.localPosition = new Vector3(side * 8.65f, 0, 0);
            wall.localRotation = Quaternion.Euler(0, side < 0 ? 90 : -90, 0);
            BuildIndustrialWall(wall, 29.6f, sideWallArmor, sideLowerWallSteel, hazardPaint,
                wallLampHousing, wallLampGlass, wornWallSteel, wallBeamSteel, wallJointSteel,
                darkMachinedEdge, wallCyan, wallAmber, lampCyan, lampAmber);
            IndustrialBox("Machinery service deck", architecture,
                new Vector3(side * 8.73f, 0.03f, 0),
                new Vector3(1.45f, 0.06f, 29.8f), secondaryEnclosureSteel);
        }
        // end takes only the values -1 and +1. Rotation 0 at z = -16.1 and 180 at z = +16.1 again
        // make local +Z face the centre.
        for (int end = -1; end <= 1; end += 2) {
            Transform wall = Group("Industrial end enclosure", architecture);
            wall.localPosition = new Vector3(0, 0, end * 16.1f);
            wall.localRotation = Quaternion.Euler(0, end > 0 ? 180 : 0, 0);
            BuildIndustrialWall(wall, 18.2f, endWallArmor, endLowerWallSteel, hazardPaint,
                wallLampHousing, wallLampGlass, wornWallSteel, wallBeamSteel, wallJointSteel,
                darkMachinedEdge, wallCyan, wallAmber, lampCyan, lampAmber);
            // Only the -Z end wall is moved to layer 9. GetComponentsInChildren with true includes
            // the wall group itself and any inactive children, so every object under that wall
            // changes layer.
            if (end < 0) {
                foreach (Transform generated in wall.GetComponentsInChildren<Transform>(true))
                    generated.gameObject.layer = 9;
            }
            IndustrialBox("End service floor", architecture,
                new Vector3(0, -0.01f, end * 15.6f), new Vector3(17.3f, 0.045f, 2.3f),
                floorEnclosureSteel);
            // Each goal housing runs from x = 1.173 to 8.25 on its side, leaving a central opening
            // 2 * 1.173 = 2.346 wide. That gives lateralLength = 7.077 and lateralCenter = 4.712.
            // The rim uprights, crossbar and vent positions are all offsets from lateralGap, so
            // change it only as a whole.
            const float lateralGap = 1.1730769f, lateralLength = 8.25f - lateralGap;
            const float lateralCenter = (8.25f + lateralGap) / 2;
            foreach (float side in new[] { -1f, 1f }) {
                // IndustrialBox returns the new object's Transform. Here its box mesh is swapped
                // for the shared goalHousingMesh while the box's placement and material stay as
                // given.
                IndustrialBox("Goal service housing", architecture,
                    new Vector3(side * lateralCenter, 0.65f, end * 15.125f),
                    new Vector3(lateralLength, 1.25f, 1.05f), wornGoalSteel).GetComponent<MeshFilter>().sharedMesh = goalHousingMesh;
                IndustrialBox("Goal service upper rail", architecture,
                    new Vector3(side * lateralCenter, 1.29f, end * 14.59f),
                    new Vector3(lateralLength, 0.06f, 0.065f), metallicDark);
                IndustrialBox("Goal service amber line", architecture,
                    new Vector3(side * lateralCenter, 0.17f, end * 14.59f),
                    new Vector3(lateralLength - 0.2f, 0.025f, 0.035f),
                    end < 0 ? cyan : amber);
                // The upright centre sits 0.16 outside the opening edge, at x = 1.333. Its 0.22
                // width puts its outer face at 1.443.
                IndustrialBox("Goal outer rim upright", architecture,
                    new Vector3(side * (lateralGap + 0.16f), 0.77f, end * 14.55f),
                    new Vector3(0.22f, 1.46f, 0.1f), wornGoalPost);
                IndustrialBox("Goal outer rim signal", architecture,
                    new Vector3(side * (lateralGap + 0.16f), 0.77f, end * 14.49f),
                    new Vector3(0.024f, 1.28f, 0.015f), end < 0 ? cyan : amber);
                IndustrialBox("Goal outer rim cap", architecture,
                    new Vector3(side * lateralCenter, 1.34f, end * 14.55f),
                    new Vector3(lateralLength - 0.27f, 0.045f, 0.075f), metallicDark);
                // Two clamp heights, each with a thinner bevel strip set 0.043 above it and
                // slightly behind it.
                foreach (float railHeight in new[] { 0.39f, 1.07f }) {
                    IndustrialBox("Goal housing front clamp", architecture,
                        new Vector3(side * lateralCenter, railHeight, end * 14.565f),
                        new Vector3(lateralLength - 0.34f, 0.075f, 0.055f), metallicDark);
                    IndustrialBox("Goal housing clamp bevel", architecture,
                        new Vector3(side * lateralCenter, railHeight + 0.043f, end * 14.555f),
                        new Vector3(lateralLength - 0.38f, 0.016f, 0.057f), darkMachinedEdge);
                }
                for (int vent = 0; vent < 2; vent++) {
                    // Vent centres sit at 2.203 and 4.363 from the centre line. With the 1.43
                    // frame, vent 0 spans about 1.49 to 2.92 and vent 1 about 3.65 to 5.08.
                    float ventX = side * (lateralGap + 1.03f + vent * 2.16f);
                    IndustrialBox("Goal front vent recess", architecture,
                        new Vector3(ventX, 0.73f, end * 14.56f), new Vector3(1.32f, 0.43f, 0.035f), deep);
                    foreach (float frameHeight in new[] { 0.49f, 0.97f }) {
                        IndustrialBox("Goal front vent frame", architecture,
                            new Vector3(ventX, frameHeight, end * 14.54f),
                            new Vector3(1.43f, 0.035f, 0.045f), metallicDark);
                    }
                    foreach (int frameSide in new[] { -1, 1 }) {
                        IndustrialBox("Goal vent side frame", architecture,
                            new Vector3(ventX + frameSide * 0.71f, 0.73f, end * 14.54f),
                            new Vector3(0.035f, 0.46f, 0.045f), wornGoalPost);
                        IndustrialBox("Goal clamp fastener", architecture,
                            new Vector3(ventX + frameSide * 0.76f, 1.07f, end * 14.525f),
                            new Vector3(0.075f, 0.075f, 0.025f), darkMachinedEdge);
                    }
                    for (int blade = 0; blade < 4; blade++) {
                        IndustrialBox("Goal front vent blade", architecture,
                            new Vector3(ventX, 0.58f + blade * 0.1f, end * 14.525f),
                            new Vector3(1.18f, 0.025f, 0.025f), metal);
                    }
                }
                // Nine grate slats on the housing top, stepping 0.063 outward from z = 14.85 to
                // 15.354 at each end.
                for (int slot = 0; slot < 9; slot++) {
                    IndustrialBox("Goal ventilation grate", architecture,
                        new Vector3(side * lateralCenter, 1.3f, end * (14.85f + slot * 0.063f)),
                        new Vector3(1.5f, 0.015f, 0.026f), deep);
                }
                // The clamps sit at lateralGap + 2.16 = 3.333, which falls in the gap between the
                // two vents, and at lateralGap + 4.32 = 5.493, just past vent 1.
                for (int fastener = 1; fastener <= 2; fastener++) {
                    float x = side * (lateralGap + fastener * 2.16f);
                    IndustrialBox("Goal service vertical clamp", architecture,
                        new Vector3(x, 0.65f, end * 14.53f), new Vector3(0.14f, 1.24f, 0.1f), wornGoalPost);
                    // The housing top is at 0.65 + 1.25 / 2 = 1.275. A strap centred at 1.2875
                    // with height 0.045 rises just above it, and the bolt sockets at 1.313 sit on
                    // the strap.
                    IndustrialBox("Goal service top strap", architecture,
                        new Vector3(x, 1.2875f, end * 15.125f),
                        new Vector3(0.14f, 0.045f, 1.1f), trim);
                    foreach (float bolt in new[] { 14.73f, 15.52f }) {
                        IndustrialBox("Goal top bolt socket", architecture,
                            new Vector3(x, 1.313f, end * bolt),
                            new Vector3(0.12f, 0.012f, 0.12f), deep);
                        IndustrialBox("Goal top bolt cap", architecture,
                            new Vector3(x, 1.321f, end * bolt),
                            new Vector3(0.055f, 0.008f, 0.055f), darkMachinedEdge);
                    }
                    foreach (float clampLift in new[] { 0.2f, 1.1f }) {
                        IndustrialBox("Goal service clamp bolt socket", architecture,
                            new Vector3(x, clampLift, end * 14.475f),
                            new Vector3(0.13f, 0.13f, 0.014f), deep);
                        IndustrialBox("Goal service clamp bolt", architecture,
                            new Vector3(x, clampLift, end * 14.465f),
                            new Vector3(0.065f, 0.065f, 0.025f), darkMachinedEdge);
                    }
                }
            }
            // A half-width of lateralGap + 0.27 = 1.443 ends the crossbar flush with the rim
            // uprights' outer faces. The signal's half-width of lateralGap + 0.16 ends it at the
            // upright centres.
            IndustrialBox("Goal outer rim crossbar", architecture, new Vector3(0, 1.51f, end * 14.55f),
                new Vector3((lateralGap + 0.27f) * 2, 0.11f, 0.1f), metallicDark);
            IndustrialBox("Goal outer crossbar signal", architecture,
                new Vector3(0, 1.51f, end * 14.49f),
                new Vector3((lateralGap + 0.16f) * 2, 0.024f, 0.015f), end < 0 ? cyan : amber);
        }
        // The court markings are thin boxes at y = 0.038: a centre line, side lines at x = ±7.8,
        // coloured goal area lines at z = ±11.6 and white end lines at z = ±14.13.
        IndustrialBox("Longitudinal court guide", architecture, new Vector3(0, 0.038f, 0),
            new Vector3(0.042f, 0.004f, 28.25f), edge);
        for (int side = -1; side <= 1; side += 2) {
            IndustrialBox("White side court guide", architecture, new Vector3(side * 7.8f, 0.038f, 0),
                new Vector3(0.037f, 0.004f, 28.3f), edge);
        }
        for (int end = -1; end <= 1; end += 2) {
            float goalAreaGuideZ = 11.6f;
            IndustrialBox("Goal area guide", architecture, new Vector3(0, 0.038f, end * goalAreaGuideZ),
                new Vector3(15.55f, 0.004f, 0.048f), end < 0 ? cyan : amber);
            IndustrialBox("White end court guide", architecture, new Vector3(0, 0.038f, end * 14.13f),
                new Vector3(15.55f, 0.004f, 0.037f), edge);
        }
    }

    /// <summary>
    /// Uses the dedicated floor texture when Resources provides one, and otherwise keeps the
    /// texture passed in. It then builds four wear variants and tiles a 7 by 13 grid of plates,
    /// each with four bolts.
    /// </summary>
    void BuildReferenceFloor(Transform architecture, Texture2D steelTexture) {
        steelTexture = Resources.Load<Texture2D>("Art/ArenaFloorSteel") ?? steelTexture;
        // Bright, shallow plates with well-separated broad bevels sell scale.
        Material plate = EnclosureSteel(floor, "Flat machined court plates", steelTexture,
            3.6139998f, 3.5327501f);
        plate.SetColor("_BaseColor", new Color(1.30f, 1.30f, 1.30f));
        plate.SetFloat("_Metallic", 0.88f); plate.SetFloat("_Smoothness", 0.86f);
        plate.SetFloat("_SmoothnessRemapMin", 0.48f); plate.SetFloat("_SmoothnessRemapMax", 0.78f);
        HDMaterial.ValidateMaterial(plate);
        // Each variant copies the tuned plate, shifts the base map offset by (0.23 i, 0.37 i) and
        // darkens step by step. Tone runs 1.30, 1.275, 1.25, 1.225 and smoothness runs 0.86 down
        // to 0.815.
        Material[] variants = new Material[4];
        for (int i = 0; i < variants.Length; i++) {
            variants[i] = new Material(plate) { name = "Court plate wear " + i };
            ownedMaterials.Add(variants[i]);
            variants[i].SetTextureOffset("_BaseColorMap", new Vector2(i * 0.23f, i * 0.37f));
            float tone = 1.30f - i * 0.025f;
            variants[i].SetColor("_BaseColor", new Color(tone, tone, tone));
            variants[i].SetFloat("_Smoothness", 0.86f - i * 0.015f);
            HDMaterial.ValidateMaterial(variants[i]);
        }
        // With a pitch of 2.25 by 2.2 and plates of 2.224 by 2.174, adjacent plates leave a 0.026
        // seam. The 91 plates cover about x = ±7.86 and z = ±14.29.
        for (int z = -6; z <= 6; z++) {
            for (int x = -3; x <= 3; x++) {
                Vector3 plateCenter = new Vector3(x * 2.25f, 0.018f, z * 2.2f);
                IndustrialBox("Machined court plate", architecture, plateCenter, new Vector3(2.224f, 0.022f, 2.174f),
                    variants[(z + x * 3 + 15) % variants.Length]);
                foreach (int xs in new[] { -1, 1 }) {
                    foreach (int zs in new[] { -1, 1 }) {
                        // The bolt offsets of ±1.03 and ±1 stay inside the plate's half extents of
                        // 1.112 and 1.087.
                        Vector3 fastener = plateCenter + new Vector3(xs * 1.03f, 0.014f, zs * 1f);
                        IndustrialBox("Recessed court bolt", architecture, fastener, new Vector3(0.062f, 0.006f, 0.062f), deep);
                        IndustrialBox("Court bolt cap", architecture, fastener + Vector3.up * 0.003f,
                            new Vector3(0.027f, 0.003f, 0.027f), brightSteel);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one wall in the wall's local space: x runs along the wall centred on 0, y is height
    /// from the floor, and +z faces the arena. The width is split into near-2.7 panels, and each
    /// panel gets armor rows, beams, a vent cassette, a rib on its left seam, two lamps and rivets.
    /// </summary>
    void BuildIndustrialWall(Transform wall, float width, Material wallArmor, Material lowerArmor,
        Material hazardPaint, Material wallLampHousing, Material wallLampGlass,
        Material wornWallSteel, Material wallBeamSteel, Material wallJointSteel,
        Material darkMachinedEdge, Material wallCyan, Material wallAmber,
        Material lampCyan, Material lampAmber) {
        IndustrialBox("Dark enclosure backing", wall, new Vector3(0, 3.3f, -0.35f), new Vector3(width, 6.6f, 0.38f), deep);
        // RoundToInt sets the panel count, then panelWidth spreads the exact width over it: 29.6
        // gives 11 panels of 2.691 and 18.2 gives 7 of 2.6. Widths below 1.35 round to zero
        // panels, and the division then gives an infinite panelWidth.
        int panelCount = Mathf.RoundToInt(width / 2.7f); float panelWidth = width / panelCount;
        for (int panel = 0; panel < panelCount; panel++) {
            // Centres the panel row on x = 0. For 7 panels of 2.6, panel 0 sits at -7.8 and panel
            // 6 at +7.8.
            float x = (panel - (panelCount - 1) * 0.5f) * panelWidth;
            for (int row = 0; row < 3; row++) {
                // Three armor rows at y = 1.85, 3.57 and 5.29. Each is 1.66 tall, so rows are
                // separated by 0.06.
                float y = 1.85f + row * 1.72f;
                IndustrialBox("Scratched wall armor", wall, new Vector3(x, y, -0.12f), new Vector3(panelWidth - 0.16f, 1.66f, 0.2f), wallArmor);
                IndustrialBox("Panel machined upper lip", wall, new Vector3(x, y + 0.82f, -0.004f), new Vector3(panelWidth - 0.18f, 0.026f, 0.018f), brightSteel);
            // Mounting fasteners are recessed into deliberately metallic armor for
            // stronger top/side contact shadows and readable scale under bloom.
                foreach (int boltSide in new[] { -1, 1 }) {
                    Vector3 bolt = new Vector3(x + boltSide * (panelWidth * 0.5f - 0.23f), y + 0.69f, 0.003f);
                    IndustrialBox("Panel bolt recess", wall, bolt, new Vector3(0.1f, 0.1f, 0.025f), deep);
                    IndustrialBox("Panel bolt head", wall, bolt + Vector3.forward * 0.017f, new Vector3(0.05f, 0.05f, 0.012f), brightSteel);
                }
            }
            // Even-indexed panels get the hazard inset, so an 11-panel wall has six insets and a
            // 7-panel wall has four.
            if (panel % 2 == 0) {
                IndustrialBox("Hazard inset backing", wall, new Vector3(x, 1.58f, 0.14f), new Vector3(panelWidth - 0.45f, 0.26f, 0.02f), deep);
        // Shallow angled chevron marks rather than a dense pinstripe cluster.
                for (int stripe = 0; stripe < 6; stripe++) {
                    // (stripe - 2.5) runs from -2.5 to 2.5, so the six stripes sit symmetrically
                    // about the panel centre. Each stripe is tilted -28 degrees about z.
                    IndustrialBox("Amber hazard stripe", wall, new Vector3(x + (stripe - 2.5f) * (panelWidth - 0.62f) / 6, 1.58f, 0.157f), new Vector3(0.11f, 0.21f, 0.006f), hazardPaint).localRotation = Quaternion.Euler(0, 0, -28);
                }
            }
        // Deep upper and lower beams add a second layer of weld-like relief
        // around the clean vertical panel seams, readable from a fixed side view.
            IndustrialBox("Wall middle armor beam", wall, new Vector3(x, 3f, 0.055f), new Vector3(panelWidth - 0.15f, 0.11f, 0.2f), wallBeamSteel);
            IndustrialBox("Wall middle bright bevel", wall, new Vector3(x, 3.06f, 0.16f), new Vector3(panelWidth - 0.22f, 0.017f, 0.018f), darkMachinedEdge);
            IndustrialBox("Wall upper bevel", wall, new Vector3(x, 6.1f, 0.01f), new Vector3(panelWidth - 0.1f, 0.1f, 0.17f), wallBeamSteel);
            IndustrialBox("Wall lower armor panel", wall, new Vector3(x, 0.87f, 0.055f), new Vector3(panelWidth - 0.3f, 1.45f, 0.16f), lowerArmor);
            IndustrialBox("Wall vent cassette recess", wall, new Vector3(x, 0.78f, 0.158f), new Vector3(panelWidth * 0.62f, 0.46f, 0.035f), deep);
            IndustrialBox("Wall vent cassette upper rim", wall, new Vector3(x, 1.01f, 0.182f), new Vector3(panelWidth * 0.64f, 0.035f, 0.035f), darkMachinedEdge);
            IndustrialBox("Wall vent cassette lower rim", wall, new Vector3(x, 0.55f, 0.182f), new Vector3(panelWidth * 0.64f, 0.035f, 0.035f), darkMachinedEdge);
            foreach (int ventSide in new[] { -1, 1 }) {
                IndustrialBox("Wall vent cassette side frame", wall, new Vector3(x + ventSide * panelWidth * 0.32f, 0.78f, 0.201f), new Vector3(0.045f, 0.49f, 0.055f), metal);
            }
            for (int slot = 0; slot < 6; slot++) {
                IndustrialBox("Wall ventilation slot", wall, new Vector3(x, 0.63f + slot * 0.06f, 0.192f), new Vector3(panelWidth * 0.54f, 0.018f, 0.012f), metal);
            }
            // The rib sits on each panel's negative-x seam, so n panels give n ribs, the first at
            // -width / 2.
            IndustrialBox("Heavy structural rib", wall, new Vector3(x - panelWidth * 0.5f, 3.25f, 0.13f), new Vector3(0.24f, 6.5f, 0.39f), wornWallSteel);
            IndustrialBox("Rib machined face", wall, new Vector3(x - panelWidth * 0.5f, 3.25f, 0.34f), new Vector3(0.12f, 6.35f, 0.035f), wornWallSteel);
            foreach (int ribSide in new[] { -1, 1 }) {
                IndustrialBox("Rib bright bevel", wall, new Vector3(x - panelWidth * 0.5f + ribSide * 0.105f, 3.25f, 0.34f), new Vector3(0.018f, 6.3f, 0.035f), darkMachinedEdge);
            }
            foreach (float level in new[] { 0.45f, 3f, 5.9f }) {
                // The 45 degree z rotation turns the square bracket into a diamond at each of the
                // three rib levels.
                IndustrialBox("Rib chamfered joint bracket", wall, new Vector3(x - panelWidth * 0.5f, level, 0.33f), new Vector3(0.3f, 0.3f, 0.12f), wallJointSteel).localRotation = Quaternion.Euler(0, 0, 45);
                IndustrialBox("Rib bracket bolt recess", wall, new Vector3(x - panelWidth * 0.5f, level, 0.4f), new Vector3(0.13f, 0.13f, 0.025f), deep);
                IndustrialBox("Rib bracket bolt head", wall, new Vector3(x - panelWidth * 0.5f, level, 0.42f), new Vector3(0.07f, 0.07f, 0.014f), darkMachinedEdge);
            }
// Lights are embedded in visible metal housings and project tightly
        // colour-matched recessed accents rather than exposed toy-like cylinders.
            BuildWallLamp(wall, "Cyan", x - panelWidth * 0.5f + 0.29f, 3.65f, lampCyan, wallLampHousing, wallLampGlass, darkMachinedEdge);
            BuildWallLamp(wall, "Amber", x + panelWidth * 0.33f, 2.18f, lampAmber, wallLampHousing, wallLampGlass, darkMachinedEdge);
            foreach (float rivetY in new[] { 0.22f, 1.5f, 5.9f }) {
                foreach (int rivetSide in new[] { -1, 1 }) {
                    Vector3 rivet = new Vector3(x + rivetSide * (panelWidth * 0.5f - 0.24f), rivetY, 0.025f);
                    IndustrialBox("Wall bolt socket", wall, rivet, new Vector3(0.095f, 0.095f, 0.032f), deep);
                    IndustrialBox("Wall bolt cap", wall, rivet + Vector3.forward * 0.023f, new Vector3(0.049f, 0.049f, 0.017f), brightSteel);
                }
            }
            // Indices with remainder 1 get a numeral: panels 1, 4, 7 and 10 on an 11-panel wall,
            // and panels 1 and 4 on a 7-panel wall.
            if (panel % 3 == 1) {
// A single recessed numeral gives scale continuity with the others.
                Transform numeral = Group("Arena identification", wall);
                numeral.localPosition = new Vector3(x, 4.02f, 0.015f);
                TextMesh marking = new GameObject("Arena 09 marking").AddComponent<TextMesh>();
                marking.transform.SetParent(numeral, false); marking.text = "09"; marking.fontSize = 96; marking.characterSize = 0.047f;
                marking.anchor = TextAnchor.MiddleCenter; marking.color = new Color(0.64f, 0.67f, 0.68f);
                // A TextMesh reads correctly when viewed along its local +Z. Turning it 180
                // degrees makes the text readable from the arena side, which faces +z.
                marking.transform.localRotation = Quaternion.Euler(0, 180, 0);
            }
        }
    // Eye-level accent rail and a lower, warmer rail. They only illuminate nearby
        // panels; no side wall becomes a brightly glowing rectangle.
        IndustrialBox("Wall recessed cyan rail", wall, new Vector3(0, 1.36f, 0.22f), new Vector3(width - 0.2f, 0.052f, 0.042f), wallCyan);
        IndustrialBox("Wall recessed amber rail", wall, new Vector3(0, 0.16f, 0.22f), new Vector3(width - 0.2f, 0.04f, 0.04f), wallAmber);
    }

    /// <summary>
    /// The lamp layers stack forward in z: the housing face is at about 0.43, then the glass at
    /// 0.437, the rims at 0.45 and the lens at 0.451. Each layer therefore sits in front of the one
    /// behind it.
    /// </summary>
    void BuildWallLamp(Transform wall, string colorName, float x, float y, Material lens,
        Material housing, Material glass, Material rim) {
        // Only the exact string "Cyan" gets the 1.05 height. Any other name, amber included, gets
        // 0.82, and the glass and lens heights shrink from whichever height is chosen.
        float height = colorName == "Cyan" ? 1.05f : 0.82f;
        IndustrialBox("Wall lamp housing", wall, new Vector3(x, y, 0.365f), new Vector3(0.3f, height, 0.13f), housing);
        IndustrialBox("Wall lamp black glass", wall, new Vector3(x, y, 0.437f), new Vector3(0.2f, height - 0.13f, 0.018f), glass);
        IndustrialBox("Wall lamp machined upper rim", wall, new Vector3(x, y + height * 0.5f - 0.03f, 0.45f), new Vector3(0.3f, 0.035f, 0.025f), rim);
        IndustrialBox("Wall lamp machined lower rim", wall, new Vector3(x, y - height * 0.5f + 0.03f, 0.45f), new Vector3(0.3f, 0.035f, 0.025f), rim);
        IndustrialBox(colorName + " wall lamp lens", wall, new Vector3(x, y, 0.451f), new Vector3(0.085f, height - 0.26f, 0.012f), lens);
        foreach (int rimSide in new[] { -1, 1 }) {
            IndustrialBox("Wall lamp machined side rim", wall, new Vector3(x + rimSide * 0.132f, y, 0.45f), new Vector3(0.035f, height - 0.07f, 0.025f), rim);
            IndustrialBox("Wall lamp mounting lug", wall, new Vector3(x + rimSide * 0.205f, y, 0.34f), new Vector3(0.07f, 0.14f, 0.1f), rim);
        }
    }
    /// <summary>
    /// Counts a rig only when its slot is filled and its own GameObject is active (activeSelf),
    /// regardless of its parents' state. It loops over the whole medicRigs array rather than
    /// MedicCount.
    /// </summary>
    public int ActiveMedicCount {
        get { int count = 0; for (int i = 0; i < medicRigs.Length; i++) if (medicRigs[i] != null && medicRigs[i].gameObject.activeSelf) count++; return count; }
    }

    /// <summary>
    /// Ids outside 0 to PlayerCount - 1 return Vector3.zero, which callers cannot tell apart from a
    /// real patient position at the origin.
    /// </summary>
    public Vector3 MedicPatientPosition(int playerId) {
        if (playerId < 0 || playerId >= PlayerCount) return Vector3.zero;
        return medicPatientPositions[playerId];
    }

    void ResetMedics() {
        // The null-conditional call lets this run before BuildMedics has filled medicRigs, while
        // still clearing each captured flag.
        for (int i = 0; i < MedicCount; i++) { medicCaptured[i] = false; medicRigs[i]?.gameObject.SetActive(false); }
    }

    /// <summary>
    /// Each rig is parented to this view's transform, not to architecture. Rig, stretcher and bed
    /// references go into the parallel medic arrays at the same index.
    /// </summary>
    void BuildMedics() {
        for (int i = 0; i < MedicCount; i++) {
            Transform rig = Group("Medical extraction rig", transform); medicRigs[i] = rig;
            Transform stretcher = Group("Hover stretcher", rig);
            stretcher.localPosition = new Vector3(0, -0.11f, 0);
            medicStretchers[i] = stretcher;
            Box("Carbon patient pad", stretcher, new Vector3(0, 0.62f, 0), new Vector3(0.78f, 0.12f, 2.42f), dark);
            medicBeds[i] = Box("Chrome stretcher bed", stretcher, new Vector3(0, 0.7f, 0), new Vector3(0.82f, 0.055f, 2.5f), brightSteel);
            for (int side = -1; side <= 1; side += 2) {
                Box("Stretcher chrome rail", stretcher, new Vector3(side * 0.46f, 0.78f, 0), new Vector3(0.055f, 0.12f, 2.58f), white);
                Box("Stretcher cyan restraint", stretcher, new Vector3(side * 0.15f, 0.79f, -0.48f), new Vector3(0.56f, 0.035f, 0.1f), cyan);
                Box("Stretcher green restraint", stretcher, new Vector3(side * 0.15f, 0.79f, 0.5f), new Vector3(0.56f, 0.035f, 0.1f), pickupGreen);
                // BuildMedicRobot runs once per side value, giving two robots per rig. Both attach
                // to the rig rather than the stretcher.
                BuildMedicRobot(rig, side);
            }
            // Rigs start hidden, so ActiveMedicCount reads 0 straight after building until other
            // code activates a rig.
            rig.gameObject.SetActive(false);
        }
    }
}
}
