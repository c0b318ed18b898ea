// Stand-in for the engine (not the engine): render pipeline settings (UnityEngine.Rendering and its high definition
// pipeline). Only what the game calls. Settings are kept and read back; nothing is drawn.
using System;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum LightUnit { Lumen, Nits }
}

namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>
    /// BitArray128 in FrameSettings is indexed by these values, 0 and 1 here. They are not the high
    /// definition pipeline's own numbering of these fields.
    /// </summary>
    public enum FrameSettingsField { Postprocess, SSR }
    public enum InfluenceShape { Box, Sphere }
    public enum PlanarReflectionAtlasResolution { Resolution512, Resolution2048 }

    public struct BitArray128
    {
        ulong lo, hi;
        public bool this[uint index]
        {
            get => index < 64 ? (lo & (1UL << (int)index)) != 0 : index < 128 && (hi & (1UL << (int)(index - 64))) != 0;
            set
            {
                if (index >= 128) throw new IndexOutOfRangeException();
                if (index < 64) lo = value ? lo | (1UL << (int)index) : lo & ~(1UL << (int)index);
                else hi = value ? hi | (1UL << (int)(index - 64)) : hi & ~(1UL << (int)(index - 64));
            }
        }
    }

    public struct FrameSettings
    {
        BitArray128 bits;
        public bool IsEnabled(FrameSettingsField field) => bits[(uint)field];
        public void SetEnabled(FrameSettingsField field, bool value) => bits[(uint)field] = value;
    }

    public struct FrameSettingsOverrideMask { public BitArray128 mask; }

    public sealed class HDAdditionalCameraData : MonoBehaviour
    {
        public enum AntialiasingMode { None, TemporalAntialiasing }
        public enum ClearColorMode { Sky, Color }

        FrameSettings frameSettings;
        public AntialiasingMode antialiasing = AntialiasingMode.None;
        public ClearColorMode clearColorMode = ClearColorMode.Sky;
        public Color backgroundColorHDR = Color.black;
        public bool customRenderingSettings;
        public FrameSettingsOverrideMask renderingPathCustomFrameSettingsOverrideMask;
        public ref FrameSettings renderingPathCustomFrameSettings => ref frameSettings;
    }

    public sealed class HDAdditionalLightData : MonoBehaviour
    {
        public bool affectSpecular { get; set; } = true;
    }

    public struct ProbeSettings
    {
        public enum Mode { Baked, Realtime, Custom }
        public enum RealtimeMode { EveryFrame, OnEnable }
        public struct Culling { public LayerMask cullingMask; }
        public struct CameraSettings { public Culling culling; }
        public struct ProxySettings { public Quaternion mirrorRotationProxySpace; }
        public struct ResolutionSetting { public bool useOverride; public PlanarReflectionAtlasResolution @override; }

        public CameraSettings cameraSettings;
        public ProxySettings proxySettings;
        public ResolutionSetting resolutionScalable;
        internal static ProbeSettings NewDefault()
        {
            var s = new ProbeSettings();
            s.cameraSettings.culling.cullingMask = -1;
            s.proxySettings.mirrorRotationProxySpace = Quaternion.identity;
            return s;
        }
    }

    public sealed class InfluenceVolume
    {
        public InfluenceShape shape { get; set; }
        public Vector3 boxSize { get; set; } = new Vector3(10f, 10f, 10f);
    }

    public sealed class ProxyVolume
    {
        public Vector3 boxSize { get; set; } = Vector3.one;
    }

    public sealed class ReflectionProxyVolumeComponent : MonoBehaviour
    {
        public ProxyVolume proxyVolume { get; } = new ProxyVolume();
    }

    public abstract class HDProbe : MonoBehaviour
    {
        ProbeSettings settings = ProbeSettings.NewDefault();
        public ProbeSettings.Mode mode { get; set; }
        public ProbeSettings.RealtimeMode realtimeMode { get; set; }
        public Texture customTexture { get; set; }
        public RenderTexture realtimeTexture => null;   // nothing renders here
        public InfluenceVolume influenceVolume { get; set; } = new InfluenceVolume();
        public ReflectionProxyVolumeComponent proxyVolume { get; set; }
        public float multiplier { get; set; } = 1f;
        public float weight { get; set; } = 1f;
        public ref ProbeSettings settingsRaw => ref settings;
        public void PrepareCulling() { }
    }

    public sealed class HDAdditionalReflectionData : HDProbe { }
    public sealed class PlanarReflectionProbe : HDProbe { }

    public static class HDMaterial
    {
        // Brings the material's keywords in line with its properties, as the pipeline's validation does for the
        // keywords the game reads back.
        public static void ValidateMaterial(Material material)
        {
            if (material == null) throw new ArgumentNullException(nameof(material));
            void Key(string keyword, bool on) { if (on) material.EnableKeyword(keyword); else material.DisableKeyword(keyword); }
            // Only these four keywords change here. The pipeline's own validation also sets the
            // render queue, the shader passes and many other keywords.
            if (material.HasProperty("_MaskMap")) Key("_MASKMAP", material.GetTexture("_MaskMap") != null);
            if (material.HasProperty("_NormalMap")) Key("_NORMALMAP", material.GetTexture("_NormalMap") != null);
            if (material.HasProperty("_ReceivesSSR")) Key("_DISABLE_SSR", material.GetFloat("_ReceivesSSR") == 0f);
            if (material.HasProperty("_SurfaceType")) Key("_SURFACE_TYPE_TRANSPARENT", material.GetFloat("_SurfaceType") == 1f);
        }
    }
}
