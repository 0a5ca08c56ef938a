/*
 * Metal kinds numbered 0 to 7, and metal surface pattern choices running from None at 0 to Custom
 * at 4; both enums are public with explicit values.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Visual;

namespace BIM.VisualCompat2016to2018
{
    public enum MetalType
    { 
		Aluminum = 0,
		GalvanizedAlu = 1,
		Chrome = 2,
		Copper = 3,
		Brass = 4,
		Bronze = 5,
		StainlessSteel = 6,
		Zinc = 7,
    }
    //--------------------------------------------------
    public enum MetalPatternType
    {
        None = 0,
		Knurl = 1,
		DiamondPlate = 2,
		CheckerPlate = 3,
		Custom = 4,
    }
}
