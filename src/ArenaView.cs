/*
 * Builds the arena's fixed scenery: a goal at each end, side walkways with stepped seating, end
 * aprons and boards, and an overhead array of emissive LED panels with rectangle area lights. It
 * also builds the beveled panel meshes and the tiled steel materials used for enclosure boxes.
 * Each build method loops over a ±1 side or sign, so both halves come from one code path, and
 * passes the arena transform as parent to the Box, Bar, GoalTube and Sphere helpers. The negative
 * z end is tinted cyan and the positive end amber. InitializeIndustrialMesh needs bevelMesh set
 * and must run before IndustrialBox, which reads the mesh it produces.
 */
using UnityEngine; using System.Collections.Generic;
using UnityEngine.Rendering.HighDefinition;

namespace RalbeLor { public sealed partial class ArenaView : MonoBehaviour {
/// <summary>
/// Filled by InitializeIndustrialMesh; until it runs both are null, and IndustrialBox would assign
/// a null mesh.
/// </summary>
Mesh industrialPanelMesh, goalHousingMesh;
const int MedicCount = 18;
bool crowdQaStaticFound, crowdQaStaticHidden; int crowdQaHiddenEnabledCount; bool crowdQaFullRate, crowdQaFreezePose;
const int PlayerCount = 18; const float FloorY = 0f;
Transform fixedGeometryParent; Athlete[] athletes; Athlete[] rosterPreview; PlayerState[] rosterPreviewStates; Burst[] bursts;
Transform ball, ballCore, ballShadow, selectRing; LineRenderer ballTrail; Transform ballLocator; Renderer ballLocatorLight; Material ballLocatorNormal, ballLocatorCharged;
float ballTransferRemaining; Vector3 ballTransferOffset; Vector3 lastBallTarget; Texture2D ballTrailTexture; Material ballSteel, chargedBallSteel;
/// <summary>
/// bevelMesh is the source that InitializeIndustrialMesh clones and reshapes, so it must be
/// assigned before that call.
/// </summary>
Transform gameCameraTransform; Vector3 cameraTarget; Mesh bevelMesh, armorMesh; Cubemap reflectionMap;
Material metal, dark, deep, edge, cyan, amber, white, glass, red, blue, floor, copper, shadow, gold, brightSteel, trim, injuryRed, athleteSteel, athleteTrim;
float showTime, trailClock; Vector3 lastBallTrailHead; bool ballTrailVisible, showcase, chargeVisual;
Vector2 previousBallPosition; float previousBallHeight; int previousBallOwner; bool hasPreviousStep;
/// <summary>
/// BuildArenaPerimeter narrows the seating only when meshyCrowdCatalog has exactly 24 entries.
/// </summary>
MeshyMatchCatalog meshyCatalog; MeshyCrowdCatalog meshyCrowdCatalog;
/// <summary>
/// sign is -1 or 1 and picks the end. The negative end uses cyan. mouthZ is the goal mouth's z position,
/// and backZ is the rear frame's z position.
/// </summary>
void BuildPremiumGoal(Transform arena, int sign){ Material teamLight=sign<0?cyan:amber; float mouthZ=sign*14.6f; float backZ=sign*15.62f;
// All goal parts take their z from sign, so the same offsets mirror onto the other end, e.g. sign
// -1 puts the foundation at z -15.12.
Box("Goal recessed foundation",arena,new Vector3(0,-0.035f,sign*15.12f),new Vector3(3.22f,.16f,1.4f),dark);
Box("Goal floor throat",arena,new Vector3(0,.052f,sign*14.77f),new Vector3(2.42f,.035f,.22f),trim);
Box("Goal threshold chrome",arena,new Vector3(0,.076f,sign*14.68f),new Vector3(2.4f,.012f,.035f),brightSteel);
// x = ±1.29 is the shared upright line; the crossbars and corner joints further down reuse this
// value so their ends meet the uprights.
for(int side=-1;side<=1;side+=2){ float x=side*1.29f;
 Box("Goal side chassis",arena,new Vector3(side*1.44f,.52f,sign*15.12f),new Vector3(.18f,1.04f,1.26f),deep);
 Box("Goal side armor",arena,new Vector3(side*1.52f,.54f,sign*15.12f),new Vector3(.07f,.85f,1.08f),metal);
 Box("Goal side signal recess",arena,new Vector3(side*1.565f,.62f,sign*14.87f),new Vector3(.015f,.54f,.46f),teamLight);
 // The front upright rises to 1.36 and the rear one to 1.28, so the roof rail between them slopes
 // down toward the back.
 GoalTube("Rounded chrome upright",arena,new Vector3(x,.08f,mouthZ),new Vector3(x,1.36f,mouthZ),.12f,brightSteel);
 GoalTube("Rear structural upright",arena,new Vector3(x,.08f,backZ),new Vector3(x,1.28f,backZ),.075f,metal);
 GoalTube("Roof return rail",arena,new Vector3(x,1.36f,mouthZ),new Vector3(x,1.28f,backZ),.07f,metal);
 Box("Foot anchor",arena,new Vector3(x,.105f,mouthZ),new Vector3(.25f,.11f,.28f),trim);
 Box("Anchor steel cap",arena,new Vector3(x,.17f,mouthZ),new Vector3(.15f,.025f,.16f),metal);
 for(int d=0;d<2;d++) Box("Goal side net post",arena,new Vector3(side*1.265f,.68f,sign*(14.9f+d*.5f)),new Vector3(.012f,1.18f,.012f),trim);
 // Four side strands at heights 0.25, 0.5, 0.75 and 1.0 run from just inside the mouth back to the
 // rear frame.
 for(int h=1;h<5;h++) Bar("Goal side net strand",arena,new Vector3(side*1.265f,h*.25f,sign*14.79f),new Vector3(side*1.265f,h*.25f,backZ),.012f,metal);
 for(int b=0;b<3;b++) Box("Side housing fastener",arena,new Vector3(side*1.568f,.24f+b*.31f,sign*15.48f),new Vector3(.012f,.045f,.045f),brightSteel); }
GoalTube("Rounded chrome crossbar",arena,new Vector3(-1.29f,1.36f,mouthZ),new Vector3(1.29f,1.36f,mouthZ),.12f,brightSteel);
GoalTube("Rear roof crossbar",arena,new Vector3(-1.29f,1.28f,backZ),new Vector3(1.29f,1.28f,backZ),.07f,metal);
// Each knuckle is added to fixedGeometry here, matching the tubes that GoalTube records itself.
for(int side=-1;side<=1;side+=2){ var knuckle=Sphere("Chrome corner joint",arena,new Vector3(side*1.29f,1.36f,mouthZ),Vector3.one*.13f,brightSteel); fixedGeometry.Add(knuckle.gameObject); }
Box("Signal in crossbar recess",arena,new Vector3(0,1.435f,mouthZ),new Vector3(2.1f,.014f,.045f),teamLight);
Box("Rear goal plinth",arena,new Vector3(0,.09f,backZ),new Vector3(2.65f,.17f,.2f),dark);
// Continuous rear and roof net.
for(int i=-5;i<=5;i++){float x=i*.22f;Bar("Rear net vertical",arena,new Vector3(x,.15f,backZ-sign*.035f),new Vector3(x,1.25f,backZ-sign*.035f),.012f,metal);Bar("Roof net longitudinal",arena,new Vector3(x,1.31f,sign*14.79f),new Vector3(x,1.25f,backZ-sign*.035f),.011f,trim);}
// Five rear rows at 0.21 m steps (0.21 to 1.05) sit 0.035 m in front of the rear frame, on the
// same plane as the rear verticals.
for(int i=1;i<6;i++)Bar("Rear net horizontal",arena,new Vector3(-1.2f,i*.21f,backZ-sign*.035f),new Vector3(1.2f,i*.21f,backZ-sign*.035f),.012f,metal);
// Transverse roof strands at z 14.91, 15.19 and 15.47 drop 0.02 m each, following the longitudinal
// roof strands' fall from 1.31 to 1.25.
for(int i=0;i<3;i++)Bar("Roof net transverse",arena,new Vector3(-1.2f,1.31f-i*.02f,sign*(14.91f+i*.28f)),new Vector3(1.2f,1.31f-i*.02f,sign*(14.91f+i*.28f)),.011f,trim);
}
/// <summary>
/// Lays out mirrored side walkways and seating for x &lt; 0 and x &gt; 0, then mirrored end aprons
/// and boards for z &lt; 0 and z &gt; 0.
/// </summary>
void BuildArenaPerimeter(Transform arena){
for(int side=-1;side<=1;side+=2){
 Box("Continuous maintenance deck",arena,new Vector3(side*9.1f,1.66f,0),new Vector3(2.05f,.15f,30.8f),deep);
 Box("Walkway inner edge",arena,new Vector3(side*8.15f,1.76f,0),new Vector3(.06f,.06f,30.8f),brightSteel);
 Box("Walkway outer beam",arena,new Vector3(side*10.08f,1.6f,0),new Vector3(.2f,.26f,31.2f),metal);
 // One grate slot per metre over 31 positions; wall cassettes skip the two end metres (-14 to 14),
 // and every fifth one (C# gives -10 % 5 == 0 as well) uses metal instead of trim.
 for(int i=-15;i<=15;i++){Box("Deck grate slot",arena,new Vector3(side*9.1f,1.744f,i),new Vector3(1.75f,.008f,.055f),metal);
  if(i>=-14&&i<=14)Box("Inset wall cassette",arena,new Vector3(side*8.04f,.43f,i),new Vector3(.018f,.49f,.82f),i%5==0?metal:trim);}
 // Rail sockets and stanchions share the 2 m spacing from -14 to 14, giving 15 per side under the
 // continuous handrail at 2.55.
 for(int i=-14;i<=14;i+=2){Box("Rail socket",arena,new Vector3(side*10.1f,1.87f,i),new Vector3(.23f,.22f,.22f),dark);
  Bar("Outer safety stanchion",arena,new Vector3(side*10.1f,1.78f,i),new Vector3(side*10.1f,2.55f,i),.055f,brightSteel);}
 // Seven rakers, 4 m apart, each run from the deck edge up under the top seating row.
 for(int i=-12;i<=12;i+=4){Bar("Raker under seating",arena,new Vector3(side*9.97f,1.48f,i),new Vector3(side*13.45f,3.18f,i),.15f,metal);
  Box("Raker foot",arena,new Vector3(side*10.43f,0.9f,i),new Vector3(.4f,1.65f,.33f),dark);}
 // Each of the four steps moves 0.73 m outward and 0.43 m up; step 0 on side 1 sits at x 10.72 and
 // height 1.9.
 for(int step=0;step<4;step++){float x=side*(10.72f+step*.73f),h=1.9f+step*.43f;
  // cap is about 0.615; when the crowd catalog is present every seating width is multiplied by it.
  bool crowd=meshyCrowdCatalog!=null&&meshyCrowdCatalog.Entries!=null&&meshyCrowdCatalog.Entries.Length==24;float cap=.52f/.845f;
  // With a crowd, step 0 on side 1 gives seatX of about 10.806 and a nose at about 10.745, on the
  // outer side; without one, seatX stays 10.72 and the nose moves inward to 10.40.
  float seatX=crowd?x+side*.14f*cap:x,nose=crowd?x+side*.04f*cap:x-side*.32f;
  Box("Stepped seating riser",arena,new Vector3(seatX,h-.18f,0),new Vector3(crowd?.42f*cap:.78f,.4f,30.5f),dark);Box("Stepped seating tread",arena,new Vector3(seatX,h+.03f,0),new Vector3(crowd?.44f*cap:.8f,.08f,30.5f),metal);
  Box("Seat front detail",arena,new Vector3(nose,h+.1f,0),new Vector3(.035f,.035f,30.3f),trim);
  // The 14 bay dividers stay centred on x rather than seatX, so with a crowd they sit slightly
  // inside the narrowed treads.
  for(int bay=-13;bay<=13;bay+=2)Box("Seating bay divider",arena,new Vector3(x,h+.12f,bay),new Vector3(crowd?.44f*cap:.64f,.12f,.055f),deep);}
 Box("Upper seating parapet",arena,new Vector3(side*13.6f,3.52f,0),new Vector3(.22f,.9f,31.2f),dark);Box("Upper parapet cap",arena,new Vector3(side*13.6f,4,0),new Vector3(.26f,.07f,31.3f),brightSteel);
 Bar("Continuous outer handrail",arena,new Vector3(side*10.1f,2.55f,-15.2f),new Vector3(side*10.1f,2.55f,15.2f),.065f,metal);}
// board repeats the goal's colour rule, so each end's signal strips match its goal lights.
for(int side=-1;side<=1;side+=2){var board=side<0?cyan:amber;
 Box("End maintenance apron",arena,new Vector3(0,0.008f,side*16.25f),new Vector3(27.6f,.045f,2.8f),deep);
 // Thirteen 2.05 m plates on a 2.12 m pitch leave 0.07 m gaps; each chrome seam sits at a plate's
 // negative-x edge.
 for(int i=-6;i<=6;i++){float x=i*2.12f;Box("End apron brushed steel plate",arena,new Vector3(x,.041f,side*16.25f),new Vector3(2.05f,.014f,2.6f),metal);
  Box("End apron plate chrome seam",arena,new Vector3(x-1.02f,.052f,side*16.25f),new Vector3(.018f,.008f,2.42f),trim);
  for(int n=-1;n<=1;n+=2)Box("End apron flush fastener",arena,new Vector3(x+n*.86f,.055f,side*17.35f),new Vector3(.04f,.007f,.04f),brightSteel);}
 Box("End raised service tread",arena,new Vector3(0,.1f,side*17.12f),new Vector3(27.6f,.08f,.94f),trim);Box("End service tread chrome nosing",arena,new Vector3(0,.145f,side*16.67f),new Vector3(27.5f,.025f,.045f),brightSteel);Box("End apron chrome edge",arena,new Vector3(0,.145f,side*17.56f),new Vector3(27.5f,.025f,.035f),brightSteel);
 for(int n=-1;n<=1;n+=2){Box("End service panel",arena,new Vector3(n*5.5f,.054f,side*16.05f),new Vector3(2.15f,.008f,.75f),trim);for(int i=-3;i<=3;i++)Box("End service grate",arena,new Vector3(n*5.5f,.063f,side*(16.05f+i*.09f)),new Vector3(1.9f,.008f,.025f),metal);
  Box("End apron inset team guide",arena,new Vector3(n*6.8f,.058f,side*16.5f),new Vector3(8.9f,.008f,.022f),board);
  // Each board is centred 4.85 m from the middle and 6.2 m wide, covering |x| from 1.75 to 7.95
  // and leaving the goal opening clear; z = ±14.6 lines up with the goal mouth.
  Box("End board armored base",arena,new Vector3(n*4.85f,.43f,side*14.6f),new Vector3(6.2f,.9f,.32f),dark);
  Box("End board inset",arena,new Vector3(n*4.85f,.51f,side*14.42f),new Vector3(5.9f,.6f,.025f),trim);Box("End board chrome belt",arena,new Vector3(n*4.85f,.84f,side*14.42f),new Vector3(6,.035f,.035f),brightSteel);Box("End board signal",arena,new Vector3(n*4.85f,.22f,side*14.4f),new Vector3(5.75f,.024f,.025f),board);
  // Joints and rivets fall at |x| 2.75, 4.85 and 6.95, the board's middle and near each end.
  for(int i=0;i<3;i++){float x=n*(2.75f+i*2.1f);Box("End board joint",arena,new Vector3(x,.48f,side*14.39f),new Vector3(.08f,.65f,.04f),metal);Box("End board rivet",arena,new Vector3(x,.82f,side*14.36f),new Vector3(.055f,.055f,.018f),brightSteel);}}
}}
/// <summary>
/// A Unity cylinder primitive is 2 units tall along local y, so a y scale of half the length spans
/// from→to exactly; e.g. 0.08 to 1.36 gives length 1.28, scale 0.64 and centre 0.72. The collider
/// is removed, so the tube is visual only.
/// </summary>
void GoalTube(string name,Transform arena,Vector3 from,Vector3 to,float diameter,Material material){var t=GameObject.CreatePrimitive(PrimitiveType.Cylinder);t.name=name;t.transform.SetParent(arena,false);t.transform.localPosition=(from+to)*.5f;t.transform.localRotation=Quaternion.FromToRotation(Vector3.up,to-from);t.transform.localScale=new Vector3(diameter,(to-from).magnitude*.5f,diameter);Object.Destroy(t.GetComponent<Collider>());t.GetComponent<Renderer>().sharedMaterial=material;fixedGeometry.Add(t);}
/// <summary>
/// Three rows (x -5.6, 0, 5.6) by five positions (z -11 to 13 in 6 m steps) make 15 LED panels;
/// each goes on layer 8 and casts no shadow.
/// </summary>
void BuildChromeCeiling(Transform arena){var bulb=Unlit("White stadium LED",Color.white);bulb.SetColor("_EmissiveColor",new Color(1300,1450,1600));for(int side=-1;side<=1;side++)for(int z=-11;z<=13;z+=6){var t=Box("Reflected overhead LED",arena,new Vector3(side*5.6f,6.8f,z),new Vector3(.5f,.055f,1.8f),bulb);t.gameObject.layer=8;var m=t.GetComponent<MeshRenderer>();m.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;}
// Three area lights at z -9, 0 and 9; Euler(90,0,0) turns the light's forward axis to straight
// down. The HDRP light data is added before type, size and intensity in nits are set, and these
// lights add no specular.
for(int z=-9;z<=9;z+=9){var l=new GameObject("Overhead white area light").AddComponent<Light>();l.transform.SetParent(transform,false);l.transform.position=new Vector3(0,6.65f,z);l.transform.rotation=Quaternion.Euler(90,0,0);l.gameObject.AddComponent<HDAdditionalLightData>().affectSpecular=false;l.type=LightType.Rectangle;l.areaSize=new Vector2(4,2.5f);l.lightUnit=UnityEngine.Rendering.LightUnit.Nits;l.intensity=350;l.range=15;l.color=new Color(.9f,.95f,1);l.shadows=LightShadows.None;}}
// Rebuild the bevel mesh onto the 1 m unit cube with narrow chamfers and face UVs.
void InitializeIndustrialMesh(){industrialPanelMesh=Object.Instantiate(bevelMesh);industrialPanelMesh.name="Industrial panels with face UVs";var v=industrialPanelMesh.vertices;var original=(Vector3[])v.Clone();for(int i=0;i<v.Length;i++)for(int c=0;c<3;c++)if(Mathf.Abs(v[i][c])<.49f)v[i][c]=Mathf.Sign(v[i][c])*.496f;
industrialPanelMesh.vertices=v;var t=industrialPanelMesh.triangles;for(int i=0;i<t.Length;i+=3){var a=v[t[i]];var b=v[t[i+1]];var c=v[t[i+2]];if(Vector3.Dot(Vector3.Cross(b-a,c-a),(a+b+c)/3)<0){int k=t[i+1];t[i+1]=t[i+2];t[i+2]=k;}}industrialPanelMesh.triangles=t;industrialPanelMesh.RecalculateNormals();industrialPanelMesh.RecalculateBounds();var n=industrialPanelMesh.normals;var uv=new Vector2[v.Length];for(int i=0;i<v.Length;i++){var normal=n[i];var position=v[i];uv[i]=Mathf.Abs(normal.y)>.7f?new Vector2(position.x+.5f,position.z+.5f):Mathf.Abs(normal.x)>.7f?new Vector2(position.z+.5f,position.y+.5f):new Vector2(position.x+.5f,position.y+.5f);}
// Tangents come from the UVs, so they are recalculated only after the UVs are set. The goal
// housing that follows copies this mesh with its UVs and only stretches the top faces' v by ar;
// for example, top extents (0.4975, 0.492) and equal UV spans give ar ≈ 0.989 × 1.365 ≈ 1.35. If
// no normal had y above 0.99, ext and src would stay zero and ar would not be finite.
industrialPanelMesh.uv=uv;industrialPanelMesh.RecalculateTangents();
// Goal housing: only tiny end bevels, with top UVs rescaled by the actual
// extents so its brushed grain remains isotropic.
goalHousingMesh=Object.Instantiate(industrialPanelMesh);goalHousingMesh.name="Goal housing with narrow end bevels";v=original;for(int i=0;i<v.Length;i++){if(Mathf.Abs(v[i].x)<.49f)v[i].x=Mathf.Sign(v[i].x)*.4975f;for(int c=1;c<3;c++)if(Mathf.Abs(v[i][c])<.49f)v[i][c]=Mathf.Sign(v[i][c])*.492f;}t=goalHousingMesh.triangles;for(int i=0;i<t.Length;i+=3){var a=v[t[i]];var b=v[t[i+1]];var c=v[t[i+2]];if(Vector3.Dot(Vector3.Cross(b-a,c-a),(a+b+c)/3)<0){int k=t[i+1];t[i+1]=t[i+2];t[i+2]=k;}}goalHousingMesh.vertices=v;goalHousingMesh.triangles=t;goalHousingMesh.RecalculateNormals();n=goalHousingMesh.normals;uv=goalHousingMesh.uv;Vector2 ext=Vector2.zero,src=Vector2.zero;for(int i=0;i<v.Length;i++)if(n[i].y>.99f){ext=Vector2.Max(ext,new Vector2(Mathf.Abs(v[i].x),Mathf.Abs(v[i].z)));src=Vector2.Max(src,new Vector2(Mathf.Abs(uv[i].x-.5f),Mathf.Abs(uv[i].y-.5f)));}float ar=ext.y/ext.x*src.x/src.y*1.7062498f/1.25f;for(int i=0;i<uv.Length;i++)if(n[i].y>.99f)uv[i].y=.5f+(uv[i].y-.5f)*ar;goalHousingMesh.uv=uv;goalHousingMesh.RecalculateTangents();goalHousingMesh.RecalculateBounds();}
/// <summary>
/// Box places and scales the object, then its mesh is replaced with the chamfered unit cube, so the
/// chamfers scale with the box.
/// </summary>
Transform IndustrialBox(string name,Transform parent,Vector3 at,Vector3 scale,Material material){var t=Box(name,parent,at,scale,material);t.GetComponent<MeshFilter>().sharedMesh=industrialPanelMesh;return t;}
/// <summary>
/// Each call creates a new material and registers it in ownedMaterials. One texture repeat spans
/// 2.5 m of face height, and the width repeat is scaled by height/width so texels keep their
/// aspect; e.g. a 1024×512 texture on a 5×2.5 face gives scale (1,1). A null texture counts as
/// aspect 1. Normal and mask maps are cleared along with their keywords, and ValidateMaterial lets
/// HDRP update its keywords from the changed properties.
/// </summary>
Material EnclosureSteel(Material template,string name,Texture2D texture,float faceWidth,float faceHeight){var material=new Material(template){name=name};ownedMaterials.Add(material);material.SetTexture("_BaseColorMap",texture);material.SetTexture("_NormalMap",null);material.SetTexture("_MaskMap",null);material.DisableKeyword("_NORMALMAP");material.DisableKeyword("_MASKMAP");float aspect=texture!=null?texture.height/(float)texture.width:1;material.SetTextureScale("_BaseColorMap",new Vector2(faceWidth*aspect/2.5f,faceHeight/2.5f));material.SetTextureOffset("_BaseColorMap",Vector2.zero);HDMaterial.ValidateMaterial(material);return material;}
}}
