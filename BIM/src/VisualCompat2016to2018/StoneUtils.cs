/*
 * Stone bump presets ranging from None at 0 to Custom at 4, and a stone pattern choice of None or
 * Custom.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Visual;

namespace BIM.VisualCompat2016to2018
{
    #region Stone_base

    public enum StoneBumpType
    { 
        None = 0,
		Polishedgranite = 1,
		Stonewall = 2,
		Glossymarble = 3,
		Custom = 4,
    }

    public enum StonePatternType
    { 
        None = 0,
		Custom = 1,
    }
    #endregion
}
