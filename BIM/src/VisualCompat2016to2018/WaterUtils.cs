using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Visual;

namespace BIM.VisualCompat2016to2018
{
    #region Water_base

    /// <summary>the surface water mask of water structure.</summary>
    public enum WaterType
    {
        SwimmingPool = 0,
        ReflectingPool = 1,
        River = 2,
        Lake = 3,
        Ocean = 4,
    }

    ////--------------------------------------------------

    /// <summary>the surface water tint type of water structure.</summary>
    public enum WaterTintEnableType
    {
        Tropical = 0,
        Algae = 1,
        Murky = 2,
        ReflectingPool = 3,
        River = 4,
        Lake = 5,
        Ocean = 6,
        Custom = 7,
    }
    #endregion
}
