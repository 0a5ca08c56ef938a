// Stands in for the host's API, namespace Autodesk.Revit.DB.Visual (rendering assets and their properties).
// Written from the add-in's callers; it is not the real product's code.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Visual
{
    /// <summary>
    /// Only the appearance kind is defined here; Revit's AssetType also names other asset kinds,
    /// such as structural and thermal.
    /// </summary>
    public enum AssetType
    {
        Appearance
    }

    public class AssetProperty
    {
        private readonly List<AssetProperty> connected = new List<AssetProperty>();

        /// <summary>
        /// Name stays null unless a subclass passes one, which the Boolean and Enum properties
        /// never do, so Asset.FindByName cannot find either of them by name.
        /// </summary>
        protected AssetProperty(string name = null)
        {
            Name = name;
        }

        public string Name { get; }
        public int NumberOfConnectedProperties => connected.Count;

        public AssetProperty GetConnectedProperty(int index) => connected[index];

        // Host-side way in: connects an asset (a bitmap, a bump map) to this property.
        public void AddConnectedProperty(AssetProperty property) => connected.Add(property);
    }

    // A named collection of properties; the host-side way in is the public constructor and Add.
    public class Asset : AssetProperty
    {
        private readonly List<AssetProperty> properties = new List<AssetProperty>();

        public Asset(string name) : base(name)
        {
        }

        /// <summary>
        /// Lookup by name is the only way to read properties here; as in Revit, a name not present
        /// gives null, since List.Find returns the default. Revit's Asset can also be walked by
        /// index through Size and Get, which this stub lacks.
        /// </summary>
        public AssetProperty FindByName(string name) => properties.Find(p => p.Name == name);

        public void Add(AssetProperty property) => properties.Add(property);
    }

    // The property types below take their value in a public constructor: the stand-in's host-side way in. No test
    // builds a Boolean or an Enum one, so those two have none.
    public class AssetPropertyBoolean : AssetProperty
    {
        /// <summary>
        /// With no constructor, this Value is always false, whatever the host would hold; Revit
        /// returns the flag stored in the asset.
        /// </summary>
        public bool Value { get; }
    }

    public class AssetPropertyInteger : AssetProperty
    {
        public AssetPropertyInteger(string name, int value) : base(name) { Value = value; }
        public int Value { get; }
    }

    public class AssetPropertyEnum : AssetProperty
    {
        /// <summary>
        /// Likewise always 0 here, where Revit returns the enumerated value stored in the asset.
        /// </summary>
        public int Value { get; }
    }

    public class AssetPropertyDouble : AssetProperty
    {
        public AssetPropertyDouble(string name, double value) : base(name) { Value = value; }
        public double Value { get; }
    }

    public class AssetPropertyString : AssetProperty
    {
        public AssetPropertyString(string name, string value) : base(name) { Value = value; }
        public string Value { get; }
    }

    public class AssetPropertyDistance : AssetProperty
    {
        private readonly ForgeTypeId unit;

        public AssetPropertyDistance(string name, double value, ForgeTypeId unit) : base(name)
        {
            Value = value;
            this.unit = unit;
        }

        public double Value { get; }

        public ForgeTypeId GetUnitTypeId() => unit;
    }

    // Holds no value of its own, only connected assets (e.g. a cutout image).
    public class AssetPropertyReference : AssetProperty
    {
        public AssetPropertyReference(string name) : base(name) { }
    }

    // A colour as red, green, blue, alpha, each 0..1.
    public class AssetPropertyDoubleArray4d : AssetProperty
    {
        private readonly double[] values;

        public AssetPropertyDoubleArray4d(string name, double red, double green, double blue, double alpha = 1.0)
            : base(name)
        {
            values = new[] { red, green, blue, alpha };
        }

        public IList<double> GetValueAsDoubles() => new List<double>(values);
    }

    // Schema property names, as the assets key them.
    public static class Generic
    {
        public static string GenericDiffuse { get; } = "generic_diffuse";
        public static string GenericTransparency { get; } = "generic_transparency";
        public static string GenericGlossiness { get; } = "generic_glossiness";
        public static string GenericBumpAmount { get; } = "generic_bump_amount";
        public static string GenericBumpMap { get; } = "generic_bump_map";
        public static string GenericIsMetal { get; } = "generic_is_metal";
        public static string GenericRefractionIndex { get; } = "generic_refraction_index";
        public static string GenericCutoutOpacity { get; } = "generic_cutout_opacity";
        public static string GenericReflectivityAt0deg { get; } = "generic_reflectivity_at_0deg";
        public static string GenericSelfIllumLuminance { get; } = "generic_self_illum_luminance";
        public static string GenericSelfIllumFilterMap { get; } = "generic_self_illum_filter_map";
        public static string GenericSelfIllumColorTemperature { get; } = "generic_self_illum_color_temperature";
    }

    public static class UnifiedBitmap
    {
        public static string UnifiedbitmapBitmap { get; } = "unifiedbitmap_Bitmap";
        public static string TextureRealWorldScaleX { get; } = "texture_RealWorldScaleX";
        public static string TextureRealWorldScaleY { get; } = "texture_RealWorldScaleY";
        public static string TextureRealWorldOffsetX { get; } = "texture_RealWorldOffsetX";
        public static string TextureRealWorldOffsetY { get; } = "texture_RealWorldOffsetY";
        public static string TextureWAngle { get; } = "texture_WAngle";
    }

    public static class BumpMap
    {
        public static string BumpmapBitmap { get; } = "bumpmap_Bitmap";
        public static string TextureRealWorldScaleX { get; } = "texture_RealWorldScaleX";
        public static string TextureRealWorldScaleY { get; } = "texture_RealWorldScaleY";
        public static string TextureRealWorldOffsetX { get; } = "texture_RealWorldOffsetX";
        public static string TextureRealWorldOffsetY { get; } = "texture_RealWorldOffsetY";
        public static string TextureWAngle { get; } = "texture_WAngle";
    }

    public static class Ceramic
    {
        public static string CeramicColor { get; } = "ceramic_color";
        public static string CeramicPatternAmount { get; } = "ceramic_pattern_amount";
        public static string CeramicPatternMap { get; } = "ceramic_pattern_map";
    }

    public static class Concrete
    {
        public static string ConcreteColor { get; } = "concrete_color";
        public static string ConcreteBumpAmount { get; } = "concrete_bump_amount";
        public static string ConcreteBumpMap { get; } = "concrete_bump_map";
    }

    public static class Glazing
    {
        public static string GlazingTransmittanceColor { get; } = "glazing_transmittance_color";
        public static string GlazingTransmittanceMap { get; } = "glazing_transmittance_map";
        public static string GlazingReflectance { get; } = "glazing_reflectance";
    }

    public static class Hardwood
    {
        public static string HardwoodColor { get; } = "hardwood_color";
        public static string HardwoodTintEnabled { get; } = "hardwood_tint_enabled";
        public static string HardwoodTintColor { get; } = "hardwood_tint_color";
        public static string HardwoodFinish { get; } = "hardwood_finish";
        public static string HardwoodImperfectionsAmount { get; } = "hardwood_imperfections_amount";
        public static string HardwoodImperfections { get; } = "hardwood_imperfections";
        public static string HardwoodImperfectionsShader { get; } = "hardwood_imperfections_shader";
    }

    public static class MasonryCMU
    {
        public static string MasonryCMUColor { get; } = "masonrycmu_color";
        public static string MasonryCMUPatternHeight { get; } = "masonrycmu_pattern_height";
        public static string MasonryCMUPattern { get; } = "masonrycmu_pattern";
        public static string MasonryCMUPatternMap { get; } = "masonrycmu_pattern_map";
    }

    public static class Metal
    {
        public static string MetalColor { get; } = "metal_color";
        public static string MetalType { get; } = "metal_type";
        public static string CommonTintToggle { get; } = "common_Tint_toggle";
        public static string CommonTintColor { get; } = "common_Tint_color";
        public static string MetalPatternHeight { get; } = "metal_pattern_height";
        public static string MetalPattern { get; } = "metal_pattern";
        public static string MetalPatternShader { get; } = "metal_pattern_shader";
        public static string MetalPerforationsShader { get; } = "metal_perforations_shader";
    }

    public static class MetallicPaint
    {
        public static string MetallicpaintBaseColor { get; } = "metallicpaint_base_color";
    }

    public static class Mirror
    {
        public static string MirrorTintcolor { get; } = "mirror_tintcolor";
    }

    public static class PlasticVinyl
    {
        public static string PlasticvinylColor { get; } = "plasticvinyl_color";
        public static string PlasticvinylPattern { get; } = "plasticvinyl_pattern";
        public static string PlasticvinylPatternAmount { get; } = "plasticvinyl_pattern_amount";
        public static string PlasticvinylPatternMap { get; } = "plasticvinyl_pattern_map";
        public static string PlasticvinylBump { get; } = "plasticvinyl_bump";
        public static string PlasticvinylBumpAmount { get; } = "plasticvinyl_bump_amount";
        public static string PlasticvinylBumpMap { get; } = "plasticvinyl_bump_map";
    }

    public static class SolidGlass
    {
        public static string SolidglassTransmittance { get; } = "solidglass_transmittance";
        public static string SolidglassTransmittanceCustomColor { get; } = "solidglass_transmittance_custom_color";
        public static string SolidglassGlossiness { get; } = "solidglass_glossiness";
        public static string SolidglassRefractionIor { get; } = "solidglass_refr_ior";
        public static string SolidglassBumpEnable { get; } = "solidglass_bump_enable";
        public static string SolidglassBumpMap { get; } = "solidglass_bump_map";
        public static string SolidglassBumpAmount { get; } = "solidglass_bump_amount";
    }

    public static class Stone
    {
        public static string StoneColor { get; } = "stone_color";
        public static string StonePattern { get; } = "stone_pattern";
        public static string StonePatternAmount { get; } = "stone_pattern_amount";
        public static string StonePatternMap { get; } = "stone_pattern_map";
        public static string StoneBump { get; } = "stone_bump";
        public static string StoneBumpAmount { get; } = "stone_bump_amount";
        public static string StoneBumpMap { get; } = "stone_bump_map";
    }

    public static class WallPaint
    {
        public static string WallpaintColor { get; } = "wallpaint_color";
    }

    public static class Water
    {
        public static string WaterType { get; } = "water_type";
        public static string WaterTintEnable { get; } = "water_tint_enable";
        public static string WaterTintColor { get; } = "water_tint_color";
        public static string WaterBumpAmount { get; } = "water_bump_amount";
    }

    public static class AdvancedGlazing
    {
        public static string GlazingTransmissionColor { get; } = "glazing_transmission_color";
        public static string SurfaceRoughness { get; } = "surface_roughness";
        public static string SurfaceNormal { get; } = "surface_normal";
        public static string SurfaceCutout { get; } = "surface_cutout";
    }

    public static class AdvancedLayered
    {
        public static string LayeredDiffuse { get; } = "layered_diffuse";
        public static string LayeredRoughness { get; } = "layered_roughness";
        public static string LayeredF0 { get; } = "layered_f0";
        public static string LayeredNormal { get; } = "layered_normal";
        public static string SurfaceCutout { get; } = "surface_cutout";
    }

    public static class AdvancedMetal
    {
        public static string MetalF0 { get; } = "metal_f0";
        public static string SurfaceRoughness { get; } = "surface_roughness";
        public static string SurfaceNormal { get; } = "surface_normal";
        public static string SurfaceCutout { get; } = "surface_cutout";
    }

    public static class AdvancedOpaque
    {
        public static string OpaqueAlbedo { get; } = "opaque_albedo";
        public static string OpaqueF0 { get; } = "opaque_f0";
        public static string OpaqueLuminance { get; } = "opaque_luminance";
        public static string OpaqueLuminanceModifier { get; } = "opaque_luminance_modifier";
        public static string SurfaceRoughness { get; } = "surface_roughness";
        public static string SurfaceNormal { get; } = "surface_normal";
        public static string SurfaceCutout { get; } = "surface_cutout";
    }

    public static class AdvancedTransparent
    {
        public static string TransparentColor { get; } = "transparent_color";
        public static string TransparentIor { get; } = "transparent_ior";
        public static string SurfaceRoughness { get; } = "surface_roughness";
        public static string SurfaceNormal { get; } = "surface_normal";
        public static string SurfaceCutout { get; } = "surface_cutout";
    }

    public static class AdvancedWood
    {
        public static string WoodEarlyColor { get; } = "wood_early_color";
        public static string WoodGrooveRoughness { get; } = "wood_groove_roughness";
    }

    // Enumerated values of the schema properties above.
    public enum GlazingTransmittanceColorType { Clear = 0, Green = 1, Gray = 2, Blue = 3, Bluegreen = 4, Bronze = 5, Custom = 6 }
    public enum HardwoodFinishType { Gloss = 0, Semigloss = 1, Satin = 2, Unfinished = 3 }
    /// <summary>
    /// This enum, like MetalPatternType, SolidglassBumpEnableType and StoneBumpType, names only its
    /// custom value; Revit's versions also name the values below it, so a lower number read from an
    /// asset casts to an unnamed value here.
    /// </summary>
    public enum HardwoodImperfectionsType { Custom = 2 }
    public enum HardwoodTintEnabledType { ColorChoice = 1 }
    public enum MasonryCMUPatternType { None = 0, Custom = 1 }
    public enum MetalType { Aluminum = 0, GalvanizedAlu = 1, Chrome = 2, Copper = 3, Brass = 4, Bronze = 5, StainlessSteel = 6, Zinc = 7 }
    public enum MetalPatternType { Custom = 4 }
    public enum PlasticvinylBumpType { None = 0, Custom = 1 }
    public enum PlasticvinylPatternType { None = 0, Custom = 1 }
    public enum SolidglassBumpEnableType { Custom = 3 }
    public enum SolidglassTransmittanceType { Clear = 0, Green = 1, Gray = 2, Blue = 3, Bluegreen = 4, Bronze = 5, CustomColor = 6 }
    public enum StoneBumpType { Custom = 4 }
    public enum StonePatternType { None = 0, Custom = 1 }
    public enum WaterTintEnableType { Tropical = 0, Algae = 1, Murky = 2, ReflectingPool = 3, River = 4, Lake = 5, Ocean = 6, Custom = 7 }
    public enum WaterType { SwimmingPool = 0, ReflectingPool = 1, River = 2, Lake = 3, Ocean = 4 }
}
