/*
 * Holds texture property keys: bitmap, real-world scale, offset and W angle names for image and
 * bump textures, plus one checker color key.
 */
using System;

namespace BIM.VisualCompat2016to2018
{
    static class UnifiedBitmap
    {
        /// <summary>
        /// UnifiedBitmap and BumpMap differ only in their first key; the five texture_ keys are
        /// identical text in both, with mixed-case words after the underscore.
        /// </summary>
        public static readonly String UnifiedbitmapBitmap = "unifiedbitmap_Bitmap";
        public static readonly String TextureRealWorldScaleX = "texture_RealWorldScaleX";
        public static readonly String TextureRealWorldScaleY = "texture_RealWorldScaleY";
        public static readonly String TextureRealWorldOffsetX = "texture_RealWorldOffsetX";
        public static readonly String TextureRealWorldOffsetY = "texture_RealWorldOffsetY";
        public static readonly String TextureWAngle = "texture_WAngle";
    }

    static class BumpMap
    {
        public static readonly String BumpmapBitmap = "bumpmap_Bitmap";
        public static readonly String TextureRealWorldScaleX = "texture_RealWorldScaleX";
        public static readonly String TextureRealWorldScaleY = "texture_RealWorldScaleY";
        public static readonly String TextureRealWorldOffsetX = "texture_RealWorldOffsetX";
        public static readonly String TextureRealWorldOffsetY = "texture_RealWorldOffsetY";
        public static readonly String TextureWAngle = "texture_WAngle";
    }

    static class Checker
    {
        public static readonly String CheckerColor1 = "checker_color1";
    }
}
