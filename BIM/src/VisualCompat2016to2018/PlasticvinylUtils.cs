/*
 * Bump and pattern settings for plastic or vinyl, each either None at zero or Custom at one.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Visual;

namespace BIM.VisualCompat2016to2018
{
    public enum PlasticvinylBumpType
    { 
        None = 0,
		Custom = 1,
    }
    //--------------------------------------------
    public enum PlasticvinylPatternType
    {
        None = 0,
		Custom = 1,
    }
}
