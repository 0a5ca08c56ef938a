/*
 * Groups string keys for material appearance properties into one static class per material kind,
 * each field holding a single property name such as a color, a bump map or a roughness value. The
 * classes hold no state and no methods; callers read a field to get the name text. Fields are
 * static readonly rather than const, so each use reads the value from these classes at run time.
 * Several names repeat across classes with the same text, and editing one copy does not change its
 * twins.
 */
using System;

namespace BIM.VisualCompat2016to2018
{
    /// <summary>
    /// Keys here start with the lowercase class name and an underscore, followed by the property
    /// words.
    /// </summary>
    static class Ceramic
    {
        public static readonly String CeramicColor = "ceramic_color";
        public static readonly String CeramicPatternAmount = "ceramic_pattern_amount";
        public static readonly String CeramicPatternMap = "ceramic_pattern_map";
    }

    /// <summary>
    /// The bump amount and bump map are two separate keys, not one combined entry.
    /// </summary>
    static class Concrete
    {
        public static readonly String ConcreteColor = "concrete_color";
        public static readonly String ConcreteBumpAmount = "concrete_bump_amount";
        public static readonly String ConcreteBumpMap = "concrete_bump_map";
    }

    /// <summary>
    /// Generic covers diffuse, transparency, glossiness, bump, a metal flag and refraction index,
    /// all under the generic_ prefix.
    /// </summary>
    static class Generic
    {
        public static readonly String GenericDiffuse = "generic_diffuse";
        public static readonly String GenericTransparency = "generic_transparency";
        public static readonly String GenericGlossiness = "generic_glossiness";
        public static readonly String GenericBumpAmount = "generic_bump_amount";
        public static readonly String GenericBumpMap = "generic_bump_map";
        public static readonly String GenericIsMetal = "generic_is_metal";
        public static readonly String GenericRefractionIndex = "generic_refraction_index";
    }

    /// <summary>
    /// Glazing keys use the word transmittance, while AdvancedGlazing uses transmission, so the two
    /// color keys are different strings and cannot stand in for each other.
    /// </summary>
    static class Glazing
    {
        public static readonly String GlazingTransmittanceColor = "glazing_transmittance_color";
        public static readonly String GlazingTransmittanceMap = "glazing_transmittance_map";
    }

    static class Hardwood
    {
        public static readonly String HardwoodColor = "hardwood_color";
        public static readonly String HardwoodTintEnabled = "hardwood_tint_enabled";
        public static readonly String HardwoodTintColor = "hardwood_tint_color";
        /// <summary>
        /// CommonTintColor drops the hardwood_ prefix and uses a capital T; Metal declares a field
        /// with the same name and text, so the two must be edited together to stay equal.
        /// </summary>
        public static readonly String CommonTintColor = "common_Tint_color";
        public static readonly String HardwoodFinish = "hardwood_finish";
        public static readonly String HardwoodImperfectionsAmount = "hardwood_imperfections_amount";
        public static readonly String HardwoodImperfections = "hardwood_imperfections";
        public static readonly String HardwoodImperfectionsShader = "hardwood_imperfections_shader";
    }

    /// <summary>
    /// The prefix joins both words with no separator, giving masonrycmu_ rather than masonry_cmu_.
    /// </summary>
    static class MasonryCMU
    {
        public static readonly String MasonryCMUColor = "masonrycmu_color";
        public static readonly String MasonryCMUPatternHeight = "masonrycmu_pattern_height";
        public static readonly String MasonryCMUPattern = "masonrycmu_pattern";
        public static readonly String MasonryCMUPatternMap = "masonrycmu_pattern_map";
    }

    static class Metal
    {
        public static readonly String MetalColor = "metal_color";
        public static readonly String MetalType = "metal_type";
        /// <summary>
        /// Both common_Tint keys keep the capital T exactly as written; under ordinal comparison a
        /// lowercase spelling is a different string.
        /// </summary>
        public static readonly String CommonTintToggle = "common_Tint_toggle";
        public static readonly String CommonTintColor = "common_Tint_color";
        public static readonly String MetalPatternHeight = "metal_pattern_height";
        public static readonly String MetalPattern = "metal_pattern";
        public static readonly String MetalPatternShader = "metal_pattern_shader";
    }

    /// <summary>
    /// MetallicPaint, Mirror and WallPaint each define just one color key.
    /// </summary>
    static class MetallicPaint
    {
        public static readonly String MetallicpaintBaseColor = "metallicpaint_base_color";
    }

    static class Mirror
    {
        /// <summary>
        /// The key runs the words together as tintcolor, unlike the tint_color form used by
        /// Hardwood and Water.
        /// </summary>
        public static readonly String MirrorTintcolor = "mirror_tintcolor";
    }

