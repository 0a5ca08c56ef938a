/*
 * Turns a Revit material's render appearance asset into one flat set of static render properties
 * for a D5 material: colour, opacity, roughness, bump, metalness, emission, index of refraction,
 * and texture paths with their scale and offset. Extract first resets every property to a default
 * and stores the asset in currentAsset. It then either takes the material's plain shading colour,
 * or runs the handler registered for the schema name and, if that fails, every handler in turn.
 * Handlers read values through the GetAssetProperty helpers and find bitmap files through
 * GetConnectedImage, GetAssetImageBase and CombineImagePath. Extract then derives UniqueString,
 * turns the colour white when a texture carries it, and picks the material type. All results are
 * shared static state, so each Extract call overwrites the previous material and callers must read
 * the properties before the next call.
 */
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.DB;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System;
using System.Collections.Generic;

namespace BIM.CyteTra
{
    static partial class MaterialExtractor
    {
        /// <summary>
        /// Extract sets this before any handler runs. Every helper called with a null asset
        /// argument reads from it, so the handlers rely on being reached through Extract.
        /// </summary>
        private static Asset currentAsset = null;

        // 解析材质的图片贴图各项属性
        private class ImagePropertyData
        {
            #region 变量

            /// <summary>
            /// GetAssetImageBase returns one of three things: null; an entry with only RawPath
            /// filled, whose TexPath, Scale and Offset are null; or a full entry with a resolved
            /// file.
            /// </summary>
            public string TexPath;      // 图片路径，如果为空则是模型自带材质
            public string RawPath;      // 默认图片路径，如果为空则是默认材质
            public Vector Scale;        // X Y 方向缩放
            public Vector Offset;       // 贴图偏移
            /// <summary>
            /// Copied unchanged from the asset's rotation property, and 0 when that property is
            /// absent. It is not converted, unlike the scale it helps derive.
            /// </summary>
            public float Rotation;

            #endregion
        }

        // [材料类型]-[材料解析方法] 组成的字典
        private static readonly Dictionary<string, Func<bool>> schemaHandlerMap = new()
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
        /// First texture library root, under the 32-bit Common Program Files folder.
        /// CombineImagePath probes it directly and then its 1, 2 and 3 Mats subfolders before it
        /// tries DefaultFolder2.
        /// </summary>
        private static readonly string DefaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86) + @"\Autodesk Shared\Materials\Textures\";

        /// <summary>
        /// The same layout under the native Common Program Files folder. It is probed only after
        /// all four DefaultFolder locations fail.
        /// </summary>
        private static readonly string DefaultFolder2 = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\Autodesk Shared\Materials\Textures\";

        /// <summary>
        /// Inserted into both Revit.ini paths below, so it selects which Revit year's configuration
        /// is read for additional texture folders.
        /// </summary>
        public static readonly string VersionNumberBig = "2024";

        /// <summary>
        /// Combined with the roaming AppData tail to build RevitConfigPathB.
        /// </summary>
        private static readonly string UserProfileFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        /// <summary>
        /// Machine-wide cache copy of Revit.ini. It is used only when RevitConfigPathB does not
        /// exist.
        /// </summary>
        private static readonly string RevitConfigPathA = @"C:\ProgramData\Autodesk\Autodesk Revit " + VersionNumberBig + @"\UserDataCache\Revit.ini";
        /// <summary>
        /// Per-user Revit.ini. When both files exist this one is read, because its existence check
        /// runs second and overwrites the choice.
        /// </summary>
        private static readonly string RevitConfigPathB = UserProfileFolder + @"\AppData\Roaming\Autodesk\Revit\Autodesk Revit " + VersionNumberBig + @"\Revit.ini";
        /// <summary>
        /// Folder list parsed from the AdditionalRenderAppearancePaths entry of Revit.ini. It is
        /// static and is replaced only when an ini file is found and read, so a list from an
        /// earlier call stays in use if no ini exists later.
        /// </summary>
        private static string[] additionalTexturePath = null;

        #region 材质各属性拓展

        // 从全局变量中获取的总漫射光颜色
        public static byte[] DiffuseColor { get; private set; }

        // 材质名称拓展（解决同名材质未被导出问题）
        public static string UniqueString { get; private set; }

        #region 材质通用属性

        // 从全局变量中获取的透明度
        public static float Opacity { get; private set; }

        // D5材质类型枚举
        public static D5MaterialType d5MaterialType { get; private set; }

        // 材质漫反射贴图
        public static string TexturePath { get; private set; }

        // 材质漫反射贴图原始地址
        public static string RawTexturePath { get; private set; }

        // 贴图现实世界缩放
        public static Vector RealWorldScale { get; private set; }

        // 贴图偏移
        public static Vector RealWorldOffset { get; private set; }

        // 贴图旋转
        public static float RealWorldRotation { get; private set; }

        // 材质粗糙度
        public static float Roughness { get; private set; }

        // 材质凹凸度
        public static float BumpAmount { get; private set; }

        // 材质金属度
        public static float Metallic { get; private set; }

        // 材质反射
        public static float Specular { get; private set; }

        // 材质自发光
        public static float EmissiveStrength { get; private set; }

        // 材质光色
        public static byte[] EmissiveColor { get; private set; }

        // 发光温度
        public static float EmissiveTemperature { get; private set; }

        // 折射率
        public static float IndexOfRefraction { get; private set; }

        // 是否固体玻璃
        public static bool IsSolidGlass { get; private set; } = false;

        // 凹凸贴图
        public static string BumpTexturePath { get; private set; }

        // 粗糙度贴图
        public static string RoughnessTexturePath { get; private set; }

        // 反射贴图
        public static string SpecularTexturePath { get; private set; }

        // 裁剪及不透明度贴图
        public static string MaskTexturePath { get; private set; }

        // 金属度贴图
        public static string MetalTexturePath { get; private set; }

        // 凹凸贴图现实世界缩放
        public static Vector BumpRealWorldScale { get; private set; }

        // 粗糙度贴图现实世界缩放
        public static Vector RoughnessRealWorldScale { get; private set; }

        // 反射贴图现实世界缩放
        public static Vector SpecularRealWorldScale { get; private set; }

        // 裁剪及不透明度贴图现实世界缩放
        public static Vector MaskRealWorldScale { get; private set; }

        // 金属度贴图现实世界缩放
        public static Vector MetalRealWorldScale { get; private set; }

        // 凹凸贴图偏移
        public static Vector BumpRealWorldOffset { get; private set; }

        // 粗糙度贴图偏移
        public static Vector RoughnessRealWorldOffset { get; private set; }

        // 反射贴图偏移
        public static Vector SpecularRealWorldOffset { get; private set; }

        // 裁剪及不透明度贴图偏移
        public static Vector MaskRealWorldOffset { get; private set; }

        // 金属度贴图偏移
        public static Vector MetalRealWorldOffset { get; private set; }

        #endregion

        #endregion

        #region 逻辑方法

