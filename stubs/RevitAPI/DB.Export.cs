// Stand-in for the CAD host's API, namespace Autodesk.Revit.DB (the custom exporter, its context interface and nodes).
// Written from the add-in's calls for building and testing it; this is not the real product's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    public enum RenderNodeAction { Proceed, Skip }

    public enum DistributionOfNormals { AtEachPoint, OnePerFace, OnEachFacet }

    public interface IExportContext
    {
        bool Start();
        void Finish();
        bool IsCanceled();
        RenderNodeAction OnViewBegin(ViewNode node);
        void OnViewEnd(ElementId elementId);
        RenderNodeAction OnElementBegin(ElementId elementId);
        void OnElementEnd(ElementId elementId);
        RenderNodeAction OnInstanceBegin(InstanceNode node);
        void OnInstanceEnd(InstanceNode node);
        RenderNodeAction OnLinkBegin(LinkNode node);
        void OnLinkEnd(LinkNode node);
        RenderNodeAction OnFaceBegin(FaceNode node);
        void OnFaceEnd(FaceNode node);
        void OnRPC(RPCNode node);
        void OnLight(LightNode node);
        void OnMaterial(MaterialNode node);
        void OnPolymesh(PolymeshTopology node);
    }

    public class CameraInfo
    {
        // Host side: the camera of a 3D view.
        public CameraInfo(bool isPerspective, double horizontalExtent, double targetDistance)
        {
            IsPerspective = isPerspective; HorizontalExtent = horizontalExtent; TargetDistance = targetDistance;
        }
        public bool IsValidObject => true;
        public bool IsPerspective { get; }
        public double HorizontalExtent { get; }
        public double TargetDistance { get; }
    }

    public abstract class RenderNode { }

    public class ViewNode : RenderNode
    {
        private readonly CameraInfo camera;
        internal ViewNode(ElementId viewId, CameraInfo camera) { ViewId = viewId; this.camera = camera; }
        public ElementId ViewId { get; }
        public int LevelOfDetail { get; set; }
        public CameraInfo GetCameraInfo() => camera;
    }

    public abstract class GroupNode : RenderNode
    {
        private readonly Transform transform;
        protected GroupNode(Transform transform = null) { this.transform = transform; }
        public Transform GetTransform() => new Transform(transform);
    }

    public class InstanceNode : GroupNode
    {
        internal InstanceNode(Transform transform = null) : base(transform) { }
    }

    // The stand-in's exporter walks no links, lights or RPC content (nothing makes a link, and no element is a
    // light or RPC source), so it makes none of these; the export context takes them.
    public abstract class LinkNode : GroupNode
    {
        public abstract Document GetDocument();
    }

    public abstract class LightNode : InstanceNode
    {
    }

    public abstract class RPCNode : InstanceNode
    {
    }

    // The stand-in's geometry has no faces for the exporter to report.
    public abstract class FaceNode : RenderNode
    {
        public abstract Face GetFace();
    }

    // The stand-in's materials have no appearance asset, and nothing overrides one.
    public class MaterialNode : RenderNode
    {
        internal MaterialNode(ElementId materialId) { MaterialId = materialId; }
        public ElementId MaterialId { get; }
        public Asset GetAppearance() => null;
        public Asset GetAppearanceOverride() => null;
    }

    public class PolymeshFacet
    {
        public PolymeshFacet(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
    }

    public class PolymeshTopology
    {
        private readonly List<XYZ> points, normals;
        private readonly List<PolymeshFacet> facets;
        private readonly List<UV> uvs;
        // Host side: a triangle mesh; normals laid out as distribution says (one per point, one in all, or one per facet); uvs one per point or none.
        public PolymeshTopology(IList<XYZ> points, IList<PolymeshFacet> facets, IList<XYZ> normals, DistributionOfNormals distribution, IList<UV> uvs)
        {
            this.points = points.ToList(); this.facets = facets.ToList(); this.normals = normals.ToList(); DistributionOfNormals = distribution;
            this.uvs = uvs?.ToList() ?? new List<UV>();
        }
        public int NumberOfPoints => points.Count;
        public int NumberOfFacets => facets.Count;
        public int NumberOfNormals => normals.Count;
        public int NumberOfUVs => uvs.Count;
        public DistributionOfNormals DistributionOfNormals { get; }
        public IList<XYZ> GetPoints() => points.ToList();
        public IList<PolymeshFacet> GetFacets() => facets.ToList();
        public IList<XYZ> GetNormals() => normals.ToList();
        public IList<UV> GetUVs() => uvs.ToList();
        public XYZ GetNormal(int index) => normals[index];
    }

    // Walks a view for an export context: Start, the view, each element the view shows (its meshes, inside an
    // instance node for a family instance), then Finish.
    public class CustomExporter : IDisposable
    {
        private readonly Document document;
        private readonly IExportContext context;
        public CustomExporter(Document document, IExportContext context) { this.document = document; this.context = context; }
        public bool IncludeGeometricObjects { get; set; } = true;
        public bool ShouldStopOnError { get; set; } = true;
        public void Dispose() { }

        public void Export(View view)
        {
            if (view.Document != document) throw new ArgumentException("The view is not in the exporter's document.");
            if (!context.Start()) return;
            try
            {
                ViewNode node = new ViewNode(view.Id, (view as View3D)?.CameraInfo);
                if (context.OnViewBegin(node) == RenderNodeAction.Proceed)
                {
                    foreach (Element e in new FilteredElementCollector(document, view.Id))
                    {
                        if (context.IsCanceled()) break;
                        ExportElement(e);
                    }
                }
                context.OnViewEnd(view.Id);
            }
            finally
            {
                context.Finish();
            }
        }

        private void ExportElement(Element e)
        {
            try
            {
                if (context.OnElementBegin(e.Id) == RenderNodeAction.Proceed)
                {
                    if (e is FamilyInstance fi)
                    {
                        InstanceNode node = new InstanceNode(fi.GetTotalTransform());
                        if (context.OnInstanceBegin(node) == RenderNodeAction.Proceed) ExportMeshes(e);
                        context.OnInstanceEnd(node);
                    }
                    else
                    {
                        ExportMeshes(e);
                    }
                }
                context.OnElementEnd(e.Id);
            }
            catch when (!ShouldStopOnError) { }
        }

        private void ExportMeshes(Element e)
        {
            foreach (var m in e.RenderMeshes)
            {
                context.OnMaterial(new MaterialNode(m.MaterialId));
                context.OnPolymesh(m.Polymesh);
            }
        }
    }
}
