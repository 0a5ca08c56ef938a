using System;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;

// 静态类
namespace BIM.CyteTra
{
  public static class UnitConvert
  {
    // 静态构造函数
    static UnitConvert()
    {
      // CentimeterFactor is centimetres per internal unit. The internal length unit is feet, so it
      // is 30.48. Both factors are computed once, on first use of the class.
      CentimeterFactor = UnitUtils.ConvertFromInternalUnits(1.0, UnitTypeId.Centimeters);
      FeetCentimeterFactor = UnitUtils.Convert(1.0, UnitTypeId.FeetFractionalInches, UnitTypeId.Centimeters);
    }

    // 1英尺为厘米的多少倍
    private static double CentimeterFactor;

    // 英尺与厘米的量纲倍数
    private static double FeetCentimeterFactor;

    // convert internal unit to centimeters
    public static double ConvertFromInteralUnitsToCentimeters(double v)
    {
      return v * CentimeterFactor;
    }

    // convert centimeters to internal units
    public static double ConvertFromCentimetersToInteralUnits(double v)
    {
      // This is the inverse of the conversion above, so 30.48 cm gives 1.0 internal unit.
      return v / CentimeterFactor;
    }

    // convert distance property to centimeters
    public static double ConvertFromDistanceToCentimeters(AssetPropertyDistance distanceProperty)
    {
      // This converts from the property's own unit, so the stored value is not assumed to be in
      // internal units.
      return UnitUtils.Convert(distanceProperty.Value, distanceProperty.GetUnitTypeId(), UnitTypeId.Centimeters);
    }

    // convert a value in the distance property's unit to centimeters
    public static double ConvertFromDistanceToCentimetersOfDirectValue(AssetPropertyDistance distanceProperty, double value)
    {
      return UnitUtils.Convert(value, distanceProperty.GetUnitTypeId(), UnitTypeId.Centimeters);
    }

  }// UnitConvert

} // namespace BIM.CyteTra
