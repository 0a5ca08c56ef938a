/*
 * Concrete masonry unit pattern options: none at zero or a custom pattern at one.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Visual;

namespace BIM.VisualCompat2016to2018
{
    public enum MasonryCMUPatternType
    {
        None = 0,
		Custom = 1,
    }
}
