/*
 * Builds the arena scene for ArenaView: the stadium shell, the gameplay fixtures, the lights, a
 * generated reflection cubemap with a box probe and a live planar floor probe, the athlete
 * selection rings, the ball with its locator rings and wake line, and a pool of spark objects.
 * BuildArena switches fixedGeometryParent between the scaled stadium group and the unscaled arena
 * root as it builds each section. It then static-batches the gathered fixedGeometry objects under
 * the arena root, clears the list and sets the parent back to null. Warp, charger, dome,
 * multiplier and star objects are kept in arrays so they can be changed after construction. The
 * ball texture and trail texture are generated in code, pixel by pixel.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace RalbeLor
{
    public sealed partial class ArenaView : MonoBehaviour
    {
        // Construction
        void BuildArena()
        {
          var fixedArena = Group("Industrial arena", transform);
          var stadium = Group("Fixed stadium architecture", fixedArena);
          float stadiumWidth=1.625f;
          float stadiumLength=1.625f;
          // Stretches the whole stadium group by 1.625 along x and z, so every local position
          // below is in unscaled units; a side wall at local x 8.17 ends up about 13.28 from the
          // centre in arena space.
          stadium.localScale=new Vector3(stadiumWidth,1f,stadiumLength);
          fixedGeometryParent=stadium;
          Box("Substructure",stadium,Vector3.down*.69f,new Vector3(20.4f,1.35f,33.8f),metal);
          Box("Black separation",stadium,Vector3.down*.08f,new Vector3(16.25f,.15f,29),deep);
          Box("Field",stadium,new Vector3(0,-.025f,0),new Vector3(16,.09f,28.8f),floor);
          // Thirteen seams spaced 2.2 apart, from z -13.2 to 13.2, fitting inside the 28.8-long
          // field.
          for(int i=-6;i<=6;i++) { var p=i*2.2f;
            Box("Fine transverse panel seam",stadium,new Vector3(0,.024f,p),new Vector3(15.78f,.004f,.017f),deep);}
          for(int i=-3;i<=3;i++) Box("Fine longitudinal panel seam",stadium,new Vector3(i*2.25f,.025f,0),new Vector3(.016f,.004f,28.4f),deep);
          // z takes the odd values -5 to 5, so there are six rows on each of two sides, 12
          // fasteners in all, at z ±2.2, ±6.6 and ±11.
          for(int z=-5;z<=5;z+=2) for(int side=-1;side<=1;side+=2)
            Box("Flush maintenance fastener",stadium,new Vector3(side*7.62f,.033f,z*2.2f),new Vector3(.04f,.006f,.04f),brightSteel);
          Box("Center line",stadium,new Vector3(0,.044f,0),new Vector3(15.4f,.006f,.047f),edge);
          // Thirty-two short segments on a circle of radius 2.3; the yaw of 90 degrees minus the
          // angle turns each segment tangent to the circle.
          for(int i=0;i<32;i++){var a=i*Mathf.PI*2/32f;var p=new Vector3(Mathf.Cos(a)*2.3f,.044f,Mathf.Sin(a)*2.3f);
            Box("Center ring",stadium,p,new Vector3(.37f,.005f,.025f),brightSteel).localRotation=Quaternion.Euler(0,90-a*Mathf.Rad2Deg,0);}
          for(int side=-1;side<=1;side+=2)
          {
            Box("End trim",stadium,new Vector3(0,.055f,side*14.25f),new Vector3(15.5f,.018f,.045f),amber);
            // Narrows each goal group to 10/13 of its width along x before the goal is built
            // inside it.
            var goal=Group("Premium goal",stadium); goal.localScale=new Vector3(10/13f,1,1);
            BuildPremiumGoal(goal,side);
          }
          for(int side=-1;side<=1;side+=2)
          {
            Box("Side wall",stadium,new Vector3(side*8.17f,.49f,0),new Vector3(.27f,1.05f,28.85f),dark);
            Box("Continuous cyan upper rail",stadium,new Vector3(side*7.99f,1.08f,0),new Vector3(.09f,.08f,28.55f),cyan);
            Box("Continuous amber lower rail",stadium,new Vector3(side*7.985f,.08f,0),new Vector3(.1f,.055f,28.55f),amber);
            Box("Wall chrome belt",stadium,new Vector3(side*7.99f,.7f,0),new Vector3(.035f,.045f,28.55f),brightSteel);
            Box("Outer gantry",stadium,new Vector3(side*9.75f,.35f,0),new Vector3(.72f,.7f,32.3f),dark);
            for(int i=-7;i<=7;i++){float z=i*2;
              // C# remainder is 0 for i = -5, 0 and 5, so those three shields use metal and the
              // rest use deep; emitters with i%3==0 (i = -6, -3, 0, 3, 6) are amber.
              Box("Impact shield",stadium,new Vector3(side*8.3f,.5f,z),new Vector3(.09f,.75f,1.86f),i%5==0?metal:deep);
              Box("Gantry brace",stadium,new Vector3(side*9.65f,1.05f,z),new Vector3(.18f,1.12f,.14f),metal);
              Box("Gantry emitter",stadium,new Vector3(side*9.63f,1.63f,z),new Vector3(.24f,.035f,.18f),i%3==0?amber:cyan);}
            // i steps by 2 from -6 to 6, giving seven supports per side at z multiples of 4.6.
            for(int i=-6;i<=6;i+=2){float z=i*2.3f;
              Box("Upper stadium support",stadium,new Vector3(side*10.4f,3.7f,z),new Vector3(.33f,5,.26f),deep);
              Box("Upper support glint",stadium,new Vector3(side*10.23f,4.1f,z),new Vector3(.025f,3.9f,.06f),metal);
              Box("Overhead floodlight strip",stadium,new Vector3(side*10.15f,6.2f,z),new Vector3(.22f,.05f,1.65f),edge);
            }
          }
          // Gameplay fixtures go under the unscaled arena root, so the rule positions passed
          // through At are not stretched by the stadium's 1.625 scale.
          fixedGeometryParent=fixedArena;
          for(int i=0;i<4;i++){var p=ArenaRules.Warps[i];
            warps[i]=Group("Warp gate",fixedArena); warps[i].position=At(new Vector2(p.x,p.y),.11f);
            // Warps 0 and 1 get a cyan outer ring and warps 2 and 3 get amber.
            Ring(warps[i],.36f,.065f,i<2?cyan:amber,12);
            Ring(warps[i],.22f,.025f,metal,12);
            Box("Warp anchor",fixedArena,At(new Vector2(p.x,p.y),-.015f),new Vector3(.91f,.07f,.91f),dark);}
          for(int i=0;i<4;i++){var p=ArenaRules.Chargers[i];
            Box("Charger plinth",fixedArena,At(new Vector2(p.x,p.y),.015f),new Vector3(.87f,.07f,.87f),dark);
            chargers[i]=Group("Charge gyroscope",fixedArena); chargers[i].position=At(new Vector2(p.x,p.y),.12f);
            Ring(chargers[i],.31f,.05f,gold,12);
            Box("Charge core",chargers[i],new Vector3(0,.045f,0),new Vector3(.21f,.12f,.21f),copper);
          }
          for(int i=0;i<2;i++){var p=ArenaRules.Domes[i];
            Box("Dome socket",fixedArena,At(new Vector2(p.x,p.y),.025f),new Vector3(1.05f,.08f,1.05f),dark);
            domes[i]=Group("Dome iris",fixedArena);domes[i].position=At(new Vector2(p.x,p.y),.11f);
            Ring(domes[i],.47f,.055f,cyan,16);
            Sphere("Dome field",domes[i],new Vector3(0,.1f,0),new Vector3(.62f,.26f,.62f),glass);}
          for(int i=0;i<2;i++){var p=ArenaRules.MultiplierPosition(i);
            Box("Multiplier recess",fixedArena,At(new Vector2(p.x,p.y),.025f),new Vector3(.95f,.05f,.95f),deep);
            multipliers[i]=Group("Multiplier halo",fixedArena); multipliers[i].position=At(new Vector2(p.x,p.y),.105f);
            Ring(multipliers[i],.42f,.07f,teamLight[i],12);
            for(int star=0;star<5;star++)
            {
                var q=ArenaRules.StarPosition(i,star);
                var starObject=Group("Collectible star",fixedArena); starObject.position=At(new Vector2(q.x,q.y),.24f);
                Sphere("Star hub",starObject,Vector3.zero,Vector3.one*.13f,copper);
                for(int ray=0;ray<5;ray++){float a=ray*Mathf.PI*2/5;
                  Box("Star ray",starObject,new Vector3(Mathf.Sin(a)*.17f,.02f,Mathf.Cos(a)*.17f),
                    new Vector3(.085f,.035f,.2f),copper).rotation=Quaternion.Euler(0,ray*72,0);}
                // Star renderers are stored flat at index i*5+star, so the stars of multiplier 1
                // fill slots 5 to 9.
                starRenderers[i*5+star]=starObject.GetComponentsInChildren<Renderer>();
            }
          }
          // The enclosure is built under the scaled stadium again, and it must be built before the
          // batching call so its geometry is part of the combine.
          fixedGeometryParent=stadium;
          BuildIndustrialEnclosure(stadium);
          // Combines every collected fixed object into static batches rooted at the arena; the
          // list is then cleared and the parent nulled so later objects are not gathered.
          StaticBatchingUtility.Combine(fixedGeometry.ToArray(),fixedArena.gameObject);
          fixedGeometry.Clear();
          fixedGeometryParent=null;

          // Two sides times z of -9, 0 and 9 gives six rectangle lights. They hang under this
          // transform rather than the stadium, so their positions and sizes are multiplied by the
          // stadium scale by hand.
          for(int side=-1;side<=1;side+=2) for(float z=-9;z<=9;z+=9)
          { var light=new GameObject("Cyan wall light").AddComponent<Light>();
            light.transform.SetParent(transform,false);
            // A yaw of -side*90 points each light's forward axis toward the field centre: +x for
            // the left wall and -x for the right.
            light.transform.position=new Vector3(side*7.92f*stadiumWidth,1.05f,z*stadiumLength);light.transform.rotation=Quaternion.Euler(0,-side*90,0);
            // The HDRP light data is added before the rectangle type, nits unit and intensity are
            // set on the light.
            light.gameObject.AddComponent<HDAdditionalLightData>();light.type=LightType.Rectangle;
            light.areaSize=new Vector2(8.5f*stadiumWidth,.08f);light.lightUnit=LightUnit.Nits;
            light.intensity=1800;light.range=10*Mathf.Max(stadiumWidth,stadiumLength);
            light.color=new Color(.06f,.73f,1);light.shadows=LightShadows.None;}

          BuildReflectionEnvironment();
          BuildChromeCeiling(stadium);
          // Any light named "Overhead white area light" anywhere under this object gets its z, its
          // area width and its range scaled to the stretched stadium; its x position is left
          // unchanged.
          foreach(var light in GetComponentsInChildren<Light>())
            if(light.name=="Overhead white area light")
            {
              var position=light.transform.position;
              light.transform.position=new Vector3(position.x,position.y,position.z*stadiumLength);
              light.areaSize=new Vector2(light.areaSize.x*stadiumWidth,light.areaSize.y);
              light.range*=Mathf.Max(stadiumWidth,stadiumLength);
            }
          var key=new GameObject("Arena key light").AddComponent<Light>(); key.transform.SetParent(transform,false);
          key.transform.position=new Vector3(-2,17,-3); key.transform.rotation=Quaternion.Euler(70,-20,0);
          key.type=LightType.Directional; key.color=new Color(.71f,.84f,1); key.intensity=14000;
          key.shadows=LightShadows.Soft;
          key.gameObject.AddComponent<HDAdditionalLightData>();
          var cool=new GameObject("Arena cool fill").AddComponent<Light>(); cool.transform.SetParent(transform,false);
          cool.transform.position=new Vector3(-7*stadiumWidth,7,0); cool.type=LightType.Point;
          cool.range=22*Mathf.Max(stadiumWidth,stadiumLength);cool.intensity=1800; cool.color=new Color(.2f,.77f,1);
          cool.gameObject.AddComponent<HDAdditionalLightData>();
          var warm=new GameObject("Arena warm fill").AddComponent<Light>(); warm.transform.SetParent(transform,false);
          warm.transform.position=new Vector3(7*stadiumWidth,7,0); warm.type=LightType.Point;
          warm.range=22*Mathf.Max(stadiumWidth,stadiumLength);warm.intensity=1500; warm.color=new Color(1,.47f,.18f);
          warm.gameObject.AddComponent<HDAdditionalLightData>();
        }
        /// <summary>
        /// Places four pylons at x ±9.15 and z ±15.25; each display is pushed 0.45 toward -s along
        /// z so it sits on the face turned to the field, and it is cyan for p = -1 and amber for p
        /// = 1.
        /// </summary>
        void BuildPylons(Transform arena) { for(int s=-1;s<=1;s+=2) for(int p=-1;p<=1;p+=2)
          { var position=new Vector3(p*9.15f,.1f,s*15.25f);
            Box("Pylon pedestal",arena,position+Vector3.up*.23f,new Vector3(1.25f,.55f,1.25f),dark);
            Box("Score pylon",arena,position+Vector3.up*1.52f,new Vector3(.86f,2.15f,.86f),metal);
            Box("Pylon display",arena,position+Vector3.up*1.89f+Vector3.forward*-s*.45f,new Vector3(.64f,.7f,.04f),p==-1?cyan:amber);
            Box("Pylon crown",arena,position+Vector3.up*2.64f,new Vector3(1.08f,.18f,1.08f),copper); }}
        void BuildReflectionEnvironment()
        {
          // A 256-pixel HDR cubemap with mipmaps; half-float channels hold the values in the
          // thousands written below.
          reflectionMap=new Cubemap(256,TextureFormat.RGBAHalf,true){name="RalbeLor stadium reflections"};
          // One buffer is reused for all six faces, because every entry is overwritten before each
          // SetPixels call.
          var pixels=new Color[256*256];
          for(int face=0;face<6;face++)
          {
            for(int row=0;row<256;row++)
            for(int column=0;column<256;column++)
            {
              // Maps pixel centres into -1..1; for example column 0 gives 0.5/256*2-1, about
              // -0.996.
              float u=(column+.5f)/256*2-1;
              float v=(row+.5f)/256*2-1;
              var d=CubemapDirection((CubemapFace)face,u,v).normalized;
              float upness=Mathf.Max(0,d.y);
              // The base grey brightens by up to 18 percent as the direction turns straight up.
              Color value=new Color(48,54,62)*(1+upness*.18f);
              if(d.y>.16f)
              {
                // Gaussian bands place bright overhead lamps near d.y 0.75 at |d.x| about 0.69,
                // plus end spots at |d.z| about 0.56 in the same height band.
                float lampY=Mathf.Exp(-Mathf.Pow((d.y-.75f)/.035f,2));
                float lampX=Mathf.Exp(-Mathf.Pow((Mathf.Abs(d.x)-.69f)/.05f,2));
                value+=new Color(2100,2300,2600)*lampY*lampX;
                float endDot=Mathf.Exp(-Mathf.Pow((Mathf.Abs(d.z)-.56f)/.04f,2));
                value+=new Color(1400,1650,1900)*lampY*endDot;
              }
              if(d.y<.1f)
              {
                // A band just below the horizon (centred at d.y -0.06) adds cyan toward the sides,
                // weighted by |d.x|, and amber toward the ends, weighted by |d.z|.
                float floorBand=Mathf.Exp(-Mathf.Pow((d.y+.06f)/.065f,2));
                value+=new Color(0,280,420)*floorBand*Mathf.Abs(d.x);
                value+=new Color(380,125,10)*floorBand*Mathf.Abs(d.z);
              }
              pixels[row*256+column]=value;
            }
            reflectionMap.SetPixels(pixels,(CubemapFace)face);
          }
          // Builds the mip chain and keeps the cubemap readable on the CPU.
          reflectionMap.Apply(updateMipmaps:true,makeNoLongerReadable:false);
          var probeObject=new GameObject("Prelit stadium reflection environment");
          probeObject.transform.SetParent(transform,false);
          probeObject.transform.localPosition=new Vector3(0,2.5f,0);
          var probe=probeObject.AddComponent<ReflectionProbe>();
          // Probe extents use the same 1.625 factor as the stadium scale, so the box covers the
          // stretched arena.
          probe.size=new Vector3(21f*1.625f,11,35f*1.625f);
          probe.boxProjection=true;
          probe.mode=ReflectionProbeMode.Custom;
          probe.customBakedTexture=reflectionMap;
          // Reuses HDRP reflection data if adding the probe already created it; otherwise adds it.
          var hd=probeObject.GetComponent<HDAdditionalReflectionData>();
          if(hd==null)hd=probeObject.AddComponent<HDAdditionalReflectionData>();
          hd.mode=ProbeSettings.Mode.Custom;
          hd.customTexture=reflectionMap;
          hd.influenceVolume.shape=InfluenceShape.Box;
          // The influence box and proxy box both copy the probe size, so box projection lines up
          // with the probe volume.
          hd.influenceVolume.boxSize=probe.size;
          var proxy=probeObject.AddComponent<ReflectionProxyVolumeComponent>();
          proxy.proxyVolume.boxSize=probe.size;
          hd.proxyVolume=proxy;
          hd.multiplier=2f;
          hd.weight=1f;
          // Called after every setting is in place, so culling uses the final volume.
          hd.PrepareCulling();

          var floorObject=new GameObject("Live polished floor reflections");
          floorObject.transform.SetParent(transform,false);
          // Sits at 0.024, the same height as the transverse panel seams on the field.
          floorObject.transform.localPosition=new Vector3(0,.024f,0);
          var floor=floorObject.AddComponent<PlanarReflectionProbe>();
          floor.mode=ProbeSettings.Mode.Realtime;
          floor.realtimeMode=ProbeSettings.RealtimeMode.EveryFrame;
          floor.influenceVolume.shape=InfluenceShape.Box;
          // The influence box covers the field area scaled by 1.625 and is kept thin, at 0.25,
          // around the floor plane.
          floor.influenceVolume.boxSize=new Vector3(18f*1.625f,.25f,30f*1.625f);
          floor.settingsRaw.proxySettings.mirrorRotationProxySpace=Quaternion.Euler(-90,0,0);
          floor.settingsRaw.resolutionScalable.useOverride=true;
          floor.settingsRaw.resolutionScalable.@override=PlanarReflectionAtlasResolution.Resolution2048;
          // Layers 9 and 10 are left out of the floor reflection camera.
          floor.settingsRaw.cameraSettings.culling.cullingMask=~(1<<9 | 1<<10);
          floor.weight=1f;
          floor.multiplier=.5f;
          floor.PrepareCulling();
        }
        /// <summary>
        /// Turns a face and its -1..1 u,v into an unnormalised direction; any face not matched,
        /// NegativeZ included, falls to the default case.
        /// </summary>
        static Vector3 CubemapDirection(CubemapFace face,float u,float v)
        {
          switch(face)
          {
            case CubemapFace.PositiveX:return new Vector3(1,-v,-u);
            case CubemapFace.NegativeX:return new Vector3(-1,-v,u);
            case CubemapFace.PositiveY:return new Vector3(u,1,v);
            case CubemapFace.NegativeY:return new Vector3(u,-1,-v);
            case CubemapFace.PositiveZ:return new Vector3(u,-v,1);
            default:return new Vector3(-u,-v,-1);
          }
        }
        void BuildAthletes()
        {
          athletes=new Athlete[PlayerCount];
          // Indices 0 to 8 are team 0 and every later index is team 1.
          for(int i=0;i<athletes.Length;i++) athletes[i]=new Athlete(this,i,i<9?0:1);
          selectRing=Group("Selected athlete",transform);
          var selectBack=Unlit("Selection contrast backing",new Color(.008f,.012f,.018f));
          // A black emissive colour keeps the backing ring dark under the bright ivory ring.
          selectBack.SetColor("_EmissiveColor",Color.black);
          Ring(selectRing,.55f,.15f,selectBack,20);
          // The ivory ring is half the width of the backing ring and is raised 0.018, so a dark
          // border shows on each side.
          var selectLight=Ring(selectRing,.55f,.075f,Unlit("Selection ivory",new Color(.95f,.95f,.87f)),20);
          selectLight.localPosition=Vector3.up*.018f;
          Ring(selectRing,.67f,.022f,cyan,20);
        }
        void BuildBall()
        {
          ball=Group("Flux ball",transform);
          ballSteel=Lit("Solid polished steel ball",Color.white,.95f,.82f);
          chargedBallSteel=Lit("Charged polished steel ball",Color.white,.95f,.82f);
          ballTextures[0]=MakeBallSurface(false);
          ballTextures[1]=MakeBallSurface(true);
          ballSteel.SetTexture("_BaseColorMap",ballTextures[0]);
          chargedBallSteel.SetTexture("_BaseColorMap",ballTextures[1]);
          // The shell is 0.4 across when meshyCatalog is null and 0.28 otherwise.
          ballCore=Sphere("Solid spherical shell",ball,Vector3.zero,Vector3.one*(meshyCatalog==null?.4f:.28f),ballSteel);
          ballLocator=Group("Ball contrast locator",transform);
          ballLocatorNormal=Unlit("Ball locator ivory",new Color(.95f,.91f,.68f));
          ballLocatorCharged=Unlit("Ball locator charged",new Color(1,.48f,.08f));
          var ballLocatorBack=Unlit("Ball locator backing",new Color(.008f,.012f,.018f));
          ballLocatorBack.SetColor("_EmissiveColor",Color.black);
          // The locator sits 0.065 outside the shell; a 0.4 shell gives a radius of 0.2+0.065 =
          // 0.265.
          float locatorRadius=ballCore.localScale.x*.5f+.065f;
          for(int pass=0;pass<2;pass++)
          {
            // Pass 0 builds the wide dark ring and pass 1 the thin light ring; only the light ring
            // is kept, in ballLocatorLight.
            var ring=Group(pass==0?"Ball locator dark":"Ball locator light",ballLocator).gameObject.AddComponent<LineRenderer>();
            ring.useWorldSpace=false;ring.loop=true;ring.alignment=LineAlignment.View;ring.positionCount=32;
            ring.widthMultiplier=pass==0?.07f:.025f;
            ring.sharedMaterial=pass==0?ballLocatorBack:ballLocatorNormal;
            ring.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;ring.receiveShadows=false;
            ring.transform.localPosition=pass==0?Vector3.zero:Vector3.back*.003f;
            // Thirty-two points on a circle in the local XY plane; with loop set, the last point
            // joins the first.
            for(int i=0;i<32;i++){float a=i*Mathf.PI*2/32;ring.SetPosition(i,new Vector3(Mathf.Cos(a),Mathf.Sin(a),0)*locatorRadius);}
            if(pass==1)ballLocatorLight=ring;
          }
          ballShadow=Sphere("Ball shadow",transform,Vector3.zero,new Vector3(.29f,.008f,.29f),shadow);
          // A low graphite wake that narrows and fades toward its tail.
          var trailMaterial=new Material(Resources.Load<Material>("Materials/BallWake")){name="Soft neutral ball trail"};
          // Stored in ownedMaterials with the other materials this view creates.
          ownedMaterials.Add(trailMaterial);
          trailMaterial.SetColor("_UnlitColor",new Color(.54f,.59f,.64f));
          trailMaterial.SetColor("_EmissiveColor",Color.black);
          ballTrailTexture=new Texture2D(32,16,TextureFormat.RGBA32,false){name="Soft ball wake opacity"};
          ballTrailTexture.wrapMode=TextureWrapMode.Clamp;
          for(int y=0;y<16;y++)for(int x=0;x<32;x++)
          {
            // Opacity falls with the square of distance along x and with the square of distance
            // from the middle rows; x=0, y=7 gives 0.45*1*0.933² ≈ 0.39, and x=31 is fully clear.
            float alongToEarlier=1-x/31f;
            float width=1-Mathf.Abs(y/15f*2-1);
            ballTrailTexture.SetPixel(x,y,new Color(1,1,1,.45f*alongToEarlier*alongToEarlier*width*width));
          }
          // No mipmaps are generated, and the pixels are released from CPU memory after upload.
          ballTrailTexture.Apply(false,true);
          trailMaterial.SetTexture("_UnlitColorMap",ballTrailTexture);
          var wake=new GameObject("Ball motion wake");wake.transform.SetParent(transform,false);
          ballTrail=wake.AddComponent<LineRenderer>();
          ballTrail.useWorldSpace=true;ballTrail.alignment=LineAlignment.View;ballTrail.textureMode=LineTextureMode.Stretch;
          ballTrail.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;ballTrail.receiveShadows=false;
          ballTrail.positionCount=ballTrailPoints.Length;
          ballTrail.sharedMaterial=trailMaterial;ballTrail.startColor=Color.white;ballTrail.endColor=Color.white;ballTrail.widthMultiplier=1.0f;
          // The trail is 0.03 wide at its start, 0.018 halfway and tapers to zero at the end.
          ballTrail.widthCurve=new AnimationCurve(new Keyframe(0,.03f),new Keyframe(.5f,.018f),new Keyframe(1,0));
          // The wake starts hidden until trail points are fed to it.
          ballTrail.numCapVertices=2;ballTrail.numCornerVertices=2;ballTrail.enabled=false;
        }
        void ResetBallTrail(Vector3 head)
        {
          // Collapses every trail point onto the head and hides the line, so the next shown trail
          // does not stretch from an old position.
          trailClock=0;for(int i=0;i<ballTrailPoints.Length;i++)ballTrailPoints[i]=head;
          if(ballTrail!=null){ballTrail.SetPositions(ballTrailPoints);ballTrail.enabled=false;}
          ballTrailVisible=false;lastBallTrailHead=head;
        }
        static Texture2D MakeBallSurface(bool charged)
        {
          var texture=new Texture2D(512,256,TextureFormat.RGBA32,true)
          {
            name=charged?"Amber inlaid ball seams":"Dark inlaid ball seams",
            filterMode=FilterMode.Trilinear,wrapMode=TextureWrapMode.Repeat
          };
          var pixels=new Color[512*256];
          // The charged texture uses warm metal with amber seams, and the normal one uses cool
          // steel with near-black seams.
          Color metal=charged?new Color(.88f,.80f,.63f):new Color(.82f,.85f,.88f);
          Color seam=charged?new Color(1,.42f,.035f):new Color(.025f,.04f,.05f);
          for(int y=0;y<256;y++)for(int x=0;x<512;x++)
          {
            float u=(x+.5f)/512f,v=(y+.5f)/256f;
            // Four meridian seams around u; the distance is scaled by sin(v·π), so it shrinks
            // toward the poles and the seams run together there.
            float meridian=Mathf.Abs(Mathf.Repeat(u*4+.5f,1)-.5f)*.25f*Mathf.Sin(v*Mathf.PI);
            float equator=Mathf.Abs(v-.5f)*.5f;
            float edge=Mathf.Min(meridian,equator);
            // Pixels with an edge distance under 0.002 are pure seam, those over 0.0045 are pure
            // metal, and a smooth blend lies between.
            float line=Mathf.SmoothStep(0,1,Mathf.InverseLerp(.002f,.0045f,edge));
            pixels[y*512+x]=Color.Lerp(seam,metal,line);
          }
          // Generates mipmaps for the trilinear filter and keeps the texture readable.
          texture.SetPixels(pixels);texture.Apply(true,false);
          return texture;
        }
        // Renders the match state with only the ball shown, framed from close by.
        public void RenderBallPreview(MatchSimulation simulation,float dt)
        {
          // The hiding and camera placement below run after Render, so they override whatever
          // Render set this frame.
          Render(simulation,dt,1);
          for(int i=0;i<athletes.Length;i++)athletes[i].SetVisible(false);
          selectRing.gameObject.SetActive(false);
          ballLocator.gameObject.SetActive(false);
          // The camera sits 0.8 above and 1.6 behind the ball along -z, then turns to face it.
          gameCameraTransform.position=ball.position+new Vector3(0,.8f,-1.6f);
          gameCameraTransform.LookAt(ball.position);
        }
        public void RenderArenaOverview()
        {
          GameCamera.orthographic=false;GameCamera.fieldOfView=42;
          // The overview position is scaled by the same 1.625 stadium factor.
          gameCameraTransform.position=new Vector3(30,32.4f,-6f)*1.625f;gameCameraTransform.LookAt(Vector3.zero);
        }
        void BuildBursts()
        {
          bursts=new Burst[48];
          // Forty-eight sparks are created at once and parked 20 units below the origin.
          for(int i=0;i<bursts.Length;i++) bursts[i]=new Burst(Sphere("Impact spark",transform,Vector3.down*20,Vector3.one*.09f,gold).gameObject);
        }
    }
}
