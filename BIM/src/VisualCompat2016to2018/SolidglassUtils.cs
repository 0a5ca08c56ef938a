/*
 * Solid glass transmittance tints, with CustomColor at 6 after six presets, and bump options
 * ranging from None at 0 to Custom at 3.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Visual;

namespace BIM.VisualCompat2016to2018
{
    public enum SolidglassTransmittanceType
    { 
		Clear = 0,
		Green = 1,
		Gray = 2,
		Blue = 3,
		Bluegreen = 4,
		Bronze = 5,
		CustomColor = 6,
    }

    public enum SolidglassBumpEnableType
    {
		None = 0,
		Rippled = 1,
		Wavy = 2,
		Custom = 3,
    }
}