        // 拼接贴图路径
        private static string CombineImagePath(string imgPath)
        {
            // 绝对路径
            if (Path.IsPathRooted(imgPath))
            {
                // A rooted path is returned unchanged only when the file exists. Otherwise only
                // its file name is kept, so a texture recorded on another drive can still be found
                // in the library folders. For example, a stale "D:\old\brick.jpg" becomes
                // "brick.jpg".
                if (File.Exists(imgPath))
                {
                    return imgPath;
                }
                else
                {
                    imgPath = Path.GetFileName(imgPath);
                }
            }

            // Default path
            string newPath = Path.Combine(DefaultFolder, imgPath);
            // The probing order is fixed: DefaultFolder, then its 1\Mats, 2\Mats and 3\Mats, then
            // the same four under DefaultFolder2, then Revit's additional folders. The first file
            // that exists wins. A relative name that includes subfolders is combined as it stands
            // here.
            if (File.Exists(newPath))
            {
                return newPath;
            }

            // Default path
            newPath = Path.Combine(DefaultFolder, "1\\Mats", imgPath);
            if (File.Exists(newPath))
            {
                return newPath;
            }

            // Default path
            newPath = Path.Combine(DefaultFolder, "2\\Mats", imgPath);
            if (File.Exists(newPath))
            {
                return newPath;
            }

            // Default path
            newPath = Path.Combine(DefaultFolder, "3\\Mats", imgPath);
            if (File.Exists(newPath))
            {
                return newPath;
            }

            // Default path 2
            string newPath2 = Path.Combine(DefaultFolder2, imgPath);
            if (File.Exists(newPath2))
            {
                return newPath2;
            }

            // Default path 2
            newPath2 = Path.Combine(DefaultFolder2, "1\\Mats", imgPath);
            if (File.Exists(newPath2))
            {
                return newPath2;
            }

            // Default path 2
            newPath2 = Path.Combine(DefaultFolder2, "2\\Mats", imgPath);
            if (File.Exists(newPath2))
            {
                return newPath2;
            }

            // Default path 2
            newPath2 = Path.Combine(DefaultFolder2, "3\\Mats", imgPath);
            if (File.Exists(newPath2))
            {
                return newPath2;
            }

            // Additional render appearance paths
            string revitConfigPath = null;
            // The ini is read again on every call that gets this far, which means every texture
            // not found in the library folders.
            if (File.Exists(RevitConfigPathA))
            {
                revitConfigPath = RevitConfigPathA;
            }

            if (File.Exists(RevitConfigPathB))
            {
                revitConfigPath = RevitConfigPathB;
            }

            if (revitConfigPath != null)
            {
                var ini = File.ReadAllText(revitConfigPath);
                // The capture runs up to the CRLF, so the entry is matched only when "\r\n"
                // follows it.
                var additionalTexturePathRegex = new Regex(@"AdditionalRenderAppearancePaths=(.*)\r\n");
                var match = additionalTexturePathRegex.Match(ini);
                // With one capture group, Groups.Count is 2 whether or not the regex matched. On
                // no match, Value is empty and Split yields one empty entry, which the
                // Directory.Exists check below rejects.
                if (match.Groups.Count > 1)
                {
                    // Revit separates the folders with '|'.
                    additionalTexturePath = match.Groups[1].Value.Split('|');
                }
            }

            if (additionalTexturePath != null)
            {
                foreach (var originalPath in additionalTexturePath)
                {
                    var revitPath = originalPath;
                    // Relative entries are anchored at C:\ after every "..\" is removed. For
                    // example, "..\..\Textures" becomes "Textures" and then "C:\Textures".
                    if (revitPath.StartsWith(@"..\"))
                    {
                        revitPath = @"C:\" + revitPath.Replace(@"..\", "");
                    }

                    // Folders that do not exist are skipped without error.
                    if (Directory.Exists(revitPath))
                    {
                        // revit绝对路径
                        newPath = Path.Combine(revitPath, imgPath);
                        // imgPath may still include subfolders, as in "Mats\brick.jpg", so the
                        // folder plus that relative path is tried before the bare file name.
                        if (File.Exists(newPath))
                        {
                            return newPath;
                        }

                        // revit定义的附加纹理路径+文件名
                        string fileName = Path.GetFileName(imgPath);
                        newPath = Path.Combine(revitPath, fileName);
                        if (File.Exists(newPath))
                        {
                            return newPath;
                        }
                    }
                }
            }

            // No location held the file. GetAssetImageBase then returns a RawPath-only entry, so
            // the recorded name is still available to Extract.
            return null;
        }

        /// <summary>
        /// Fills the static properties for one material and reports whether a handler recognised
        /// the asset. It returns true for a null schema name or asset (defaults only), and true in
        /// the ConsistentColors branch. It returns false when a handler throws. Otherwise it
        /// returns whether the schema's own handler or a fallback handler matched. The material
        /// argument is read only in the ConsistentColors branch.
        /// </summary>
        public static bool Extract(Material material, string schemaName, Asset asset, bool ConsistentColors)
        {
            // Must be set before any handler runs, because every GetAssetProperty call without an
            // explicit asset reads it.
            currentAsset = asset;
            // Every property is reset so that nothing from the previous material carries over,
            // since handlers only overwrite what their schema provides. The defaults are a white
            // colour, full opacity, a 100 by 100 texture scale, roughness 0.4, bump 0.1, specular
            // 0.3, no emission, 6500 K and an IOR of 1.52.
            DiffuseColor = new byte[4] { 255, 255, 255, 255 };
            UniqueString = "";
            d5MaterialType = D5MaterialType.MT_CUSTOM;
            Opacity = 1.0f;
            TexturePath = null;
            RawTexturePath = null;
            RealWorldScale = new Vector(100, 100);
            RealWorldOffset = new Vector(0, 0);
            RealWorldRotation = 0;
            Roughness = 0.4f;
            BumpAmount = 0.1f;
            Metallic = 0.0f;
            Specular = 0.3f;
            EmissiveStrength = 0.0f;
            EmissiveColor = new byte[4] { 255, 255, 255, 255 };
            EmissiveTemperature = 6500;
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

            // This early return leaves the defaults above as the result. The type stays MT_CUSTOM,
            // and the final type and emission checks are not reached.
            if (schemaName == null || asset == null)
            {
                return true;
            }

            var extracted = false;

            // Plain-colour mode ignores the appearance asset and uses the material's shading
            // colour and transparency.
            if (ConsistentColors)
            {
                try
                {
                    DiffuseColor = MaterialToColorByte(material);
                    // Revit transparency runs from 0 to 100, so a transparency of 30 gives Opacity
                    // 1 - 0.3 = 0.7.
                    int trans = material.Transparency;
                    if (trans != 0)
                    {
                        Opacity = 1f - trans / 100f;
                    }
                    else
                    {
                        // Fully opaque plain colours also lose bump and specular, while
                        // translucent ones keep the defaults of 0.1 and 0.3.
                        BumpAmount = 0f;
                        Specular = 0f;
                    }

                    Roughness = 0f;
                    // Only the RGB bytes are joined and alpha is dropped. {200, 100, 50, 255}
                    // gives UniqueString "200-100-50", so materials with equal colours produce
                    // equal strings.
                    var len = DiffuseColor.Length - 1;
                    var dc = new double[len];
                    for (var i = 0; i < len; i++)
                    {
                        dc[i] = DiffuseColor[i];
                    }

                    UniqueString = string.Join("-", dc);
                }
                catch
                {
                    // A failure while reading the colour falls back to white. Opacity, BumpAmount
                    // and Specular keep whatever was set before the throw.
                    DiffuseColor = new byte[4] { 255, 255, 255, 255 };
                }

                // This mode counts as extracted even after the catch.
                extracted = true;
            }
            else
            {
                try
                {
                    // The schema's own handler runs first. A handler returns false when its key
                    // property is absent, so the fallback below only runs for schemas without a
                    // handler or assets that lack the expected property.
                    if (schemaHandlerMap.ContainsKey(schemaName) && schemaHandlerMap[schemaName]())
                    {
                        extracted = true;
                    }

                    if (!extracted)
                    {
                        // Try every handler if the schema's own handler doesn't extract
                        foreach (var handler in schemaHandlerMap.Values)
                        {
                            // Handlers are tried in the map's enumeration order, which includes
                            // the handler that has just failed. The first one that finds its key
                            // property wins and stops the loop.
                            if (handler())
                            {
                                extracted = true;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    // An exception from any handler, including one reached in the fallback loop,
                    // makes the whole call return false. The static properties keep whatever was
                    // written before the throw, and the post-processing below is skipped.
                    return false;
                }

                if (RawTexturePath != null)
                {
                    // The key uses the recorded file name rather than the resolved path, so the
                    // same image found in different folders gives the same key.
                    UniqueString = Path.GetFileName(RawTexturePath);
                }

                // A resolved diffuse texture carries the colour, so the tint is reset to white. A
                // null colour, stored when the colour property is not a four-component colour,
                // also becomes white.
                if (TexturePath != null || DiffuseColor == null)
                {
                    DiffuseColor = new byte[4] { 255, 255, 255, 255 };
                }
                else if (RawTexturePath == null)
                {
                    // With no texture reference at all, the key is the RGB string, as in the
                    // plain-colour branch. When only an unresolved raw path exists, the file name
                    // key set above is kept and so is the colour that was read.
                    var len = DiffuseColor.Length - 1;
                    var dc = new double[len];
                    for (var i = 0; i < len; i++)
                    {
                        dc[i] = DiffuseColor[i];
                    }

                    UniqueString = string.Join("-", dc);
                }

                if (MaskTexturePath != null)
                {
                    // The mask's file name and scale are appended, so the same base with different
                    // cutouts gives different keys. For example: "brick.jpg | holes.png-50-50".
                    UniqueString += " | " + Path.GetFileName(MaskTexturePath) + "-" +
                                    MaskRealWorldScale.X + "-" + MaskRealWorldScale.Y;
                }

                // In this branch any partial opacity from a handler, such as 0.5 for glazing or
                // 0.85 for solid glass, drops to 0 and roughness to 0; water keeps its own. The
                // consistent-colour branch keeps its computed opacity.
                if (Opacity < 1 && d5MaterialType != D5MaterialType.MT_WATER)
                {
                    Opacity = 0;
                    Roughness = 0;
                }
            }

            // Opacity below 1 gives the opacity type only for materials that do not glow and are
            // not water. The mask check below runs later and replaces it with the UV type.
            if (Opacity < 1 && EmissiveStrength == 0 && d5MaterialType != D5MaterialType.MT_WATER)
            {
                d5MaterialType = D5MaterialType.MT_OPACITY;
            }

            // Only nonzero emission is rescaled, and only when
            // PluginStatus.IsMoreThanVersion("2.4") is true. Material versions other than V1
            // divide by 1000 and V1 multiplies by 10, so a luminance of 2000 becomes 2 or 20000.
            if (PluginStatus.IsMoreThanVersion("2.4") && EmissiveStrength != 0)
            {
                if (PluginStatus.GlobalMATVersion != D5MaterialVersion.MAT_V1)
                {
                    EmissiveStrength /= 1000;
                }
                else
                {
                    EmissiveStrength *= 10;
                }
            }

            // This is the last step, so a resolved cutout mask always makes the type MT_UV,
            // replacing both MT_OPACITY and MT_WATER.
            if (MaskTexturePath != null)
            {
                d5MaterialType = D5MaterialType.MT_UV;
            }

            return extracted;
        }

        #endregion

        #region 获取资产属性工具方法

        // 查找资产属性
        private static AssetProperty GetAssetProperty(string name, Asset asset = null)
        {
            // Handlers pass no asset and so read the asset given to Extract; the image helpers
            // pass the connected bitmap asset instead. Callers treat a null result as "property
            // not present".
            asset ??= currentAsset;
            return asset.FindByName(name);
        }

        // 查找资产属性 返回数值
        public static int? GetAssetInteger(string name, Asset asset = null)
        {
            // Integer and enum properties are both returned as a plain int. Any other property
            // type, or an absent property, gives null, which the handlers' switches must check
            // before using .Value.
            var propertyByName = GetAssetProperty(name, asset);
            if (propertyByName is AssetPropertyInteger valueInteger)
            {
                return valueInteger.Value;
            }

            if (propertyByName is AssetPropertyEnum valueEnum)
            {
                return valueEnum.Value;
            }

            return null;
        }

        // 判断资产属性是否为真
        private static bool IsBooleanPropTrue(string propName, Asset asset = null)
        {
            // A property that is absent or not a boolean reads as false.
            if (GetAssetProperty(propName, asset) is not AssetPropertyBoolean propertyByName)
            {
                return false;
            }

            return propertyByName.Value;
        }

        // 资产粗糙度属性转换方法
        private static void AssetPropretyToRoughness(string propName)
        {
            if (GetAssetProperty(propName) is AssetPropertyDouble propertyByName)
            {
                // The asset value is copied as it is, without rescaling.
                Roughness = (float)propertyByName.Value;
            }
        }

        // 资产粗糙度属性转换方法
        private static void AssetPropretyToRoughness(string propName, float rmin, float rmax)
        {
            if (GetAssetProperty(propName) is AssetPropertyDouble propertyByName)
            {
                // Linear rescale into 0..1. With rmin 0 and rmax 2, a value of 0.5 gives 0.25.
                // Values outside the range land outside 0..1.
                Roughness = ((float)propertyByName.Value - rmin) / (rmax - rmin);
            }
        }

        // 资产光滑度属性转粗糙度方法
        private static void AssetPropretyToGlossiness(string propName, float gmin, float gmax)
        {
            if (GetAssetProperty(propName) is AssetPropertyDouble propertyByName)
            {
                // Glossiness is inverted into roughness. With the range 0..1, a glossiness of 0.8
                // gives a roughness of 0.2.
                Roughness = 1 - ((float)propertyByName.Value - gmin) / (gmax - gmin);
            }
        }

        // 资产凹凸属性转换方法
        private static void AssetPropretyToBumpAmount(string propName, float bmin, float bmax)
        {
            // Uses the same normalisation as roughness, but V1 materials get ten times the result.
            // Generic's -10..10 range maps 5 to (5 + 10) / 20 = 0.75, or 7.5 under V1. An absent
            // or non-double property keeps the current BumpAmount.
            if (PluginStatus.GlobalMATVersion == D5MaterialVersion.MAT_V1)
            {
                if (GetAssetProperty(propName) is AssetPropertyDouble propertyByName)
                {
                    BumpAmount = ((float)propertyByName.Value - bmin) / (bmax - bmin) * 10f;
                }
            }
            else if (GetAssetProperty(propName) is AssetPropertyDouble propertyByName)
            {
                BumpAmount = ((float)propertyByName.Value - bmin) / (bmax - bmin);
            }
        }

        // 资产金属属性转换方法
        private static void AssetPropretyToMetallic(string propName)
        {
            if (GetAssetProperty(propName) is AssetPropertyDouble propertyByName)
            {
                // Copied without rescaling.
                Metallic = (float)propertyByName.Value;
            }
        }

        // 资产反射属性转换方法
        private static void AssetPropertyToSpecular(string propName)
        {
            if (GetAssetProperty(propName) is AssetPropertyDouble propertyByName)
            {
                // Copied as it is. GlazingHandler calls this directly, while the specular image
                // handler calls it only when no texture resolves.
                Specular = (float)propertyByName.Value;
            }
        }

        // 资产折射率属性转换方法
        private static void AssetPropretyToIndexOfRefraction(string propName)
        {
            if (GetAssetProperty(propName) is AssetPropertyDouble propertyByName)
            {
                // Replaces the 1.52 default only when the property holds a double.
                IndexOfRefraction = (float)propertyByName.Value;
            }
        }

        // 资产颜色属性转换方法
        private static byte[] AssetPropertyToColorByte(string propName)
        {
            // Only four-component colour properties qualify. Anything else returns null, which
            // some callers store directly into DiffuseColor or EmissiveColor.
            if (GetAssetProperty(propName) is not AssetPropertyDoubleArray4d propertyByName)
            {
                return null;
            }

            // Each channel is scaled from 0..1 to 0..255 and truncated, so 0.5 becomes 127. The
            // asset's fourth component is ignored and alpha is always 255.
            var color = new Color((byte)(propertyByName.GetValueAsDoubles()[0] * 255),
                (byte)(propertyByName.GetValueAsDoubles()[1] * 255),
                (byte)(propertyByName.GetValueAsDoubles()[2] * 255));
            return new byte[4] { color.Red, color.Green, color.Blue, 255 };
        }

        // 资产色温转颜色属性转换方法
        private static byte[] TemperatureToColorByte(float temp)
        {
            // Approximates a colour for a temperature in kelvin using fifth-order polynomials in
            // thousands of kelvin, with branches that switch near 6600 K. For 6500 K, kiloKelvin
            // is 6.5 and red takes the full value.
            var kiloKelvin = (float)(temp / 1000.0);
            float tp2 = kiloKelvin * kiloKelvin;
            float tp3 = tp2 * kiloKelvin;
            float tp4 = tp3 * kiloKelvin;
            float tp5 = tp4 * kiloKelvin;

            float redRes;
            float blueRes;

            float greenRes = 0;

            // At or below 6600 K red is full; above that, the polynomial lowers it.
            if (temp <= 6600)
            {
                redRes = 1.0f;
            }
            else
            {
                redRes = 0.0002889f * tp5 - 0.01258f * tp4 + 0.2148f * tp3 - 1.776f * tp2 + 6.907f * kiloKelvin -
                         8.723f;
            }

            if (temp <= 6600)
            {
                blueRes = -0.00004593f * tp5 + 0.001424f * tp4 - 0.01489f * tp3 + 0.0498f * tp2 + 0.1669f * kiloKelvin -
                          0.1653f;
            }
            else
            {
                blueRes = -0.0000001308f * tp5 + 0.00001745f * tp4 - 0.0009116f * tp3 + 0.02348f * tp2 -
                          0.3048f * kiloKelvin + 2.159f;
            }

            // Green is 0 at or below 2000 K, follows the polynomial between 2000 and 6600 K, and
            // is full from 6600 K upward.
            if (temp <= 2000)
            {
                greenRes = 0.0f;
            }
            else if (temp < 6600)
            {
                greenRes = 0.00001764f * tp5 + 0.0003575f * tp4 - 0.01554f * tp3 + 0.1549f * tp2 - 0.3682f *
                    kiloKelvin + 0.2386f;
            }
            else
            {
                greenRes = 1.0f;
            }

            // The bytes are written in the order red result, blue result, green result, then alpha
            // 255.
            return new byte[4] { (byte)(redRes * 255), (byte)(blueRes * 255), (byte)(greenRes * 255), 255 };
        }

        // 获取材质自带颜色
        private static byte[] MaterialToColorByte(Material material)
        {
            // Uses the material's shading colour rather than its render appearance, with alpha
            // 255.
            var col = material.Color;
            var color = new Color(col.Red, col.Green, col.Blue);
            return new byte[4] { color.Red, color.Green, color.Blue, 255 };
        }

        // 资产颜色属性到漫反射属性的转换方法
        private static void AssetPropertyToDiffuse(string propName)
        {
            // Unlike the image handler, this never stores null: a property that is not a colour
            // leaves DiffuseColor unchanged.
            var colorByte = AssetPropertyToColorByte(propName);
            if (colorByte != null)
            {
                DiffuseColor = colorByte;
            }
        }

        // 资产贴图基础解析方法
        private static ImagePropertyData GetAssetImageBase(Asset connectedAsset, string imgPropName, string scaleXName,
            string scaleYName, string offsetXName, string offsetYName, string rotationName)
        {
            // Only a string property can name an image; any other type means there is no image.
            if (GetAssetProperty(imgPropName, connectedAsset) is not AssetPropertyString propertyByName)
            {
                return null;
            }

            // Only the part before the first '|' is used as the file path.
            var imgPath = propertyByName.Value.Split(new[] { "|" }, StringSplitOptions.None)[0];
            var rawPath = imgPath;
            imgPath = CombineImagePath(imgPath);
            // Both values are empty only when the property named no file, for example an empty
            // string.
            if (string.IsNullOrEmpty(imgPath) && string.IsNullOrEmpty(rawPath))
            {
                return null;
            }

            // A file was named but not found. The raw name is kept so Extract can key on it, and
            // no scale or offset is read.
            if (string.IsNullOrEmpty(imgPath))
            {
                return new ImagePropertyData
                {
                    TexPath = null,
                    RawPath = rawPath
                };
            }

            // All four distance properties must be present. If any is absent the whole image is
            // dropped, even when its file was resolved.
            if (GetAssetProperty(scaleXName, connectedAsset) is not AssetPropertyDistance propertyScaleX ||
                GetAssetProperty(scaleYName, connectedAsset) is not AssetPropertyDistance propertyScaleY ||
                GetAssetProperty(offsetXName, connectedAsset) is not AssetPropertyDistance propertyOffsetX ||
                GetAssetProperty(offsetYName, connectedAsset) is not AssetPropertyDistance propertyOffsetY)
            {
                return null;
            }

            var propertyRotation = GetAssetProperty(rotationName, connectedAsset) as AssetPropertyDouble;

            // Rotation changes the scale only for a nonzero angle on non-square tiles, with the
            // angle taken as degrees. At 90°, a raw X of 2 and a raw Y of 4 give scaleX ≈ 4 and
            // scaleY ≈ 2, which swaps the axes. At 0°, or with equal axes, the raw values pass
            // through unchanged.
            double scaleX = 1;
            double scaleY = 1;
            var rawScaleX = propertyScaleX.Value;
            var rawScaleY = propertyScaleY.Value;
            if (propertyRotation != null && (float)propertyRotation.Value != 0 && rawScaleX != rawScaleY)
            {
                var rotate = propertyRotation.Value * Math.PI / 180;
                scaleX = rawScaleX * Math.Cos(rotate) + rawScaleY * Math.Sin(rotate);
                scaleY = rawScaleY * Math.Cos(rotate) + rawScaleX * Math.Sin(rotate);
            }
            else
            {
                scaleX = rawScaleX;
                scaleY = rawScaleY;
            }

            // The possibly rotated values go to UnitConvert together with their distance
            // properties. Offsets are converted straight from their properties and are not
            // rotated.
            var scale = new Vector(UnitConvert.ConvertFromDistanceToCentimetersOfDirectValue(propertyScaleX, scaleX),
                UnitConvert.ConvertFromDistanceToCentimetersOfDirectValue(propertyScaleY, scaleY));
            var offset = new Vector(UnitConvert.ConvertFromDistanceToCentimeters(propertyOffsetX),
                UnitConvert.ConvertFromDistanceToCentimeters(propertyOffsetY));

            // Rotation is optional. Without the property it stays 0, and the scale was not rotated
            // above.
            var rotation = 0f;
            if (propertyRotation != null)
            {
                rotation = (float)propertyRotation.Value;
            }

            return new ImagePropertyData
            {
                Scale = scale,
                Offset = offset,
                TexPath = imgPath,
                RawPath = rawPath,
                Rotation = rotation,
            };
        }

        // 资产漫反射方法
        private static ImagePropertyData GetAssetBitmap(Asset connectedAsset)
        {
            // Reads a standard unified-bitmap asset through its named property constants.
            return GetAssetImageBase(connectedAsset, UnifiedBitmap.UnifiedbitmapBitmap,
                UnifiedBitmap.TextureRealWorldScaleX, UnifiedBitmap.TextureRealWorldScaleY,
                UnifiedBitmap.TextureRealWorldOffsetX, UnifiedBitmap.TextureRealWorldOffsetY,
                UnifiedBitmap.TextureWAngle);
        }

        // 资产凹凸贴图方法
        private static ImagePropertyData GetAssetBumpmap(Asset connectedAsset)
        {
            // The bump-map schema has its own property names for the same image, scale, offset and
            // angle values.
            return GetAssetImageBase(connectedAsset, BumpMap.BumpmapBitmap, BumpMap.TextureRealWorldScaleX,
                BumpMap.TextureRealWorldScaleY, BumpMap.TextureRealWorldOffsetX, BumpMap.TextureRealWorldOffsetY,
                BumpMap.TextureWAngle);
        }

        // 选取属性属性到图片数据的转换方法，并返回图片数据
        private static ImagePropertyData GetConnectedImage(string propName)
        {
            // Only the first connected asset is examined. A property with nothing connected means
            // no image, and callers then fall back to the property's own scalar or colour.
            var propByName = GetAssetProperty(propName);
            if (propByName == null || propByName.NumberOfConnectedProperties == 0)
            {
                return null;
            }

            var connectedAsset = propByName.GetConnectedProperty(0) as Asset;

            // Dispatch depends on the connected asset's name. Two named library assets, and any
            // asset whose name contains the property name (ignoring case), are read with literal
            // unifiedbitmap_ property names. Unrecognised names give null.
            if (connectedAsset.Name == "UnifiedBitmapSchema")
            {
                return GetAssetBitmap(connectedAsset);
            }
            else if (connectedAsset.Name == "BumpMapSchema")
            {
                return GetAssetBumpmap(connectedAsset);
            }
            else if (connectedAsset.Name == "Wood-163_hardwood_color")
            {
                return GetAssetImageBase(connectedAsset, UnifiedBitmap.UnifiedbitmapBitmap,
                    "unifiedbitmap_RealWorldScaleX", "unifiedbitmap_RealWorldScaleY", "unifiedbitmap_RealWorldOffsetX",
                    "unifiedbitmap_RealWorldOffsetY", "unifiedbitmap_WAngle");
            }
            else if (connectedAsset.Name == "Masonry-004_masonrycmu_color")
            {
                return GetAssetImageBase(connectedAsset, UnifiedBitmap.UnifiedbitmapBitmap,
                    "unifiedbitmap_RealWorldScaleX", "unifiedbitmap_RealWorldScaleY", "unifiedbitmap_RealWorldOffsetX",
                    "unifiedbitmap_RealWorldOffsetY", "unifiedbitmap_WAngle");
            }
            else if (connectedAsset.Name.ToLower().Contains(propName.ToLower()))
            {
                return GetAssetImageBase(connectedAsset, UnifiedBitmap.UnifiedbitmapBitmap,
                    "unifiedbitmap_RealWorldScaleX", "unifiedbitmap_RealWorldScaleY", "unifiedbitmap_RealWorldOffsetX",
                    "unifiedbitmap_RealWorldOffsetY", "unifiedbitmap_WAngle");
            }
            else if (connectedAsset.Name == "UnifiedBitmap")
            {
                return GetAssetBitmap(connectedAsset);
            }

            return null;
        }

        #endregion

        #region 材质属性解析方法

        // 解析漫反射属性
        private static void DiffuseColorImagePropertyHandler(string propName)
        {
            // There are three outcomes. A resolved texture sets the texture fields and leaves
            // DiffuseColor alone, and Extract later turns it white. An unresolved file keeps the
            // raw name and reads the colour. No image at all reads the colour. Reading the colour
            // stores null when the property is not a four-component colour.
            var imageData = GetConnectedImage(propName);
            if (imageData != null)
            {
                if (imageData.TexPath != null)
                {
                    TexturePath = imageData.TexPath;
                    RawTexturePath = imageData.RawPath;
                    RealWorldScale = imageData.Scale;
                    RealWorldOffset = imageData.Offset;
                    RealWorldRotation = imageData.Rotation;
                }
                else
                {
                    RawTexturePath = imageData.RawPath;
                    DiffuseColor = AssetPropertyToColorByte(propName);
                }
            }
            else
            {
                DiffuseColor = AssetPropertyToColorByte(propName);
            }
        }

        // 解析凹凸属性
        private static void BumpReferenceImagePropertyHandler(string propName, bool handleBumpAmount)
        {
            // When no texture resolves, the bump strength is zeroed. Handlers that set BumpAmount
            // before this call keep that amount only when a real map is found. SolidGlassHandler
            // sets the amount after this call, so its amount survives.
            var imageData = GetConnectedImage(propName);
            if (imageData != null)
            {
                if (imageData.TexPath != null)
                {
                    BumpTexturePath = imageData.TexPath;
                    BumpRealWorldScale = imageData.Scale;
                    BumpRealWorldOffset = imageData.Offset;
                }
                else
                {
                    BumpAmount = 0.0f;
                }
            }
            else
            {
                BumpAmount = 0.0f;
            }
        }

        // 解析蒙版属性
        private static void MaskReferenceImagePropertyHandler(string propName)
        {
            // Only a resolved file counts. A raw-only or absent mask leaves MaskTexturePath null,
            // so the material is not switched to MT_UV.
            var imageData = GetConnectedImage(propName);
            if (imageData == null)
            {
                return;
            }

            if (imageData.TexPath != null)
            {
                MaskTexturePath = imageData.TexPath;
                MaskRealWorldScale = imageData.Scale;
                MaskRealWorldOffset = imageData.Offset;
            }
        }

        // 解析反射属性
        private static void SpecularSliderImagePropertyHandler(string propName)
        {
            // A resolved texture takes the place of the scalar. Otherwise the property's own
            // double value, if it has one, becomes Specular.
            var imageData = GetConnectedImage(propName);
            if (imageData != null)
            {
                if (imageData.TexPath != null)
                {
                    SpecularTexturePath = imageData.TexPath;
                    SpecularRealWorldScale = imageData.Scale;
                    SpecularRealWorldOffset = imageData.Offset;
                }
                else
                {
                    AssetPropertyToSpecular(propName);
                }
            }
            else
            {
                AssetPropertyToSpecular(propName);
            }
        }

        // 解析粗糙度属性
        private static void RoughnessSliderImagePropertyHandler(string propName, bool IsGeneric = false)
        {
            // IsGeneric means the property holds glossiness, so the scalar is inverted; otherwise
            // it is used directly as roughness. A resolved texture leaves the scalar Roughness at
            // its current value.
            var imageData = GetConnectedImage(propName);
            if (imageData != null)
            {
                if (imageData.TexPath != null)
                {
                    RoughnessTexturePath = imageData.TexPath;
                    RoughnessRealWorldScale = imageData.Scale;
                    RoughnessRealWorldOffset = imageData.Offset;
                }
                else if (IsGeneric)
                {
                    AssetPropretyToGlossiness(propName, 0, 1);
                }
                else
                {
                    AssetPropretyToRoughness(propName);
                }
            }
            else if (IsGeneric)
            {
                AssetPropretyToGlossiness(propName, 0, 1);
            }
            else
            {
                AssetPropretyToRoughness(propName);
            }
        }

        #endregion

        #region 材质解析方法

        // 玻璃材质
        private static bool PrismGlazingHandler()
        {
            // The transmission colour property decides whether this handler applies. Without it,
            // nothing is written and false is returned, which lets Extract's fallback loop move
            // on.
            if (GetAssetProperty(AdvancedGlazing.GlazingTransmissionColor) == null)
            {
                return false;
            }

            DiffuseColorImagePropertyHandler(AdvancedGlazing.GlazingTransmissionColor);
            // This half opacity is set to 0 by Extract's asset branch, which also zeroes roughness
            // and later chooses MT_OPACITY.
            Opacity = 0.5f;
            RoughnessSliderImagePropertyHandler(AdvancedGlazing.SurfaceRoughness);
            BumpReferenceImagePropertyHandler(AdvancedGlazing.SurfaceNormal, true);
            MaskReferenceImagePropertyHandler(AdvancedGlazing.SurfaceCutout);
            return true;
        }

        // 层材质
        private static bool PrismLayeredHandler()
        {
            // The layered diffuse property identifies this schema.
            if (GetAssetProperty(AdvancedLayered.LayeredDiffuse) == null)
            {
                return false;
            }

            DiffuseColorImagePropertyHandler(AdvancedLayered.LayeredDiffuse);
            Opacity = 1f; // Semi-glossy coat layer is still opaque
            RoughnessSliderImagePropertyHandler(AdvancedLayered.LayeredRoughness);
            SpecularSliderImagePropertyHandler(AdvancedLayered.LayeredF0);
            BumpReferenceImagePropertyHandler(AdvancedLayered.LayeredNormal, true);
            MaskReferenceImagePropertyHandler(AdvancedLayered.SurfaceCutout);
            return true;
        }

        // 金属材质
        private static bool PrismMetalHandler()
        {
            if (GetAssetProperty(AdvancedMetal.MetalF0) == null)
            {
                return false;
            }

            // The F0 colour serves as the diffuse colour. Metalness is fixed at 0.95 rather than
            // read from the asset.
            DiffuseColorImagePropertyHandler(AdvancedMetal.MetalF0);
            Opacity = 1f;
            Metallic = 0.95f;
            RoughnessSliderImagePropertyHandler(AdvancedMetal.SurfaceRoughness);
            BumpReferenceImagePropertyHandler(AdvancedMetal.SurfaceNormal, true);
            MaskReferenceImagePropertyHandler(AdvancedMetal.SurfaceCutout);
            return true;
        }

        // 不透明材质
        private static bool PrismOpaqueHandler()
        {
            if (GetAssetProperty(AdvancedOpaque.OpaqueAlbedo) == null)
            {
                return false;
            }

            DiffuseColorImagePropertyHandler(AdvancedOpaque.OpaqueAlbedo);
            Opacity = 1f;
            RoughnessSliderImagePropertyHandler(AdvancedOpaque.SurfaceRoughness);
            SpecularSliderImagePropertyHandler(AdvancedOpaque.OpaqueF0);
            BumpReferenceImagePropertyHandler(AdvancedOpaque.SurfaceNormal, true);
            MaskReferenceImagePropertyHandler(AdvancedOpaque.SurfaceCutout);
            // A nonzero luminance becomes the emission strength, which Extract rescales later, and
            // it also keeps the type from being MT_OPACITY. The modifier colour comes back null if
            // that property is not a four-component colour.
            if (GetAssetProperty(AdvancedOpaque.OpaqueLuminance) is AssetPropertyDouble luminanceProperty)
            {
                EmissiveStrength = (float)luminanceProperty.Value;
                if (EmissiveStrength != 0)
                {
                    EmissiveColor = AssetPropertyToColorByte(AdvancedOpaque.OpaqueLuminanceModifier);
                }
            }

            return true;
        }

        // 半透明材质
        private static bool PrismTransparentHandler()
        {
            if (GetAssetProperty(AdvancedTransparent.TransparentColor) == null)
            {
                return false;
            }

            // The colour is read only through AssetPropertyToDiffuse, so a texture connected to
            // the transparent colour is not looked up. A property that is not a colour keeps the
            // white default.
            AssetPropertyToDiffuse(AdvancedTransparent.TransparentColor);
            Opacity = 0.5f;
            RoughnessSliderImagePropertyHandler(AdvancedTransparent.SurfaceRoughness);
            BumpReferenceImagePropertyHandler(AdvancedTransparent.SurfaceNormal, true);
            // IOR is the only refraction value read. Extract lowers the 0.5 opacity to 0.
            AssetPropretyToIndexOfRefraction(AdvancedTransparent.TransparentIor);
            MaskReferenceImagePropertyHandler(AdvancedTransparent.SurfaceCutout);
            return true;
        }

        // 木头材质
        private static bool PrismWoodHandler()
        {
            if (GetAssetProperty(AdvancedWood.WoodEarlyColor) == null)
            {
                return false;
            }

            // Only colour and groove roughness are read; bump, mask and specular keep their
            // defaults.
            DiffuseColorImagePropertyHandler(AdvancedWood.WoodEarlyColor);
            Opacity = 1;
            RoughnessSliderImagePropertyHandler(AdvancedWood.WoodGrooveRoughness);
            return true;
        }

        // 陶瓷材质
        private static bool CeramicHandler()
        {
            if (GetAssetProperty(Ceramic.CeramicColor) == null)
            {
                return false;
            }

            DiffuseColorImagePropertyHandler(Ceramic.CeramicColor);
            Opacity = 1f;
            // A pattern amount in 0..2 maps to a bump of 0..1 (0..10 under V1). The next call
            // keeps that amount only if the pattern map resolves to a file.
            AssetPropretyToBumpAmount(Ceramic.CeramicPatternAmount, 0f, 2f);
            BumpReferenceImagePropertyHandler(Ceramic.CeramicPatternMap, false);
            return true;
        }

        // 混凝土材质
        private static bool ConcreteHandler()
        {
            if (GetAssetProperty(Concrete.ConcreteColor) == null)
            {
                return false;
            }

            // Same mapping as ceramic: a concrete bump amount of 1 gives 0.5, kept only with a
            // resolved bump map.
            DiffuseColorImagePropertyHandler(Concrete.ConcreteColor);
            Opacity = 1f;
            AssetPropretyToBumpAmount(Concrete.ConcreteBumpAmount, 0f, 2f);
            BumpReferenceImagePropertyHandler(Concrete.ConcreteBumpMap, false);
            return true;
        }

        // 普通材质
        private static bool GenericHandler()
        {
            if (GetAssetProperty(Generic.GenericDiffuse) == null)
            {
                return false;
            }

            DiffuseColorImagePropertyHandler(Generic.GenericDiffuse);
            // A transparency of 0.25 gives Opacity 0.75. Extract then lowers it to 0 and chooses
            // MT_OPACITY unless the material glows.
            if (GetAssetProperty(Generic.GenericTransparency) is AssetPropertyDouble transparencyProperty)
            {
                Opacity = (float)(1.0 - transparencyProperty.Value);
            }

            if (GetAssetProperty(Generic.GenericSelfIllumLuminance) is AssetPropertyDouble luminanceProperty)
            {
                EmissiveStrength = (float)luminanceProperty.Value;
                if (EmissiveStrength != 0)
                {
                    // If the filter map is not a four-component colour, EmissiveColor becomes
                    // null, the indexing below throws, and Extract returns false for the material.
                    EmissiveColor = AssetPropertyToColorByte(Generic.GenericSelfIllumFilterMap);
                    // A pure white filter, compared as the hex string "#FFFFFF", means the colour
                    // temperature is taken. Under V1 the temperature is also turned into an RGB
                    // emission colour.
                    if ("#" + EmissiveColor[0].ToString("X2") + EmissiveColor[1].ToString("X2") +
                        EmissiveColor[2].ToString("X2") == "#FFFFFF" &&
                        GetAssetProperty(Generic.GenericSelfIllumColorTemperature) is AssetPropertyDouble
                            colorTemperatureProperty)
                    {
                        EmissiveTemperature = (float)colorTemperatureProperty.Value;
                        if (PluginStatus.GlobalMATVersion == D5MaterialVersion.MAT_V1)
                        {
                            EmissiveColor = TemperatureToColorByte(EmissiveTemperature);
                        }
                    }
                }
            }

            // Generic stores glossiness, so the inverting flag is passed.
            RoughnessSliderImagePropertyHandler(Generic.GenericGlossiness, true);
            SpecularSliderImagePropertyHandler(Generic.GenericReflectivityAt0deg);
            // The range -10..10 maps to 0..1, so a bump amount of 0 gives 0.5. The next call
            // zeroes it when no bump map resolves.
            AssetPropretyToBumpAmount(Generic.GenericBumpAmount, -10.0f, 10.0f);
            BumpReferenceImagePropertyHandler(Generic.GenericBumpMap, false);
            // A resolved cutout map makes Extract set the type to MT_UV.
            MaskReferenceImagePropertyHandler(Generic.GenericCutoutOpacity);
            // The metal flag only raises Metallic to 0.95; no metalness value is read.
            if (IsBooleanPropTrue(Generic.GenericIsMetal))
            {
                Metallic = 0.95f;
            }

            AssetPropretyToIndexOfRefraction(Generic.GenericRefractionIndex);
            return true;
        }

        // 玻璃材质
        private static bool GlazingHandler()
        {
            if (GetAssetProperty(Glazing.GlazingTransmittanceColor) == null)
            {
                return false;
            }

            // The transmittance colour is read as an integer choice. The listed codes set fixed
            // colours and Custom takes the custom map; any other code leaves the current colour.
            var transmittanceColor = GetAssetInteger(Glazing.GlazingTransmittanceColor);
            if (transmittanceColor != null)
            {
                switch ((GlazingTransmittanceColorType)transmittanceColor.Value)
                {
                    case GlazingTransmittanceColorType.Blue:
                        DiffuseColor = new byte[4] { 0, 0, 255, 255 };
                        break;
                    case GlazingTransmittanceColorType.Bluegreen:
                        DiffuseColor = new byte[4] { 13, 152, 186, 255 };
                        break;
                    case GlazingTransmittanceColorType.Bronze:
                        DiffuseColor = new byte[4] { 205, 127, 50, 255 };
                        break;
                    case GlazingTransmittanceColorType.Clear:
                        DiffuseColor = new byte[4] { 255, 255, 255, 255 };
                        break;
                    case GlazingTransmittanceColorType.Gray:
                        DiffuseColor = new byte[4] { 128, 128, 128, 255 };
                        break;
                    case GlazingTransmittanceColorType.Green:
                        DiffuseColor = new byte[4] { 0, 255, 0, 255 };
                        break;
                    case GlazingTransmittanceColorType.Custom:
                        // The custom colour comes from the transmittance map, which may be a
                        // texture, in which case Extract turns the colour white.
                        DiffuseColorImagePropertyHandler(Glazing.GlazingTransmittanceMap);
                        break;
                }
            }

            // Glazing never gets bump. Specular is the reflectance value, and Extract lowers the
            // 0.5 opacity to 0.
            Opacity = 0.5f;
            BumpAmount = 0f;
            AssetPropertyToSpecular(Glazing.GlazingReflectance);
            return true;
        }

        // 硬木材质
        private static bool HardwoodHandler()
        {
            if (GetAssetProperty(Hardwood.HardwoodColor) == null)
            {
                return false;
            }

            DiffuseColorImagePropertyHandler(Hardwood.HardwoodColor);
            // The stain colour stands in for the wood colour; a found wood image still wins in
            // Extract, which turns the colour white.
            if (GetAssetInteger(Hardwood.HardwoodTintEnabled) is int tint &&
                (HardwoodTintEnabledType)tint == HardwoodTintEnabledType.ColorChoice)
            {
                AssetPropertyToDiffuse(Hardwood.HardwoodTintColor);
            }

            Opacity = 1f;
            // The finish choice maps to a fixed roughness: Gloss 0.1, Semigloss 0.25, Satin 0.4,
            // Unfinished 0.7. Any other value keeps the current roughness.
            if (GetAssetInteger(Hardwood.HardwoodFinish) is int finish)
            {
                switch ((HardwoodFinishType)finish)
                {
                    case HardwoodFinishType.Gloss:
                        Roughness = 0.1f;
                        break;
                    case HardwoodFinishType.Semigloss:
                        Roughness = 0.25f;
                        break;
                    case HardwoodFinishType.Satin:
                        Roughness = 0.4f;
                        break;
                    case HardwoodFinishType.Unfinished:
                        Roughness = 0.7f;
                        break;
                }
            }

            // Imperfection bump is read only for the Custom choice, on the -10..10 scale, and kept
            // only with a resolved map.
            if (GetAssetInteger(Hardwood.HardwoodImperfections) is int imperfections &&
                (HardwoodImperfectionsType)imperfections == HardwoodImperfectionsType.Custom)
            {
                AssetPropretyToBumpAmount(Hardwood.HardwoodImperfectionsAmount, -10.0f, 10.0f);
                BumpReferenceImagePropertyHandler(Hardwood.HardwoodImperfectionsShader, false);
            }

            return true;
        }

        // 施工砖块
        private static bool MasonryCMUHandler()
        {
            if (GetAssetProperty(MasonryCMU.MasonryCMUColor) == null)
            {
                return false;
            }

            DiffuseColorImagePropertyHandler(MasonryCMU.MasonryCMUColor);
            Opacity = 1f;
            // The pattern height maps from 0..2 and is zeroed unless a custom pattern map
            // resolves.
            AssetPropretyToBumpAmount(MasonryCMU.MasonryCMUPatternHeight, 0f, 2f);
            // GetAssetInteger returns null when the pattern property is absent. .Value then
            // throws, and Extract's catch returns false for the whole material. Only Custom adds a
            // bump map; None leaves the amount as set above.
            var patternType = GetAssetInteger(MasonryCMU.MasonryCMUPattern);
            switch ((MasonryCMUPatternType)patternType.Value)
            {
                case MasonryCMUPatternType.None:
                    break;
                case MasonryCMUPatternType.Custom:
                    BumpReferenceImagePropertyHandler(MasonryCMU.MasonryCMUPatternMap, false);
                    break;
            }

            return true;
        }

        // 金属
        private static bool MetalHandler()
        {
            if (GetAssetProperty(Metal.MetalType) == null)
            {
                return false;
            }

            // The metal type picks a preset colour, and the tint toggle may then replace it.
            var metalType = GetAssetInteger(Metal.MetalType);
            var tintToggle = GetAssetProperty(Metal.CommonTintToggle) as AssetPropertyBoolean;
            var usesOwnMetalColor = false;
            if (metalType != null)
            {
                switch ((MetalType)metalType.Value)
                {
                    case MetalType.Brass:
                        DiffuseColor = new byte[4] { 179, 160, 88, 255 };
                        break;
                    case MetalType.Bronze:
                        DiffuseColor = new byte[4] { 100, 80, 64, 255 };
                        break;
                    case MetalType.Copper:
                        DiffuseColor = new byte[4] { 177, 113, 76, 255 };
                        break;
                    case MetalType.Aluminum:
                    case MetalType.Chrome:
                    case MetalType.StainlessSteel:
                    case MetalType.Zinc:
                        DiffuseColor = new byte[4] { 255, 255, 255, 255 };
                        break;
                    // GalvanizedAlu takes the metal's own colour and the tint toggle is then ignored.
                    // For the other types, an enabled tint replaces the preset colour.
                    case MetalType.GalvanizedAlu:
                        AssetPropertyToDiffuse(Metal.MetalColor);
                        usesOwnMetalColor = true;
                        break;
                }
            }

            if (tintToggle != null)
            {
                if (tintToggle.Value && !usesOwnMetalColor)
                {
                    AssetPropertyToDiffuse(Metal.CommonTintColor);
                }
            }

            // Metal is always fully opaque with metalness 0.95, whatever the type.
            Opacity = 1f;
            Metallic = 0.95f;
            AssetPropretyToBumpAmount(Metal.MetalPatternHeight, 0f, 2f);
            // A Custom pattern also reads the perforation map as a cutout mask, which makes
            // Extract choose MT_UV. An absent pattern property throws at .Value, as in the masonry
            // handler.
            var patternType = GetAssetInteger(Metal.MetalPattern);
            switch ((MetalPatternType)patternType.Value)
            {
                case MetalPatternType.Custom:
                    BumpReferenceImagePropertyHandler(Metal.MetalPatternShader, false);
                    MaskReferenceImagePropertyHandler(Metal.MetalPerforationsShader);
                    break;
            }

            return true;
        }

        // 金属漆材质
        private static bool MetallicPaintHandler()
        {
            if (GetAssetProperty(MetallicPaint.MetallicpaintBaseColor) == null)
            {
                return false;
            }

            DiffuseColorImagePropertyHandler(MetallicPaint.MetallicpaintBaseColor);
            Opacity = 1f;
            // Metalness is fixed at half; no other metallic paint settings are read.
            Metallic = 0.5f;
            return true;
        }

        // 镜子材质
        private static bool MirrorHandler()
        {
            if (GetAssetProperty(Mirror.MirrorTintcolor) == null)
            {
                return false;
            }

            // The mirror takes its tint colour only and is made perfectly smooth.
            AssetPropertyToDiffuse(Mirror.MirrorTintcolor);
            Opacity = 1f;
            Roughness = 0;
            return true;
        }

        //自定义编辑带有塑料花纹的塑料板材
        private static bool PlasticVinylHandler()
        {
            if (GetAssetProperty(PlasticVinyl.PlasticvinylColor) == null)
            {
                return false;
            }

            DiffuseColorImagePropertyHandler(PlasticVinyl.PlasticvinylColor);
            Opacity = 1f;
            // The pattern choice takes precedence. Bump settings are read only when the pattern is
            // None: a Custom pattern uses a 0..2 amount, a Custom bump uses 0..1.
            var patternType = GetAssetInteger(PlasticVinyl.PlasticvinylPattern);
            switch ((PlasticvinylPatternType)patternType.Value)
            {
                case PlasticvinylPatternType.None:
                    var bumpType = GetAssetInteger(PlasticVinyl.PlasticvinylBump);
                    switch ((PlasticvinylBumpType)bumpType.Value)
                    {
                        case PlasticvinylBumpType.None:
                            break;
                        case PlasticvinylBumpType.Custom:
                            AssetPropretyToBumpAmount(PlasticVinyl.PlasticvinylBumpAmount, 0f, 1f);
                            BumpReferenceImagePropertyHandler(PlasticVinyl.PlasticvinylBumpMap, false);
                            break;
                    }

                    break;
                case PlasticvinylPatternType.Custom:
                    AssetPropretyToBumpAmount(PlasticVinyl.PlasticvinylPatternAmount, 0f, 2f);
                    BumpReferenceImagePropertyHandler(PlasticVinyl.PlasticvinylPatternMap, false);
                    break;
            }

            return true;
        }

        // 固体玻璃
        private static bool SolidGlassHandler()
        {
            if (GetAssetProperty(SolidGlass.SolidglassTransmittance) == null)
            {
                return false;
            }

            // The colour codes are handled like glazing. CustomColor reads the custom colour
            // property, which may hold a texture.
            var transmittance = GetAssetInteger(SolidGlass.SolidglassTransmittance);
            if (transmittance != null)
            {
                switch ((SolidglassTransmittanceType)transmittance.Value)
                {
                    case SolidglassTransmittanceType.Blue:
                        DiffuseColor = new byte[4] { 0, 0, 255, 255 };
                        break;
                    case SolidglassTransmittanceType.Bluegreen:
                        DiffuseColor = new byte[4] { 13, 152, 186, 255 };
                        break;
                    case SolidglassTransmittanceType.Bronze:
                        DiffuseColor = new byte[4] { 205, 127, 50, 255 };
                        break;
                    case SolidglassTransmittanceType.Clear:
                        DiffuseColor = new byte[4] { 255, 255, 255, 255 };
                        break;
                    case SolidglassTransmittanceType.Gray:
                        DiffuseColor = new byte[4] { 128, 128, 128, 255 };
                        break;
                    case SolidglassTransmittanceType.Green:
                        DiffuseColor = new byte[4] { 0, 255, 0, 255 };
                        break;
                    case SolidglassTransmittanceType.CustomColor:
                        DiffuseColorImagePropertyHandler(SolidGlass.SolidglassTransmittanceCustomColor);
                        break;
                }
            }

            // The 0.85 opacity is lowered to 0 by Extract. IsSolidGlass lets callers distinguish
            // this case from other transparent materials.
            Opacity = 0.85f;
            IsSolidGlass = true;
            // The glossiness value is passed through the roughness formula over 0..1, so it is
            // copied unchanged into Roughness.
            AssetPropretyToRoughness(SolidGlass.SolidglassGlossiness, 0f, 1f);
            AssetPropretyToIndexOfRefraction(SolidGlass.SolidglassRefractionIor);
            var bumpEnable = GetAssetInteger(SolidGlass.SolidglassBumpEnable);
            // An absent bump-enable property throws at .Value, and Extract returns false.
            switch ((SolidglassBumpEnableType)bumpEnable.Value)
            {
                case SolidglassBumpEnableType.Custom:
                    BumpReferenceImagePropertyHandler(SolidGlass.SolidglassBumpMap, false);
                    break;
            }

            // Runs after the bump reference call, so this amount stays even when no bump map
            // resolves. The range 0..2 maps 1 to 0.5.
            AssetPropretyToBumpAmount(SolidGlass.SolidglassBumpAmount, 0f, 2f);
            return true;
        }

        // 石头材质
        private static bool StoneHandler()
        {
            if (GetAssetProperty(Stone.StoneColor) == null)
            {
                return false;
            }

            DiffuseColorImagePropertyHandler(Stone.StoneColor);
            Opacity = 1f;
            // Same precedence as plastic: bump settings only with no pattern, using 0..1 for bump
            // and 0..2 for pattern.
            var patternType = GetAssetInteger(Stone.StonePattern);
            switch ((StonePatternType)patternType.Value)
            {
                case StonePatternType.None:
                    var bumpType = GetAssetInteger(Stone.StoneBump);
                    switch ((StoneBumpType)bumpType.Value)
                    {
                        case StoneBumpType.Custom:
                            AssetPropretyToBumpAmount(Stone.StoneBumpAmount, 0f, 1f);
                            BumpReferenceImagePropertyHandler(Stone.StoneBumpMap, false);
                            break;
                    }

                    break;
                case StonePatternType.Custom:
                    AssetPropretyToBumpAmount(Stone.StonePatternAmount, 0f, 2f);
                    BumpReferenceImagePropertyHandler(Stone.StonePatternMap, false);
                    break;
            }

            return true;
        }

        // 油漆材质
        private static bool WallPaintHandler()
        {
            if (GetAssetProperty(WallPaint.WallpaintColor) == null)
            {
                return false;
            }

            // Only the paint colour is read; a property that is not a colour keeps white.
            AssetPropertyToDiffuse(WallPaint.WallpaintColor);
            Opacity = 1f;
            return true;
        }

        // 水材质
        private static bool WaterHandler()
        {
            // The type is set before the key check, so it stays MT_WATER even when this handler
            // returns false.
            d5MaterialType = D5MaterialType.MT_WATER;
            if (GetAssetProperty(Water.WaterType) == null)
            {
                return false;
            }

            var waterType = GetAssetInteger(Water.WaterType);
            if (waterType != null)
            {
                switch ((WaterType)waterType.Value)
                {
                    // Pools get a fixed blue-green. River, lake and ocean choose from the tint
                    // setting. Other water types keep the current colour.
                    case WaterType.SwimmingPool:
                    case WaterType.ReflectingPool:
                        DiffuseColor = new byte[4] { 13, 152, 186, 255 };
                        break;
                    case WaterType.River:
                    case WaterType.Lake:
                    case WaterType.Ocean:
                        var tintType = GetAssetInteger(Water.WaterTintEnable);
                        if (tintType != null)
                        {
                            switch ((WaterTintEnableType)tintType.Value)
                            {
                                case WaterTintEnableType.Tropical:
                                    DiffuseColor = new byte[4] { 38, 217, 175, 255 };
                                    break;
                                case WaterTintEnableType.Algae:
                                    DiffuseColor = new byte[4] { 123, 128, 110, 255 };
                                    break;
                                case WaterTintEnableType.Murky:
                                    DiffuseColor = new byte[4] { 58, 58, 58, 255 };
                                    break;
                                case WaterTintEnableType.ReflectingPool:
                                    DiffuseColor = new byte[4] { 58, 58, 58, 255 };
                                    break;
                                case WaterTintEnableType.River:
                                    DiffuseColor = new byte[4] { 112, 112, 82, 255 };
                                    break;
                                case WaterTintEnableType.Lake:
                                    DiffuseColor = new byte[4] { 112, 112, 82, 255 };
                                    break;
                                case WaterTintEnableType.Ocean:
                                    DiffuseColor = new byte[4] { 112, 112, 82, 255 };
                                    break;
                                case WaterTintEnableType.Custom:
                                    AssetPropertyToDiffuse(Water.WaterTintColor);
                                    break;
                            }
                        }

                        break;
                }
            }

            // This 0.6 opacity survives Extract, because water is exempt both from the lowering to
            // 0 and from MT_OPACITY.
            Opacity = 0.6f;

            // The wave bump range 0..5 maps to 0..1, so 2.5 gives 0.5. With no bump reference call
            // here, the amount is kept without a map.
            AssetPropretyToBumpAmount(Water.WaterBumpAmount, 0f, 5f);
            return true;
        }

        #endregion
    }

    #region 相关类

    #endregion
}
