/*
 * Declares the three AdvancedGlazing key names again under a separate namespace, with text
 * identical to the earlier AdvancedGlazing class.
 */
using System;

namespace BIM.VisualCompat20181to20182
{
    static class AdvancedGlazing
    {
        public static readonly String GlazingTransmissionColor = "glazing_transmission_color";
        public static readonly String SurfaceRoughness = "surface_roughness";
        public static readonly String SurfaceNormal = "surface_normal";
    }
}
