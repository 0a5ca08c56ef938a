/*
 * Glazing transmittance tints with fixed values; Custom, at 6, follows the six preset colors Clear
 * through Bronze.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Visual;

namespace BIM.VisualCompat2016to2018 {
    #region Structures of Revit API
    public enum GlazingTransmittanceColorType
    { 
        Clear = 0,
		Green = 1,
		Gray = 2,
		Blue = 3,
		Bluegreen = 4,
		Bronze = 5,
		Custom = 6,
    }
}
    #endregion