    static class PlasticVinyl
    {
        public static readonly String PlasticvinylColor = "plasticvinyl_color";
        public static readonly String PlasticvinylPattern = "plasticvinyl_pattern";
        public static readonly String PlasticvinylPatternAmount = "plasticvinyl_pattern_amount";
        public static readonly String PlasticvinylPatternMap = "plasticvinyl_pattern_map";
        public static readonly String PlasticvinylBump = "plasticvinyl_bump";
        public static readonly String PlasticvinylBumpAmount = "plasticvinyl_bump_amount";
        public static readonly String PlasticvinylBumpMap = "plasticvinyl_bump_map";
    }

    static class SolidGlass
    {
        public static readonly String SolidglassTransmittance = "solidglass_transmittance";
        public static readonly String SolidglassTransmittanceCustomColor = "solidglass_transmittance_custom_color";
        public static readonly String SolidglassGlossiness = "solidglass_glossiness";
        /// <summary>
        /// The field name says RefractionIor, but the key text shortens it to refr_ior, and only
        /// the text is what callers receive.
        /// </summary>
        public static readonly String SolidglassRefractionIor = "solidglass_refr_ior";
        public static readonly String SolidglassBumpEnable = "solidglass_bump_enable";
        public static readonly String SolidglassBumpMap = "solidglass_bump_map";
        public static readonly String SolidglassBumpAmount = "solidglass_bump_amount";
    }

    static class Stone
    {
        public static readonly String StoneColor = "stone_color";
        public static readonly String StonePattern = "stone_pattern";
        public static readonly String StonePatternAmount = "stone_pattern_amount";
        public static readonly String StonePatternMap = "stone_pattern_map";
        public static readonly String StoneBump = "stone_bump";
        public static readonly String StoneBumpAmount = "stone_bump_amount";
        public static readonly String StoneBumpMap = "stone_bump_map";
    }
    static class WallPaint
    {
        public static readonly String WallpaintColor = "wallpaint_color";
    }

    /// <summary>
    /// Water pairs an enable flag with its tint color, as Hardwood does, while Metal uses a common
    /// toggle key instead.
    /// </summary>
    static class Water
    {
        public static readonly String WaterType = "water_type";
        public static readonly String WaterTintEnable = "water_tint_enable";
        public static readonly String WaterTintColor = "water_tint_color";
        public static readonly String WaterBumpAmount = "water_bump_amount";
    }

    /// <summary>
    /// AdvancedLayered uses the layered_ prefix for all four keys, unlike the other Advanced
    /// classes, which share surface_ keys.
    /// </summary>
    static class AdvancedLayered
    {
        public static readonly String LayeredDiffuse = "layered_diffuse";
        public static readonly String LayeredRoughness = "layered_roughness";
        public static readonly String LayeredF0 = "layered_f0";
        public static readonly String LayeredNormal = "layered_normal";
    }
    /// <summary>
    /// AdvancedMetal, AdvancedOpaque, AdvancedTransparent and AdvancedGlazing each redeclare
    /// SurfaceRoughness and SurfaceNormal with identical text, so a change to one must be repeated
    /// in the others.
    /// </summary>
    static class AdvancedMetal
    {
        public static readonly String MetalF0 = "metal_f0";
        public static readonly String SurfaceRoughness = "surface_roughness";
        public static readonly String SurfaceNormal = "surface_normal";
    }

    /// <summary>
    /// The opaque_ prefix is used for albedo and f0, mixed with the shared surface_ keys.
    /// </summary>
    static class AdvancedOpaque
    {
        public static readonly String OpaqueAlbedo = "opaque_albedo";
        public static readonly String SurfaceRoughness = "surface_roughness";
        public static readonly String OpaqueF0 = "opaque_f0";
        public static readonly String SurfaceNormal = "surface_normal";
    }

    /// <summary>
    /// The refraction key here is transparent_ior, a different string from generic_refraction_index
    /// and solidglass_refr_ior.
    /// </summary>
    static class AdvancedTransparent
    {
        public static readonly String TransparentColor = "transparent_color";
        public static readonly String SurfaceRoughness = "surface_roughness";
        public static readonly String SurfaceNormal = "surface_normal";
        public static readonly String TransparentIor = "transparent_ior";
    }

    /// <summary>
    /// Keys start with wood_, not advancedwood_, and cover only the early color and groove
    /// roughness.
    /// </summary>
    static class AdvancedWood
    {
        public static readonly String WoodEarlyColor = "wood_early_color";
        public static readonly String WoodGrooveRoughness = "wood_groove_roughness";
    }

    static class AdvancedGlazing
    {
        /// <summary>
        /// The field names and texts match the AdvancedGlazing class in the
        /// VisualCompat20181to20182 namespace; being in different namespaces, the two types
        /// coexist.
        /// </summary>
        public static readonly String GlazingTransmissionColor = "glazing_transmission_color";
        public static readonly String SurfaceRoughness = "surface_roughness";
        public static readonly String SurfaceNormal = "surface_normal";
    }
}
