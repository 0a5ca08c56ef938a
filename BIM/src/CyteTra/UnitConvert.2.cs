/*
 * Converts lengths between Revit's internal units and centimeters with a factor computed once, and
 * converts distance values of rendering asset properties to centimeters from whatever display unit
 * each property carries.
 */
using Microsoft.Win32;
using System;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;

namespace BIM.CyteTra
{
    public static class UnitConvert
    {
        static double CentimeterFactor; // centimeters per internal units      

        static double FeetCentimeterFactor;


        static UnitConvert()
        {
            // Revit stores lengths internally in feet, so this factor is 30.48. Multiplying turns
            // 2 internal units into 60.96 cm, and dividing turns 60.96 cm back into 2.
            CentimeterFactor = UnitUtils.ConvertFromInternalUnits(1.0, DisplayUnitType.DUT_CENTIMETERS);
            FeetCentimeterFactor = UnitUtils.Convert(1.0, DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES, DisplayUnitType.DUT_CENTIMETERS);
        }

        // Centimeters

        public static double ConvertFromInteralUnitsToCentimeters(double v)
        {

            return v * CentimeterFactor;
        }

        public static double ConvertFromCentimetersToInteralUnits(double v)
        {
            return v / CentimeterFactor;
        }

        // Distance
        public static double ConvertFromDistanceToCentimeters(AssetPropertyDistance distanceProperty)
        {
            return UnitUtils.Convert(distanceProperty.Value, distanceProperty.DisplayUnitType, DisplayUnitType.DUT_CENTIMETERS);
        }

        public static double ConvertFromDistanceToCentimetersOfDirectValue(AssetPropertyDistance distanceProperty,double value)
        {
            // Takes the unit from the property but the number from the caller, so a value that
            // differs from distanceProperty.Value can be converted in that property's unit.
            return UnitUtils.Convert(value, distanceProperty.DisplayUnitType, DisplayUnitType.DUT_CENTIMETERS);
        }
    }

}
