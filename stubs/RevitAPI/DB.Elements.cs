// Stand-in for the CAD host's API, namespace Autodesk.Revit.DB (elements, views, families, materials, filters).
// Written from the add-in's calls for building and testing it; this is not the real product's code.
// Members marked "host side" are the stand-in's way for a test or the start example to build a model.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    // One piece of an element's render geometry: a polymesh with its material, and the face it lies on if any.
    public class ElementMesh
    {
        public ElementMesh(ElementId materialId, PolymeshTopology polymesh, Face face = null) { MaterialId = materialId; Polymesh = polymesh; Face = face; }
        public ElementId MaterialId { get; }
        public PolymeshTopology Polymesh { get; }
        public Face Face { get; }
        // The appearance asset that overrides the material on this mesh (decals), or null.
        public Asset AppearanceOverride { get; set; }
    }

    public class Element
    {
        private readonly Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();
        private readonly Dictionary<BuiltInParameter, Parameter> builtInParameters = new Dictionary<BuiltInParameter, Parameter>();
        private ElementId typeId = ElementId.InvalidElementId;

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        public virtual string Name { get; set; } = "";
        public bool IsValidObject => Document != null && Document.GetElement(Id) == this;
        // Host side: settable.
        public Category Category { get; set; }
        public Location Location { get; set; }
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;

        // Host side: what the exporter draws for this element, in the element's own frame (for a family instance, before its transform).
        public IList<ElementMesh> Meshes { get; } = new List<ElementMesh>();
        public ElementMesh AddMesh(ElementId materialId, PolymeshTopology polymesh, Face face = null) { ElementMesh m = new ElementMesh(materialId, polymesh, face); Meshes.Add(m); return m; }
        // Host side: what get_Geometry returns (solids, curves, instances); solids and meshes are drawn too.
        public IList<GeometryObject> GeometryObjects { get; } = new List<GeometryObject>();
        // Host side: the box get_BoundingBox returns; when not set it is worked out from the geometry.
        public BoundingBoxXYZ BoundingBox { get; set; }

        public ElementId GetTypeId() => typeId;
        public ElementId ChangeTypeId(ElementId typeId) { this.typeId = typeId; return this.typeId; }
        public bool IsHidden(View view) => view != null && view.IsElementHidden(Id);
        public GeometryElement get_Geometry(Options options) => new GeometryElement(GeometryObjects);

        // The transform from the element's own frame to the model (identity except for instances).
        internal virtual Transform PlacementTransform => Transform.Identity;
        internal IEnumerable<(ElementId MaterialId, PolymeshTopology Polymesh, Face Face, Asset Override)> RenderMeshes =>
            Meshes.Select(m => (m.MaterialId, m.Polymesh, m.Face, m.AppearanceOverride))
                .Concat(GeometryObjects.Where(g => g.Polymesh != null).Select(g => (g.MaterialId, g.Polymesh, (Face)null, (Asset)null)));

        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (BoundingBox != null) return BoundingBox;
            Transform t = PlacementTransform;
            List<XYZ> pts = RenderMeshes.SelectMany(m => m.Polymesh.GetPoints()).Select(t.OfPoint).ToList();
            if (pts.Count == 0) return null;
            return new BoundingBoxXYZ { Min = new XYZ(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z)), Max = new XYZ(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z)) };
        }

        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) =>
            returnPaintMaterials ? new List<ElementId>() : RenderMeshes.Select(m => m.MaterialId).Where(id => id != ElementId.InvalidElementId).Distinct().ToList();

        public Parameter get_Parameter(BuiltInParameter parameterId) => builtInParameters.TryGetValue(parameterId, out Parameter p) ? p : null;
        public Parameter LookupParameter(string name) => parameters.TryGetValue(name, out Parameter p) ? p : null;
        public ParameterMap ParametersMap => new ParameterMap(parameters);
        // Host side: gives the element a named parameter, or a built-in one.
        public Parameter SetParameter(string name, object value) { Parameter p = new Parameter(name, value); parameters[name] = p; return p; }
        public Parameter SetParameter(BuiltInParameter parameterId, object value) { Parameter p = new Parameter(parameterId.ToString(), value); builtInParameters[parameterId] = p; return p; }
    }

    public class ElementType : Element
    {
        private readonly Dictionary<ExternalResourceType, ExternalResourceReference> resources = new Dictionary<ExternalResourceType, ExternalResourceReference>();
        // Host side: settable.
        public virtual string FamilyName { get; set; } = "";
        public bool RefersToExternalResourceReference(ExternalResourceType resourceType) => resources.ContainsKey(resourceType);
        public ExternalResourceReference GetExternalResourceReference(ExternalResourceType resourceType) => resources.TryGetValue(resourceType, out var r) ? r : null;
        // Host side: the file a type refers to (a decal's image, for example).
        public void SetExternalResourceReference(ExternalResourceType resourceType, ExternalResourceReference reference) => resources[resourceType] = reference;
    }

    public class ExternalResourceType
    {
        internal ExternalResourceType() { }
    }

    public static class ExternalResourceTypes
    {
        public static class BuiltInExternalResourceTypes
        {
            public static ExternalResourceType DecalMap { get; } = new ExternalResourceType();
            public static ExternalResourceType DecalBumpMap { get; } = new ExternalResourceType();
            public static ExternalResourceType DecalCutOut { get; } = new ExternalResourceType();
        }
    }

    public class ExternalResourceReference
    {
        // Host side: a reference to the file at inSessionPath ("" when it cannot be found).
        public ExternalResourceReference(string inSessionPath) { InSessionPath = inSessionPath ?? ""; }
        public string InSessionPath { get; }
        public bool HasValidDisplayPath() => InSessionPath.Length > 0;
    }

    public class Location { }

    public class LocationPoint : Location
    {
        // Host side: a location at the point.
        public LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
    }

    public class Family : Element
    {
        // Host side: settable.
        public bool IsInPlace { get; set; }
    }

    public class FamilySymbol : ElementType
    {
        // Host side: a type of the given family.
        public FamilySymbol(Family family, string name) { Family = family; Name = name; }
        public Family Family { get; }
        public override string FamilyName { get => Family.Name; set => Family.Name = value; }
    }

    public class FamilyInstance : Element
    {
        private readonly Transform transform;
        // Host side: places the symbol by the transform; takes the symbol's category, type id and name.
        public FamilyInstance(FamilySymbol symbol, Transform transform)
        {
            Symbol = symbol; this.transform = new Transform(transform);
            Category = symbol.Category; Name = symbol.Name; ChangeTypeId(symbol.Id);
            Location = new LocationPoint(transform.Origin);
        }
        public FamilySymbol Symbol { get; }
        public Transform GetTransform() => new Transform(transform);
        public Transform GetTotalTransform() => new Transform(transform);
        internal override Transform PlacementTransform => transform;
    }

    // Every document has one project base point and one survey point (IsShared), both at the origin when the document is made.
    public class BasePoint : Element
    {
        private XYZ position;
        internal BasePoint(bool isShared) { IsShared = isShared; Position = XYZ.Zero; SetParameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM, 0.0); }
        public bool IsShared { get; }
        // Host side: settable; the east-west, north-south and elevation parameters follow it.
        public XYZ Position
        {
            get => position;
            set
            {
                position = value;
                SetParameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM, value.X);
                SetParameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM, value.Y);
                SetParameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM, value.Z);
            }
        }
        public static BasePoint GetProjectBasePoint(Document document) => document.Elements.OfType<BasePoint>().First(b => !b.IsShared);
        public static BasePoint GetSurveyPoint(Document document) => document.Elements.OfType<BasePoint>().First(b => b.IsShared);
    }

    public class Material : Element
    {
        // Host side: a material with a colour; its appearance is the AppearanceAssetElement whose id is AppearanceAssetId.
        public Material(string name, Color color) { Name = name; Color = color; }
        public Color Color { get; set; }
        public int Transparency { get; set; }
        public ElementId AppearanceAssetId { get; set; } = ElementId.InvalidElementId;
    }

    public class AppearanceAssetElement : Element
    {
        private readonly Asset asset;
        // Host side: an appearance element holding the rendering asset.
        public AppearanceAssetElement(string name, Asset asset) { Name = name; this.asset = asset; }
        public Asset GetRenderingAsset() => asset;
    }

    public class View : Element
    {
        private readonly HashSet<ElementId> hidden = new HashSet<ElementId>();
        private readonly HashSet<ElementId> hiddenTemporary = new HashSet<ElementId>();
        private readonly Dictionary<ElementId, OverrideGraphicSettings> filters = new Dictionary<ElementId, OverrideGraphicSettings>();
        // Host side: a view with the given name.
        public View(string name) { Name = name; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
        public bool IsTemplate { get; set; }
        public void HideElements(ICollection<ElementId> ids) => hidden.UnionWith(ids);
        public void HideElementsTemporary(ICollection<ElementId> ids) => hiddenTemporary.UnionWith(ids);
        public bool IsTemporaryHideIsolateActive() => hiddenTemporary.Count > 0;
        internal bool IsElementHidden(ElementId id) => hidden.Contains(id) || hiddenTemporary.Contains(id);
        public ICollection<ElementId> GetFilters() => filters.Keys.ToList();
        public void AddFilter(ElementId filterElementId) { if (!filters.ContainsKey(filterElementId)) filters.Add(filterElementId, new OverrideGraphicSettings()); }
        public void SetFilterOverrides(ElementId filterElementId, OverrideGraphicSettings settings) => filters[filterElementId] = settings;
        public OverrideGraphicSettings GetFilterOverrides(ElementId filterElementId) => filters[filterElementId];

        internal virtual bool Shows(Element e) =>
            !(e is ElementType) && !(e is View) && e.Category != null && !e.IsHidden(this)
            && (e.OwnerViewId == ElementId.InvalidElementId || e.OwnerViewId == Id);
    }

    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection) { EyePosition = eyePosition; UpDirection = upDirection; ForwardDirection = forwardDirection; }
        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    public class View3D : View
    {
        private ViewOrientation3D orientation = new ViewOrientation3D(new XYZ(-10, -10, 10), new XYZ(1, 1, 2).Normalize(), new XYZ(1, 1, -1).Normalize());
        private BoundingBoxXYZ sectionBox = new BoundingBoxXYZ { Min = new XYZ(-100, -100, -100), Max = new XYZ(100, 100, 100) };
        // Host side: a 3D view, perspective or not, with a camera of the given extents.
        public View3D(string name, bool isPerspective = true) : base(name)
        {
            IsPerspective = isPerspective;
            CameraInfo = new CameraInfo(isPerspective, 1.0, 0.75, 1.0);
        }
        public bool IsPerspective { get; }
        // Host side: what the exporter's view node reports for this view.
        public CameraInfo CameraInfo { get; set; }
        public ViewOrientation3D GetOrientation() => orientation;
        public void SetOrientation(ViewOrientation3D newViewOrientation3D) => orientation = newViewOrientation3D;
        public bool IsSectionBoxActive { get; set; }
        public BoundingBoxXYZ GetSectionBox() => new BoundingBoxXYZ { Min = sectionBox.Min, Max = sectionBox.Max, Transform = new Transform(sectionBox.Transform) };
        public void SetSectionBox(BoundingBoxXYZ boundingBoxXYZ) { sectionBox = boundingBoxXYZ; IsSectionBoxActive = true; }

        // With the section box on, an element with a box must overlap it (tested in the section box's frame).
        internal override bool Shows(Element e)
        {
            if (!base.Shows(e)) return false;
            BoundingBoxXYZ bb = IsSectionBoxActive ? e.get_BoundingBox(this) : null;
            if (bb == null) return true;
            Transform inv = sectionBox.Transform.Inverse;
            XYZ a = inv.OfPoint(bb.Transform.OfPoint(bb.Min)), b = inv.OfPoint(bb.Transform.OfPoint(bb.Max));
            return Math.Max(a.X, b.X) >= sectionBox.Min.X && Math.Min(a.X, b.X) <= sectionBox.Max.X
                && Math.Max(a.Y, b.Y) >= sectionBox.Min.Y && Math.Min(a.Y, b.Y) <= sectionBox.Max.Y
                && Math.Max(a.Z, b.Z) >= sectionBox.Min.Z && Math.Min(a.Z, b.Z) <= sectionBox.Max.Z;
        }
    }

    public class DirectShape : Element
    {
        public static bool IsValidCategoryId(ElementId categoryId, Document document) => Category.GetCategory(document, categoryId)?.CategoryType == CategoryType.Model;
        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            if (!IsValidCategoryId(categoryId, document)) throw new ArgumentException("The category cannot hold a DirectShape.");
            return document.AddElement(new DirectShape { Category = Category.GetCategory(document, categoryId) });
        }
        public void SetName(string name) => Name = name;
        public void SetShape(IList<GeometryObject> shape) { GeometryObjects.Clear(); foreach (GeometryObject g in shape) GeometryObjects.Add(g); }
    }

    public class DisplacementElement : Element
    {
        private readonly HashSet<ElementId> displaced;
        private readonly XYZ displacement;
        // Host side: moves the given elements by displacement in the view (this element belongs to that view).
        public DisplacementElement(View ownerView, ICollection<ElementId> displacedElementIds, XYZ displacement)
        {
            OwnerViewId = ownerView.Id; displaced = new HashSet<ElementId>(displacedElementIds); this.displacement = displacement;
        }
        public XYZ GetAbsoluteDisplacement() => displacement;
        private static IEnumerable<DisplacementElement> In(View view) => view.Document.Elements.OfType<DisplacementElement>().Where(d => d.OwnerViewId == view.Id);
        public static ICollection<ElementId> GetDisplacedElementIds(View view) => In(view).SelectMany(d => d.displaced).Distinct().ToList();
        public static ElementId GetDisplacementElementId(View view, ElementId elementId) => In(view).FirstOrDefault(d => d.displaced.Contains(elementId))?.Id ?? ElementId.InvalidElementId;
    }

    public class Group : Element
    {
        private readonly List<ElementId> members;
        // Host side: a group of the given members.
        public Group(ICollection<ElementId> memberIds) { members = memberIds.ToList(); }
        public IList<ElementId> GetDependentElements(ElementFilter filter) =>
            members.Where(id => filter == null || (Document.GetElement(id) is Element e && filter.PassesFilter(e))).ToList();
    }

    public class RevitLinkType : ElementType { }

    public class RevitLinkInstance : Element
    {
        private readonly Document linkDocument;
        private readonly Transform transform;
        // Host side: places the linked document by the transform.
        public RevitLinkInstance(RevitLinkType type, Document linkDocument, Transform transform)
        {
            this.linkDocument = linkDocument; this.transform = new Transform(transform);
            ChangeTypeId(type.Id); Name = type.Name; Category = type.Category;
        }
        public Document GetLinkDocument() => linkDocument;
        public Transform GetTotalTransform() => new Transform(transform);
        internal override Transform PlacementTransform => transform;
    }

    public abstract class FilterElement : Element { }

    public class ParameterFilterElement : FilterElement
    {
        private readonly List<ElementId> categories;
        private readonly ElementFilter filter;
        // Host side: a rule-based view filter over the given categories.
        public ParameterFilterElement(string name, ICollection<ElementId> categories, ElementFilter filter) { Name = name; this.categories = categories.ToList(); this.filter = filter; }
        public ICollection<ElementId> GetCategories() => categories.ToList();
        public ElementFilter GetElementFilter() => filter;
    }

    public class SelectionFilterElement : FilterElement
    {
        private readonly List<ElementId> ids;
        // Host side: a view filter holding a fixed set of elements.
        public SelectionFilterElement(string name, ICollection<ElementId> elementIds) { Name = name; ids = elementIds.ToList(); }
        public ICollection<ElementId> GetElementIds() => ids.ToList();
    }

    public class FillPattern
    {
        internal FillPattern(bool isSolidFill) { IsSolidFill = isSolidFill; }
        public bool IsSolidFill { get; }
    }

    public class FillPatternElement : Element
    {
        private readonly FillPattern pattern;
        // Host side: a fill pattern, solid or not.
        public FillPatternElement(string name, bool isSolidFill) { Name = name; pattern = new FillPattern(isSolidFill); }
        public FillPattern GetFillPattern() => pattern;
    }

    public class OverrideGraphicSettings
    {
        public ElementId SurfaceForegroundPatternId { get; set; } = ElementId.InvalidElementId;
        public Color SurfaceForegroundPatternColor { get; set; } = Color.Invalid;
        public ElementId SurfaceBackgroundPatternId { get; set; } = ElementId.InvalidElementId;
        public Color SurfaceBackgroundPatternColor { get; set; } = Color.Invalid;
    }
}
