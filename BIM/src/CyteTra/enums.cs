using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Visual;

namespace BIM.CyteTra
{
	/// <summary>the exported type.</summary>
	enum ExportType
	{
		Sync = 0,
		SaveToFile = 1
	}
	enum ConnectionHandleResult
	{
		Success,
		Failed,
		UserCancelled,
		Rendering,
		NeedRetry
	}

	/// <summary>MELVONIA Material Version.</summary>
	enum D5MaterialVersion
	{
		MAT_V1, // The default value.
		MAT_V2, // It supports the tiling/offset feature of the bitmap in v2.
	}

	/// <summary>MELVONIA predefined material type.</summary>
	enum D5MaterialType
	{
		MT_CUSTOM = 0,				// standard material
		MT_OPACITY = 1,				// oapcity
		MT_WATER = 2,				// water
		MT_CAR_PAINT = 3,			// car paint
		MT_BUMP = 4,				// bump
		MT_CLOTH = 5,				// cloth
		MT_UV = 6,					// uv
		MT_FOLIAGE = 7,				// foliage
		MT_MP4 = 8,					// mp4
		MT_LANDSCAPE = 9,			// landscape
	}

	enum D5LightType
	{
		Point = 0,
		Spot = 1,
		Line = 2,
		Rectangle = 3,
		/// <summary>
		/// All is a fifth value after the four light shapes and names no shape of its own.
		/// </summary>
		All = 4,

	}

	public enum BaseType
	{
		ProjectBase = 0,
		Survey = 1
	}

	/// <summary>
	/// The six axis orders in the same sequence and numbering as EulerAngleOrder.
	/// </summary>
	enum CoordOrder
	{
		XYZ = 0,
		XZY = 1,
		YXZ = 2,
		YZX = 3,
		ZXY = 4,
		ZYX = 5
	}

	enum EulerAngleOrder
	{
		XYZ = 0,
		XZY = 1,
		YXZ = 2,
		YZX = 3,
		ZXY = 4,
		ZYX = 5
	}
	/// <summary>
	/// Holds a numbered file name and path next to the original path for each texture.
	/// </summary>
	struct TextureItem
	{
		public string NumberedName;
		public string NumberedPath;
		public string OriginalPath;
	}
}
