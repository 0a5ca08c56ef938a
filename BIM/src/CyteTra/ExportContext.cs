/*
 * Collects Revit geometry and materials during a CustomExporter walk into a native model handle,
 * then either sends that model over a live connection or saves it, with its textures, into a zip
 * archive. Revit calls Start, then nested view, element, instance, link, material, face and
 * polymesh callbacks, and finally Finish. Between those calls the context keeps a transform stack,
 * the current material id and a per-id material cache. Each polymesh and each decal piece becomes
 * a numbered mesh plus an instance that carries the accumulated transform. The materials that were
 * used are turned into XML descriptions only in Finish.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using BIM.CyteTra.Triangulator;
using System.Linq;
using System.Numerics;
using System.Windows;
using ClipperLib;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Vector = System.Windows.Vector;

namespace BIM.CyteTra
{
    /// <summary>
    /// Revit drives this class as an IExportContext. Construction runs a separate counting export
    /// first, so one export walks the model twice. The static members (cancel flag, allow-list and
    /// current override asset) are shared by every instance.
    /// </summary>
    public class ExportContext : IExportContext
    {
        /// <summary>
        /// Holds a snapshot of material values that BuildMatData copies out of
        /// STLMaterialExtractor's static fields. The per-map scale and offset pairs let
        /// WriteLibraryMaterials express each extra texture's placement relative to the diffuse
        /// map.
        /// </summary>
        private class MaterialExtractData
        {
            /// <summary>
            /// Set only for decal entries, where Material is null. WriteLibraryMaterials falls back
            /// to this name in that case.
            /// </summary>
            public string Name;
            public Material Material;
            public Asset RenderAsset;
            /// <summary>
            /// Indexed as red, green, blue bytes and written as a #RRGGBB string.
            /// </summary>
            public byte[] DiffuseColor;
            public float Opacity;
            public string TexturePath;
            /// <summary>
            /// OnPolymesh divides converted UVs by this value, so a scale of 30.48 cm maps one foot
            /// of surface to one texture repeat.
            /// </summary>
            public Vector RealWorldScale;
            public Vector RealWorldOffset;
            /// <summary>
            /// In degrees. OnPolymesh converts it to radians before rotating the UVs.
            /// </summary>
            public float RealWorldRotation;

            public float Roughness;
            public float BumpAmount;
            public float Metallic;
            public float Specular;
            public float IndexOfRefraction;
            public bool IsSolidGlass;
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

        /// <summary>
        /// The bottom entry is Identity, pushed by the constructor, so Peek always returns a value.
        /// Instance and link nodes push the product of the top entry and their own transform, then
        /// pop it when they end. The top entry is the placement given to every mesh instance.
        /// </summary>
        private Stack<Transform> transformationStack = new Stack<Transform>();
        /// <summary>
        /// Set by OnMaterial and read by OnPolymesh. It keeps its value until the next material
        /// node, so all polymeshes in between share it.
        /// </summary>
        private ElementId currentMaterialId = ElementId.InvalidElementId;
        /// <summary>
        /// Ids of materials and decal types that produced at least one mesh. Finish writes only
        /// these, and only those that also have a matCache entry.
        /// </summary>
        private HashSet<ElementId> materials = new HashSet<ElementId>();
        private HashSet<string> meshIds = new HashSet<string>();
        /// <summary>
        /// Keyed by lower-cased file name. Each list tells apart different source paths that share
        /// that name. HandleTexturePath fills it, and Finish copies every entry into the textures
        /// folder.
        /// </summary>
        private Dictionary<string, List<TextureItem>> textureItems = new Dictionary<string, List<TextureItem>>();
        /// <summary>
        /// Holds one entry per material id or decal type id. The first successful extraction is
        /// kept, and later nodes with the same id reuse it.
        /// </summary>
        private Dictionary<ElementId, MaterialExtractData> matCache = new Dictionary<ElementId, MaterialExtractData>();

        /// <summary>
        /// Polled through IsCanceled, so Revit stops the walk. OnElementBegin also reads it to skip
        /// elements, and Finish reads it to discard the model. The setter is public so other code
        /// can cancel a running export.
        /// </summary>
        public static bool IsCancelled { private get; set; }
        private Stack<View> viewStack = new Stack<View>();

        /// <summary>
        /// A null value means no filter. Once it holds a set, OnElementBegin skips every element id
        /// not in it.
        /// </summary>
        private static HashSet<ElementId> allowedElements;
        /// <summary>
        /// The appearance override of the most recent material node. OnFaceBegin looks in it for a
        /// chain of decal assets.
        /// </summary>
        private static Asset currentOverrideAsset;
        
        /// <summary>
        /// Clears the filter, so the next export includes every element again.
        /// </summary>
        public static void AllowAll()
        {
            allowedElements = null;
        }
        
        /// <summary>
        /// Creates the set on the first call. Later calls add to it until AllowAll clears it, and
        /// duplicate ids merge.
        /// </summary>
        public static void Allow(IEnumerable<ElementId> affectedIds)
        {
            if (allowedElements == null)
            {
                allowedElements = new HashSet<ElementId>();
            }
            allowedElements.UnionWith(affectedIds);
        }

        /// <summary>
        /// Used to resolve view ids from view nodes into View elements.
        /// </summary>
        private Document exportedDocument;
        /// <summary>
        /// Names both polymesh meshes and decal meshes. Because it is shared, every mesh name
        /// within one export is distinct. Start resets it to 0.
        /// </summary>
        private uint currentPolymeshIndex;
        private string fileName;
        /// <summary>
        /// The native model handle. Start creates it, and every path through Finish that returns
        /// normally destroys it.
        /// </summary>
        private unsafe void* model;
        /// <summary>
        /// Holds the element accepted by OnElementBegin, and is cleared again by OnElementEnd.
        /// </summary>
        private Element currentElement;
        private ExportType exportType;
        private Autodesk.Revit.ApplicationServices.Application revitApp;
        /// <summary>
        /// A name-to-asset map of the application's appearance library. It is built once per
        /// context, on the first material whose document asset fails to extract.
        /// </summary>
        private Dictionary<string, Autodesk.Revit.DB.Visual.Asset> predefAssets;
        /// <summary>
        /// Assigned only in SaveToFile mode with the export-selected setting and a non-empty
        /// selection.
        /// </summary>
        private HashSet<ElementId> selections;
        private MaterialFinder materialFinder;
        /// <summary>
        /// Counts elements that passed the allow-list in OnElementBegin. The total comes from
        /// ElementCount of the counting pass made in the constructor.
        /// </summary>
        ulong currentElementCounter = 0;
        ulong totalElementCountApproximate = 0; //利用旧版本的办法获取总元素数量，会使得加一次转换时间
        /// <summary>
        /// Sync sends the model to a connected receiver. SaveToFile writes a zip archive to
        /// fileName.
        /// </summary>
        public enum ExportType
        {
            Sync,
            SaveToFile,
        };

        /// <summary>
        /// Runs the element-count export before the real one, then handles the selection mode. With
        /// export-selected set in SaveToFile mode, the current selection becomes the filter for
        /// OnElementBegin. An empty selection shows a warning and sets the cancel flag, so every
        /// element is skipped and Finish only destroys the model.
        /// </summary>
        private ExportContext(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument uidocument, string fileName, ExportType exportType)
        {
            // A new export starts uncancelled; an empty selection below cancels it again.
            IsCancelled = false;
            this.exportedDocument = uidocument.Document;
            this.fileName = fileName;
            // Must come before any instance or link node arrives, because those nodes multiply
            // onto Peek().
            this.transformationStack.Push(Transform.Identity);
            this.exportType = exportType;
            this.materialFinder = new MaterialFinder(revitApp, uidocument.Document);
            this.revitApp = revitApp;

            {
                //利用旧版本的办法获取总元素数量，会使得加一次转换时间
                CustomExporter exporter;
                ExportContextElementCounter exportContext;
                exportContext = new ExportContextElementCounter();
                exporter = new CustomExporter(uidocument.Document, exportContext);
                exporter.IncludeGeometricObjects = true;
                exporter.ShouldStopOnError = false;
                // The counting pass runs over the active view of the same document, before the
                // real export, and uses its own context object.
                AppRevit.CustomExport(exporter, exportContext, uidocument.Document.ActiveView as View3D);
                // Resets the progress counter so it counts only the real export.
                this.currentElementCounter = 0;
                this.totalElementCountApproximate = exportContext.ElementCount;
            }

            if (exportType == ExportType.SaveToFile && Setting.IsExportSelected)
            {
                // Copies the selection into a set, so each lookup in OnElementBegin is a hash
                // check.
                HashSet<ElementId> selections = new HashSet<ElementId>(uidocument.Selection.GetElementIds());
                if (selections.Count != 0)
                {
                    this.selections = selections;
                    return;
                }
                // After this, OnElementBegin returns Skip for every element, and Finish destroys
                // the model without writing anything.
                WarningFormWpf.Toggle(StringRes.NoSelectionFound);
                ExportContext.IsCancelled = true;
            }
        }

        /// <summary>
        /// Returns null when the connection test fails, so the caller must check the result before
        /// handing it to an exporter. The file name stays empty because the Sync path never reads
        /// it.
        /// </summary>
        public static ExportContext NewSync(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument document)
        {
            var fileName = "";
            if (TestConnection(document.Document.PathName))
            {
                return new ExportContext(revitApp, document, fileName, ExportType.Sync);
            }
          
            return null;
        }

        /// <summary>
        /// Makes no connection test. fileName is the archive to write, and its directory and base
        /// name also decide the temporary folder.
        /// </summary>
        public static ExportContext NewSaveToFile(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument document, string fileName)
        {
            return new ExportContext(revitApp, document, fileName, ExportType.SaveToFile);
        }

        /// <summary>
        /// Resets the mesh counter and creates the native model that every later callback writes
        /// into. It always returns true, so the export proceeds.
        /// </summary>
        public unsafe bool Start()
        {
            this.currentPolymeshIndex = 0;
            model = D5Plugin.CreateModel();
            return true;
        }

        /// <summary>
        /// Adds materials to the model, calls SwapXY and optimizes the model, then sends it or
        /// saves it depending on the export type.
        /// </summary>
        public unsafe void Finish()
        {
            // Once cancelled, nothing is sent or saved, and the model is destroyed.
            if (IsCancelled)
            {
                D5Plugin.DestroyModel(model);
                return;
            }

            // Runs only after all geometry, because only then does the materials set hold every id
            // in use. In SaveToFile mode it also refills textureItems, which the copy loop below
            // reads.
            this.WriteLibraryMaterials();

            D5Plugin.SwapXY();
            D5Plugin.OptimizeModel(model);

            if (this.exportType == ExportType.Sync)
            { 
                // When connected, the model is sent, destroyed and the DLL reloaded. When not, the
                // model is only destroyed and nothing is sent.
                if (D5Plugin.HasConnected())
                {
                    D5Plugin.StartSend(model);
                    D5Plugin.DestroyModel(model);
                    D5Plugin.ReloadDll();
                    return;
                }
                D5Plugin.DestroyModel(model);
            }
            else if (this.exportType == ExportType.SaveToFile)
            {
                // The temporary folder sits next to the target and takes its base name, so
                // out\scene.zip uses the folder out\scene.
                var zipFolderName = Path.Combine(Path.GetDirectoryName(this.fileName), Path.GetFileNameWithoutExtension(this.fileName));

                Directory.CreateDirectory(zipFolderName);
				
				Directory.CreateDirectory(zipFolderName + "\\textures");

                foreach (var kv in this.textureItems)
                {
                    foreach (var textureItem in kv.Value)
                    {
                        // NumberedName is distinct for each lower-cased file name, so two sources
                        // that share a name land in different files.
                        File.Copy(textureItem.OriginalPath, Path.Combine(zipFolderName + "\\textures", textureItem.NumberedName));
                    }
                }

                // The mesh file has a fixed name at the root of the temporary folder, beside the
                // textures folder.
                var meshPath = Path.Combine(zipFolderName, "1.d5mesh");

                D5Plugin.SaveToFile(model, meshPath);

                D5Plugin.DestroyModel(model);

                // ZipFile.CreateFromDirectory throws if the destination exists, so an earlier
                // archive is removed first.
                if (File.Exists(this.fileName))
                {
                    File.Delete(this.fileName);
                }

                // This overload leaves out the base folder, so the archive root holds 1.d5mesh and
                // the textures folder directly.
                ZipFile.CreateFromDirectory(zipFolderName, this.fileName);

                if (File.Exists(meshPath))
                {
                    File.Delete(meshPath);
                }

                // Removes the temporary folder and the copied textures in it, leaving only the
                // archive.
                Directory.Delete(zipFolderName, true);
            }
        }
        /// <summary>
        /// Sets the document path and tries to connect, then lets ConnectionResultHandler decide
        /// from the result. On failure it reloads the DLL before returning false, so the next
        /// attempt starts fresh.
        /// </summary>
        private static bool TestConnection(string docPath)
        {
            D5Plugin.SetModelFilePath(docPath);            

            var testResult = D5Plugin.Connect();

            var connected = ConnectionResultHandler.Handle(testResult);

            if (connected == false)
            {
                D5Plugin.ReloadDll();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Converts the points to centimetres, copies the facets and maps the UVs through the
        /// current material's placement, or fills them with a constant. It adds a mesh named after
        /// the counter, plus one instance with the current transform and material name.
        /// </summary>
        public unsafe void OnPolymesh(PolymeshTopology polymesh)
        {
            this.currentPolymeshIndex++;

            var tran = this.transformationStack.Peek();

            // On a cache miss this is null, so the UVs keep identity placement and the instance
            // gets an empty material name.
            var extractData = this.matCache.ContainsKey(this.currentMaterialId) ? this.matCache[this.currentMaterialId] : null;

            var name = this.currentPolymeshIndex.ToString();

            // Points are flattened as x, y, z triples and facets as vertex index triples.
            float[] oriVertexArray = new float[polymesh.NumberOfPoints * 3];
            int[] tri = new int[polymesh.NumberOfFacets * 3];
            float[] uvs = new float[polymesh.NumberOfUVs * 2];
            long k = 0;
            for (int i = 0; i < polymesh.NumberOfPoints; i++)
            {
                var point = polymesh.GetPoint(i);
                // Revit's internal lengths are in feet, so a coordinate of 1.0 becomes 30.48.
                oriVertexArray[k++] = (float)UnitUtils.ConvertFromInternalUnits(point.X, DisplayUnitType.DUT_CENTIMETERS);
                oriVertexArray[k++] = (float)UnitUtils.ConvertFromInternalUnits(point.Y, DisplayUnitType.DUT_CENTIMETERS);
                oriVertexArray[k++] = (float)UnitUtils.ConvertFromInternalUnits(point.Z, DisplayUnitType.DUT_CENTIMETERS);
            }
            k = 0;
            for (int i = 0; i < polymesh.NumberOfFacets; i++)
            {
                var facet = polymesh.GetFacet(i);

                tri[k++] = facet.V1;
                tri[k++] = facet.V2;
                tri[k++] = facet.V3;
            }

            k = 0;
            if (polymesh.NumberOfUVs > 0)
            {
                Vector scale = new Vector(1, 1);
                Vector offset = new Vector(0, 0);
                float rotationRadians = 0;
                if (extractData != null)
                {
                    scale = extractData.RealWorldScale;
                    offset = extractData.RealWorldOffset;
                    // For example, 90 degrees becomes about 1.5708 radians.
                    rotationRadians = extractData.RealWorldRotation * (float)Math.PI / 180;
                }

                k = 0;
                for (int i = 0; i < polymesh.NumberOfUVs; i++)
                {
                    var uv = polymesh.GetUV(i);
                    // UVs are converted like lengths, then shifted and scaled. With u = 1 ft,
                    // offset 0 and scale 30.48, u becomes 1. The same v gives 1 - 1 = 0 after the
                    // flip below.
                    double u = UnitUtils.ConvertFromInternalUnits(uv.U, DisplayUnitType.DUT_CENTIMETERS);
                    double v = UnitUtils.ConvertFromInternalUnits(uv.V, DisplayUnitType.DUT_CENTIMETERS);
                    u = (u - offset.X) / scale.X;
                    v = 1.0 - ((v - offset.Y) / scale.Y);
                    // Rotates about (0, 1), which is where the unflipped origin (0, 0) lands after
                    // the v flip.
                    var rotatedUv = RotateAround2DCW(u, v, 0, 1, rotationRadians);
                    uvs[k++] = (float)rotatedUv.X;
                    uvs[k++] = (float)rotatedUv.Y;
                }
            }
            else
            {
                // With no UVs, each point gets the constant (1, 1), so the UV array still matches
                // the vertex count.
                var uvsNum = polymesh.NumberOfPoints;
                uvs = new float[uvsNum * 2];
                k = 0;
                for (int i = 0; i < uvsNum; i++)
                {
                    uvs[k++] = 1;
                    uvs[k++] = 1;
                }
            }
            #region add mesh and add instance
            meshIds.Add(name);
            // Names come from the counter, so each polymesh gets its own mesh even when its
            // geometry repeats another.
            D5Plugin.AddMesh(model, name, oriVertexArray, oriVertexArray.Length, null, 0, uvs, uvs.Length, null, 0, tri, tri.Length);
            // Holds four groups of four values: basis X, basis Y and basis Z, each followed by 0,
            // then the origin in centimetres followed by 1. The basis vectors are directions, so
            // they are not unit-converted.
            var transformArray = new float[16] { (float)tran.BasisX.X, (float)tran.BasisX.Y, (float)tran.BasisX.Z, 0,
                    (float)tran.BasisY.X, (float)tran.BasisY.Y, (float)tran.BasisY.Z, 0,
                    (float)tran.BasisZ.X, (float)tran.BasisZ.Y, (float)tran.BasisZ.Z, 0,
                    (float)UnitUtils.ConvertFromInternalUnits(tran.Origin.X, DisplayUnitType.DUT_CENTIMETERS), (float)UnitUtils.ConvertFromInternalUnits(tran.Origin.Y, DisplayUnitType.DUT_CENTIMETERS), (float)UnitUtils.ConvertFromInternalUnits(tran.Origin.Z, DisplayUnitType.DUT_CENTIMETERS), 1};
            // The instance points to its material by name. WriteLibraryMaterials later adds a
            // material under the same Material.Name.
            D5Plugin.AddInstance(model, name, extractData != null ? extractData.Material.Name : "", transformArray);
            #endregion

            // Recorded even without a cache entry. WriteLibraryMaterials skips ids that have none.
            this.materials.Add(this.currentMaterialId);
        }

        /// <summary>
        /// Extraction runs only when the id is not cached. If it fails, no entry is added, so the
        /// same id is tried again the next time it appears.
        /// </summary>
        public void OnMaterial(MaterialNode node)
        {
            this.currentMaterialId = node.MaterialId;
            currentOverrideAsset = node.GetAppearanceOverride();
            if (!this.matCache.ContainsKey(this.currentMaterialId))
            {
                var material = materialFinder.Get<Material>(this.currentMaterialId);
                if (material != null)
                {
                    this.GetMaterialRenderingAsset(material);
                }
            }
        }

        /// <summary>
        /// Revit polls this during the walk and stops once the static flag is set.
        /// </summary>
        public bool IsCanceled()
        {
            return ExportContext.IsCancelled;
        }

        public void OnRPC(RPCNode node)
        {

        }

        /// <summary>
        /// Stores the camera info in a static field of ExportContextGetCameraInfo. The view is
        /// pushed so that OnElementBegin can test element visibility, and an id that does not
        /// resolve to a View pushes nothing.
        /// </summary>
        public RenderNodeAction OnViewBegin(ViewNode node)
        {
            ExportContextGetCameraInfo.ViewCameraInfo = node.GetCameraInfo();
            if (this.exportedDocument.GetElement(node.ViewId) is View view)
            {
                this.viewStack.Push(view);
            }
            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// The guard matches OnViewBegin, which may not have pushed anything.
        /// </summary>
        public void OnViewEnd(ElementId elementId)
        {
            if (this.viewStack.Count > 0)
            {
                this.viewStack.Pop();
            }
        }

        /// <summary>
        /// Applies its filters in this order: cancel flag, allow-list, element lookup, hidden in
        /// the current view, level category, then rules for the export type. The counter goes up
        /// before the later filters, so it also counts elements those filters skip.
        /// </summary>
        public RenderNodeAction OnElementBegin(ElementId elementId)
        {
            if (IsCancelled)
            {
                return RenderNodeAction.Skip;
            }
            // When allowedElements is set, only the elements in it are exported. When it is null,
            // this test skips nothing.
            if (allowedElements != null && !allowedElements.Contains(elementId))
            {
                return RenderNodeAction.Skip;
            }
            ++currentElementCounter;
            var element = materialFinder.GetElement(elementId);
            if (element == null)
            {
                // element is null here, so this clears the field.
                currentElement = element;
                return RenderNodeAction.Skip;
            }
            SyncFormWpf.UpdateProgress(element.Name);

            // Relies on OnViewBegin having pushed a view. Stack.Peek throws on an empty stack.
            if (element.IsHidden(this.viewStack.Peek()))
            {
                return RenderNodeAction.Skip;
            }

            // Level elements are skipped by comparing their category name with the text "Levels".
            if (element.Category != null && element.Category.Name == "Levels")
            {
                return RenderNodeAction.Skip;
            }

            if (this.exportType == ExportType.Sync)
            {
                // Elements without a category pass this check.
                if (element.Category != null && !Setting.ShouldExportCategory(Setting.Config.Sync, element.Category.Name))
                {
                    return RenderNodeAction.Skip;
                }
            }
            else
            {
                // A non-empty selection set the filter in the constructor. An empty one set the
                // cancel flag, which returns Skip earlier.
                if (Setting.IsExportSelected && !this.selections.Contains(elementId))
                {
                    return RenderNodeAction.Skip;
                }

                // The per-category settings apply in export-all mode only.
                if (Setting.IsExportAll && element.Category != null)
                {
                    if (!Setting.ShouldExportCategory(Setting.Config.Export, element.Category.Name))
                    {
                        return RenderNodeAction.Skip;
                    }
                }
            }

            this.currentElement = element;
            return RenderNodeAction.Proceed;
        }

        public void OnElementEnd(ElementId elementId)
        {
            this.currentElement = null;
        }

        /// <summary>
        /// When the current material has an override asset, this looks for decals in it and exports
        /// them on planar or cylindrical faces. Other face types get no decals. Any exception,
        /// including the one thrown for a decal without a texture file, is caught here. That ends
        /// decal export for this face but leaves its polymesh untouched.
        /// </summary>
        public RenderNodeAction OnFaceBegin(FaceNode node)
        {
            if (currentOverrideAsset != null)
            {
                try
                {
                    var face = node.GetFace();
                    if (face as PlanarFace != null)
                    {
                        this.ExportPlanarDecals(this.GetDecalsFromOverrideAsset(), face as PlanarFace);
                    }
                    else if (face as CylindricalFace != null)
                    {
                        this.ExportCylindricalDecals(this.GetDecalsFromOverrideAsset(), face as CylindricalFace);
                    }
                }
                catch (Exception)
                {

                }
            }
            // Always proceeds, so the face's own polymesh is still exported after any decals.
            return RenderNodeAction.Proceed;
        }

        public void OnFaceEnd(FaceNode node)
        {

        }

        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            // Composes the instance's transform onto the current one. OnInstanceEnd pops it, which
            // restores the parent placement.
            this.transformationStack.Push(this.transformationStack.Peek().Multiply(node.GetTransform()));
            return RenderNodeAction.Proceed;
        }

        public void OnInstanceEnd(InstanceNode node)
        {
            this.transformationStack.Pop();
        }

        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            // Links are composed the same way, so geometry inside a linked model gets the link's
            // placement.
            this.transformationStack.Push(this.transformationStack.Peek().Multiply(node.GetTransform()));
            return RenderNodeAction.Proceed;
        }

        public void OnLinkEnd(LinkNode node)
        {
            this.transformationStack.Pop();
        }

        public void OnLight(LightNode node)
        {

        }

        /// <summary>
        /// Builds one XML description for each recorded material that has a cache entry and adds it
        /// to the model under the name that instances use. Roughness, specular and bump maps are
        /// written only when a diffuse texture exists. Clearing textureItems first restarts texture
        /// numbering.
        /// </summary>
        private unsafe void WriteLibraryMaterials()
        {
            this.textureItems.Clear();

            foreach (ElementId materialId in this.materials)
            {
                if (this.matCache.ContainsKey(materialId))
                {
                    var extractData = this.matCache[materialId];

                    var xml = "";

                    using (StringWriter strWriter = new StringWriter())
                    {
                        strWriter.Write("<Material>");
                        strWriter.Write("<Name>DEFAULT</Name>");
                        strWriter.Write("<Type>Custom</Type>");
                        strWriter.Write("<Opacity>" + extractData.Opacity.ToString("0.00") + "</Opacity>");
                        // For example, bytes 255, 128 and 0 become #FF8000.
                        strWriter.Write("<DiffuseColor>#" + extractData.DiffuseColor[0].ToString("X2") + extractData.DiffuseColor[1].ToString("X2") + extractData.DiffuseColor[2].ToString("X2") + "</DiffuseColor>");
                        strWriter.Write("<EmissiveColor>#FFFFFF</EmissiveColor>");
                        strWriter.Write("<EmissiveStrength>0.0</EmissiveStrength>");
                        strWriter.Write("<TintColor>#FFFFFF</TintColor>");

                        strWriter.Write($"<Roughness>{extractData.Roughness}</Roughness>");
                        strWriter.Write("<BumpAmount>" + extractData.BumpAmount.ToString("0.00") + "</BumpAmount>");
                        strWriter.Write("<Metallic>" + extractData.Metallic.ToString("0.00") + "</Metallic>");
                        strWriter.Write("<Specular>" + extractData.Specular.ToString("0.00") + "</Specular>");

                        strWriter.Write("<IndexOfRefraction>1.52</IndexOfRefraction>");
                        strWriter.Write($"<IsSolidGlass>{extractData.IsSolidGlass}</IsSolidGlass>");

                        strWriter.Write("<TextureWidth>1.00</TextureWidth>");
                        strWriter.Write("<TextureHeight>1.00</TextureHeight>");
                        if (extractData.TexturePath != null)
                        {
                            strWriter.Write("<DiffuseTexture>");
                            strWriter.Write("<Filepath>" + this.HandleTexturePath(extractData.TexturePath) + "</Filepath>");
                            strWriter.Write("<Brightness>1.0</Brightness>");
                            strWriter.Write("<IsInverted>false</IsInverted>");

                            strWriter.Write("<UseExplicitTransformation>false</UseExplicitTransformation>");
                            strWriter.Write("<Width>1.00</Width>");
                            strWriter.Write("<Height>1.00</Height>");
                            strWriter.Write("<U_Offset>0.0</U_Offset>");
                            strWriter.Write("<V_Offset>0.0</V_Offset>");
                            strWriter.Write("<Rotation>0.0</Rotation>");
                            strWriter.Write("</DiffuseTexture>");

                            if (extractData.RoughnessTexturePath != null)
                            {
                                strWriter.Write("<RoughnessTexture>");
                                strWriter.Write($"<Filepath>{this.HandleTexturePath(extractData.RoughnessTexturePath)}</Filepath>");
                                strWriter.Write("<Brightness>1.0</Brightness>");
                                strWriter.Write("<IsInverted>false</IsInverted>");

                                strWriter.Write("<UseExplicitTransformation>true</UseExplicitTransformation>");
                                // This is the ratio of the map's scale to the diffuse scale. A
                                // roughness scale of 60 over a diffuse scale of 30 gives a width
                                // of 2.
                                strWriter.Write($"<Width>{extractData.RoughnessRealWorldScale.X / extractData.RealWorldScale.X}</Width>");
                                strWriter.Write($"<Height>{extractData.RoughnessRealWorldScale.Y / extractData.RealWorldScale.Y}</Height>");
                                // For example, a map offset of 15, a diffuse offset of 0 and a map
                                // scale of 60 give 0.25, so U_Offset is 1 - 0.25 = 0.75.
                                strWriter.Write($"<U_Offset>{1 - ShiftTo01((extractData.RoughnessRealWorldOffset.X - extractData.RealWorldOffset.X) / extractData.RoughnessRealWorldScale.X)}</U_Offset>");
                                strWriter.Write($"<V_Offset>{TransformVOffsetRoughness(extractData)}</V_Offset>");
                                strWriter.Write("<Rotation>0.0</Rotation>");
                                strWriter.Write("</RoughnessTexture>");
                            }

                            if (extractData.SpecularTexturePath != null)
                            {
                                strWriter.Write("<SpecularTexture>");
                                strWriter.Write($"<Filepath>{this.HandleTexturePath(extractData.SpecularTexturePath)}</Filepath>");
                                strWriter.Write("<Brightness>1.0</Brightness>");
                                strWriter.Write("<IsInverted>false</IsInverted>");

                                strWriter.Write("<UseExplicitTransformation>true</UseExplicitTransformation>");
                                strWriter.Write($"<Width>{extractData.SpecularRealWorldScale.X / extractData.RealWorldScale.X}</Width>");
                                strWriter.Write($"<Height>{extractData.SpecularRealWorldScale.Y / extractData.RealWorldScale.Y}</Height>");
                                strWriter.Write($"<U_Offset>{1 - ShiftTo01((extractData.SpecularRealWorldOffset.X - extractData.RealWorldOffset.X) / extractData.SpecularRealWorldScale.X)}</U_Offset>");
                                strWriter.Write($"<V_Offset>{TransformVOffsetSpecular(extractData)}</V_Offset>");
                                strWriter.Write("<Rotation>0.0</Rotation>");
                                strWriter.Write("</SpecularTexture>");
                            }

                            if (extractData.BumpTexturePath != null)
                            {
                                strWriter.Write("<BumpTexture>");
                                strWriter.Write("<Filepath>" + this.HandleTexturePath(extractData.BumpTexturePath) + "</Filepath>");
                                strWriter.Write("<Brightness>1.0</Brightness>");
                                strWriter.Write("<IsInverted>false</IsInverted>");

                                strWriter.Write("<UseExplicitTransformation>true</UseExplicitTransformation>");
                                strWriter.Write($"<Width>{extractData.BumpRealWorldScale.X / extractData.RealWorldScale.X}</Width>");
                                strWriter.Write($"<Height>{extractData.BumpRealWorldScale.Y / extractData.RealWorldScale.Y}</Height>");
                                strWriter.Write($"<U_Offset>{1 - ShiftTo01((extractData.BumpRealWorldOffset.X - extractData.RealWorldOffset.X) / extractData.BumpRealWorldScale.X)}</U_Offset>");
                                strWriter.Write($"<V_Offset>{TransformVOffsetBump(extractData)}</V_Offset>");

                                strWriter.Write("<Rotation>0.0</Rotation>");
                                strWriter.Write("</BumpTexture>");
                            }
                        }

                        strWriter.Write("</Material>");
                        xml = strWriter.ToString();
                    }

                    #region add material
                    // Decal entries have a null Material, so they use their stored Name, which
                    // also names their instances.
                    D5Plugin.AddMaterial(model, extractData.Material == null ? extractData.Name : extractData.Material.Name, xml);
                    #endregion
                }
            }
        }

        /// <summary>
        /// Sync mode returns the path unchanged. SaveToFile mode returns a name inside the textures
        /// folder and records the copy. Matching is done on lower-cased paths after slashes are
        /// normalised. For example, a\wood.jpg gives wood.jpg, and a later b\Wood.jpg gives
        /// Wood_2.jpg, because the list then holds 1 entry.
        /// </summary>
        private string HandleTexturePath(string texturePath)
        {
            if (this.exportType == ExportType.Sync)
            {
                return texturePath;
            }
            else if (this.exportType == ExportType.SaveToFile)
            {
                texturePath = texturePath.Replace('/', '\\');

                var fileName = Path.GetFileName(texturePath).ToLower();
                if (this.textureItems.ContainsKey(fileName))
                {
                    var existing = false;
                    foreach (var t in this.textureItems[fileName])
                    {
                        if (t.OriginalPath.ToLower().Equals(texturePath.ToLower()))
                        {
                            existing = true;
                            return t.NumberedName;
                        }
                    }
                    if (!existing)
                    {
                        var count = this.textureItems[fileName].Count;
                        var directory = Path.GetDirectoryName(texturePath);
                        var name = Path.GetFileNameWithoutExtension(texturePath);
                        var extension = Path.GetExtension(texturePath);

                        var numberedName = string.Format("{0}_{1}{2}", name, count + 1, extension);

                        this.textureItems[fileName].Add(new TextureItem()
                        {
                            OriginalPath = texturePath,
                            NumberedPath = directory + "\\" + numberedName,
                            NumberedName = numberedName
                        });

                        return this.textureItems[fileName].Last().NumberedName;
                    }
                }
                else
                {
                    this.textureItems.Add(fileName, new List<TextureItem>() {
                        new TextureItem()
                        {
                            OriginalPath = texturePath,
                            NumberedPath = texturePath,
                            NumberedName = Path.GetFileName(texturePath)
                        }
                    });

                    return this.textureItems[fileName].Last().NumberedName;
                }
            }

            // Reached only for an export type other than the two handled above.
            return "Not Specified";
        }

        /// <summary>
        /// NumberedName is both the name written into the XML and the copy destination in the
        /// textures folder. OriginalPath is the copy source.
        /// </summary>
        struct TextureItem
        {
            public string NumberedName;
            public string NumberedPath;
            public string OriginalPath;
        }

        /// <summary>
        /// Reads the static fields of STLMaterialExtractor. It therefore has to run right after the
        /// Extract call for the same asset, or it would copy another asset's values.
        /// </summary>
        private MaterialExtractData BuildMatData(Material material, Asset renderAsset)
        {
            var extractData = new MaterialExtractData()
            {
                Material = material,
                RenderAsset = renderAsset,
                RealWorldScale = STLMaterialExtractor.RealWorldScale,
                DiffuseColor = STLMaterialExtractor.DiffuseColor,
                Opacity = STLMaterialExtractor.Opacity,
                TexturePath = STLMaterialExtractor.TexturePath,
                RealWorldOffset = STLMaterialExtractor.RealWorldOffset,
                RealWorldRotation = STLMaterialExtractor.RealWorldRotation,

                Roughness = STLMaterialExtractor.Roughness,
                BumpAmount = STLMaterialExtractor.BumpAmount,
                Metallic = STLMaterialExtractor.Metallic,
                Specular = STLMaterialExtractor.Specular,
                IndexOfRefraction = STLMaterialExtractor.IndexOfRefraction,
                IsSolidGlass = STLMaterialExtractor.IsSolidGlass,
                BumpTexturePath = STLMaterialExtractor.BumpTexturePath,
                RoughnessTexturePath = STLMaterialExtractor.RoughnessTexturePath,
                SpecularTexturePath = STLMaterialExtractor.SpecularTexturePath,
                MaskTexturePath = STLMaterialExtractor.MaskTexturePath,
                MetalTexturePath = STLMaterialExtractor.MetalTexturePath,
                BumpRealWorldScale = STLMaterialExtractor.BumpRealWorldScale,
                RoughnessRealWorldScale = STLMaterialExtractor.RoughnessRealWorldScale,
                SpecularRealWorldScale = STLMaterialExtractor.SpecularRealWorldScale,
                MaskRealWorldScale = STLMaterialExtractor.MaskRealWorldScale,
                MetalRealWorldScale = STLMaterialExtractor.MetalRealWorldScale,
                BumpRealWorldOffset = STLMaterialExtractor.BumpRealWorldOffset,
                RoughnessRealWorldOffset = STLMaterialExtractor.RoughnessRealWorldOffset,
                SpecularRealWorldOffset = STLMaterialExtractor.SpecularRealWorldOffset,
                MaskRealWorldOffset = STLMaterialExtractor.MaskRealWorldOffset,
                MetalRealWorldOffset = STLMaterialExtractor.MetalRealWorldOffset
            };
            return extractData;
        }

        /// <summary>
        /// Extracts from the document's appearance asset first. If that fails, it tries the library
        /// asset with the same name. The entry is keyed by currentMaterialId rather than
        /// material.Id, so this depends on OnMaterial having just set that id. Nothing is cached
        /// when both attempts fail.
        /// </summary>
        private void GetMaterialRenderingAsset(Material material)
        {
            if (material == null)
                return;

            var appearanceAssetElem = materialFinder.Get<AppearanceAssetElement>(material.AppearanceAssetId);
            if (appearanceAssetElem == null)
                return;

            var renderingAssetInstanceOrig = appearanceAssetElem.GetRenderingAsset();
            if (renderingAssetInstanceOrig == null)
                return;

            if (STLMaterialExtractor.Extract(renderingAssetInstanceOrig.Name, renderingAssetInstanceOrig))
            {
                this.matCache.Add(this.currentMaterialId, this.BuildMatData(material, renderingAssetInstanceOrig));
            }
            else
            {
                //Part being used, name failed to extract (e.g. Autodesk Hardwood)
                if (predefAssets == null)
                {
                    predefAssets = new Dictionary<string, Asset>();
                    var allAssets = this.revitApp.GetAssets(AssetType.Appearance);
                    foreach (var asset in allAssets)
                    {
                        // Dictionary.Add throws on a duplicate key, so two library assets with the
                        // same name would raise here.
                        predefAssets.Add(asset.Name, asset);
                    }
                }
                //Check whether the predefined assets contain this asset name
                if (predefAssets.ContainsKey(renderingAssetInstanceOrig.Name))
                {
                    var libraryAsset = predefAssets[renderingAssetInstanceOrig.Name];
                    if (STLMaterialExtractor.Extract(libraryAsset.Name, libraryAsset))
                    {
                        this.matCache.Add(this.currentMaterialId, this.BuildMatData(material, libraryAsset));
                    }
                }
            }
        }

        /// <summary>
        /// Shifts the value by whole steps into 0 to 1. For example, -0.25 becomes 0.75 and 2.5
        /// becomes 0.5. Exact whole numbers stop at an end: 2 becomes 1, while 0 and 1 stay as they
        /// are.
        /// </summary>
        private static double ShiftTo01(double val)
        {
            while (val < 0)
            {
                val++;
            }
            while (val > 1)
            {
                val--;
            }

            return val;
        }

        /// <summary>
        /// For example, with both offsets 0, a map scale Y of 60 and a diffuse scale Y of 30, the
        /// result is 0 + 30/60 = 0.5.
        /// </summary>
        private static double TransformVOffsetRoughness(MaterialExtractData extractData)
        {
            // 公式
            // (（纹理偏移Y - 材质偏移Y） 按 纹理缩放Y） 再 纹理缩放Y-材质缩放Y 按 纹理缩放Y
            // 再 01-shft
            return ShiftTo01(((extractData.RoughnessRealWorldOffset.Y - extractData.RealWorldOffset.Y) / extractData.RoughnessRealWorldScale.Y) + ((extractData.RoughnessRealWorldScale.Y - extractData.RealWorldScale.Y) / extractData.RoughnessRealWorldScale.Y));
        }

        /// <summary>
        /// Same computation as the roughness version, using the specular map's offset and scale.
        /// </summary>
        private static double TransformVOffsetSpecular(MaterialExtractData extractData)
        {
            // 公式
            // (（纹理偏移Y - 材质偏移Y） 按 纹理缩放Y） 再 纹理缩放Y-材质缩放Y 按 纹理缩放Y
            // 再 01-shft
            return ShiftTo01(((extractData.SpecularRealWorldOffset.Y - extractData.RealWorldOffset.Y) / extractData.SpecularRealWorldScale.Y) + ((extractData.SpecularRealWorldScale.Y - extractData.RealWorldScale.Y) / extractData.SpecularRealWorldScale.Y));
        }

        /// <summary>
        /// Same computation as the roughness version, using the bump map's offset and scale.
        /// </summary>
        private static double TransformVOffsetBump(MaterialExtractData extractData)
        {
            // 公式
            // (（纹理偏移Y - 材质偏移Y） 按 纹理缩放Y） 再 纹理缩放Y-材质缩放Y 按 纹理缩放Y
            // 再 01-shft
            return ShiftTo01(((extractData.BumpRealWorldOffset.Y - extractData.RealWorldOffset.Y) / extractData.BumpRealWorldScale.Y) + ((extractData.BumpRealWorldScale.Y - extractData.RealWorldScale.Y) / extractData.BumpRealWorldScale.Y));
        }

        /// <summary>
        /// Rotates clockwise about (cx, cy). With centre (0, 0) and π/2 radians, the point (1, 0)
        /// moves to (0, -1). Zero radians leaves the point unchanged.
        /// </summary>
        private static Vector RotateAround2DCW(double x, double y, double cx, double cy, double radians)
        {
            //[ cos(θ) - sin(θ) tx ] [ x ]
            //[ sin(θ)   cos(θ) ty ] [ y ]
            //[   0       0     1] [ 1 ]
            Vector rotated = new Vector();
            var sinTheta = Math.Sin(radians);
            var cosTheta = Math.Cos(radians);

            rotated.X = cx + cosTheta * (x - cx) + sinTheta * (y - cy);
            rotated.Y = cy - sinTheta * (x - cx) + cosTheta * (y - cy);

            return rotated;
        }

        #region Decal
        /// <summary>
        /// Follows the chain of assets named "Decal", starting from the override asset and going
        /// through each surface_material connection. It takes one element from each decalelementId.
        /// The list is reversed before returning, so the last asset reached comes first.
        /// </summary>
        private Element[] GetDecalsFromOverrideAsset()
        {
            var result = new List<Element>();
            var decalAsset = currentOverrideAsset;
            while (decalAsset != null && decalAsset.Name == "Decal")
            {
                var decalIdProperty = GetAssetProperty(decalAsset, "decalelementId") as AssetPropertyInteger;
                var decalElem = this.materialFinder.GetElement(decalIdProperty.Value);
                result.Add(decalElem);
                decalAsset = GetAssetProperty(decalAsset, "surface_material").GetConnectedProperty(0) as Asset;
            }
            result.Reverse();
            return result.ToArray();
        }

        private static AssetProperty GetAssetProperty(Asset asset, string name)
        {
            return asset.FindByName(name);
        }

        /// <summary>
        /// Processes each decal in array order. Each one is projected onto the face, clipped to the
        /// face outline, and reduced by the area covered by earlier decals. The remainder is
        /// triangulated in face UV space and lifted back to 3D. Each decal becomes its own mesh and
        /// instance, and gets a texture-only material named after its type.
        /// </summary>
        private unsafe void ExportPlanarDecals(Element[] decalsDsc, PlanarFace face)
        {
            var prevDecals = new List<List<IntPoint>>();
            var facePoly = PlanarDecalHelper.GetPlanarFacePoly(face);

            for (int i = 0; i < decalsDsc.Length; i++)
            {
                var decalElem = decalsDsc[i];
                var decalType = this.materialFinder.GetElement(decalElem.GetTypeId()) as ElementType;
                if (decalType == null)
                    continue;
                // Accepts either of two family names. Any other family is skipped.
                if (decalType.FamilyName != "Decal" && decalType.FamilyName != "贴花")
                    continue;

                var textureFile = ModelPathUtils.ConvertModelPathToUserVisiblePath(decalType.GetExternalFileReference().GetAbsolutePath());
                if (textureFile == null || textureFile == "")
                {
                    // This throws out of the loop, and OnFaceBegin catches it, so the remaining
                    // decals on this face are not exported.
                    throw new Exception();
                }

                var decalGeom = DecalHelper.GetDecalGeometry(decalElem);

                var decalPoly = PlanarDecalHelper.ProjectDecalPoly(face, decalElem);
                if (decalPoly == null)
                    continue;

                // Earlier decals take precedence: each later one loses whatever the union of the
                // earlier ones already covers.
                var faceDecalPoly = ClipperHelper.Intersect(decalPoly, facePoly);
                faceDecalPoly = ClipperHelper.Difference(faceDecalPoly, prevDecals);
                prevDecals = ClipperHelper.Union(prevDecals, faceDecalPoly);

                var uvVerts = ClipperHelper.PolyToUVs(faceDecalPoly);

                Vector2[] resultVerts = null;
                int[] resultIdxs = null;
                Triangulator.Triangulator.Triangulate(uvVerts.Select(uv => new Vector2((float)uv.U, (float)uv.V)).ToArray(), WindingOrder.CounterClockwise, out resultVerts, out resultIdxs);

                var decalAxes = new PlanarDecalAxes(decalGeom);

                float[] oriVertexArray = new float[resultVerts.Length * 3];
                float[] uvs = new float[resultVerts.Length * 2];

                int k = 0;
                int p = 0;
                foreach (var v in resultVerts)
                {
                    // 0.001 ft is about 0.03 cm along the face normal.
                    var wsV = face.Evaluate(new UV(v.X, v.Y)) + face.FaceNormal.Normalize() * 0.001; //Raised slightly to avoid z-fighting
                    oriVertexArray[k++] = (float)UnitUtils.ConvertFromInternalUnits(wsV.X, DisplayUnitType.DUT_CENTIMETERS);
                    oriVertexArray[k++] = (float)UnitUtils.ConvertFromInternalUnits(wsV.Y, DisplayUnitType.DUT_CENTIMETERS);
                    oriVertexArray[k++] = (float)UnitUtils.ConvertFromInternalUnits(wsV.Z, DisplayUnitType.DUT_CENTIMETERS);

                    // The texture UVs come from the decal's own axes, not from the face UVs used
                    // for triangulation.
                    var uv = decalAxes.ProjectToUnit(wsV);
                    uvs[p++] = (float)uv.U;
                    uvs[p++] = (float)uv.V;
                }

                // The shared counter keeps decal mesh names distinct from polymesh names.
                this.currentPolymeshIndex++;

                #region add mesh
                D5Plugin.AddMesh(model, this.currentPolymeshIndex.ToString(), oriVertexArray, oriVertexArray.Length, null, 0, uvs, uvs.Length, null, 0, resultIdxs, resultIdxs.Length);
                #endregion

                #region add instance
                // Decal vertices come from face.Evaluate, so they get the same current transform
                // as the face's polymesh.
                var tran = this.transformationStack.Peek();
                var transformArray = new float[16] { (float)tran.BasisX.X, (float)tran.BasisX.Y, (float)tran.BasisX.Z, 0,
                    (float)tran.BasisY.X, (float)tran.BasisY.Y, (float)tran.BasisY.Z, 0,
                    (float)tran.BasisZ.X, (float)tran.BasisZ.Y, (float)tran.BasisZ.Z, 0,
                    (float)UnitUtils.ConvertFromInternalUnits(tran.Origin.X, DisplayUnitType.DUT_CENTIMETERS), (float)UnitUtils.ConvertFromInternalUnits(tran.Origin.Y, DisplayUnitType.DUT_CENTIMETERS), (float)UnitUtils.ConvertFromInternalUnits(tran.Origin.Z, DisplayUnitType.DUT_CENTIMETERS), 1};
                var elemId = decalType.Id;
                var name = decalType.Name;
                D5Plugin.AddInstance(model, this.currentPolymeshIndex.ToString(), name, transformArray);
                #endregion

                this.materials.Add(elemId);

                // A decal material is built once per decal type. Its name and diffuse texture come
                // from the decal type. Its other values are whatever the extractor's state holds
                // after Extract(null, null).
                if (!this.matCache.ContainsKey(elemId))
                {
                    STLMaterialExtractor.Extract(null, null);
                    var extractData = this.BuildMatData(null, null);
                    extractData.Name = name;
                    extractData.TexturePath = textureFile;

                    this.matCache.Add(elemId, extractData);
                }
            }
        }

        /// <summary>
        /// Works like the planar version, except that the projection can give several polygons.
        /// Each one is clipped and reduced by earlier decals, and empty results are dropped. The
        /// pieces are triangulated separately and merged into one mesh, with UVs scaled to the
        /// decal's UV bounds.
        /// </summary>
        private unsafe void ExportCylindricalDecals(Element[] decalsDsc, CylindricalFace face)
        {
            var prevDecals = new List<List<IntPoint>>();
            var facePoly = CylindricalDecalHelper.GetCylindricalFacePoly(face);

            for (int i = 0; i < decalsDsc.Length; i++)
            {
                var decalElem = decalsDsc[i];
                var decalType = this.materialFinder.GetElement(decalElem.GetTypeId()) as ElementType;
                if (decalType == null)
                    continue;
                if (decalType.FamilyName != "Decal" && decalType.FamilyName != "贴花")
                    continue;

                var textureFile = ModelPathUtils.ConvertModelPathToUserVisiblePath(decalType.GetExternalFileReference().GetAbsolutePath());
                if (textureFile == null || textureFile == "")
                {
                    throw new Exception();
                }

                var decalGeom = DecalHelper.GetDecalGeometry(decalElem);

                var faceDecalPolys = CylindricalDecalHelper
                    .ProjectDecalPolys(face, decalElem)
                    .Select(decalPoly => ClipperHelper.Intersect(decalPoly, facePoly))
                    .ToList();
                faceDecalPolys = faceDecalPolys
                    .Select(decalPoly => ClipperHelper.Difference(decalPoly, prevDecals))
                    .ToList();

                for (int j = 0; j < faceDecalPolys.Count; ++j)
                {
                    // Drops empty contours inside each polygon set, then drops the sets left
                    // empty, so only real pieces reach triangulation.
                    faceDecalPolys[j] = faceDecalPolys[j].Where(poly => poly.Count > 0).ToList();
                }
                faceDecalPolys = faceDecalPolys.Where(poly => poly.Count > 0).ToList();
                prevDecals = faceDecalPolys
                    .Aggregate(prevDecals, (a, b) => ClipperHelper.Union(a, b))
                    .ToList();

                var uvVertsAll = new List<Vector2>();
                var triangleIndices = new List<int>();
                foreach (var decalPoly in faceDecalPolys)
                {
                    var uvVerts = ClipperHelper.PolyToUVs(decalPoly);
                    Vector2[] resultVerts = null;
                    int[] resultIdxs = null;
                    Triangulator.Triangulator.Triangulate(uvVerts.Select(uv => new Vector2((float)uv.U, (float)uv.V)).ToArray(), WindingOrder.CounterClockwise, out resultVerts, out resultIdxs);
                    // Shifts indices past the vertices already collected. If the first piece added
                    // 4 vertices, index 0 of the second piece becomes 4.
                    triangleIndices.AddRange(resultIdxs.Select(idx => idx + uvVertsAll.Count));
                    uvVertsAll.AddRange(resultVerts);
                }

                var uvBound = CylindricalDecalHelper.GetDecalUVBound(face, decalGeom);

                float[] oriVertexArray = new float[uvVertsAll.Count * 3];
                float[] uvs = new float[uvVertsAll.Count * 2];

                int k = 0;
                int p = 0;
                foreach (var uvVertex in uvVertsAll)
                {
                    var v = new UV(uvVertex.X, uvVertex.Y);
                    // 0.01 ft is about 0.3 cm, ten times the planar offset.
                    var wsV = face.Evaluate(v) + face.ComputeNormal(v).Normalize() * 0.01; //Raised slightly to avoid z-fighting
                    oriVertexArray[k++] = (float)UnitUtils.ConvertFromInternalUnits(wsV.X, DisplayUnitType.DUT_CENTIMETERS);
                    oriVertexArray[k++] = (float)UnitUtils.ConvertFromInternalUnits(wsV.Y, DisplayUnitType.DUT_CENTIMETERS);
                    oriVertexArray[k++] = (float)UnitUtils.ConvertFromInternalUnits(wsV.Z, DisplayUnitType.DUT_CENTIMETERS);

                    // Maps U linearly across the decal bounds. With bounds 2 to 4, a U of 3 gives
                    // 0.5. V is flipped the same way.
                    uvs[p++] = (float)(uvVertex.X - uvBound[0].U) / (float)(uvBound[1].U - uvBound[0].U);
                    uvs[p++] = 1 - (float)(uvVertex.Y - uvBound[0].V) / (float)(uvBound[1].V - uvBound[0].V);
                }

                this.currentPolymeshIndex++;

                #region add mesh
                var indices = triangleIndices.ToArray();
                D5Plugin.AddMesh(model, this.currentPolymeshIndex.ToString(), oriVertexArray, oriVertexArray.Length, null, 0, uvs, uvs.Length, null, 0, indices, indices.Length);
                #endregion

                #region add instance
                var tran = this.transformationStack.Peek();
                var transformArray = new float[16] { (float)tran.BasisX.X, (float)tran.BasisX.Y, (float)tran.BasisX.Z, 0,
                    (float)tran.BasisY.X, (float)tran.BasisY.Y, (float)tran.BasisY.Z, 0,
                    (float)tran.BasisZ.X, (float)tran.BasisZ.Y, (float)tran.BasisZ.Z, 0,
                    (float)UnitUtils.ConvertFromInternalUnits(tran.Origin.X, DisplayUnitType.DUT_CENTIMETERS), (float)UnitUtils.ConvertFromInternalUnits(tran.Origin.Y, DisplayUnitType.DUT_CENTIMETERS), (float)UnitUtils.ConvertFromInternalUnits(tran.Origin.Z, DisplayUnitType.DUT_CENTIMETERS), 1};
                var elemId = decalType.Id;
                var name = decalType.Name;
                D5Plugin.AddInstance(model, this.currentPolymeshIndex.ToString(), name, transformArray);
                #endregion

                this.materials.Add(elemId);

                // As in the planar case, each decal type gets a cache entry only once, holding its
                // name and texture file.
                if (!this.matCache.ContainsKey(elemId))
                {
                    STLMaterialExtractor.Extract(null, null);
                    var extractData = this.BuildMatData(null, null);
                    extractData.Name = name;
                    extractData.TexturePath = textureFile;

                    this.matCache.Add(elemId, extractData);
                }
            }
        }
        #endregion
    }
}
