/*
 * Turns a Revit rendering-appearance asset into a flat set of material values (diffuse color,
 * opacity, roughness, bump, metallic, specular, refraction index and texture file paths with their
 * real-world scale and offset) that callers read from static properties after calling Extract.
 * Extract resets every output to a default, picks a handler from schemaHandlerMap by schema name,
 * and falls back to trying each handler in turn. Each handler reads properties through the shared
 * currentAsset, so only one extraction may run at a time. Texture file names are resolved against
 * the shared Autodesk texture folder and any extra paths read once from Revit.ini in the static
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB.Visual;
using System.IO;
using System.Windows;
using BIM.VisualCompat20181to20182;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;

namespace BIM.CyteTra
{
	static partial class STLMaterialExtractor
	{
		#region Class Objects
		/// <summary>
		/// The asset being read by the current Extract call; GetAssetProperty reads from it when no
		/// asset is passed, so every handler depends on Extract setting it first.
		/// </summary>
		static Asset					currentAsset = null;
		/// <summary>
		/// Maps an asset schema name to the handler for it. Each handler returns false only from
		/// its first check, before it writes any output, so a false result leaves the defaults
		/// untouched and Extract can safely try the next one. "Wood-163" and "Generic" share
		/// handlers with "HardwoodSchema" and "GenericSchema".
		/// </summary>
		static readonly Dictionary<string, Func<bool>> schemaHandlerMap = new Dictionary<string, Func<bool>>
		{
			{ "PrismGlazingSchema", PrismGlazingHandler },
			{ "PrismLayeredSchema", PrismLayeredHandler },
			{ "PrismMetalSchema", PrismMetalHandler },
			{ "PrismOpaqueSchema", PrismOpaqueHandler },
			{ "PrismTransparentSchema", PrismTransparentHandler },
			{ "PrismWoodSchema", PrismWoodHandler },
			{ "CeramicSchema", CeramicHandler },
			{ "ConcreteSchema", ConcreteHandler },
			{ "GenericSchema", GenericHandler },
			{ "GlazingSchema", GlazingHandler },
			{ "HardwoodSchema", HardwoodHandler },
			{ "MasonryCMUSchema", MasonryCMUHandler },
			{ "MetalSchema", MetalHandler },
			{ "MetallicPaintSchema", MetallicPaintHandler },
			{ "MirrorSchema", MirrorHandler },
			{ "PlasticVinylSchema", PlasticVinylHandler },
			{ "SolidGlassSchema", SolidGlassHandler },
			{ "StoneSchema", StoneHandler },
			{ "WallPaintSchema", WallPaintHandler },
			{ "WaterSchema", WaterHandler },
			{ "Wood-163", HardwoodHandler },
			{ "Generic", GenericHandler }
		};

		/// <summary>
		/// Root of the shared Autodesk material texture library under Common Files (x86);
		/// CombineImagePath searches it and its 1, 2 and 3 "Mats" subfolders.
		/// </summary>
		static readonly string	DefaultFolder			= Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86) + @"\Autodesk Shared\Materials\Textures\";

		/// <summary>
		/// Static fields initialize in textual order, so this and UserName must stay above the two
		/// Revit.ini paths that concatenate them; moved below, they would still be null when those
		/// paths are built.
		/// </summary>
		public static readonly string VersionNumberBig	= "2018";
		static readonly string UserName					= Environment.UserName;

		static readonly string RevitConfigPathA			= @"C:\ProgramData\Autodesk\Autodesk Revit " + VersionNumberBig + @"\UserDataCache\Revit.ini";
		static readonly string RevitConfigPathB			= @"C:\Users\" + UserName + @"\AppData\Roaming\Autodesk\Revit\Autodesk Revit " + VersionNumberBig + @"\Revit.ini";

		/// <summary>
		/// Directories taken from the AdditionalRenderAppearancePaths entry of Revit.ini; it stays
		/// null when no ini file or entry is found.
		/// </summary>
		static string[] additionalTexturePath;
		#endregion
		#region Output Properties
		/// <summary>
		/// RGBA bytes; alpha is always written as 255 by the code that sets it.
		/// </summary>
		public static byte[] DiffuseColor { get; private set; }
		public static float  Opacity { get; private set; }
		public static string TexturePath { get; private set; }
		/// <summary>
		/// Scale and offset come from the asset's distance properties converted to centimeters.
		/// </summary>
		public static Vector RealWorldScale { get; private set; }
		public static Vector RealWorldOffset { get; private set; }
		public static float  RealWorldRotation { get; private set; }
		public static float  Roughness { get; private set; }
		public static float  BumpAmount { get; private set; }
		public static float  Metallic { get; private set; }
		public static float  Specular { get; private set; }
		public static float  IndexOfRefraction { get; private set; }
		public static bool	 IsSolidGlass { get; private set; }
		public static string BumpTexturePath { get; private set; }
		public static string RoughnessTexturePath { get; private set; }
		public static string SpecularTexturePath { get; private set; }
		public static string MaskTexturePath { get; private set; }
		public static string MetalTexturePath { get; private set; }
		public static Vector BumpRealWorldScale { get; private set; }
		public static Vector RoughnessRealWorldScale { get; private set; }
		public static Vector SpecularRealWorldScale { get; private set; }
		public static Vector MaskRealWorldScale { get; private set; }
		public static Vector MetalRealWorldScale { get; private set; }
		public static Vector BumpRealWorldOffset { get; private set; }
		public static Vector RoughnessRealWorldOffset { get; private set; }
		public static Vector SpecularRealWorldOffset { get; private set; }
		public static Vector MaskRealWorldOffset { get; private set; }
		public static Vector MetalRealWorldOffset { get; private set; }
		#endregion
		#region Public
		/// <summary>
		/// Returns true when a handler recognized the asset, false when none did or a handler
		/// threw. Null schemaName or asset returns true with every output at its default. Every
		/// output is reset first so values from the previous call never leak into this one.
		/// </summary>
		public static bool Extract(string schemaName, Asset asset)
		{
			currentAsset = asset;
			DiffuseColor = new byte[] { 255, 255, 255, 255 };
			Opacity = 1.0f;
			TexturePath = null;
			RealWorldScale = new Vector(1, 1);
			RealWorldOffset = new Vector(0, 0);
			RealWorldRotation = 0.0f;
			Roughness = 0.4f;
			BumpAmount = 1;
			Metallic = 0;
			Specular = 0.3f;
			IndexOfRefraction = 1.52f;
			IsSolidGlass = false;
			BumpTexturePath = null;
			RoughnessTexturePath = null;
			SpecularTexturePath = null;
			MaskTexturePath = null;
			MetalTexturePath = null;
			BumpRealWorldScale = new Vector(1, 1);
			RoughnessRealWorldScale = new Vector(1, 1);
			SpecularRealWorldScale = new Vector(1, 1);
			MaskRealWorldScale = new Vector(1, 1);
			MetalRealWorldScale = new Vector(1, 1);
			BumpRealWorldOffset = new Vector(0, 0);
			RoughnessRealWorldOffset = new Vector(0, 0);
			SpecularRealWorldOffset = new Vector(0, 0);
			MaskRealWorldOffset = new Vector(0, 0);
			MetalRealWorldOffset = new Vector(0, 0);
			// Defaults are already in place, so callers can use the outputs even on this early
			// return.
			if (schemaName == null || asset == null)
				return true;
			var extracted = false;
			try
			{
				// The handler registered for the given name is tried first; if it is missing or
				// finds none of its key property, the loop below probes every handler, the named
				// one included, until one accepts the asset.
				if (schemaHandlerMap.ContainsKey(schemaName) && schemaHandlerMap[schemaName].Invoke())
				{
					extracted = true;
				}
				if (!extracted)
				{
					foreach (var handler in schemaHandlerMap.Values)
					{
						if (handler.Invoke())
						{
							extracted = true;
							break;
						}
					}
				}
			}
			catch
			{
				return false;
			}
			// A diffuse texture is shown untinted, so its color becomes white. DiffuseColor can
			// also be null here when DiffuseColorImagePropertyHandler found neither a texture nor
			// a color.
			if (TexturePath != null || DiffuseColor == null)
				DiffuseColor = new byte[] { 255, 255, 255, 255 };
			// Any translucency is turned into full transparency with zero roughness. For example,
			// a Generic asset with transparency 0.25 gets Opacity 0.75 from its handler and ends
			// here as 0; glazing handlers' 0.5 also ends as 0.
			if (Opacity < 1)
			{
				Opacity = 0;
				Roughness = 0;
			}
			return extracted;
		}
		#endregion
		#region Utility
		/// <summary>
		/// Finds an existing file for a texture path, or returns null. A rooted path that exists is
		/// returned as is. Otherwise only its file name is kept and searched for in the default
		/// folder, its 1, 2 and 3 "Mats" subfolders, then each additional path, in that order. For
		/// example, a missing "D:\old\brick.png" becomes "brick.png" and is looked up as
		/// DefaultFolder + "brick.png" first.
		/// </summary>
		static string CombineImagePath(string imgPath)
		{
			if (Path.IsPathRooted(imgPath))
			{
				if (File.Exists(imgPath))
					return imgPath;

				imgPath = Path.GetFileName(imgPath);
			}
			var p = Path.Combine(DefaultFolder, imgPath);
			if (File.Exists(p))
				return p;

			p = Path.Combine(DefaultFolder, @"1\Mats", imgPath);
			if (File.Exists(p))
				return p;

			p = Path.Combine(DefaultFolder, @"2\Mats", imgPath);
			if (File.Exists(p))
				return p;

			p = Path.Combine(DefaultFolder, @"3\Mats", imgPath);
			if (File.Exists(p))
				return p;

			// Segments from the ini value are used as they are, so an empty segment combines to a
			// path relative to the working directory.
			if (additionalTexturePath != null)
			{
				foreach (var directory in additionalTexturePath)
				{
					p = Path.Combine(directory, imgPath);
					if (File.Exists(p))
						return p;
				}
			}
			return null;
		}
		#endregion
		/// <summary>
		/// Runs once before first use of the class. If both ini files exist, the per-user one under
		/// AppData wins, because it is checked second.
		/// </summary>
		static STLMaterialExtractor()
		{
			string revitConfigPath = null;
			if (File.Exists(RevitConfigPathA))
				revitConfigPath = RevitConfigPathA;
			if (File.Exists(RevitConfigPathB))
				revitConfigPath = RevitConfigPathB;
			if (revitConfigPath != null)
			{
				var iniText = File.ReadAllText(revitConfigPath);
				// The match needs a CRLF after the value, so an entry on a final line with no line
				// break, or with only LF endings, is not found and no additional paths are set.
				var re = new Regex("AdditionalRenderAppearancePaths=(.*)\\r\\n");
				var match = re.Match(iniText);
				if (match.Success && match.Groups.Count > 1)
				{
					// Revit separates multiple directories with '|'.
					additionalTexturePath = match.Groups[1].Value.Split(new char[] { '|' });
				}
			}
		}
		#region Helper Class

		/// <summary>
		/// One resolved texture: an existing file path, its real-world scale and offset in
		/// centimeters, and the raw rotation value.
		/// </summary>
		private class ImagePropertyData
		{
			public string TexPath;
			public Vector Scale;
			public Vector Offset;
			public float Rotation;
		}

		#endregion
		#region AssetPropertyHandler
		/// <summary>
		/// Looks up a property by name on the given asset or, when none is passed, on currentAsset.
		/// Handlers treat a null result as "property absent".
		/// </summary>
		static AssetProperty GetAssetProperty(String name, Asset asset = null)
		{
			if (asset == null)
				asset = currentAsset;
			return asset.FindByName(name);
		}

		/// <summary>
		/// Accepts both integer and enum properties, since the schema selectors are read as ints
		/// and cast to their enum types; any other type or a missing property gives null.
		/// </summary>
		static int? GetAssetInteger(String name, Asset asset = null)
		{
			var val = GetAssetProperty(name, asset);
			var intProp = val as AssetPropertyInteger;
			if (intProp != null)
				return intProp.Value;

			var enmProp = val as AssetPropertyEnum;
			if (enmProp != null)
				return enmProp.Value;
			return null;
		}

		static bool IsBooleanPropTrue(String propName, Asset asset = null)
		{
			var bVal = GetAssetProperty(propName, asset) as AssetPropertyBoolean;
			if (bVal == null)
				return false;
			return bVal.Value;
		}

		/// <summary>
		/// Copies the value unchanged; used as the scalar fallback when a roughness slot has no
		/// texture. A missing or non-double property leaves Roughness as it was.
		/// </summary>
		static void AssetPropretyToRoughness(String propName)
		{
			var roughnessProp = GetAssetProperty(propName) as AssetPropertyDouble;
			if (roughnessProp != null)
				Roughness = (float)roughnessProp.Value;
		}
		/// <summary>
		/// Linearly maps [rmin, rmax] to [0, 1] with no clamping; with 0 and 1 the value passes
		/// through unchanged.
		/// </summary>
		static void AssetPropretyToRoughness(String propName, float rmin, float rmax)
		{
			var roughnessProp = GetAssetProperty(propName) as AssetPropertyDouble;
			if (roughnessProp != null)
				Roughness = ((float)roughnessProp.Value - rmin) / (rmax - rmin);
		}
		/// <summary>
		/// Inverts a normalized glossiness into roughness: with range 0..1, a glossiness of 0.8
		/// gives a Roughness of 0.2.
		/// </summary>
		static void AssetPropretyToGlossiness(String propName, float gmin, float gmax)
		{
			var glossinessProp = GetAssetProperty(propName) as AssetPropertyDouble;
			if (glossinessProp != null)
				Roughness = 1 - ((float)glossinessProp.Value - gmin) / (gmax - gmin);
		}
		/// <summary>
		/// Normalizes into [0, 1] and scales by 10, with no clamping. With range -10..10 a value of
		/// 0 gives 5; with range 0..2 a value of 1 also gives 5.
		/// </summary>
		static void AssetPropretyToBumpAmount(String propName, float bmin, float bmax)
		{
			var bumpProp = GetAssetProperty(propName) as AssetPropertyDouble;
			if (bumpProp != null)
				BumpAmount = ((float)bumpProp.Value - bmin) / (bmax - bmin) * 10;
		}
		static void AssetPropretyToMetallic(String propName)
		{
			var prop = GetAssetProperty(propName) as AssetPropertyDouble;
			if (prop != null)
				Metallic = (float)prop.Value;
		}
		static void AssetPropertyToSpecular(String propName)
		{
			var prop = GetAssetProperty(propName) as AssetPropertyDouble;
			if (prop != null)
				Specular = (float)prop.Value;
		}
		static void AssetPropretyToIndexOfRefraction(String propName)
		{
			var prop = GetAssetProperty(propName) as AssetPropertyDouble;
			if (prop != null)
				IndexOfRefraction = (float)prop.Value;
		}

		/// <summary>
		/// Reads a 0..1 RGBA double array and converts the first three channels to bytes by
		/// truncation, so 0.5 becomes 127. The stored alpha is ignored and 255 is used. Returns
		/// null when the property is missing or not a 4-component double array.
		/// </summary>
		static byte[] AssetPropertyToColorByte(String propName)
		{
			var colorProp = GetAssetProperty(propName) as AssetPropertyDoubleArray4d;
			if (colorProp != null)
			{
				var color = new Color(
					(byte)(colorProp.GetValueAsDoubles()[0] * 255),
					(byte)(colorProp.GetValueAsDoubles()[1] * 255),
					(byte)(colorProp.GetValueAsDoubles()[2] * 255));

				return new byte[] { color.Red, color.Green, color.Blue, 255 };
			}
			return null;
		}
		/// <summary>
		/// Unlike DiffuseColorImagePropertyHandler, a missing color keeps the current DiffuseColor
		/// instead of setting it to null.
		/// </summary>
		static void AssetPropertyToDiffuse(String propName)
		{
			var b = AssetPropertyToColorByte(propName);
			if (b != null)
				DiffuseColor = b;
		}
		/// <summary>
		/// Builds texture data from a connected bitmap asset. It returns null if the file property
		/// is missing, the file cannot be found, or any of the five transform properties is missing
		/// or of another type, so a found texture without full transform data is dropped.
		/// </summary>
		static ImagePropertyData GetAssetImageBase(Asset connectedAsset, String imgPropName,
			string scaleXName, string scaleYName, string offsetXName, string offsetYName, string rotationName)
		{
			var imgFileProp = GetAssetProperty(imgPropName, connectedAsset) as AssetPropertyString;
			if (imgFileProp == null)
				return null;

			// The stored value may list several paths separated by '|'; only the first one is
			// used, so "a.png|b.png" resolves "a.png".
			var imgPath = imgFileProp.Value.Split(new string[] { "|" }, StringSplitOptions.None)[0];
									
			imgPath = CombineImagePath(imgPath);
			if (string.IsNullOrEmpty(imgPath))
				return null;

			var scaleXProp = GetAssetProperty(scaleXName, connectedAsset) as AssetPropertyDistance;
			var scaleYProp = GetAssetProperty(scaleYName, connectedAsset) as AssetPropertyDistance;
			var offsetXProp = GetAssetProperty(offsetXName, connectedAsset) as AssetPropertyDistance;
			var offsetYProp = GetAssetProperty(offsetYName, connectedAsset) as AssetPropertyDistance;
			var rotationProp = GetAssetProperty(rotationName, connectedAsset) as AssetPropertyDouble;
			if (scaleXProp != null && scaleYProp != null && offsetXProp != null && offsetYProp != null && rotationProp != null)
			{
				// Distances are converted from each property's own display unit to centimeters so
				// that every scale and offset output shares one unit.
				var scale = new Vector(
					UnitUtils.Convert(scaleXProp.Value, scaleXProp.DisplayUnitType, DisplayUnitType.DUT_CENTIMETERS),
					UnitUtils.Convert(scaleYProp.Value, scaleYProp.DisplayUnitType, DisplayUnitType.DUT_CENTIMETERS));
				var offset = new Vector(
					UnitUtils.Convert(offsetXProp.Value, offsetXProp.DisplayUnitType, DisplayUnitType.DUT_CENTIMETERS),
					UnitUtils.Convert(offsetYProp.Value, offsetYProp.DisplayUnitType, DisplayUnitType.DUT_CENTIMETERS));

				return new ImagePropertyData { Scale = scale, Offset = offset, TexPath = imgPath, Rotation = (float)rotationProp.Value };
			}
			return null;
		}
		static ImagePropertyData GetAssetBitmap(Asset connectedAsset)
		{
			return GetAssetImageBase(connectedAsset, UnifiedBitmap.UnifiedbitmapBitmap, UnifiedBitmap.TextureRealWorldScaleX, UnifiedBitmap.TextureRealWorldScaleY,
				UnifiedBitmap.TextureRealWorldOffsetX, UnifiedBitmap.TextureRealWorldOffsetY, UnifiedBitmap.TextureWAngle);
		}
		static ImagePropertyData GetAssetBumpmap(Asset connectedAsset)
		{
			return GetAssetImageBase(connectedAsset, BumpMap.BumpmapBitmap,
				BumpMap.TextureRealWorldScaleX, BumpMap.TextureRealWorldScaleY,
				BumpMap.TextureRealWorldOffsetX, BumpMap.TextureRealWorldOffsetY, BumpMap.TextureWAngle);
		}
		/// <summary>
		/// Resolves the texture plugged into a property, using only the first connected asset. The
		/// connected asset's name picks which property names hold the bitmap and its transform. Any
		/// other name that contains propName, compared case-insensitively, is read with the literal
		/// unifiedbitmap_ property names. Returns null when nothing is connected or no name
		/// matches.
		/// </summary>
		static ImagePropertyData GetConnectedImage(String propName)
		{
			var prop = GetAssetProperty(propName);
			if (prop == null || prop.NumberOfConnectedProperties == 0)
				return null;

			var connectedAsset = prop.GetConnectedProperty(0) as Asset;
			if (connectedAsset.Name == "UnifiedBitmapSchema")
				return GetAssetBitmap(connectedAsset);

			if (connectedAsset.Name == "BumpMapSchema")
				return GetAssetBumpmap(connectedAsset);

			if (connectedAsset.Name == "Wood-163_hardwood_color")
				return GetAssetImageBase(connectedAsset, UnifiedBitmap.UnifiedbitmapBitmap, "unifiedbitmap_RealWorldScaleX", "unifiedbitmap_RealWorldScaleY",
					 "unifiedbitmap_RealWorldOffsetX", "unifiedbitmap_RealWorldOffsetY", "unifiedbitmap_WAngle");

			if (connectedAsset.Name.ToLower().Contains(propName.ToLower()))
				return GetAssetImageBase(connectedAsset, UnifiedBitmap.UnifiedbitmapBitmap, "unifiedbitmap_RealWorldScaleX",
					"unifiedbitmap_RealWorldScaleY",
					"unifiedbitmap_RealWorldOffsetX", "unifiedbitmap_RealWorldOffsetY", "unifiedbitmap_WAngle");
			
			return null;
		}

		/// <summary>
		/// A connected texture sets the main texture outputs and leaves DiffuseColor for Extract to
		/// whiten. Without one, the property is read as a plain color, and that can set
		/// DiffuseColor to null, which Extract later replaces with white.
		/// </summary>
		static void DiffuseColorImagePropertyHandler(String propName)
		{
			var data = GetConnectedImage(propName);
			if (data != null)
			{
				TexturePath = data.TexPath;
				RealWorldScale = data.Scale;
				RealWorldOffset = data.Offset;
				RealWorldRotation = data.Rotation;
			}
			else
			{
				DiffuseColor = AssetPropertyToColorByte(propName);
			}
		}
		/// <summary>
		/// Bump slots have no scalar fallback and ignore texture rotation; with no texture the bump
		/// outputs keep their defaults.
		/// </summary>
		static void BumpReferenceImagePropertyHandler(String propName)
		{
			var data = GetConnectedImage(propName);
			if (data != null)
			{
				BumpTexturePath = data.TexPath;
				BumpRealWorldScale = data.Scale;
				BumpRealWorldOffset = data.Offset;
			}
		}
		/// <summary>
		/// Texture wins; otherwise the same property is read as a scalar specular value.
		/// </summary>
		static void SpecularSliderImagePropertyHandler(String propName)
		{
			var data = GetConnectedImage(propName);
			if (data != null)
			{
				SpecularTexturePath = data.TexPath;
				SpecularRealWorldScale = data.Scale;
				SpecularRealWorldOffset = data.Offset;
			}
			else
			{
				AssetPropertyToSpecular(propName);
			}
		}
		/// <summary>
		/// Texture wins; otherwise the same property is read as a scalar roughness and copied
		/// unchanged.
		/// </summary>
		static void RoughnessSliderImagePropertyHandler(String propName)
		{
			var data = GetConnectedImage(propName);
			if (data != null )
			{
				RoughnessTexturePath = data.TexPath;
				RoughnessRealWorldScale = data.Scale;
				RoughnessRealWorldOffset = data.Offset;
			}
			else
			{
				AssetPropretyToRoughness(propName);
			}
		}
		#endregion
		#region Schema Handlers
		/// <summary>
		/// Glazing sets Opacity 0.5, which Extract's final step turns into 0.
		/// </summary>
		static bool PrismGlazingHandler()
		{
			if (GetAssetProperty(AdvancedGlazing.GlazingTransmissionColor) == null)
				return false;
			DiffuseColorImagePropertyHandler(AdvancedGlazing.GlazingTransmissionColor);
			Opacity = 0.5f;
			RoughnessSliderImagePropertyHandler(AdvancedGlazing.SurfaceRoughness);
			BumpReferenceImagePropertyHandler(AdvancedGlazing.SurfaceNormal);
			return true;
		}

		static bool PrismLayeredHandler()
		{
			if (GetAssetProperty(AdvancedLayered.LayeredDiffuse) == null)
				return false;
			DiffuseColorImagePropertyHandler(AdvancedLayered.LayeredDiffuse);
			Opacity = 1f;
			RoughnessSliderImagePropertyHandler(AdvancedLayered.LayeredRoughness);
			SpecularSliderImagePropertyHandler(AdvancedLayered.LayeredF0);
			BumpReferenceImagePropertyHandler(AdvancedLayered.LayeredNormal);
			return true;
		}

		static bool PrismMetalHandler()
		{
			if (GetAssetProperty(AdvancedMetal.MetalF0) == null)
				return false;
			DiffuseColorImagePropertyHandler(AdvancedMetal.MetalF0);
			Opacity = 1f;
			Metallic = 1f;
			RoughnessSliderImagePropertyHandler(AdvancedMetal.SurfaceRoughness);
			BumpReferenceImagePropertyHandler(AdvancedMetal.SurfaceNormal);
			return true;
		}

		static bool PrismOpaqueHandler()
		{
			if (GetAssetProperty(AdvancedOpaque.OpaqueAlbedo) == null)
				return false;
			DiffuseColorImagePropertyHandler(AdvancedOpaque.OpaqueAlbedo);
			Opacity = 1f;
			RoughnessSliderImagePropertyHandler(AdvancedOpaque.SurfaceRoughness);
			SpecularSliderImagePropertyHandler(AdvancedOpaque.OpaqueF0);
			BumpReferenceImagePropertyHandler(AdvancedOpaque.SurfaceNormal);
			return true;
		}

		/// <summary>
		/// The transparent color is read only as a plain color, so a texture connected to it is not
		/// used.
		/// </summary>
		static bool PrismTransparentHandler()
		{
			if (GetAssetProperty(AdvancedTransparent.TransparentColor) == null)
				return false;

			AssetPropertyToDiffuse(AdvancedTransparent.TransparentColor);
			Opacity = 0.5f;
			RoughnessSliderImagePropertyHandler(AdvancedTransparent.SurfaceRoughness);
			BumpReferenceImagePropertyHandler(AdvancedTransparent.SurfaceNormal);
			AssetPropretyToIndexOfRefraction(AdvancedTransparent.TransparentIor);
			return true;
		}
		static bool PrismWoodHandler()
		{
			if (GetAssetProperty(AdvancedWood.WoodEarlyColor) == null)
				return false;
			DiffuseColorImagePropertyHandler(AdvancedWood.WoodEarlyColor);
			Opacity = 1f;
			RoughnessSliderImagePropertyHandler(AdvancedWood.WoodGrooveRoughness);
			return true;
		}

		/// <summary>
		/// Pattern amount is normalized from 0..2 to the 0..10 bump scale before the pattern map is
		/// read.
		/// </summary>
		static bool CeramicHandler()
		{
			if (GetAssetProperty(Ceramic.CeramicColor) == null)
				return false;
			DiffuseColorImagePropertyHandler(Ceramic.CeramicColor);
			Opacity = 1f;
			AssetPropretyToBumpAmount(Ceramic.CeramicPatternAmount, 0f, 2f);
			BumpReferenceImagePropertyHandler(Ceramic.CeramicPatternMap);
			return true;
		}

		static bool ConcreteHandler()
		{
			if (GetAssetProperty(Concrete.ConcreteColor) == null)
				return false;
			DiffuseColorImagePropertyHandler(Concrete.ConcreteColor);
			Opacity = 1f;
			AssetPropretyToBumpAmount(Concrete.ConcreteBumpAmount, 0f, 2f);
			BumpReferenceImagePropertyHandler(Concrete.ConcreteBumpMap);
			return true;
		}

		/// <summary>
		/// Opacity is the complement of transparency, so 0.3 transparency gives 0.7, later forced
		/// to 0 by Extract. Glossiness becomes roughness, and bump amount is mapped from -10..10.
		/// </summary>
		static bool GenericHandler()
		{
			if (GetAssetProperty(Generic.GenericDiffuse) == null)
				return false;
			DiffuseColorImagePropertyHandler(Generic.GenericDiffuse);
			var transprop = GetAssetProperty(Generic.GenericTransparency) as AssetPropertyDouble;
			if (transprop != null)
				Opacity = (float)(1 - transprop.Value);

			AssetPropretyToGlossiness(Generic.GenericGlossiness, 0f, 1f);
			AssetPropretyToBumpAmount(Generic.GenericBumpAmount, -10f, 10f);

			BumpReferenceImagePropertyHandler(Generic.GenericBumpMap);

			if (IsBooleanPropTrue(Generic.GenericIsMetal))
				Metallic = 1;

			AssetPropretyToIndexOfRefraction(Generic.GenericRefractionIndex);
			return true;
		}

		/// <summary>
		/// The transmittance property is an enum selector, not a color. Fixed presets set RGB
		/// directly, Custom reads the separate transmittance map, and a value outside these cases
		/// keeps the default white.
		/// </summary>
		static bool GlazingHandler()
		{
			if (GetAssetProperty(Glazing.GlazingTransmittanceColor) == null)
				return false;
			var transValue = GetAssetInteger(Glazing.GlazingTransmittanceColor);
			if (transValue != null)
			{
				switch ((GlazingTransmittanceColorType)transValue.Value)
				{
					case GlazingTransmittanceColorType.Blue:
						DiffuseColor = new byte[] { 0, 0, 255, 255 }; break;
					case GlazingTransmittanceColorType.Bluegreen:
						DiffuseColor = new byte[] { 13, 152, 186, 255 }; break;
					case GlazingTransmittanceColorType.Bronze:
						DiffuseColor = new byte[] { 205, 127, 50, 255 }; break;
					case GlazingTransmittanceColorType.Green:
						DiffuseColor = new byte[] { 0, 255, 0, 255 }; break;
					case GlazingTransmittanceColorType.Gray:
						DiffuseColor = new byte[] { 128, 128, 128, 255 }; break;
					case GlazingTransmittanceColorType.Clear:
						DiffuseColor = new byte[] { 255, 255, 255, 255 }; break;
					case GlazingTransmittanceColorType.Custom:
						DiffuseColorImagePropertyHandler(Glazing.GlazingTransmittanceMap); break;
				}
			}
			Opacity = 0.5f;
			return true;
		}

		/// <summary>
		/// Bump amount is read whatever the pattern; the custom pattern map is used only when the
		/// pattern selector is Custom. A missing pattern selector throws on Value, which Extract
		/// reports as false.
		/// </summary>
		static bool MasonryCMUHandler()
		{
			if (GetAssetProperty(MasonryCMU.MasonryCMUColor) == null)
				return false;
			DiffuseColorImagePropertyHandler(MasonryCMU.MasonryCMUColor);
			Opacity = 1f;
			AssetPropretyToBumpAmount(MasonryCMU.MasonryCMUPatternHeight, 0f, 2f);
			var patType = GetAssetInteger(MasonryCMU.MasonryCMUPattern);
			switch ((MasonryCMUPatternType)patType.Value)
			{
				case MasonryCMUPatternType.Custom:
					BumpReferenceImagePropertyHandler(MasonryCMU.MasonryCMUPatternMap); break;
			}
			return true;
		}

		/// <summary>
		/// An enabled tint toggle overrides the metal type's preset color. Without it, copper,
		/// brass and bronze get fixed colors, the other named metals white, and GalvanizedAlu its
		/// own color property. Any other value keeps the default white.
		/// </summary>
		static bool MetalHandler()
		{
			if (GetAssetProperty(Metal.MetalType) == null)
				return false;
			var metalType = GetAssetInteger(Metal.MetalType);
			var toggle = GetAssetProperty(Metal.CommonTintToggle) as AssetPropertyBoolean;
			if (toggle != null && toggle.Value)
			{
				AssetPropertyToDiffuse(Metal.CommonTintColor);
			}
			else if (metalType != null)
			{
				switch ((MetalType)metalType.Value)
				{
					case MetalType.Copper:
						DiffuseColor = new byte[] { 177, 113, 76, 255 }; break;
					case MetalType.Brass:
						DiffuseColor = new byte[] { 179, 160, 88, 255 }; break;
					case MetalType.Bronze:
						DiffuseColor = new byte[] { 100, 80, 64, 255 }; break;
					case MetalType.Aluminum:
					case MetalType.Chrome:
					case MetalType.StainlessSteel:
					case MetalType.Zinc:
						DiffuseColor = new byte[] { 255, 255, 255, 255 }; break;
					case MetalType.GalvanizedAlu:
						AssetPropertyToDiffuse(Metal.MetalColor); break;
				}
			}
			Opacity = 1f;
			Metallic = 1f;
			AssetPropretyToBumpAmount(Metal.MetalPatternHeight, 0f, 2f);
			var patternType = GetAssetInteger(Metal.MetalPattern);
			// Only a Custom pattern adds a bump texture; the bump amount above is set regardless.
			switch ((MetalPatternType)patternType.Value)
			{
				case MetalPatternType.Custom:
					BumpReferenceImagePropertyHandler(Metal.MetalPatternShader); break;
			}
			return true;
		}

		static bool MetallicPaintHandler()
		{
			if (GetAssetProperty(MetallicPaint.MetallicpaintBaseColor) == null)
				return false;
			DiffuseColorImagePropertyHandler(MetallicPaint.MetallicpaintBaseColor);
			Opacity = 1f;
			// Half metallic; no roughness or bump is read for this schema.
			Metallic = 0.5f;
			return true;
		}

		static bool MirrorHandler()
		{
			if (GetAssetProperty(Mirror.MirrorTintcolor) == null)
				return false;
			
			AssetPropertyToDiffuse(Mirror.MirrorTintcolor);
			Opacity = 1f;
			// A mirror is treated as perfectly smooth regardless of any roughness property.
			Roughness = 0f;
			return true;
		}

		/// <summary>
		/// A pattern takes over the bump slot. With no pattern, the bump setting decides, and only
		/// a Custom bump reads its amount (range 0..1) and map. A Custom pattern reads its own
		/// amount (range 0..2) and map. The inner break leaves only the inner switch.
		/// </summary>
		static bool PlasticVinylHandler()
		{
			if (GetAssetProperty(PlasticVinyl.PlasticvinylColor) == null)
				return false;
			DiffuseColorImagePropertyHandler(PlasticVinyl.PlasticvinylColor);
			Opacity = 1f;
			var patternType = GetAssetInteger(PlasticVinyl.PlasticvinylPattern);
			switch ((PlasticvinylPatternType)patternType.Value)
			{
				case PlasticvinylPatternType.None:
					var bump = GetAssetInteger(PlasticVinyl.PlasticvinylBump);
					switch ((PlasticvinylBumpType)bump.Value)
					{
						case PlasticvinylBumpType.Custom:
							AssetPropretyToBumpAmount(PlasticVinyl.PlasticvinylBumpAmount, 0f, 1f);
							BumpReferenceImagePropertyHandler(PlasticVinyl.PlasticvinylBumpMap); break;
					}
					break;
				case PlasticvinylPatternType.Custom:
					AssetPropretyToBumpAmount(PlasticVinyl.PlasticvinylPatternAmount, 0f, 2f);
					BumpReferenceImagePropertyHandler(PlasticVinyl.PlasticvinylPatternMap); break;
			}
			return true;
		}

		/// <summary>
		/// Same preset color table as glazing, then Opacity 0.85 (later forced to 0 by Extract) and
		/// IsSolidGlass true. Glossiness is passed through the roughness mapping with range 0..1,
		/// which copies it unchanged.
		/// </summary>
		static bool SolidGlassHandler()
		{
			if (GetAssetProperty(SolidGlass.SolidglassTransmittance) == null)
				return false;
			var transValue = GetAssetInteger(SolidGlass.SolidglassTransmittance);
			if (transValue != null)
			{
				switch ((SolidglassTransmittanceType)transValue.Value)
				{
					case SolidglassTransmittanceType.Blue:
						DiffuseColor = new byte[] { 0, 0, 255, 255 }; break;
					case SolidglassTransmittanceType.Bluegreen:
						DiffuseColor = new byte[] { 13, 152, 186, 255 }; break;
					case SolidglassTransmittanceType.Bronze:
						DiffuseColor = new byte[] { 205, 127, 50, 255 }; break;
					case SolidglassTransmittanceType.Green:
						DiffuseColor = new byte[] { 0, 255, 0, 255 }; break;
					case SolidglassTransmittanceType.Gray:
						DiffuseColor = new byte[] { 128, 128, 128, 255 }; break;
					case SolidglassTransmittanceType.Clear:
						DiffuseColor = new byte[] { 255, 255, 255, 255 }; break;
					case SolidglassTransmittanceType.Custom:
						DiffuseColorImagePropertyHandler(SolidGlass.SolidglassTransmittanceCustomColor); break;
				}
			}
			Opacity = 0.85f;
			IsSolidGlass = true;
			AssetPropretyToRoughness(SolidGlass.SolidglassGlossiness, 0f, 1f);
			AssetPropretyToIndexOfRefraction(SolidGlass.SolidglassRefractionIor);
			var bumpValue = GetAssetInteger(SolidGlass.SolidglassBumpEnable);
			switch ((SolidglassBumpEnableType)bumpValue.Value)
			{
				case SolidglassBumpEnableType.Custom:
					BumpReferenceImagePropertyHandler(SolidGlass.SolidglassBumpMap); break;
			}
			// Bump amount is read even when the bump selector is not Custom and no bump map was
			// set.
			AssetPropretyToBumpAmount(SolidGlass.SolidglassBumpAmount, 0f, 2f);
			return true;
		}

		/// <summary>
		/// Same pattern-then-bump selection as the plastic vinyl handler, with the same ranges.
		/// </summary>
		static bool StoneHandler()
		{
			if (GetAssetProperty(Stone.StoneColor) == null)
				return false;
			DiffuseColorImagePropertyHandler(Stone.StoneColor);
			Opacity = 1f;
			var patternType = GetAssetInteger(Stone.StonePattern);
			switch ((StonePatternType)patternType.Value)
			{
				case StonePatternType.None:
					var bump = GetAssetInteger(Stone.StoneBump);
					switch ((StoneBumpType)bump.Value)
					{
						case StoneBumpType.Custom:
							AssetPropretyToBumpAmount(Stone.StoneBumpAmount, 0f, 1f);
							BumpReferenceImagePropertyHandler(Stone.StoneBumpMap); break;
					}
					break;
				case StonePatternType.Custom:
					AssetPropretyToBumpAmount(Stone.StonePatternAmount, 0f, 2f);
					BumpReferenceImagePropertyHandler(Stone.StonePatternMap); break;
			}
			return true;
		}

		static bool WallPaintHandler()
		{
			if (GetAssetProperty(WallPaint.WallpaintColor) == null)
				return false;
			
			// Only the paint color is read; a texture connected to it is ignored.
			AssetPropertyToDiffuse(WallPaint.WallpaintColor);
			Opacity = 1f;
			return true;
		}

		/// <summary>
		/// Pool types get one fixed blue-green. Stream, pond and sea consult the tint selector,
		/// whose Custom case reads the tint color. Other water types keep the default white.
		/// Opacity 0.6 becomes 0 in Extract, and bump amount is mapped from 0..5, so 2.5 gives 5.
		/// </summary>
		static bool WaterHandler()
		{
			if (GetAssetProperty(Water.WaterType) == null)
				return false;
			var waterType = GetAssetInteger(Water.WaterType);
			if (waterType != null)
			{
				switch ((WaterType)waterType.Value)
				{
					case WaterType.SwimmingPool:
					case WaterType.GenericReflectingPool:
						DiffuseColor = new byte[] { 13,152,186, 255 }; break;
					case WaterType.GenericStream:
					case WaterType.GenericPond:
					case WaterType.GenericSea:
						var tinttype = GetAssetInteger(Water.WaterTintEnable);
						if (tinttype != null)
						{
							switch ((WaterTintEnableType)tinttype.Value)
							{
								case WaterTintEnableType.Tropical:
									DiffuseColor = new byte[] { 38, 217, 175, 255 }; break;
								case WaterTintEnableType.Algae:
									DiffuseColor = new byte[] { 123, 128, 110, 255 }; break;
								case WaterTintEnableType.Murky:
									DiffuseColor = new byte[] { 58, 58, 58, 255 }; break;
								case WaterTintEnableType.GenericReflectingPool:
									DiffuseColor = new byte[] { 58, 58, 58, 255 }; break;
								case WaterTintEnableType.GenericStream:
								case WaterTintEnableType.GenericPond:
								case WaterTintEnableType.GenericSea:
									DiffuseColor = new byte[] { 112, 112, 82, 255 }; break;
								case WaterTintEnableType.Custom:
									AssetPropertyToDiffuse(Water.WaterTintColor); break;
							}
						}
						break;
				}
			}
			Opacity = 0.6f;
			AssetPropretyToBumpAmount(Water.WaterBumpAmount, 0f, 5f);
			return true;
		}
		#endregion
	}
}
