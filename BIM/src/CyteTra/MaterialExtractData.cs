/*
 * Holds one material's extracted values in public mutable fields: the Revit Material and its
 * render Asset, scalar surface settings, and a texture path with two-dimensional scale and offset
 * for the base map and for five extra channels.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using BIM.CyteTra;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.IO;
using System.Windows;
using Line = Autodesk.Revit.DB.Line;
using Vector = System.Windows.Vector;
using Path = System.IO.Path;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Structure;
using Element = Autodesk.Revit.DB.Element;
using System.ComponentModel.Design;
using Autodesk.Revit.DB.ExternalService;
using static System.Net.Mime.MediaTypeNames;

namespace BIM.CyteTra
{
    internal class MaterialExtractData
    {
        public string Name;
        public Material Material;
        public Asset RenderAsset;
        public string MaterialId;
        public string GroupName;
        public string V1GroupName;
        public D5MaterialType d5MaterialType;
        /// <summary>
        /// Color arrays start null, and nothing here fixes their length.
        /// </summary>
        public byte[] DiffuseColor;
        public float Opacity;
        public string TexturePath;
        /// <summary>
        /// Vector is the System.Windows two-dimensional struct, so an unset scale or offset reads
        /// as (0,0), not (1,1); only the base texture also has a rotation field.
        /// </summary>
        public Vector RealWorldScale;
        public Vector RealWorldOffset;
        public float RealWorldRotation;
        public float Roughness;
        public float BumpAmount;
        public float Metallic;
        public float Specular;
        public float EmissiveStrength;
        public byte[] EmissiveColor;
        public float EmissiveTemperature;
        public float IndexOfRefraction;
        public bool IsSolidGlass;
        /// <summary>
        /// Each channel path pairs by name with the scale and offset fields below it, and an unset
        /// path stays null.
        /// </summary>
        public string BumpTexturePath;
        public string RoughnessTexturePath;
        public string SpecularTexturePath;
        public string MaskTexturePath;
        public string MetalTexturePath;
        public Vector BumpRealWorldScale;
        public Vector RoughnessRealWorldScale;
        public Vector SpecularRealWorldScale;
        public Vector MaskRealWorldScale;
        public Vector MetalRealWorldScale;
        public Vector BumpRealWorldOffset;
        public Vector RoughnessRealWorldOffset;
        public Vector SpecularRealWorldOffset;
        public Vector MaskRealWorldOffset;
        public Vector MetalRealWorldOffset;
    }
}
