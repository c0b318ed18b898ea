/*
 * Builds the stadium around the field from boxes and bars parented to an architecture transform:
 * seated side terraces, side and end walls, banners and roof trusses, plus a crowd that matches
 * the seats. The crowd is either one animated model instance per seat, drawn from a 24-entry
 * catalog, or seven merged static meshes built with CrowdMeshBuilder. Both crowd paths use the
 * same seat grid and skip pattern. The same class also sets up camera previews for the crowd and
 * the roster, exposes per-athlete samples, and has Initialize, which builds everything once and
 * then seeds interpolation from a simulation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace RalbeLor {
public sealed partial class ArenaView : MonoBehaviour {
 /// <summary>
 /// Initialize returns at once when this is non-null, so it also marks that the view has already
 /// been built.
 /// </summary>
 public Camera GameCamera { get; private set; }
 public int ParticipationCount { get; private set; }
 /// <summary>
 /// Side pieces are mirrored across x by side = -1 or +1. Each side has four terraces, each one .43
 /// higher and .73 further out than the last, with 32 seats spaced .9 apart from z = -13.95 to
 /// 13.95. End walls sit at z = ±18.1, and four trusses span the roof.
 /// </summary>
 void BuildStadiumInterior(Transform architecture)
 {
   for (int side=-1; side<=1; side+=2) {
     Box("Continuous side stadium backing",architecture,new Vector3(side*14.3f,4,0),new Vector3(.32f,8,30f),deep);
     for (int rib=0; rib<=8; rib++) Box("Side stadium structural rib",architecture,new Vector3(side*14.14f,4,-14f+rib*3.5f),new Vector3(.2f,8,.18f),metal);
     for (int terrace=0; terrace<4; terrace++) {
       float rowX=side*(10.72f+terrace*.73f),baseY=1.9f+terrace*.43f;
       // This checks only the entry count, while BuildStadiumCrowd also requires every entry to
       // have a model and a material. A full-length catalog with a missing model therefore shrinks
       // the seats but still gets the built figures.
       bool meshyData=meshyCrowdCatalog!=null&&meshyCrowdCatalog.Entries!=null&&meshyCrowdCatalog.Entries.Length==24;
       // With the catalog present, seat widths and depths scale by this factor and heights stay
       // the same; otherwise both scales are 1.
       float seatScale=meshyData?.61538464f:1,spacingScale=meshyData?.61538464f:1;
       // The deck sits half a scaled seat toward the field and .3 below baseY, under the seated
       // models' feet.
       if (meshyData) Box("Meshy crowd terrace foot deck",architecture,new Vector3(rowX-side*.5f*seatScale,baseY+.16f-.46f,0),new Vector3(1.1f*seatScale,.06f,29f),dark);
       for (int seat=0; seat<32; seat++) {
         float z=-13.95f+seat*.9f;
         Box("Individual seat pad",architecture,new Vector3(rowX,baseY+.16f,z),new Vector3(.59f*seatScale,.105f,.67f*spacingScale),dark);
         Box("Individual seat back",architecture,new Vector3(rowX+side*.25f*seatScale,baseY+.38f,z),new Vector3(.105f*seatScale,.39f,.67f*spacingScale),metal);
         Box("Seat chrome lip",architecture,new Vector3(rowX-side*.28f*seatScale,baseY+.22f,z),new Vector3(.025f*seatScale,.025f,.58f*spacingScale),brightSteel);
         // Seats 3, 11, 19 and 27 get a marker, so each terrace has four: cyan on the negative-x
         // side and amber on the positive side.
         if (seat%8==3) Box("Seat team-color marker",architecture,new Vector3(rowX,baseY+.218f,z),new Vector3(.34f*seatScale,.012f,.09f*spacingScale),side<0?cyan:amber);
       }
     }
     // Eight panel bays are centred from z = -12.25 to 12.25 in steps of 3.5.
     for (int panel=0; panel<8; panel++) {
       float z=-12.25f+panel*3.5f;
       Box("Lower side service panel",architecture,new Vector3(side*14,1.45f,z),new Vector3(.035f,1.35f,2.75f),metal); Box("Service panel upper seam",architecture,new Vector3(side*13.97f,2.14f,z),new Vector3(.025f,.035f,2.55f),trim);
       Box("Service panel latch",architecture,new Vector3(side*13.97f,1.45f,z+side*1.08f),new Vector3(.025f,.22f,.045f),brightSteel);
       Box("Recessed side stadium panel",architecture,new Vector3(side*14.15f,6.15f,z),new Vector3(.28f,2.45f,3.15f),deep);
       Box("Side stadium armored rib",architecture,new Vector3(side*14.02f,6.15f,z-1.58f),new Vector3(.42f,2.7f,.16f),metal);
       for (int inset=0; inset<3; inset++) Box("Side panel inset",architecture,new Vector3(side*13.99f,5.42f+inset*.72f,z),new Vector3(.025f,.035f,2.45f),trim);
       Box("Vertical amber stadium beacon",architecture,new Vector3(side*13.95f,6.1f,z+1.2f),new Vector3(.055f,1.45f,.07f),amber);
     }
     Box("Cyan upper stadium fascia",architecture,new Vector3(side*13.94f,7.72f,0),new Vector3(.045f,.07f,29.2f),cyan);
   }
   BuildStadiumCrowd(architecture);
   BuildStadiumBanners(architecture);
   for (int end=-1; end<=1; end+=2) {
     bool startEnd=end<0; var signal=end<0?cyan:amber;
     BuildEndServiceWall(architecture,end,signal);
     var backing=Box("End stadium backing",architecture,new Vector3(0,3.65f,end*18.1f),new Vector3(27.8f,7.3f,.34f),deep);
     var fascia=Box("End upper fascia",architecture,new Vector3(0,7.28f,end*17.88f),new Vector3(27.8f,.12f,.12f),signal);
     // Only the end with end = -1 goes through SetReflectionOnly, which changes the layer and
     // turns off shadow casting; the opposite end keeps its defaults.
     if(startEnd){SetReflectionOnly(backing);SetReflectionOnly(fascia);}
     // Eleven modules run 2.45 apart, centred from x = -12.25 to 12.25.
     for (int panel=-5; panel<=5; panel++) {
       var module=Box("End recessed wall module",architecture,new Vector3(panel*2.45f,3.975f,end*17.9f),new Vector3(2.22f,5.8f,.08f),metal);
       var fixture=Box("End recessed team fixture",architecture,new Vector3(panel*2.45f+1.02f,4.3f,end*17.82f),new Vector3(.035f,1.1f,.025f),signal);
       var seam=Box("End wall horizontal chrome seam",architecture,new Vector3(panel*2.45f,3.18f,end*17.84f),new Vector3(2.05f,.035f,.035f),trim);
       if(startEnd){SetReflectionOnly(module);SetReflectionOnly(fixture);SetReflectionOnly(seam);}
     }
   }
   // Trusses sit at z = -10, -2, 6 and 14. Each one has eight diagonals of 3.45 across the 27.6
   // span, alternating trim and metal.
   for (int truss=0; truss<4; truss++) {
     float z=-10+truss*8;
     StadiumBar("Roof truss upper chord",architecture,new Vector3(-14.5f,8,z),new Vector3(14.5f,8,z),.18f,metal);
     StadiumBar("Roof truss lower chord",architecture,new Vector3(-13.8f,7.35f,z),new Vector3(13.8f,7.35f,z),.11f,dark);
     for (int segment=0; segment<8; segment++) {
       float start=-13.8f+segment*3.45f;
       var beam=StadiumBar("Roof truss diagonal",architecture,new Vector3(start,7.35f,z),new Vector3(start+3.45f,8,z),.065f,(segment%2)==0?trim:metal);
       SetReflectionOnly(beam);
     }
   }
 }
 /// <summary>
 /// Thirteen cassettes are placed 2.12 apart (x = -12.72 to 12.72). Each layer's z is pulled
 /// slightly toward the field so trim, latch, marker and slots sit in front of the cassette face.
 /// </summary>
 void BuildEndServiceWall(Transform architecture,int end,Material signal)
 {
   Box("End service wall low chassis",architecture,new Vector3(0,.52f,end*17.72f),new Vector3(27.6f,1.04f,.22f),deep);
   Box("End service wall chrome cap",architecture,new Vector3(0,1.08f,end*17.72f),new Vector3(27.68f,.08f,.25f),brightSteel);
   Box("End service wall chrome foot",architecture,new Vector3(0,.095f,end*17.57f),new Vector3(27.55f,.045f,.045f),metal);
   for(int cassette=-6;cassette<=6;cassette++){
     float center=cassette*2.12f;
     Box("End service removable cassette",architecture,new Vector3(center,.54f,end*17.57f),new Vector3(2.03f,.86f,.08f),metal);
     Box("End service cassette upper trim",architecture,new Vector3(center,.94f,end*17.515f),new Vector3(1.91f,.024f,.025f),brightSteel);
     Box("End service cassette latch",architecture,new Vector3(center-.77f,.58f,end*17.51f),new Vector3(.045f,.22f,.025f),brightSteel);
     Box("End service recessed team marker",architecture,new Vector3(center,.17f,end*17.51f),new Vector3(1.42f,.018f,.022f),signal);
     for(int slot=0;slot<3;slot++) Box("End service cassette ventilation slot",architecture,new Vector3(center+.4f,.37f+slot*.1f,end*17.514f),new Vector3(.67f,.022f,.018f),deep);
   }
 }
 void BuildStadiumCrowd(Transform architecture)
 {
   // Catalog mode needs exactly 24 entries, each with a model and a material. Otherwise every
   // spectator is built procedurally.
   bool meshy=meshyCrowdCatalog!=null&&meshyCrowdCatalog.Entries!=null&&meshyCrowdCatalog.Entries.Length==24&&!Array.Exists(meshyCrowdCatalog.Entries,e=>e==null||e.Model==null||e.Material==null);
   if(meshy){
     var args=Environment.GetCommandLineArgs();
     bool qa=Array.IndexOf(args,"-qa")>=0;
     // The QA flags are read only in catalog mode and only when -qa is also given. In procedural
     // mode the fields keep their earlier values.
     crowdQaFullRate=qa&&Array.IndexOf(args,"-qaCrowdFullRate")>=0;
     crowdQaFreezePose=qa&&Array.IndexOf(args,"-qaCrowdFreezePose")>=0;
   }
   var clothing=new[]{Lit("Crowd graphite clothing",new Color(.055f,.067f,.075f),.02f,.25f),Lit("Crowd deep teal clothing",new Color(.035f,.135f,.14f),.02f,.25f),Lit("Crowd muted rust clothing",new Color(.19f,.073f,.041f),.02f,.25f)};
   var trousers=Lit("Crowd dark trousers",new Color(.035f,.043f,.052f),.02f,.2f);
   var skin=new[]{Lit("Crowd subdued skin warm",new Color(.22f,.14f,.1f),0f,.18f),Lit("Crowd subdued skin light",new Color(.33f,.23f,.17f),0f,.18f)};
   var details=Lit("Crowd matte hair and facial details",new Color(.018f,.022f,.027f),.01f,.16f);
   // The order of the builders matters: indices 0–2 are clothing, 3 trousers, 4–5 skin, and 6
   // faces and hair. The skin lookup below adds 4 for this reason.
   var builders=new List<CrowdMeshBuilder>(7);
   for(int material=0;material<clothing.Length;material++)builders.Add(new CrowdMeshBuilder("Stadium crowd clothing "+material,clothing[material]));
   var trouserBuilder=new CrowdMeshBuilder("Stadium crowd trousers",trousers);builders.Add(trouserBuilder);
   for(int material=0;material<skin.Length;material++)builders.Add(new CrowdMeshBuilder("Stadium crowd skin "+material,skin[material]));
   var faceBuilder=new CrowdMeshBuilder("Stadium crowd faces and hair",details);builders.Add(faceBuilder);
   int meshyIndex=0;
   for(int side=-1;side<=1;side+=2)for(int terrace=0;terrace<4;terrace++)for(int seat=0;seat<32;seat++){
     // Two of every eight seat residues are left empty, so each terrace gets 24 of 32 spectators,
     // 192 in all. For example, left terrace 0 leaves seats 1, 6, 9, 14 and so on empty, while on
     // the right the offset of 5 empties seats 1, 4, 9, 12 and so on.
     int baseType=side<0?0:1,skip=(seat+terrace*3+baseType*5)%8;if(skip==1||skip==6)continue;
     if(meshy){
       // The index cycles through the catalog, so each of the 24 entries appears eight times.
       int id=meshyIndex%24;var entry=meshyCrowdCatalog.Entries[id];
       // Fans are parented to this view, not to architecture. Their seat position is turned into
       // world space with TransformPoint and is the same point as the centre of the seat pad.
       var fan=UnityEngine.Object.Instantiate(entry.Model,transform);fan.name="Meshy crowd "+entry.Name+" seat "+meshyIndex;
       var motion=fan.AddComponent<MeshyCrowdFan>();
       motion.Initialize(entry,architecture.TransformPoint(new Vector3(side*(10.72f+terrace*.73f),1.9f+terrace*.43f+.16f,-13.95f+seat*.9f)),side,meshyIndex);
       meshyCrowdFans.Add(motion);
       foreach(var renderer in fan.GetComponentsInChildren<SkinnedMeshRenderer>()){
         StadiumCrowdRendererCount++;if(renderer.sharedMesh) StadiumCrowdVertexCount+=renderer.sharedMesh.vertexCount;
       }StadiumSpectatorCount++;meshyIndex++;continue;
     }
     // Identity gives each seat a repeatable variation. For seat 5, terrace 2 on the right side it
     // is 5 + 74 + 149 = 228, so lean is (3876 % 9 - 4) * .018 = .036 and height is .76 + (2508 %
     // 9) * .022 = .892.
     int identity=seat+terrace*37+baseType*149;
     float x=side*(10.72f+terrace*.73f),y=1.9f+terrace*.43f,z=-13.95f+seat*.9f;
     // Lean ranges from -.072 to .072 and height from .76 to .936.
     float lean=(identity*17%9-4)*.018f,height=.76f+identity*11%9*.022f;
     // faceBuilder is the hair and detail builder.
     CrowdMeshBuilder cloth=builders[identity%clothing.Length],leg=trouserBuilder,skinBuilder=builders[4+identity%skin.Length];
     Vector3 shoulder=new Vector3(x+side*lean,y+.38f,z),head=new Vector3(x+side*(lean+.025f),y+.82f*height,z);
     cloth.AddEllipsoid(shoulder,Quaternion.identity,new Vector3(.28f,.19f,.31f));cloth.AddBone(shoulder,head,.3f,.32f);
     // Torso turn is side * (identity % 5 - 2) * 3 degrees, between -6 and 6.
     float torsoWidth=.34f+identity%4*.018f,depth=.39f+identity%3*.025f,turn=side*((identity%5-2)*3);
     cloth.AddEllipsoid(new Vector3(head.x,y+.75f*height,z),Quaternion.Euler(0,turn,0),new Vector3(torsoWidth,.64f*height,depth));
     // Offsets of -side point toward x = 0, so the nose, eyes and mouth face the field.
     var skull=new Vector3(head.x-side*(.012f+identity%3*.012f),y+(1.14f+identity%3*.018f)*height,z);
     skinBuilder.AddEllipsoid(skull,Quaternion.identity,new Vector3(.205f+identity%3*.012f,(.27f+identity%3*.014f)*height,.21f+identity%2*.015f));
     skinBuilder.AddEllipsoid(new Vector3(skull.x-side*.116f,skull.y+.005f,skull.z),Quaternion.identity,new Vector3(.045f,.042f,.04f));
     // Styles 0 and 1 put a cap on top of the skull, and styles 2 and 3 put a taller mass behind
     // it, away from the field.
     int hairStyle=identity%4;
     var hair=hairStyle<2?new Vector3(skull.x+side*.018f,skull.y+.105f*height,skull.z):new Vector3(skull.x+side*.07f,skull.y+.025f*height,skull.z);
     var hairSize=hairStyle<2?new Vector3(.22f,(hairStyle==0?.15f:.12f)*height,hairStyle==0?.22f:.19f):new Vector3(.18f,.24f*height,hairStyle==2?.2f:.17f);
     faceBuilder.AddEllipsoid(hair,Quaternion.identity,hairSize);
     for(int eye=-1;eye<=1;eye+=2)faceBuilder.AddEllipsoid(new Vector3(skull.x-side*.108f,skull.y+.012f*height,skull.z+eye*.047f),Quaternion.identity,new Vector3(.022f,.018f,.016f));
     faceBuilder.AddEllipsoid(new Vector3(skull.x-side*.114f,skull.y-.047f*height,skull.z),Quaternion.identity,new Vector3(.012f,.012f,.047f));
     for(int arm=0;arm<2;arm++){
       float sign=arm==0?-1:1;var root=new Vector3(head.x,head.y+.04f,z+sign*depth*.425f);
       Vector3 elbow,hand;
       // When identity % 12 is 0, the arm whose index equals (identity / 12) % 2 goes up. At 4 or
       // 5 the hands drop in close to the lap. Every other case rests the hands .15 to .225 out
       // from the body.
       if(identity%12==0&&arm==identity/12%2){elbow=root+new Vector3(-side*.035f,.23f*height,sign*.035f);hand=elbow+new Vector3(-side*.025f,.25f*height,sign*.02f);}
       else if(identity%12==4||identity%12==5){elbow=root+new Vector3(-side*.09f,-.17f*height,sign*.035f);hand=new Vector3(elbow.x-side*.13f,y+.35f,z+sign*(.035f+(identity+arm)%3*.02f));}
       else{elbow=root+new Vector3(-side*(.08f+identity%2*.025f),-.18f*height,sign*.025f);float spread=identity%12<4?.15f+(identity+arm)%3*.035f:.19f+(identity+arm)%2*.035f;hand=new Vector3(elbow.x-side*(.1f+identity%3*.025f),y+.35f+identity%2*.025f,z+sign*spread);}
       cloth.AddBone(root,elbow,.12f,.105f);skinBuilder.AddBone(elbow,hand,.074f,.068f);
       skinBuilder.AddEllipsoid(elbow,Quaternion.identity,new Vector3(.079f,.079f,.079f));
     }
     for(int foot=0;foot<2;foot++){
       // The hip sits under the shoulder, the knee .28 toward the field and the heel nearly under
       // the knee, which gives a seated pose.
       float sign=foot==0?-1:1;Vector3 hip=new Vector3(shoulder.x,y+.31f,z+sign*.16f),knee=new Vector3(shoulder.x-side*.28f,y+.27f,z+sign*.18f),heel=new Vector3(knee.x-side*.015f,y+.055f,z+sign*.19f);
       leg.AddBone(hip,knee,.12f,.13f);leg.AddBone(knee,heel,.092f,.095f);
     }
     StadiumSpectatorCount++;meshyIndex++;
   }
   // All seven builders are emitted even in catalog mode, when they received nothing, and
   // AddCrowdMesh returns early on a null mesh.
   for(int i=0;i<builders.Count;i++)AddCrowdMesh(architecture,builders[i]);
 }
 /// <summary>
 /// A dt of zero or less counts a pause skip for every fan and advances none. AdvanceProduction
 /// returns 1 for a pose update and 2 for a hidden skip; other results are not counted. The freeze
 /// flag counts every fan as frozen but is still passed through.
 /// </summary>
 void UpdateMeshyCrowd(float dt){if(dt<=0f){CrowdPauseSkips+=meshyCrowdFans.Count;return;}CrowdLogicalUpdates+=meshyCrowdFans.Count;if(crowdQaFreezePose)CrowdFrozenSkips+=meshyCrowdFans.Count;for(int i=0;i<meshyCrowdFans.Count;i++){int result=meshyCrowdFans[i].AdvanceProduction(dt,crowdQaFullRate,crowdQaFreezePose);if(result==1)CrowdPoseUpdates++;else if(result==2)CrowdHiddenSkips++;}}
 void CheerMeshyCrowd(){for(int i=0;i<meshyCrowdFans.Count;i++)meshyCrowdFans[i].Cheer();}
 void BuildStadiumBanners(Transform architecture)
 {
   // Three banners per side sit at z = -9.2, 0 and 9.2. The trim, stripe and mark step .03, .055
   // and .07 toward the field so they stack. Sections 0 and 2 are cyan and section 1 is amber.
   for(int side=-1;side<=1;side+=2)for(int section=0;section<3;section++){
     float z=-9.2f+section*9.2f,x=side*13.91f;
     Box("Stadium banner dark field",architecture,new Vector3(x,6.25f,z),new Vector3(.045f,1.2f,2.35f),deep);
     Box("Stadium banner upper trim",architecture,new Vector3(x-side*.03f,6.83f,z),new Vector3(.035f,.035f,2.15f),metal);
     Box("Stadium banner lower trim",architecture,new Vector3(x-side*.03f,5.67f,z),new Vector3(.035f,.035f,2.15f),metal);
     Box("Stadium banner team stripe",architecture,new Vector3(x-side*.055f,6.25f,z),new Vector3(.022f,.1f,1.55f),section%2==0?cyan:amber);
     Box("Stadium banner center mark",architecture,new Vector3(x-side*.07f,6.25f,z),new Vector3(.018f,.36f,.22f),trim);
   }
 }
 void AddCrowdMesh(Transform architecture,CrowdMeshBuilder builder)
 {
   var mesh=builder.Build();if(mesh==null)return;
   // A mesh with 60000 or more vertices throws instead of being added.
   if(mesh.vertexCount>=60000)throw new InvalidOperationException("Stadium crowd mesh exceeds the vertex budget: "+mesh.name);
   stadiumCrowdMeshes.Add(mesh);
   var piece=new GameObject(mesh.name);piece.transform.SetParent(architecture,false);
   piece.AddComponent<MeshFilter>().sharedMesh=mesh;piece.AddComponent<MeshRenderer>().sharedMaterial=builder.Material;
   // Each piece is marked static and tracked in fixedGeometry, while the mesh itself goes into
   // stadiumCrowdMeshes.
   piece.isStatic=true;fixedGeometry.Add(piece);
   StadiumCrowdRendererCount++;StadiumCrowdVertexCount+=mesh.vertexCount;
 }
 public void RenderCrowdPreview(int side)
 {
   if(GameCamera==null||gameCameraTransform==null)return;
   // Any side that is not negative, including 0, previews the positive-x stand.
   var direction=side<0?-1:1;
   GameCamera.orthographic=false;GameCamera.fieldOfView=38;
   gameCameraTransform.position=new Vector3(direction*9,6.8f,-7.5f);
   gameCameraTransform.LookAt(new Vector3(direction*14.3f,3.3f,0));
 }
 Transform StadiumBar(string name,Transform parent,Vector3 from,Vector3 to,float width,Material material){
   // The box is centred on the midpoint, and its height is the segment length, rotated so that
   // local up follows from→to. For example, the upper chord runs from x = -14.5 to 14.5, giving
   // length 29 with up turned onto the x axis.
   var b=Box(name,parent,(from+to)*.5f,new Vector3(width,(to-from).magnitude,width),material);
   b.localRotation=Quaternion.FromToRotation(Vector3.up,to-from);SetReflectionOnly(b);return b;
 }
 static void SetReflectionOnly(Transform piece){
   // Names are compared with ordinal StartsWith, so every roof truss bar goes to layer 9 and the
   // other pieces go to layer 8.
   piece.gameObject.layer=piece.name.StartsWith("Roof truss ",StringComparison.Ordinal)?9:8;
   piece.GetComponent<Renderer>().shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
 }
 public void ShowRosterPreview() {
   if(GameCamera==null)return;
   // The preview set is created only once, with one Athlete per roster character. Its last
   // argument is 0 for the first 24 indices and 1 for the rest.
   if(rosterPreview==null){
     rosterPreview=new Athlete[CharacterRoster.Count];rosterPreviewStates=new PlayerState[CharacterRoster.Count];
     for(int i=0;i<CharacterRoster.Count;i++){
       rosterPreview[i]=new Athlete(this,18+i,i<24?0:1);
       rosterPreviewStates[i]=new PlayerState{Id=i,CharacterId=i};
     }
   }
   // The match athletes, select ring and ball parts are hidden so that only the preview set shows
   // from the orthographic camera.
   for(int i=0;i<athletes.Length;i++)athletes[i].SetVisible(false);
   if(selectRing!=null)selectRing.gameObject.SetActive(false);if(ball!=null)ball.gameObject.SetActive(false);if(ballLocator!=null)ballLocator.gameObject.SetActive(false);if(ballShadow!=null)ballShadow.gameObject.SetActive(false);
   ResetBallTrail(ball.position);
   GameCamera.orthographic=true;GameCamera.orthographicSize=8.6f;
   gameCameraTransform.position=new Vector3(0,16,-28);gameCameraTransform.LookAt(Vector3.up*.5f);
 }
 public void RenderRosterPreview(float time,float dt) {
   if(rosterPreview==null)return;
   for(int i=0;i<rosterPreview.Length;i++) {
     // The grid is six columns by rows spaced 3.2, centred on column 2.5 and row 3.5. For example,
     // i = 13 gives col 1, row 2 and position (-3.675, -4.8).
     int col=i%6,row=i/6;
     var position=new Vector2((col-2.5f)*2.45f,(row-3.5f)*3.2f);
     rosterPreview[i].Update(rosterPreviewStates[i],position,Vector2.down,time,dt);
   }
 }
 public Vector3 SampleAthleteMotion(int playerId) => athletes[playerId].MotionSample;
 public Quaternion SampleAthleteRightShoulder(int playerId) => athletes[playerId].RightShoulderRotation;
 public ArenaView.FootSample SampleAthleteFoot(int playerId,bool left) => athletes[playerId].SampleFoot(left);
 public float AthleteUprightAlignment(int playerId) => athletes[playerId].UprightAlignment;
 /// <summary>
 /// Unlike the Sample methods above, which index athletes directly, this one checks bounds and a
 /// null array and returns false for a missing actor.
 /// </summary>
 public bool TryGetMeshyActor(int playerId,out MeshyMatchAthlete actor) { actor=(playerId>=0&&athletes!=null&&playerId<athletes.Length)?athletes[playerId].Meshy:null; return actor!=null; }
 public void Initialize(MatchSimulation simulation) {
  if(GameCamera!=null)return;
  // Meshes and materials are made before BuildArena, and the athlete catalog is loaded only when
  // enabled and before BuildAthletes. The camera is built last, so a failed build can be retried.
  bevelMesh=MakeBevelMesh();armorMesh=MakeArmorMesh();CreateMaterials();BuildArena();if(GameApp.MeshyAthletesEnabled)meshyCatalog=Resources.Load<MeshyMatchCatalog>("MeshyMatch/Team");BuildAthletes();BuildBall();BuildPickups();BuildMedics();BuildBursts();BuildCamera();
  ResetInterpolation(simulation);Render(simulation,0,1);
 }
 public void SetShowcase(bool enabled) {
  // Showcase switches to an orthographic camera with size 27.7875 and sets its field of view to
  // 42; otherwise the values are 5.6 and 32.91. Without a camera, only the flag changes.
  showcase=enabled;if(enabled&&ballTrail!=null)ResetBallTrail(ball.position);if(GameCamera!=null) {GameCamera.orthographic=enabled;GameCamera.orthographicSize=enabled?27.7875f:5.6f;GameCamera.fieldOfView=enabled?42:32.91f;}
 }
 public void ResetInterpolation(MatchSimulation simulation) {
  // The current simulation step is captured as the previous one, so the next interpolation starts
  // with no jump. Medics and the ball transfer state are cleared as well.
  ResetMedics();lastBallAttachment=-2;ballTransferRemaining=0f;ballTransferOffset=Vector3.zero;CaptureSimulationStep(simulation);
  if(ball!=null)ResetBallTrail(ball.position);
  // This is bounded by both the athlete count and the player count, so a mismatch cannot run past
  // either array.
  if(simulation!=null && athletes!=null) for(int i=0;i<athletes.Length && i<simulation.Players.Length;i++) athletes[i].ResetMotion(simulation.Players[i].Position,simulation.Players[i].Facing);
 }
 public void CaptureSimulationStep(MatchSimulation simulation) {
  if(simulation==null)return;
  // At most PlayerCount players are copied. hasPreviousStep is set even when fewer are available.
  for(int i=0;i<PlayerCount&&i<simulation.Players.Length;i++) {previousPlayerPositions[i]=simulation.Players[i].Position;previousPlayerFacing[i]=simulation.Players[i].Facing;}
  previousBallPosition=simulation.Ball.Position;previousBallHeight=simulation.Ball.Height;previousBallOwner=simulation.Ball.Owner;hasPreviousStep=true;
 }
}}
