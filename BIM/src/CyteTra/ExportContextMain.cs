/*
 * Exports a Revit 3D view as triangle meshes and materials into a native model handle, which is
 * either sent to a live session or packed as a .d5a archive; it does this by implementing
 * IExportContext. ExecuteSync and ExecuteExport configure a context and hand it, with the view, to
 * AppRevit.CustomExport. Start opens the model and pushes the base point transform, and Finish
 * writes the materials and then sends or saves. Between them, OnMaterial fills matCache,
 * OnPolymesh buffers each element's triangle arrays in the parallel Mega lists, and OnElementEnd
 * turns those into nodes. The instance and link callbacks keep transformationStack,
 * linkedElementStack and the active materialFinder in step with the traversal.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using ClipperLib;
using System.Threading;
using System.Runtime.ExceptionServices;
using Triangulator;
using System.Numerics;
using Matrix4 = System.Numerics.Matrix4x4;
using Vector = System.Windows.Vector;
using System.IO.Compression;

namespace BIM.CyteTra
{
	/// <summary>
	/// One instance serves one export run. The constructor is private, so contexts come only from
	/// ExecuteSync and ExecuteExport, which set exportType, proxyMode, linksMode and
	/// allowedElements before the traversal starts.
	/// </summary>
	public class ExportContextMain : IExportContext
	{
		private string fileName;
		/// <summary>
		/// Native model handle chosen in Start, either a fresh session or a pointer from
		/// PluginStatus, and passed to every D5Plugin call. ExportToD5a destroys the session, so
		/// nothing may use the handle after that.
		/// </summary>
		private unsafe void* model;
		private Autodesk.Revit.ApplicationServices.Application revitApp;
		/// <summary>
		/// Views entered through OnViewBegin. OnElementBegin tests visibility against the top view,
		/// so an element callback needs a view on the stack.
		/// </summary>
		private Stack<View> viewStack;
		private ExportType exportType;
		private ProxyMode proxyMode;
		private LinksMode linksMode;
		/// <summary>
		/// Element being traversed. It is set in OnElementBegin and cleared in OnElementEnd, and
		/// the color-filter matching, link bookkeeping and instance placement all read it.
		/// </summary>
		private Element currentElement;
		private string currentElementIdString;
		/// <summary>
		/// Color-filter material picked for the current element by its first polymesh. Later
		/// polymeshes of the same element reuse it, and OnElementBegin clears it when color filters
		/// are on.
		/// </summary>
		private ElementId storedFilterMaterial;
		/// <summary>
		/// Point subtracted from every polymesh vertex in grouped mode for planting-style
		/// instances. OnInstanceBegin clears it or sets it each time it computes a local origin.
		/// </summary>
		private XYZ correctedD5Apoint;
		private Document exportedDocument;
		/// <summary>
		/// Material announced by the latest OnMaterial call; it is the key into matCache for the
		/// polymeshes that follow.
		/// </summary>
		private ElementId currentMaterialId;
		/// <summary>
		/// Ids of every material that reached the output, from polymeshes and from decals.
		/// WriteLibraryMaterials writes one material for each id that also has a matCache entry.
		/// </summary>
		private HashSet<ElementId> materials;
		/// <summary>
		/// Finder for the host document. Outside links, materialFinder points at it. OnLinkBegin
		/// replaces materialFinder with a finder for the linked document, and materialFinder_linkId
		/// holds the link instance id in the meantime.
		/// </summary>
		private MaterialFinder default_materialFinder;
		private MaterialFinder materialFinder;
		private ElementId materialFinder_linkId;
		/// <summary>
		/// Link instances already entered. Only the first entry into a top-level link clears its
		/// earlier link records in PluginStatus.
		/// </summary>
		private HashSet<ElementId> alreadyLinked;
		private HashSet<ElementId> alreadyExported;
		/// <summary>
		/// Ids that limit the export; null lets every element through. The check applies only
		/// outside links, because linked elements carry ids from another document.
		/// </summary>
		private ICollection<ElementId> allowedElements;
		/// <summary>
		/// Ids of the link instances currently entered, innermost on top. A non-empty stack marks
		/// the traversal as being inside a link.
		/// </summary>
		private Stack<ElementId> linkedElementStack;
		/// <summary>
		/// Accumulated world transform. The base point transform sits at the bottom, then one
		/// product is pushed per entered instance or link. OnPolymesh and the decal exporters send
		/// its top entry as the node transform.
		/// </summary>
		private Stack<Transform> transformationStack;
		/// <summary>
		/// Predefined appearance assets by name. They are loaded at most once per context, and only
		/// when a node's own appearance cannot be extracted.
		/// </summary>
		private Dictionary<string, Asset> predefAssets;
		/// <summary>
		/// Holds the same base entry, but an instance pushes only its own local transform and a
		/// link pushes nothing. ExportPlanarDecals inverts its top entry to project decals into the
		/// instance's frame.
		/// </summary>
		private Stack<Transform> transformationStackSep;
		/// <summary>
		/// Texture files for archive output, keyed by lower-cased file name. Each list holds the
		/// distinct source paths that share that name, each with the numbered name used inside the
		/// archive.
		/// </summary>
		private Dictionary<string, List<TextureItem>> textureItems;
		/// <summary>
		/// Extracted material data keyed by material id, decal type id or color-filter id. An entry
		/// is added once and reused for every later polymesh with that key.
		/// </summary>
		private Dictionary<ElementId, MaterialExtractData> matCache;
		/// <summary>
		/// Seven parallel per-element buffers. Entry i of each list describes the i-th polymesh of
		/// the current element: material key, facet count, de-indexed positions, normals, UVs,
		/// transform and the transform's string key. OnElementBegin recreates them and OnElementEnd
		/// consumes and clears them.
		/// </summary>
		private List<string> DecidedMaterialMega;
		private List<int> nFacetsMega;
		private List<float[]> trian_posDataListMega;
		private List<float[]> trian_normalDataListMega;
		private List<float[]> trian_uvDataListMega;
		private List<float[]> transformDataMega;
		private List<string> transformKeyMega;

		/// <summary>
		/// Builds one DirectShape named "Materials" that holds a tiny extruded mesh per live
		/// material id. The mesh sits at the center of the first model element in the view that has
		/// a bounding box. The method returns null when no such element exists or when no element's
		/// category is valid for DirectShape. Because it creates an element, the caller must have a
		/// transaction open.
		/// </summary>
		public static ElementId GenerateMaterialMesh(View3D view3d)
		{
			Document doc = view3d.Document;
			ICollection<Element> elements = new FilteredElementCollector(doc, view3d.Id)
						.WhereElementIsNotElementType().WhereElementIsViewIndependent().ToElements();
			// Only the first element that passes every test is used. An element whose Category is
			// null throws inside the try and is skipped by the empty catch.
			XYZ center = null;
			foreach (Element e in elements)
			{
				if (e != null)
				{
					try
					{
						if (!e.Category.AllowsBoundParameters)
						{
							continue;
						}

						if (e.Category.CategoryType != CategoryType.Model)
						{
							continue;
						}

						BoundingBoxXYZ bb = e.get_BoundingBox(view3d);

						if (bb is null)
						{
							continue;
						}

						center = SyncCommand.GetBoxBoundingCenter(bb);

						break;
					}
					catch
					{}
				}
			}
			if (center is null)
			{
				return null;
			}
			// The same length serves for both profile edges and for the extrusion depth.
			double legalX = 0.00512052911458333;
			// The profile is an open two-segment path: from the center along +Y, then along +X,
			// each edge legalX long.
			XYZ left = new XYZ(center.X, center.Y + legalX, center.Z);
			XYZ right = new XYZ(left.X + legalX, left.Y, left.Z);
			Line line1 = Line.CreateBound(center, left);
			Line line2 = Line.CreateBound(left, right);
			CurveLoop profile = CurveLoop.Create(new List<Curve>() { line1, line2 });
			List<CurveLoop> profiles = new List<CurveLoop>();
			profiles.Add(profile);

			ElementId directShapeCategoryId = null;
			bool canFindValidCategory = false;
			// The DirectShape takes the category of the first element whose category DirectShape
			// accepts. Elements without a category are skipped, and if no category qualifies, the
			// method returns null without creating anything.
			foreach (Element e in elements)
			{
				if (e.Category is null) continue;
				directShapeCategoryId = e.Category.Id;
				if (DirectShape.IsValidCategoryId(directShapeCategoryId, doc))
				{
					canFindValidCategory = true;
					break;
				}
			}

			if (canFindValidCategory)
			{
				// This collector is not limited to a category: every non-type, view-independent
				// element of the document is passed on. The next collector is limited to
				// topography. Both stores are filled before LiveMaterialIds is read below.
				ICollection<Element> allMaterials = new FilteredElementCollector(doc).WhereElementIsNotElementType().WhereElementIsViewIndependent().ToList();
				PluginStatus.StoreLiveMaterialId(doc, allMaterials);

				ICollection<Element> allTopographyMaterials = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Topography).WhereElementIsNotElementType().WhereElementIsViewIndependent().ToList();
				PluginStatus.StoreTopoLiveMaterialId(doc, allTopographyMaterials);

				try
				{
					// get topography
					var topo_material = Category.GetCategory(doc, BuiltInCategory.OST_Topography).Material;
					// The topography category's own material is added to LiveMaterialIds when it
					// is missing, so it gets a mesh too. Any failure here leaves the list
					// unchanged.
					if (topo_material is not null)
					{
						ElementId topo_eid = topo_material.Id;
						if (!PluginStatus.LiveMaterialIds.Contains(topo_eid))
						{
							PluginStatus.LiveMaterialIdsAdd(Category.GetCategory(doc, BuiltInCategory.OST_Topography).Material.Id);
						}
					}
				}
				catch
				{
				}

				List<GeometryObject> shapes = new List<GeometryObject>();
				// Builds one extruded mesh per material id, and that id becomes the mesh's
				// material. An id the builder rejects is skipped, so the remaining ids still get
				// meshes.
				foreach (var item in PluginStatus.LiveMaterialIds)
				{
					try
					{
						shapes.Add(TessellatedShapeBuilder.CreateMeshByExtrusion(profiles, XYZ.BasisZ, legalX, item).GetMesh());
					}
					catch { }
				}

				DirectShape ds = DirectShape.CreateElement(doc, directShapeCategoryId);
				ds.SetName("Materials");
				// With no meshes, the element is still created and its id returned, just without a
				// shape.
				if (shapes.Count > 0)
				{
					ds.SetShape(shapes);
				}
				return ds.Id;
			}
			return null;
		}
		/// <summary>
		/// Runs a live sync of allowedElements. When GeometryBoxList is given, a temporary
		/// DirectShape built from it is added to the document and to allowedElements. This happens
		/// inside a transaction that is rolled back after the export, so the shape exists only
		/// while the exporter reads it.
		/// </summary>
		public static unsafe void ExecuteSync(void* model, View3D view, ICollection<ElementId> allowedElements, bool ActivateProxy = false, bool ActivateLinks = false, bool StoreMaterials = true, IList<GeometryObject> GeometryBoxList = null, string selectedFile = null)
		{
			StoreMaterials = false;
			Transaction trans = null;
			if (GeometryBoxList is not null)
			{
				Document view3dDoc = view.Document;
				trans = new Transaction(view3dDoc, "Create Cone Mesh");
				trans.Start();
				// allowedElements must hold at least one id, because First() throws on an empty
				// collection. The new shape borrows the first element's category and its type's
				// family name.
				Element firstEle = view3dDoc.GetElement(allowedElements.First());
				ElementType elemType = PluginStatus.CurrentDocument.GetElement(firstEle.GetTypeId()) as ElementType;
				ElementId directShapeCategoryId = firstEle.Category.Id;
				if (DirectShape.IsValidCategoryId(directShapeCategoryId, view3dDoc))
				{
					DirectShape ds = DirectShape.CreateElement(view3dDoc, directShapeCategoryId);
					ds.SetShape(GeometryBoxList);
					ds.SetName(elemType.FamilyName);
					// The caller's collection is modified in place, so the new id passes the
					// allowedElements filter in OnElementBegin.
					allowedElements.Add(ds.Id);
					// Regenerate makes the new element's geometry available before the export
					// traverses the view.
					view3dDoc.Regenerate();
				}
			}
			else if (StoreMaterials)
			{
				Document view3dDoc = view.Document;
				trans = new Transaction(view3dDoc, "Create Material Mesh");
				trans.Start();
				ElementId materialDSId = null;
				if (!view3dDoc.IsFamilyDocument && StoreMaterials)
				{
					materialDSId = GenerateMaterialMesh(view);
					if (materialDSId != null)
					{
						view3dDoc.Regenerate();
						allowedElements.Add(materialDSId);
					}
				}
			}

			ExportContextMain ctx = new ExportContextMain();
			ctx.exportType = ExportType.Sync;
			ctx.allowedElements = allowedElements;
			ctx.exportedDocument = view.Document;
			if (selectedFile != null)
			{
				// The last four characters of selectedFile are dropped before the first element id
				// is appended. Example: C:\out\scene.d5a with first id 123 gives
				// C:\out\scene_123.d5a.
				ctx.fileName = selectedFile.Substring(0, selectedFile.Length - 4) + "_" + allowedElements.First().IntegerValue.ToString() + ".d5a";
			}
			if (ActivateProxy)
			{
				ctx.proxyMode = ProxyMode.Activated;
			}
			else
			{
				ctx.proxyMode = ProxyMode.Deactivated;
			}
			if (ActivateLinks)
			{
				ctx.linksMode = LinksMode.Activated;
			}
			else
			{
				ctx.linksMode = LinksMode.Deactivated;
			}
			// Outside grouped output, every allowed element's id string is passed to
			// D5DeleteElement before the export sends the element's meshes again.
			if (PluginStatus.D5AgroupFolder is null)
			{
				foreach (var item in ctx.allowedElements)
				{
					D5Plugin.D5DeleteElement(model, item.IntegerValue.ToString());
				}
			}
			AppRevit.CustomExport(ctx, view, true);
			// Rolling back removes the temporary DirectShape; trans is null when no shape was
			// built.
			trans?.RollBack();
		}
		/// <summary>
		/// Exports the view to a .d5a file at fileName. With IsExportSelected, the current
		/// selection limits the export, and an empty selection shows a warning and exports nothing.
		/// Otherwise allowedElements stays null and every element is eligible.
		/// </summary>
		public static void ExecuteExport(View3D view, string fileName)
		{
			ExportContextMain ctx = new ExportContextMain();
			ctx.exportType = ExportType.SaveToFile;
			ctx.fileName = fileName;
			ctx.exportedDocument = view.Document;
			ctx.proxyMode = ProxyMode.Deactivated;
			ctx.linksMode = LinksMode.Deactivated;

			// The five settings are captured before any change, so they can be restored after the
			// export when LinkOn swaps in their Record values.
			bool origGroupByAsset = Setting.GroupByAsset;
			bool origConsistentColors = Setting.ConsistentColors;
			int origMeshSmoothness = Setting.MeshSmoothness;
			BaseType origBasePointType = Setting.BasePointType;
			bool origCaptureColors = Setting.CaptureColorFilters;

			if (Setting.IsExportSelected)
			{
				ctx.allowedElements = PluginStatus.CurrentUIDocument.Selection.GetElementIds();
				if (ctx.allowedElements.Count == 0)
				{
					WarningFormWpf.Toggle(StringRes.NoSelectionFound);
					return;
				}
			}

			// When LinkOn is set, the Record values replace the five settings for this export
			// only; the block after CustomExport puts the captured values back.
			if (AppRevit.LinkOn)
			{
				Setting.GroupByAsset = Setting.GroupByAssetRecord;
				Setting.ConsistentColors = Setting.ConsistentColorsRecord;
				Setting.MeshSmoothness = Setting.MeshSmoothnessRecord;
				Setting.BasePointType = Setting.BasePointTypeRecord;
				Setting.CaptureColorFilters = Setting.CaptureColorFiltersRecord;
			}

			AppRevit.CustomExport(ctx, view, true);

			if (AppRevit.LinkOn)
			{
				Setting.GroupByAsset = origGroupByAsset;
				Setting.ConsistentColors = origConsistentColors;
				Setting.MeshSmoothness = origMeshSmoothness;
				Setting.BasePointType = origBasePointType;
				Setting.CaptureColorFilters = origCaptureColors;
			}
		}
		/// <summary>
		/// Writes the model handle's processed mesh and materials, plus the collected textures,
		/// into a folder. It then either zips the folder into fileName and deletes it, or, in
		/// grouped mode, leaves it under D5AgroupFolder with a position.json. The session is
		/// destroyed here, so the caller must not use model afterwards.
		/// </summary>
		private unsafe static void ExportToD5a(string fileName, Dictionary<string, List<TextureItem>> textureItems, void* model, bool groupedD5Amode, ElementId allowedElementId)
		{
			string folder_name = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(fileName));
			string ranstr = "";
			// Grouped output gets a folder named by a 32-character random string instead of the
			// file name, and the folder is recorded in D5AmodelFolders.
			if (groupedD5Amode) 
			{
				ranstr = PluginStatus.RandomString(32);
				folder_name = Path.Combine(PluginStatus.D5AgroupFolder, Path.GetFileNameWithoutExtension(ranstr));
				PluginStatus.D5AmodelFolders.Add(folder_name);
			}
			Directory.CreateDirectory(folder_name);
			Directory.CreateDirectory(folder_name + "\\textures");
			
			// Each texture is copied under its NumberedName, the name HandleTexturePath put into
			// the materials. A copy that fails, for instance because the target already exists, is
			// skipped.
			foreach (var kvp in textureItems)
			{
				foreach (var item in kvp.Value)
				{
					try
					{
						File.Copy(item.OriginalPath, Path.Combine(folder_name + "\\textures", item.NumberedName));
					}
					catch { }
				}
			}

			string mesh_path = Path.Combine(folder_name, "1.d5mesh");

			string material_path = Path.Combine(folder_name, "d5material.xml");

			D5Plugin.D5SaveProcessedToFile(model, mesh_path);

			D5Plugin.D5SaveMaterialToFile(model, material_path);

			// The mesh and material files must be saved before this call ends the session.
			D5Plugin.DestroySession(model);

			using (StreamWriter json_writer = new StreamWriter(Path.Combine(folder_name, "info.json")))
			{
				json_writer.WriteLine("{");
				// When IsMoreThanVersion("2.4") holds, a useDccZeroPoint flag follows productId,
				// which is why productId then ends with a comma. The flag is true only in grouped
				// mode with a computed local origin.
				if (PluginStatus.IsMoreThanVersion("2.4"))
				{
					// The product id is a fresh GUID with its dashes removed, so each written
					// folder gets a different one.
					json_writer.WriteLine("\"productId\": \"" + Guid.NewGuid().ToString().Replace("-", "") + "\",");
					if (groupedD5Amode)
					{
						if (PluginStatus.D5AcalculateLocalOrigin)
						{
							json_writer.WriteLine("\"useDccZeroPoint\": true");
						}
						else
						{
							json_writer.WriteLine("\"useDccZeroPoint\": false");
						}
					}
					else
					{	
						json_writer.WriteLine("\"useDccZeroPoint\": false");
					}
				}
				else
				{
					json_writer.WriteLine("\"productId\": \"" + Guid.NewGuid().ToString().Replace("-", "") + "\"");
				}
				json_writer.WriteLine("}");
			}

			if (groupedD5Amode) 
			{
				// The position entry is labelled with the family and type name, or with the
				// category and element name when the element has no type. It passes entries 0 to 6
				// of D5AgroupLocations. OnInstanceBegin supplies seven values per call (Y, X, Z
				// and a quaternion) to AddToD5AgroupLocations.
				string location_path = Path.Combine(folder_name, "position.json");
				Element el = PluginStatus.CurrentDocument.GetElement(allowedElementId);
				ElementType elemType = PluginStatus.CurrentDocument.GetElement(el.GetTypeId()) as ElementType;
				String el_name = el.Category.Name + ": " + el.Name;
				if (elemType is not null)
				{
					el_name = elemType.FamilyName + ": " + elemType.Name;
				}

				
				JsonHandler.WriteCurrentPositionToFile(location_path, PluginStatus.AddToD5AgroupParents(el_name), "ID: " + allowedElementId.ToString(), ranstr, PluginStatus.D5AgroupLocations[0], PluginStatus.D5AgroupLocations[1], PluginStatus.D5AgroupLocations[2], PluginStatus.D5AgroupLocations[3], PluginStatus.D5AgroupLocations[4], PluginStatus.D5AgroupLocations[5], PluginStatus.D5AgroupLocations[6]);
			}

			// An existing archive is deleted first, because ZipFile.CreateFromDirectory throws
			// when the target file already exists.
			if (!groupedD5Amode && File.Exists(fileName))
			{
				File.Delete(fileName);
			}

			if (!groupedD5Amode) 
			{
				ZipFile.CreateFromDirectory(folder_name, fileName);
				if (File.Exists(mesh_path))
				{
					File.Delete(mesh_path);
				}
			}
			

			// Only non-grouped output removes the temporary folder, after
			// AppRevit.SetAttributesNormal is applied to it. A failure to delete shows a warning
			// and does not fail the export.
			try
			{
				if (!groupedD5Amode)
				{
					AppRevit.SetAttributesNormal(new DirectoryInfo(folder_name));
					Directory.Delete(folder_name, true);
				}
				
			}
			catch
			{
				WarningFormWpf.Toggle(StringRes.DeleteExportTemporaryFilesFailed);
			}
		}
		/// <summary>
		/// Starts with the host document's finder active, empty stacks and caches, and
		/// InvalidElementId as the current material. Fields that depend on the run mode are left
		/// for ExecuteSync or ExecuteExport to set.
		/// </summary>
		private ExportContextMain()
		{
			this.revitApp = PluginStatus.CurrentServiceApplication;
			this.default_materialFinder = new MaterialFinder(PluginStatus.CurrentServiceApplication, PluginStatus.CurrentDocument);
			this.materialFinder = this.default_materialFinder;
			this.materialFinder_linkId = null;

			this.fileName = null;
			this.predefAssets = null;
			this.currentElement = null;
			this.currentElementIdString = null;
			this.correctedD5Apoint = null;
			this.allowedElements = null;

			this.viewStack = new Stack<View>();
			this.materials = new HashSet<ElementId>();
			this.alreadyLinked = new HashSet<ElementId>();
			this.alreadyExported = new HashSet<ElementId>();
			this.linkedElementStack = new Stack<ElementId>();
			this.transformationStack = new Stack<Transform>();
			this.currentMaterialId = ElementId.InvalidElementId;
			this.transformationStackSep = new Stack<Transform>();
			this.textureItems = new Dictionary<string, List<TextureItem>>();
			this.matCache = new Dictionary<ElementId, MaterialExtractData>();
		}
		/// <summary>
		/// Prepares the run before any element is visited. It pushes the base point transform,
		/// opens the model handle for the configured mode and shows the matching progress form. It
		/// then pre-fills matCache with one entry per color filter, and it returns true on every
		/// path that does not throw.
		/// </summary>
		public unsafe bool Start()
		{
			Transform basePointTransform;
			try
			{
				// ExtraAngle is raised only around this computation and reset afterwards. If
				// computing the base point throws, the export falls back to the identity
				// transform.
				BasePointHelper.ExtraAngle = Math.PI / 2;
				basePointTransform = BasePointHelper.GetReverseBasePointTransform(BasePointHelper.GetBasePoint(Setting.BasePointType, exportedDocument));
				BasePointHelper.ExtraAngle = 0;
			}
			catch
			{
				basePointTransform = Transform.Identity;
			}
			// Both stacks get the same bottom entry, so Peek has a value before any instance is
			// entered.
			transformationStack.Push(basePointTransform);
			transformationStackSep.Push(basePointTransform);

			if (PluginStatus.D5AgroupFolder is not null)
			{
				// In grouped mode the origin is stored in Y, X, Z order, the same axis swap that
				// transformData uses.
				PluginStatus.AddToD5AgroupOrigin((float)basePointTransform.Origin.Y, (float)basePointTransform.Origin.X, (float)basePointTransform.Origin.Z);
			}

			// The order of the tests decides the mode. Links, or a proxy without UseExportProxy,
			// use the shared model from GetModelPtr(true). A proxy with UseExportProxy opens its
			// own session, plain sync uses GetModelPtr(false), and file export opens a fresh
			// session; anything else throws.
			if (linksMode == LinksMode.Activated || (proxyMode == ProxyMode.Activated && !PluginStatus.UseExportProxy))
			{
				model = PluginStatus.GetModelPtr(true);
				SyncFormWpf.ShowSyncForm();
			}
			else if (proxyMode == ProxyMode.Activated)
			{
				model = D5Plugin.D5CreateSession();
				if (PluginStatus.D5AgroupFolder is null)
				{
					SyncFormWpf.ShowExportForm();
				}
			}
			else if (exportType == ExportType.Sync)
			{
				model = PluginStatus.GetModelPtr(false);
				SyncFormWpf.ShowSyncForm();
			}
			else if (exportType == ExportType.SaveToFile)
			{
				model = D5Plugin.D5CreateSession();
				SyncFormWpf.ShowExportForm();
			}
			else throw new Exception("invalid export type!");

			// Each color filter gets a synthetic material keyed by its filter id. Extract is
			// called with nulls and BuildMatData copies what MaterialExtractor then holds. The id,
			// name and an opaque diffuse color are then overwritten. Keys already in matCache are
			// left alone.
			if (Setting.CaptureColorFilters)
			{
				PluginStatus.ComputeColorFilters();
				foreach (KeyValuePair<int, ElementId> kvp in PluginStatus.colorFiltersIds)
				{
					if (!matCache.ContainsKey(kvp.Value))
					{
						Autodesk.Revit.DB.Color color = PluginStatus.colorFiltersColors[kvp.Key];
						MaterialExtractor.Extract(null, null, null, false);
						MaterialExtractData extractData = BuildMatData(null, null, null, null);
						extractData.MaterialId = kvp.Value.ToString();
						extractData.Name = PluginStatus.colorFiltersNames[kvp.Key];
						extractData.V1GroupName = extractData.Name;
						extractData.DiffuseColor = new byte[] { color.Red, color.Green, color.Blue, 255 };
						matCache.Add(kvp.Value, extractData);
					}
				}
			}

			return true;
		}
		/// <summary>
		/// Closes the run: writes the materials into the model, then sends them to the live session
		/// or saves a .d5a. WriteLibraryMaterials must come first, because ExportToD5a saves and
		/// destroys the session and D5SendProcessed sends what has already been added. It also
		/// refills textureItems with exactly the textures the written materials reference.
		/// </summary>
		public unsafe void Finish()
		{
			// Only a plain sync, with no proxy and no links, clears the element cache.
			if (proxyMode == ProxyMode.Deactivated && linksMode == LinksMode.Deactivated && exportType == ExportType.Sync)
			{
				PluginStatus.ElementCacheClear();
			}

			if (PluginStatus.D5AgroupFolder is null)
			{
				SyncFormWpf.CloseSyncExportForm();
			}

			if (Setting.CaptureColorFilters)
			{
				PluginStatus.CleanColorFiltersData();
			}

			WriteLibraryMaterials();

			if (exportType == ExportType.Sync)
			{
				// A proxy sync with UseExportProxy writes a grouped folder for the first allowed
				// element instead of sending. Otherwise a connected model sends and disconnects,
				// and proxy or link runs reset the extra model they borrowed in Start.
				if (proxyMode == ProxyMode.Activated && PluginStatus.UseExportProxy)
				{
					ExportToD5a(fileName, textureItems, model, true, allowedElements.First());
				}
				else if (D5Plugin.HasConnected(model))
				{
					D5Plugin.D5SendProcessed(model);
					D5Plugin.DisConnect(model);

					if (proxyMode == ProxyMode.Activated || linksMode == LinksMode.Activated)
					{
						PluginStatus.ResetExtraModel();
					}
				}
			}
			else if (exportType == ExportType.SaveToFile)
			{
				ExportToD5a(fileName, textureItems, model, false, null);
			}

			PluginStatus.ReportSyncEndIfRequire();
		}
		/// <summary>
		/// Converts one polymesh into de-indexed triangle arrays in centimeters and appends them to
		/// the current element's Mega lists; nothing is sent here. Vertices keep the coordinates
		/// Revit supplies, except in grouped mode with a corrected point. The transform on top of
		/// the stack travels separately as transformData. Any exception drops the polymesh
		/// silently.
		/// </summary>
		public void OnPolymesh(PolymeshTopology polymesh)
		{
			try
			{
				Transform transform = this.transformationStack.Peek();

				// extractData is null when OnMaterial found no material or could not extract it.
				// The polymesh then gets an empty material key and the default UV tiling.
				MaterialExtractData extractData = matCache.ContainsKey(currentMaterialId) ? matCache[currentMaterialId] : null;
				if (Setting.CaptureColorFilters)
				{
					// The first polymesh of an element decides the filter material. The remaining
					// polymeshes reuse it until OnElementBegin clears storedFilterMaterial.
					if (storedFilterMaterial is not null)
					{
						currentMaterialId = storedFilterMaterial;
						extractData = matCache.ContainsKey(currentMaterialId) ? matCache[currentMaterialId] : null;
					}
					else
					{
						// Filters compete by priority, starting from -2, so any priority of -1 or
						// more can win. A filter replaces the current pick only if its priority is
						// strictly higher. The second pass over selection filters keeps the
						// priority reached by the first pass, so a selection filter must beat the
						// best rule filter. The iteration order of colorFiltersIds decides ties.
						int priority = -2;
						ElementId foregroundFilterMaterial = null;
						ElementId backgroundFilterMaterial = null;
						ElementId usedFilterMaterial = null;
						foreach (KeyValuePair<int, ElementId> kvp in PluginStatus.colorFiltersIds)
						{
							if (PluginStatus.colorFiltersPriorities[kvp.Key] > priority)
							{
								if (PluginStatus.colorFiltersElementFilters[kvp.Key] is not null && PluginStatus.colorFiltersCategories[kvp.Key].Contains(currentElement.Category.Id) && PluginStatus.colorFiltersElementFilters[kvp.Key].PassesFilter(currentElement))
								{
									priority = PluginStatus.colorFiltersPriorities[kvp.Key];
									if (PluginStatus.colorFiltersIsForeGround[kvp.Key])
									{
										foregroundFilterMaterial = kvp.Value;
									}
									else
									{
										backgroundFilterMaterial = kvp.Value;
									}
								}
							}
						}
						foreach (KeyValuePair<int, ElementId> kvp in PluginStatus.colorFiltersIds)
						{
							if (PluginStatus.colorFiltersPriorities[kvp.Key] > priority)
							{
								if (PluginStatus.colorFiltersSelectionElementIds[kvp.Key] is not null && PluginStatus.colorFiltersSelectionElementIds[kvp.Key].Contains(currentElement.Id))
								{
									priority = PluginStatus.colorFiltersPriorities[kvp.Key];
									if (PluginStatus.colorFiltersIsForeGround[kvp.Key])
									{
										foregroundFilterMaterial = kvp.Value;
									}
									else
									{
										backgroundFilterMaterial = kvp.Value;
									}
								}
							}
						}

						// Foreground wins over background whatever their priorities. Example: a
						// foreground filter of priority 1 is found, then a background filter of
						// priority 2; both are set and the foreground material is used.
						if (backgroundFilterMaterial is not null)
						{
							usedFilterMaterial = backgroundFilterMaterial;
						}
						if (foregroundFilterMaterial is not null)
						{
							usedFilterMaterial = foregroundFilterMaterial;
						}
						if (usedFilterMaterial is not null)
						{
							// Inside a link, the link instance id is recorded instead of the
							// element, whose id belongs to the linked document.
							if (materialFinder_linkId is null)
							{
								PluginStatus.ColorFilteredElementCacheAdd(currentElement.Id);
							}
							else
							{
								PluginStatus.ColorFilteredLinkedElementCacheAdd(materialFinder_linkId);
							}
							this.storedFilterMaterial = usedFilterMaterial;
							this.currentMaterialId = usedFilterMaterial;
							extractData = matCache.ContainsKey(currentMaterialId) ? matCache[currentMaterialId] : null;
						}
					}
				}

				XYZ[] points = polymesh.GetPoints().ToArray();

				(int, int, int)[] facets = polymesh.GetFacets().Select(f => (f.V1, f.V2, f.V3)).ToArray();

				UV[] uvs = polymesh.GetUVs().ToArray();

				int pointCount = polymesh.NumberOfPoints;
				int facetCount = polymesh.NumberOfFacets;
				int uvCount = polymesh.NumberOfUVs;
				int normalCount = polymesh.NumberOfNormals;

				// Per-point buffers hold three floats per point for positions and normals and two
				// for UVs; the index buffer holds three ints per facet.
				float[] trian_posData = new float[pointCount * 3];
				int[] trian_indData = new int[facetCount * 3];
				float[] trian_uvData = new float[pointCount * 2];
				float[] trian_normalData = new float[pointCount * 3];

				long trian_pos_curr_index = 0;
				long trian_normal_curr_index = 0;

				foreach (var item in points)
				{
					// In grouped mode with a corrected point, the point is shifted by
					// correctedD5Apoint. It is then mapped by the inverse of the current transform
					// into the instance's local frame before conversion to centimeters.
					if (PluginStatus.D5AgroupFolder is not null && correctedD5Apoint is not null) 
					{
						XYZ localPoint = transform.Inverse.OfPoint(new XYZ(item.X - correctedD5Apoint.X, item.Y - correctedD5Apoint.Y, item.Z - correctedD5Apoint.Z));
						trian_posData[trian_pos_curr_index++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(localPoint.X);
						trian_posData[trian_pos_curr_index++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(localPoint.Y);
						trian_posData[trian_pos_curr_index++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(localPoint.Z);
					}
					else
					{
						trian_posData[trian_pos_curr_index++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(item.X);
						trian_posData[trian_pos_curr_index++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(item.Y);
						trian_posData[trian_pos_curr_index++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(item.Z);
					}
				}

				trian_pos_curr_index = 0;

				foreach (var item in facets)
				{
					trian_indData[trian_pos_curr_index++] = item.Item1;
					trian_indData[trian_pos_curr_index++] = item.Item2;
					trian_indData[trian_pos_curr_index++] = item.Item3;
				}

				// Normals must end up one per point. Per-point normals are copied when their count
				// matches, a single per-face normal is repeated at every point, and per-facet
				// normals are averaged at each vertex below.
				if (polymesh.DistributionOfNormals == DistributionOfNormals.AtEachPoint && normalCount == pointCount)
				{
					XYZ[] normalarr = polymesh.GetNormals().ToArray();
					trian_normal_curr_index = 0;

					foreach (var item in normalarr)
					{
						if (PluginStatus.D5AgroupFolder is not null && correctedD5Apoint is not null)
						{
							// The normal goes through the same inverse transform as the positions,
							// as a direction without the translation, and is then re-normalized.
							XYZ localNormal = transform.Inverse.OfVector(item).Normalize();
							trian_normalData[trian_normal_curr_index++] = (float)localNormal.X;
							trian_normalData[trian_normal_curr_index++] = (float)localNormal.Y;
							trian_normalData[trian_normal_curr_index++] = (float)localNormal.Z;
						}
						else
						{
							trian_normalData[trian_normal_curr_index++] = (float)item.X;
							trian_normalData[trian_normal_curr_index++] = (float)item.Y;
							trian_normalData[trian_normal_curr_index++] = (float)item.Z;
						}
					}
				}
				else if (polymesh.DistributionOfNormals == DistributionOfNormals.OnePerFace)
				{
					XYZ normal = polymesh.GetNormal(0);
					for (int i = 0; i < trian_normalData.Length; i += 3)
					{
						trian_normalData[i] = (float)normal.X;
						trian_normalData[i + 1] = (float)normal.Y;
						trian_normalData[i + 2] = (float)normal.Z;
					}
				}   
				else if (polymesh.DistributionOfNormals == DistributionOfNormals.OnEachFacet && normalCount == facetCount)
				{
					// Each facet adds its normal to its three vertices, weighted by the corner
					// angle at each vertex, and the sums are then normalized. Example: a vertex
					// with a right-angle corner in a facet of normal (0,0,1) and a 45-degree
					// corner in a facet of normal (1,0,0) sums to (0.785, 0, 1.571), which
					// normalizes to about (0.447, 0, 0.894).
					XYZ[] normals = new XYZ[pointCount];
					for (int i = 0; i < normals.Length; i++)
					{
						normals[i] = new XYZ();
					}
					XYZ[] normalarr = polymesh.GetNormals().ToArray();
					for (int i = 0; i < facetCount; i++)
					{
						(int, int, int) face = facets[i];
						XYZ p1 = points[face.Item1];
						XYZ p2 = points[face.Item2];
						XYZ p3 = points[face.Item3];
						double angle1 = (p2 - p1).AngleTo(p3 - p1);
						double angle2 = (p3 - p2).AngleTo(p1 - p2);
						double angle3 = (p1 - p3).AngleTo(p2 - p3);
						XYZ normal = normalarr[i];
						normals[face.Item1] += normal * angle1;
						normals[face.Item2] += normal * angle2;
						normals[face.Item3] += normal * angle3;
					}
					for (int i = 0; i < normals.Length; i++)
					{
						normals[i] = normals[i].Normalize();
					}
					trian_normal_curr_index = 0;
					foreach (var item in normals)
					{
						trian_normalData[trian_normal_curr_index++] = (float)item.X;
						trian_normalData[trian_normal_curr_index++] = (float)item.Y;
						trian_normalData[trian_normal_curr_index++] = (float)item.Z;
					}
				}
				else
				{
					// Any other distribution, or a normal count that does not match, leaves the
					// polymesh out entirely.
					return;
				}

				trian_pos_curr_index = 0;

				// UVs are used only when there is one UV per point. Each is converted to
				// centimeters, shifted by the material's offset and divided by its tile size. V is
				// then flipped, and the result is rotated clockwise by the material rotation
				// around (0,1). Example with tile 100 and zero offset: U 250 cm and V 30 cm give u
				// 2.5 and v 0.7 before rotation.
				if (uvCount > 0 && uvCount == pointCount)
				{
					Vector tileSize = new Vector(100, 100);
					Vector offset = new Vector(0, 0);
					float rot = 0;
					if (extractData is not null)
					{
						tileSize = extractData.RealWorldScale;
						offset = extractData.RealWorldOffset;
						// RealWorldRotation is in degrees and is converted to radians here.
						rot = extractData.RealWorldRotation * (float)Math.PI / 180;
					}
					trian_pos_curr_index = 0;
					foreach (var item in uvs)
					{
						double tempU = UnitConvert.ConvertFromInteralUnitsToCentimeters(item.U);
						double tempV = UnitConvert.ConvertFromInteralUnitsToCentimeters(item.V);

						tempU = (tempU - offset.X) / tileSize.X; // shifted to tile info, u
						tempV = 1 - (tempV - offset.Y) / tileSize.Y; // shifted to tile info, v
						Vector newXY = RotateAround2DCW(tempU, tempV, 0, 1, rot);

						trian_uvData[trian_pos_curr_index++] = (float)newXY.X;
						trian_uvData[trian_pos_curr_index++] = (float)newXY.Y;
					}
				}
				else
				{
					// Without usable UVs, every point gets the same UV, (1,1).
					trian_pos_curr_index = 0;
					for (int i = 0; i < pointCount; i++)
					{
						trian_uvData[trian_pos_curr_index++] = 1;
						trian_uvData[trian_pos_curr_index++] = 1;
					}
				}

				// flip y regardless!
				for (int i = 0; i < trian_posData.Length; i++)
				{
					// At each i that starts a triple, the following value is negated, so only the
					// Y of each position and each normal changes sign.
					if (i % 3 == 0)
					{
						trian_posData[i + 1] = trian_posData[i + 1] * (-1);
					}
				}

				for (int i = 0; i < trian_normalData.Length; i++)
				{
					if (i % 3 == 0)
					{
						trian_normalData[i + 1] = trian_normalData[i + 1] * (-1);
					}
				}

				long pos_count = 0;
				long norm_count = 0;
				long uv_count = 0;

				// De-indexing: every facet corner becomes its own vertex, so the arrays hold three
				// vertices per facet. For point index k, (k+1)*3-1 is the Z slot. For k=4 that
				// gives slot 14, so x, y and z come from slots 12, 13 and 14, and u and v from
				// slots 8 and 9.
				float[] final_trian_posDataMega = new float[trian_indData.Length * 3];
				float[] final_trian_normalDataMega = new float[trian_indData.Length * 3];
				float[] final_trian_uvDataMega = new float[trian_indData.Length * 2];

				for (int j = 0; j < trian_indData.Length; j++)
				{
					int zSlot = (trian_indData[j] + 1) * 3 - 1;
					float x = trian_posData[zSlot - 2];
					float y = trian_posData[zSlot - 1];
					float z = trian_posData[zSlot];
					float nx = trian_normalData[zSlot - 2];
					float ny = trian_normalData[zSlot - 1];
					float nz = trian_normalData[zSlot];
					final_trian_posDataMega[pos_count++] = x;
					final_trian_posDataMega[pos_count++] = y;
					final_trian_posDataMega[pos_count++] = z;
					final_trian_normalDataMega[norm_count++] = nx;
					final_trian_normalDataMega[norm_count++] = ny;
					final_trian_normalDataMega[norm_count++] = nz;

					int vSlot = (trian_indData[j] + 1) * 2 - 1;
					float u = trian_uvData[vSlot - 1];
					float v = trian_uvData[vSlot];
					final_trian_uvDataMega[uv_count++] = u;
					final_trian_uvDataMega[uv_count++] = v;
				}

				// A row-major 4x4 matrix is sent as the node transform. Each basis vector and the
				// origin are written in Y, X, Z order, the Y basis row is negated, the origin is
				// converted to centimeters, and the last column is 0, 0, 0, 1.
				float[] transformData = new float[]
				{
					(float)transform.BasisX.Y, (float)transform.BasisX.X, (float)transform.BasisX.Z, 0,
					-(float)transform.BasisY.Y, -(float)transform.BasisY.X, -(float)transform.BasisY.Z, 0,
					(float)transform.BasisZ.Y, (float)transform.BasisZ.X, (float)transform.BasisZ.Z, 0,
					(float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transform.Origin.Y), (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transform.Origin.X), (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transform.Origin.Z), 1
				};

				// MaterialId is normally the key. MAT_V1 or legacy ids use V1GroupName instead,
				// which is the key WriteLibraryMaterials uses for the same material, so the two
				// match.
				string currentMaterialString = extractData != null ? extractData.MaterialId : "";

				if (PluginStatus.GlobalMATVersion == D5MaterialVersion.MAT_V1 || PluginStatus.UseLegacyMaterialId)
				{
					currentMaterialString = extractData != null ? extractData.V1GroupName : "";
				}

				// Appends one entry per list at the same index; OnElementEnd relies on these lists
				// staying the same length.
				DecidedMaterialMega.Add(currentMaterialString);
				nFacetsMega.Add(facetCount);
				trian_posDataListMega.Add(final_trian_posDataMega);
				trian_normalDataListMega.Add(final_trian_normalDataMega);
				trian_uvDataListMega.Add(final_trian_uvDataMega);
				transformDataMega.Add(transformData);
				transformKeyMega.Add(FlattenTransform(transformData));

				// The material id is recorded even when extractData is null. WriteLibraryMaterials
				// then skips it, because matCache has no entry for it.
				materials.Add(currentMaterialId);
			}
			catch
			{
			}

		}
		/// <summary>
		/// Sets the material for the polymeshes that follow and stores the node's appearance
		/// override in the static currentOverrideAsset for OnFaceBegin's decal lookup. A material
		/// is extracted only the first time its id is seen. Inside a link, materialFinder reads
		/// from the linked document.
		/// </summary>
		public void OnMaterial(MaterialNode node)
		{
			currentMaterialId = node.MaterialId;
			currentOverrideAsset = node.GetAppearanceOverride();
			if (!matCache.ContainsKey(currentMaterialId))
			{
				// get material
				Material material = materialFinder.Get<Material>(currentMaterialId);
				if (material is not null)
				{
					GetMaterialRenderingAsset(material, node);
				}
			}
		}
		/// <summary>
		/// Always false, so the export cannot be stopped through this callback.
		/// </summary>
		public bool IsCanceled()
		{
			return false;
		}
		public void OnRPC(RPCNode node)
		{
		}
		/// <summary>
		/// Applies the MeshSmoothness setting as the tessellation level, publishes the camera to
		/// ExportContextGetCameraInfo, and pushes the view for visibility checks. OnViewEnd pops
		/// the view only when the stack is not empty.
		/// </summary>
		public RenderNodeAction OnViewBegin(ViewNode node)
		{
			node.LevelOfDetail = Setting.MeshSmoothness;
			ExportContextGetCameraInfo.ViewCameraInfo = node.GetCameraInfo();
			if (exportedDocument.GetElement(node.ViewId) is View view)
			{
				viewStack.Push(view);
			}
			return RenderNodeAction.Proceed;
		}
		public void OnViewEnd(ElementId elementId)
		{
			if (viewStack.Count > 0) { viewStack.Pop(); }
		}
		/// <summary>
		/// Decides whether an element is exported and prepares the per-element state. The Mega
		/// lists are recreated before any test, so even a skipped element leaves fresh empty lists
		/// for its OnElementEnd.
		/// </summary>
		public RenderNodeAction OnElementBegin(ElementId elementId)
		{
			DecidedMaterialMega = new List<string>();
			nFacetsMega = new List<int>();
			trian_posDataListMega = new List<float[]>();
			trian_normalDataListMega = new List<float[]>();
			trian_uvDataListMega = new List<float[]>();
			transformDataMega = new List<float[]>();
			transformKeyMega = new List<string>();

			if (Setting.CaptureColorFilters)
			{
				storedFilterMaterial = null;
			}

			// The allowedElements filter applies only at the top level; inside a link, every
			// element passes it.
			if (linkedElementStack.Count == 0 && allowedElements is not null && !allowedElements.Contains(elementId))
			{
				return RenderNodeAction.Skip;
			}
			// get element
			Element element = materialFinder.GetElement(elementId);
			if (element is null)
			{
				currentElement = element;
				return RenderNodeAction.Skip;
			}
			try
			{
				SyncFormWpf.UpdateProgress(element.Name ?? "");
			}
			catch
			{}

			// Peek requires a view pushed by OnViewBegin; hidden elements are skipped.
			if (element.IsHidden(viewStack.Peek()))
			{
				return RenderNodeAction.Skip;
			}
			if (element.Category is not null)
			{
				// Levels and grids are skipped by comparing category names with the results of
				// GetForbiddenCategoryName, not by category id.
				if (element.Category.Name == PluginStatus.GetForbiddenCategoryName("Levels") || element.Category.Name == PluginStatus.GetForbiddenCategoryName("Grids"))
				{
					return RenderNodeAction.Skip;
				}
			}
			currentElement = element;
			// The id string prefixes the ids of the enclosing links. It names every mesh of the
			// element and its record in the mesh database.
			var elementIdStr = this.GetElementIdStr(element);
			currentElementIdString = elementIdStr;
			if (!alreadyExported.Contains(element.Id))
			{
				alreadyExported.Add(element.Id);
			}
			// Stack<T> enumerates from the top, so Last() is the bottom entry, and the element is
			// recorded under the outermost link instance.
			if (linkedElementStack.Count > 0)
			{
				PluginStatus.AddLink(linkedElementStack.Last(), elementIdStr);
			}

			// In naive decal mode, a decal element is turned into its own quad or strip mesh here,
			// and its Revit geometry is skipped. Any failure just drops the decal.
			if (Setting.ShouldUseNaiveDecal && IsDecal(element))
			{
				try
				{
					if (!IsCylindricalDecal(element))
					{
						ExportPlanarDecalNaive(element);
					}
					else
					{
						ExportCylindricalDecalNaive(element);
					}
				}
				catch
				{}

				return RenderNodeAction.Skip;
			}

			return RenderNodeAction.Proceed;
		}
		/// <summary>
		/// Sends the element's buffered polymeshes as nodes. For each distinct transform key, it
		/// masks the material keys of entries under other transforms as "D5NULL". Then, for every
		/// distinct material key of the element, it merges the matching entries into one node named
		/// by the element id string, an underscore and the counter, with their facet counts summed.
		/// Example: A@T1 with 10 facets, A@T1 with 5 and B@T1 with 3 give a 15-facet node for A and
		/// a 3-facet node for B.
		/// </summary>
		public unsafe void OnElementEnd(ElementId elementId)
		{
			var uniqueMa = DecidedMaterialMega.Distinct();
			var uniqueTr = transformKeyMega.Distinct();
			foreach (var key in uniqueTr)
			{
				int[] transformIndexSpecs = PluginStatus.FindAllMegaIndexof(transformKeyMega, key);
				List<string> maskedMaterialMega = DecidedMaterialMega.ToList();
				int counter = 0;
				foreach (var ma in DecidedMaterialMega)
				{
					if (!transformIndexSpecs.Contains(counter))
					{
						maskedMaterialMega[counter] = "D5NULL";
					}
					counter++;
				}
				foreach (var ma in uniqueMa)
				{
					string meshId = currentElementIdString + "_" + meshIdCounter++;
					int[] indexSpecs = PluginStatus.FindAllMegaIndexof(maskedMaterialMega, ma);
					int totalFacetCount = 0;
					foreach (var index in indexSpecs)
					{
						totalFacetCount += nFacetsMega[index];
					}
					// The node takes the transform of the first entry under this transform key.
					// The triangles themselves are added with their unmasked material keys.
					D5Plugin.D5BeginNodeHint(model, meshId, transformDataMega[transformIndexSpecs[0]], totalFacetCount, meshId);

					// Proxy runs do not register mesh ids in the mesh database.
					if (proxyMode == ProxyMode.Deactivated)
					{
						PluginStatus.AddToMeshDatabase(currentElementIdString, meshId);
					}

					foreach (var index in indexSpecs)
					{
						D5Plugin.MaxAddTriangles(model, DecidedMaterialMega[index], nFacetsMega[index], trian_posDataListMega[index], trian_normalDataListMega[index], trian_uvDataListMega[index], CoordOrder.XYZ);
					}
					D5Plugin.D5EndNode(model);
				}
			}
			// Emptied once sent: a link instance's own OnElementEnd comes after its linked
			// elements' and would send the last one's lists again.
			DecidedMaterialMega.Clear();
			nFacetsMega.Clear();
			trian_posDataListMega.Clear();
			trian_normalDataListMega.Clear();
			trian_uvDataListMega.Clear();
			transformDataMega.Clear();
			transformKeyMega.Clear();
			currentElement = null;
		}
		/// <summary>
		/// When decals are not handled naively and an override asset is present, exports the decal
		/// chain onto this face. The element's decal set in PluginStatus is replaced first; planar
		/// and cylindrical faces then get clipped decal meshes, and other face types get none. Any
		/// exception, including the one thrown for a decal type without a diffuse map path, ends
		/// decal export for this face. The face's own geometry is still exported.
		/// </summary>
		public RenderNodeAction OnFaceBegin(FaceNode node)
		{
			Face face = node.GetFace();
			if (!Setting.ShouldUseNaiveDecal && currentOverrideAsset is not null)
			{
				try 
				{
					Element[] decalsDsc = GetDecalsFromOverrideAsset();
					PluginStatus.ResetElementToDecalsMap(currentElement.Id, decalsDsc.Select(d => d.Id).ToHashSet());

					if (face as PlanarFace is not null)
					{
						ExportPlanarDecals(decalsDsc, face as PlanarFace);
					}
					else if (face as CylindricalFace is not null)
					{
						ExportCylindricalDecals(decalsDsc, face as CylindricalFace);
					}
				}
				catch
				{}
			}
			return RenderNodeAction.Proceed;
		}
		public void OnFaceEnd(FaceNode node)
		{
		}
		/// <summary>
		/// Pushes the transform for an entered instance onto both stacks. Outside grouped mode, the
		/// world transform is parent times instance. In grouped mode every instance also records a
		/// location: either the world origin with a zero quaternion, or, with
		/// D5AcalculateLocalOrigin, a reference point and rotation. In that second case the pushed
		/// transform also removes the recorded rotation and position.
		/// </summary>
		public RenderNodeAction OnInstanceBegin(InstanceNode node)
		{
			if (PluginStatus.D5AgroupFolder is not null)
			{
				if (PluginStatus.D5AcalculateLocalOrigin)
				{
					Transform t = node.GetTransform();
					// currentElement.Location must be a LocationPoint here. Its point is mapped
					// through the inverse instance transform and then the world transform, which
					// already contains that instance transform, so in effect only the parent
					// transform is applied to give pv.
					XYZ locationPoint = (currentElement.Location as LocationPoint).Point;
					XYZ boxReference = null;
					bool isplanting = false;

					correctedD5Apoint = null;

					// Planting or entourage family instances whose FAMILY_WORK_PLANE_BASED
					// parameter equals 4 use a fast bounding-box reference and later set
					// correctedD5Apoint. Other elements use the full bounding-box reference only
					// when IsMoreThanVersion("2.4") is false; otherwise pv is used.
					if (currentElement.Category.Name == PluginStatus.GetForbiddenCategoryName("Planting") || currentElement.Category.Name == PluginStatus.GetForbiddenCategoryName("Entourage"))
					{
						if (currentElement as FamilyInstance is not null)
						{
							FamilyInstance familyInstance = currentElement as FamilyInstance;
							
							if (familyInstance.Symbol.Family.get_Parameter(BuiltInParameter.FAMILY_WORK_PLANE_BASED).AsInteger() == 4)
							{
								boxReference = PluginStatus.ComputeFastBoundingBoxReference(currentElement);
								isplanting = true;
							}
						}
					}

					if (!isplanting && !PluginStatus.IsMoreThanVersion("2.4"))
					{
						boxReference = PluginStatus.ComputeBoundingBoxReference(currentElement);
					}
					
					Transform worldTransform = transformationStack.Peek().Multiply(t);
					XYZ pv = PluginStatus.TransformPoint(PluginStatus.TransformPoint(locationPoint, t.Inverse), worldTransform);
					XYZ worldBoxReference = null;
					if (boxReference is not null) 
					{ 
						worldBoxReference = PluginStatus.TransformPoint(PluginStatus.TransformPoint(boxReference, t.Inverse), worldTransform);
					}

					// The ZYX Euler angles of the world transform, in degrees, are undone by
					// rotations about X, Y and Z at pv. Combined with the inverse translation to
					// pv, these rotations form the pushed transform, while the angles are also
					// stored as a quaternion.
					double[] eulerAngles = LightExtractor.RotationToEulerAnglesDegree(worldTransform, EulerAngleOrder.ZYX);

					Transform t1 = Transform.CreateRotationAtPoint(XYZ.BasisX, Math.PI * (-eulerAngles[0]) / 180, pv);
					Transform t2 = Transform.CreateRotationAtPoint(XYZ.BasisY, Math.PI * (-eulerAngles[1]) / 180, pv);
					Transform t3 = Transform.CreateRotationAtPoint(XYZ.BasisZ, Math.PI * (-eulerAngles[2]) / 180, pv);
					transformationStack.Push(Transform.CreateTranslation(pv).Inverse.Multiply(t1).Multiply(t2).Multiply(t3).Multiply(worldTransform));

					double[] q = LightExtractor.ToQuaternion(eulerAngles);
					if (worldBoxReference is not null)
					{
						// Locations are stored as Y, X, Z, like the other exported coordinates. A
						// planting instance also sets correctedD5Apoint to the reference point it
						// was measured from, for OnPolymesh to subtract.
						PluginStatus.AddToD5AgroupLocations((float)worldBoxReference.Y, (float)worldBoxReference.X, (float)worldBoxReference.Z, (float)q[0], (float)q[1], (float)q[2], (float)q[3]);
						if (isplanting) 
						{
							correctedD5Apoint = boxReference;
						}
					}
					else
					{
						PluginStatus.AddToD5AgroupLocations((float)pv.Y, (float)pv.X, (float)pv.Z, (float)q[0], (float)q[1], (float)q[2], (float)q[3]);
						if (isplanting)
						{
							correctedD5Apoint = locationPoint;
						}
					}
				}
				else
				{
					Transform tv = transformationStack.Peek().Multiply(node.GetTransform());
					PluginStatus.AddToD5AgroupLocations((float)tv.Origin.Y, (float)tv.Origin.X, (float)tv.Origin.Z, 0, 0, 0, 0);
					transformationStack.Push(tv);
				}
			}
			else
			{
				transformationStack.Push(transformationStack.Peek().Multiply(node.GetTransform()));
			}	
			// transformationStackSep gets the instance's own transform, not the product;
			// ExportPlanarDecals inverts it.
			transformationStackSep.Push(node.GetTransform());
			return RenderNodeAction.Proceed;
		}
		/// <summary>
		/// Pops both stacks, so it must pair with every OnInstanceBegin that pushed.
		/// </summary>
		public void OnInstanceEnd(InstanceNode node)
		{
			this.transformationStack.Pop();
			transformationStackSep.Pop();
		}
		/// <summary>
		/// Enters a linked document and relies on currentElement being the link instance. The first
		/// time a top-level link is entered, its earlier records are removed from PluginStatus.
		/// Then the link id, the combined transform and a finder for the linked document stay
		/// current until OnLinkEnd.
		/// </summary>
		public RenderNodeAction OnLinkBegin(LinkNode node)
		{
			if (!alreadyLinked.Contains(currentElement.Id) && linkedElementStack.Count == 0)
			{
				PluginStatus.RemoveLink(currentElement.Id);
			}

			alreadyLinked.Add(currentElement.Id);
			linkedElementStack.Push(currentElement.Id);
			transformationStack.Push(this.transformationStack.Peek().Multiply(node.GetTransform()));
			materialFinder = new MaterialFinder(PluginStatus.CurrentServiceApplication, node.GetDocument());
			materialFinder_linkId = currentElement.Id;
			return RenderNodeAction.Proceed;
		}
		/// <summary>
		/// Restores the host finder and pops the link id and transform. transformationStackSep is
		/// left alone, because OnLinkBegin did not push onto it.
		/// </summary>
		public void OnLinkEnd(LinkNode node)
		{
			transformationStack.Pop();
			linkedElementStack.Pop();
			materialFinder = default_materialFinder;
			materialFinder_linkId = null;
		}
		public void OnLight(LightNode node)
		{
		}
		/// <summary>
		/// Writes each used material that has cached data into the model: as individual properties
		/// for the newer material format, or as an XML string for MAT_V1. textureItems is cleared
		/// first, so after this call it lists only the textures referenced here, which ExportToD5a
		/// then copies.
		/// </summary>
		private unsafe void WriteLibraryMaterials()
		{
			textureItems.Clear();
			var originalCulture = Thread.CurrentThread.CurrentCulture;
			// MAT_V1 switches the thread to the invariant culture so that numbers in the XML use
			// '.' as the decimal separator; the original culture is restored at the end.
			if (PluginStatus.GlobalMATVersion == D5MaterialVersion.MAT_V1)
			{
				Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			}
			foreach (ElementId eId in materials)
			{
				if (matCache.ContainsKey(eId))
				{
					MaterialExtractData extractData = matCache[eId];
					if (PluginStatus.GlobalMATVersion != D5MaterialVersion.MAT_V1)
					{
						string materialKey = extractData.MaterialId;
						// Entries with a Material show their group name and others show their
						// Name. With legacy ids, the key is V1GroupName and it also serves as the
						// display name.
						string displayName = extractData.Material is null ? extractData.Name : extractData.GroupName;
						if (PluginStatus.UseLegacyMaterialId)
						{
							materialKey = extractData.V1GroupName;
							displayName = materialKey;
						}
						D5Plugin.D5AddMaterial(model, materialKey);

						D5Plugin.D5SetMaterialType(model, materialKey, extractData.d5MaterialType);

						// ConsistentColors drops the diffuse texture, leaving only the color.
						if (extractData.TexturePath is not null && !Setting.ConsistentColors)
						{
							D5Plugin.D5SetMaterialStringProperty(model, materialKey, "Diffuse Map", HandleTexturePath(extractData.TexturePath));

						}
						else
						{
							D5Plugin.D5RemoveMaterialProperty(model, materialKey, "Diffuse Map");
						}
						// The diffuse color is written as #RRGGBB from the first three bytes;
						// alpha is not used. Example: bytes 255, 128, 0 give #FF8000.
						D5Plugin.D5SetMaterialStringProperty(model, materialKey, "Diffuse (Color)", "#" + extractData.DiffuseColor[0].ToString("X2") + extractData.DiffuseColor[1].ToString("X2") + extractData.DiffuseColor[2].ToString("X2"));
						D5Plugin.D5SetMaterialStringProperty(model, materialKey, "name", displayName);
						// The property receives 1 minus the stored Opacity, so a stored 0.25 is
						// written as 0.75.
						D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Opacity ", 1 - extractData.Opacity);
						// Emission is switched on only for a non-zero strength. A pure white
						// emissive color is replaced by the color temperature; any other color is
						// written and the temperature property removed.
						if (extractData.EmissiveStrength != 0)
						{
							D5Plugin.D5SetMaterialIntProperty(model, materialKey, "EmissiveSwitcher", 1);
							D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Light", extractData.EmissiveStrength);
							string emissive = "#" + extractData.EmissiveColor[0].ToString("X2") + extractData.EmissiveColor[1].ToString("X2") + extractData.EmissiveColor[2].ToString("X2");
							if (emissive == "#FFFFFF")
							{
								D5Plugin.D5RemoveMaterialProperty(model, materialKey, "Emissive Color");
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "EmissiveTemperature", extractData.EmissiveTemperature);
							}
							else
							{
								D5Plugin.D5RemoveMaterialProperty(model, materialKey, "EmissiveTemperature");
								D5Plugin.D5SetMaterialStringProperty(model, materialKey, "Emissive Color", emissive);
							}
							// InVisable is 1 only for emissive materials with Opacity below 1;
							// non-emissive materials always get 0.
							if (extractData.Opacity < 1)
							{
								D5Plugin.D5SetMaterialIntProperty(model, materialKey, "InVisable", 1);
							}
							else
							{
								D5Plugin.D5SetMaterialIntProperty(model, materialKey, "InVisable", 0);
							}
						}
						else
						{
							D5Plugin.D5SetMaterialIntProperty(model, materialKey, "EmissiveSwitcher", 0);
							D5Plugin.D5SetMaterialIntProperty(model, materialKey, "InVisable", 0);
						}
						D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Roughness Map (opacity)", extractData.Roughness);
						D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Normal Map (opacity)", extractData.BumpAmount);
						D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Metallic", extractData.Metallic);
						D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Specular", extractData.Specular);
						// Each secondary map is placed relative to the diffuse mapping. Tiling is
						// the diffuse scale over the map scale, the U offset is 1 minus the
						// wrapped offset difference in map tiles, and the V offset comes from the
						// TransformVOffset helper. Example: diffuse scale 100, map scale 50 and
						// equal offsets give tiling 2, U offset 1 and V offset 0.
						if (extractData.RoughnessTexturePath is not null)
						{
							double tilingU = extractData.RealWorldScale.X / extractData.RoughnessRealWorldScale.X;
							double tilingV = extractData.RealWorldScale.Y / extractData.RoughnessRealWorldScale.Y;
							double moveU = 1 - ShiftTo01((extractData.RoughnessRealWorldOffset.X - extractData.RealWorldOffset.X) / extractData.RoughnessRealWorldScale.X);
							double moveV = TransformVOffsetRoughness(extractData);
							D5Plugin.D5SetMaterialStringProperty(model, materialKey, "Roughness Map", HandleTexturePath(extractData.RoughnessTexturePath));
							// Because && binds tighter than ||, the local UV settings are written
							// when the tilings differ or when the offsets are not one of the
							// corner pairs (0,0), (1,1), (0,1) and (1,0). In the example above the
							// tilings match and (1,0) is a corner, so none are written.
							if (tilingU != tilingV || (moveU != 0 || moveV != 0) && (moveU != 1 || moveV != 1) && (moveU != 0 || moveV != 1) && (moveU != 1 || moveV != 0))
							{
								D5Plugin.D5SetMaterialIntProperty(model, materialKey, "Local_UV_R", 1);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Utiling_R", (float)tilingU);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Vtiling_R", (float)tilingV);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Xmove_R", (float)moveU);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Ymove_R", (float)moveV);
							}
						}
						else
						{
							D5Plugin.D5RemoveMaterialProperty(model, materialKey, "Roughness Map");
						}
						// The specular, bump and mask maps below follow the roughness rules, each
						// with its own scale, offset and property suffix (_S, _N, _T). A missing
						// map path removes the property.
						if (extractData.SpecularTexturePath is not null)
						{
							double tilingU = extractData.RealWorldScale.X / extractData.SpecularRealWorldScale.X;
							double tilingV = extractData.RealWorldScale.Y / extractData.SpecularRealWorldScale.Y;
							double moveU = 1 - ShiftTo01((extractData.SpecularRealWorldOffset.X - extractData.RealWorldOffset.X) / extractData.SpecularRealWorldScale.X);
							double moveV = TransformVOffsetSpecular(extractData);
							D5Plugin.D5SetMaterialStringProperty(model, materialKey, "SpecularMap", HandleTexturePath(extractData.SpecularTexturePath));
							if (tilingU != tilingV || (moveU != 0 || moveV != 0) && (moveU != 1 || moveV != 1) && (moveU != 0 || moveV != 1) && (moveU != 1 || moveV != 0))
							{
								D5Plugin.D5SetMaterialIntProperty(model, materialKey, "Local_UV_S", 1);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Utiling_S", (float)tilingU);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Vtiling_S", (float)tilingV);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Xmove_S", (float)moveU);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Ymove_S", (float)moveV);
							}
						}
						else
						{
							D5Plugin.D5RemoveMaterialProperty(model, materialKey, "SpecularMap");
						}
						if (extractData.BumpTexturePath is not null)
						{
							double tilingU = extractData.RealWorldScale.X / extractData.BumpRealWorldScale.X;
							double tilingV = extractData.RealWorldScale.Y / extractData.BumpRealWorldScale.Y;
							double moveU = 1 - ShiftTo01((extractData.BumpRealWorldOffset.X - extractData.RealWorldOffset.X) / extractData.BumpRealWorldScale.X);
							double moveV = TransformVOffsetBump(extractData);
							D5Plugin.D5SetMaterialStringProperty(model, materialKey, "Normal Map One", HandleTexturePath(extractData.BumpTexturePath));
							if (tilingU != tilingV || (moveU != 0 || moveV != 0) && (moveU != 1 || moveV != 1) && (moveU != 0 || moveV != 1) && (moveU != 1 || moveV != 0))
							{
								D5Plugin.D5SetMaterialIntProperty(model, materialKey, "Local_UV_N", 1);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Utiling_N", (float)tilingU);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Vtiling_N", (float)tilingV);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Xmove_N", (float)moveU);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Ymove_N", (float)moveV);
							}
						}
						else
						{
							D5Plugin.D5RemoveMaterialProperty(model, materialKey, "Normal Map One");
						}
						if (extractData.MaskTexturePath is not null)
						{
							double tilingU = extractData.RealWorldScale.X / extractData.MaskRealWorldScale.X;
							double tilingV = extractData.RealWorldScale.Y / extractData.MaskRealWorldScale.Y;
							double moveU = 1 - ShiftTo01((extractData.MaskRealWorldOffset.X - extractData.RealWorldOffset.X) / extractData.MaskRealWorldScale.X);
							double moveV = TransformVOffsetMask(extractData);
							D5Plugin.D5SetMaterialStringProperty(model, materialKey, "OpacityMap", HandleTexturePath(extractData.MaskTexturePath));
							if (tilingU != tilingV || (moveU != 0 || moveV != 0) && (moveU != 1 || moveV != 1) && (moveU != 0 || moveV != 1) && (moveU != 1 || moveV != 0))
							{
								D5Plugin.D5SetMaterialIntProperty(model, materialKey, "Local_UV_T", 1);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Utiling_T", (float)tilingU);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Vtiling_T", (float)tilingV);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Xmove_T", (float)moveU);
								D5Plugin.D5SetMaterialFloatProperty(model, materialKey, "Ymove_T", (float)moveV);
							}
						}
						else
						{
							D5Plugin.D5RemoveMaterialProperty(model, materialKey, "OpacityMap");
						}
					}

					// The MAT_V1 XML uses the inverse ratio for Width and Height, map scale over
					// diffuse scale. It sets UseExplicitTransformation to false only for equal
					// sizes with a corner offset pair. The diffuse texture always has unit size
					// and zero offsets.
					string matString = "";
					if (PluginStatus.GlobalMATVersion == D5MaterialVersion.MAT_V1)
					{
						using (StringWriter StrWtr = new StringWriter())
						{
							StrWtr.Write("<Material>");
							StrWtr.Write("<Name>DEFAULT</Name>");
							StrWtr.Write("<Type>Custom</Type>");
							StrWtr.Write("<Opacity >" + extractData.Opacity.ToString("0.00") + "</Opacity >");
							StrWtr.Write("<DiffuseColor>#" + extractData.DiffuseColor[0].ToString("X2") + extractData.DiffuseColor[1].ToString("X2") + extractData.DiffuseColor[2].ToString("X2") + "</DiffuseColor>");
							StrWtr.Write("<EmissiveColor>#" + extractData.EmissiveColor[0].ToString("X2") + extractData.EmissiveColor[1].ToString("X2") + extractData.EmissiveColor[2].ToString("X2") + "</EmissiveColor>");
							StrWtr.Write("<EmissiveStrength>" + extractData.EmissiveStrength.ToString("0.00") + "</EmissiveStrength>");
							StrWtr.Write("<TintColor>#FFFFFF</TintColor>");
							StrWtr.Write($"<Roughness>{extractData.Roughness}</Roughness>");
							StrWtr.Write("<BumpAmount>" + extractData.BumpAmount.ToString("0.00") + "</BumpAmount>");
							StrWtr.Write("<Metallic>" + extractData.Metallic.ToString("0.00") + "</Metallic>");
							StrWtr.Write("<Specular>" + extractData.Specular.ToString("0.00") + "</Specular>");
							StrWtr.Write("<IndexOfRefraction>1.52</IndexOfRefraction>");
							StrWtr.Write($"<IsSolidGlass>{extractData.IsSolidGlass}</IsSolidGlass>");
							StrWtr.Write("<TextureWidth>1.00</TextureWidth>");
							StrWtr.Write("<TextureHeight>1.00</TextureHeight>");
							if (extractData.TexturePath is not null && !Setting.ConsistentColors)
							{
								StrWtr.Write("<DiffuseTexture>");
								StrWtr.Write("<Filepath>" + HandleTexturePath(extractData.TexturePath) + "</Filepath>");
								StrWtr.Write("<Brightness>1.0</Brightness>");
								StrWtr.Write("<IsInverted>false</IsInverted>");
								StrWtr.Write("<UseExplicitTransformation>false</UseExplicitTransformation>");
								StrWtr.Write("<Width>1.00</Width>");
								StrWtr.Write("<Height>1.00</Height>");
								StrWtr.Write("<U_Offset>0.0</U_Offset>");
								StrWtr.Write("<V_Offset>0.0</V_Offset>");
								StrWtr.Write("<Rotation>0.0</Rotation>");
								StrWtr.Write("</DiffuseTexture>");
							}
							if (extractData.RoughnessTexturePath is not null)
							{
								double sizeU = extractData.RoughnessRealWorldScale.X / extractData.RealWorldScale.X;
								double sizeV = extractData.RoughnessRealWorldScale.Y / extractData.RealWorldScale.Y;
								double moveU = 1 - ShiftTo01((extractData.RoughnessRealWorldOffset.X - extractData.RealWorldOffset.X) / extractData.RoughnessRealWorldScale.X);
								double moveV = TransformVOffsetRoughness(extractData);
								bool useExplicitTransformation = true;
								if (sizeU == sizeV)
								{
									if ((moveU == 0 && moveV == 0) || (moveU == 1 && moveV == 1) || (moveU == 0 && moveV == 1) || (moveU == 1 && moveV == 0)) { useExplicitTransformation = false; }
								}
								StrWtr.Write("<RoughnessTexture>");
								StrWtr.Write("<Filepath>" + HandleTexturePath(extractData.RoughnessTexturePath) + "</Filepath>");
								StrWtr.Write("<Brightness>1.0</Brightness>");
								StrWtr.Write("<IsInverted>false</IsInverted>");
								if (useExplicitTransformation)
								{
									StrWtr.Write("<UseExplicitTransformation>true</UseExplicitTransformation>");
								}
								else
								{
									StrWtr.Write("<UseExplicitTransformation>false</UseExplicitTransformation>");
								}
								StrWtr.Write($"<Width>{sizeU}</Width>");
								StrWtr.Write($"<Height>{sizeV}</Height>");
								StrWtr.Write($"<U_Offset>{moveU}</U_Offset>");
								StrWtr.Write($"<V_Offset>{moveV}</V_Offset>");
								StrWtr.Write("<Rotation>0.0</Rotation>");
								StrWtr.Write("</RoughnessTexture>");
							}
							if (extractData.SpecularTexturePath is not null)
							{
								double sizeU = extractData.SpecularRealWorldScale.X / extractData.RealWorldScale.X;
								double sizeV = extractData.SpecularRealWorldScale.Y / extractData.RealWorldScale.Y;
								double moveU = 1 - ShiftTo01((extractData.SpecularRealWorldOffset.X - extractData.RealWorldOffset.X) / extractData.SpecularRealWorldScale.X);
								double moveV = TransformVOffsetSpecular(extractData);
								bool useExplicitTransformation = true;
								if (sizeU == sizeV)
								{
									if ((moveU == 0 && moveV == 0) || (moveU == 1 && moveV == 1) || (moveU == 0 && moveV == 1) || (moveU == 1 && moveV == 0)) { useExplicitTransformation = false; }
								}
								StrWtr.Write("<SpecularTexture>");
								StrWtr.Write("<Filepath>" + HandleTexturePath(extractData.SpecularTexturePath) + "</Filepath>");
								StrWtr.Write("<Brightness>1.0</Brightness>");
								StrWtr.Write("<IsInverted>false</IsInverted>");
								if (useExplicitTransformation)
								{
									StrWtr.Write("<UseExplicitTransformation>true</UseExplicitTransformation>");
								}
								else
								{
									StrWtr.Write("<UseExplicitTransformation>false</UseExplicitTransformation>");
								}
								StrWtr.Write($"<Width>{sizeU}</Width>");
								StrWtr.Write($"<Height>{sizeV}</Height>");
								StrWtr.Write($"<U_Offset>{moveU}</U_Offset>");
								StrWtr.Write($"<V_Offset>{moveV}</V_Offset>");
								StrWtr.Write("<Rotation>0.0</Rotation>");
								StrWtr.Write("</SpecularTexture>");
							}
							if (extractData.BumpTexturePath is not null)
							{
								double sizeU = extractData.BumpRealWorldScale.X / extractData.RealWorldScale.X;
								double sizeV = extractData.BumpRealWorldScale.Y / extractData.RealWorldScale.Y;
								double moveU = 1 - ShiftTo01((extractData.BumpRealWorldOffset.X - extractData.RealWorldOffset.X) / extractData.BumpRealWorldScale.X);
								double moveV = TransformVOffsetBump(extractData);
								bool useExplicitTransformation = true;
								if (sizeU == sizeV)
								{
									if ((moveU == 0 && moveV == 0) || (moveU == 1 && moveV == 1) || (moveU == 0 && moveV == 1) || (moveU == 1 && moveV == 0)) { useExplicitTransformation = false; }
								}
								StrWtr.Write("<BumpTexture>");
								StrWtr.Write("<Filepath>" + HandleTexturePath(extractData.BumpTexturePath) + "</Filepath>");
								StrWtr.Write("<Brightness>1.0</Brightness>");
								StrWtr.Write("<IsInverted>false</IsInverted>");
								if (useExplicitTransformation)
								{
									StrWtr.Write("<UseExplicitTransformation>true</UseExplicitTransformation>");
								}
								else
								{
									StrWtr.Write("<UseExplicitTransformation>false</UseExplicitTransformation>");
								}
								StrWtr.Write($"<Width>{sizeU}</Width>");
								StrWtr.Write($"<Height>{sizeV}</Height>");
								StrWtr.Write($"<U_Offset>{moveU}</U_Offset>");
								StrWtr.Write($"<V_Offset>{moveV}</V_Offset>");
								StrWtr.Write("<Rotation>0.0</Rotation>");
								StrWtr.Write("</BumpTexture>");
							}
							if (extractData.MaskTexturePath is not null)
							{
								double sizeU = extractData.MaskRealWorldScale.X / extractData.RealWorldScale.X;
								double sizeV = extractData.MaskRealWorldScale.Y / extractData.RealWorldScale.Y;
								double moveU = 1 - ShiftTo01((extractData.MaskRealWorldOffset.X - extractData.RealWorldOffset.X) / extractData.MaskRealWorldScale.X);
								double moveV = TransformVOffsetMask(extractData);
								bool useExplicitTransformation = true;
								if (sizeU == sizeV)
								{
									if ((moveU == 0 && moveV == 0) || (moveU == 1 && moveV == 1) || (moveU == 0 && moveV == 1) || (moveU == 1 && moveV == 0)) { useExplicitTransformation = false; }
								}
								StrWtr.Write("<MaskTexture>");
								StrWtr.Write("<Filepath>" + HandleTexturePath(extractData.MaskTexturePath) + "</Filepath>");
								StrWtr.Write("<Brightness>1.0</Brightness>");
								StrWtr.Write("<IsInverted>false</IsInverted>");
								if (useExplicitTransformation)
								{
									StrWtr.Write("<UseExplicitTransformation>true</UseExplicitTransformation>");
								}
								else
								{
									StrWtr.Write("<UseExplicitTransformation>false</UseExplicitTransformation>");
								}
								StrWtr.Write($"<Width>{sizeU}</Width>");
								StrWtr.Write($"<Height>{sizeV}</Height>");
								StrWtr.Write($"<U_Offset>{moveU}</U_Offset>");
								StrWtr.Write($"<V_Offset>{moveV}</V_Offset>");
								StrWtr.Write("<Rotation>0.0</Rotation>");
								StrWtr.Write("</MaskTexture>");
							}
							StrWtr.Write("</Material>");
							matString = StrWtr.ToString();
						}
					}

					if (PluginStatus.GlobalMATVersion == D5MaterialVersion.MAT_V1)
					{
						// MAT_V1 materials are added under their V1 group name, or under Name when
						// no Material is attached; this is the same key OnPolymesh gave their
						// triangles.
						D5Plugin.AddMaterial(model, extractData.Material is null ? extractData.Name : extractData.V1GroupName, matString);
					}
				}
			}

			if (PluginStatus.GlobalMATVersion == D5MaterialVersion.MAT_V1)
			{
				Thread.CurrentThread.CurrentCulture = originalCulture;
			}
		}
		/// <summary>
		/// Returns the texture reference to store in a material. A live sync without an export
		/// proxy uses the source path directly, and an empty path becomes null. Otherwise the
		/// texture is registered in textureItems and a flat file name inside the archive is
		/// returned. The first path with a given file name keeps it, and a different path with the
		/// same name, compared without case, gets a counter. Example: a\wood.jpg gives wood.jpg,
		/// b\Wood.jpg then gives Wood_2.jpg, and a\WOOD.JPG gives wood.jpg again.
		/// </summary>
		private string HandleTexturePath(string texturePath)
		{
			if (exportType == ExportType.Sync && (proxyMode == ProxyMode.Deactivated || (proxyMode == ProxyMode.Activated && !PluginStatus.UseExportProxy)))
			{
				if (texturePath == "")
				{
					return null;
				}

				return texturePath;
			}
			else
			{
				// Forward slashes become backslashes before comparison, so both spellings of a
				// path count as the same file.
				texturePath = texturePath.Replace('/', '\\');
				string originalFileName = Path.GetFileName(texturePath).ToLower();
				if (textureItems.ContainsKey(originalFileName))
				{
					bool samePathFound = false;
					foreach (var item in textureItems[originalFileName])
					{
						if (item.OriginalPath.ToLower().Equals(texturePath.ToLower()))
						{
							samePathFound = true;
							return item.NumberedName;
						}
					}
					if (!samePathFound)
					{
						int itemCount = textureItems[originalFileName].Count;
						string directory = Path.GetDirectoryName(texturePath);
						string filename = Path.GetFileNameWithoutExtension(texturePath);
						string extension = Path.GetExtension(texturePath);
						string filenameWithCounter = String.Format("{0}_{1}{2}", filename, itemCount + 1, extension);
						textureItems[originalFileName].Add(new TextureItem() { OriginalPath = texturePath, NumberedPath = directory + "\\" + filenameWithCounter, NumberedName = filenameWithCounter });
						return textureItems[originalFileName].Last().NumberedName;
					}
				}
				else
				{
					textureItems.Add(originalFileName, new List<TextureItem>() { new TextureItem() { OriginalPath = texturePath, NumberedPath = texturePath, NumberedName = Path.GetFileName(texturePath) } });
					return textureItems[originalFileName].Last().NumberedName;
				}
			}
			return null;
		}
		/// <summary>
		/// Copies MaterialExtractor's static fields into a new record, so it must be called right
		/// after the Extract call for the same material. MaterialId is the group name when
		/// UseMaterialV2NameAsId is set and matId otherwise. V1GroupName joins the group name and
		/// MaterialExtractor.UniqueString with " | ".
		/// </summary>
		private MaterialExtractData BuildMatData(Material material, Asset renderAsset, string groupName, string matId)
		{
			return new MaterialExtractData
			{
				Material = material,
				RenderAsset = renderAsset,
				MaterialId = PluginStatus.UseMaterialV2NameAsId ? groupName : matId,
				GroupName = groupName,
				V1GroupName = groupName + " | " + MaterialExtractor.UniqueString,
				d5MaterialType = MaterialExtractor.d5MaterialType,
				RealWorldScale = MaterialExtractor.RealWorldScale,
				DiffuseColor = MaterialExtractor.DiffuseColor,
				Opacity = MaterialExtractor.Opacity,
				TexturePath = MaterialExtractor.TexturePath,
				RealWorldOffset = MaterialExtractor.RealWorldOffset,
				RealWorldRotation = MaterialExtractor.RealWorldRotation,
				Roughness = MaterialExtractor.Roughness,
				BumpAmount = MaterialExtractor.BumpAmount,
				Metallic = MaterialExtractor.Metallic,
				Specular = MaterialExtractor.Specular,
				EmissiveStrength = MaterialExtractor.EmissiveStrength,
				EmissiveColor = MaterialExtractor.EmissiveColor,
				EmissiveTemperature = MaterialExtractor.EmissiveTemperature,
				IndexOfRefraction = MaterialExtractor.IndexOfRefraction,
				IsSolidGlass = MaterialExtractor.IsSolidGlass,
				BumpTexturePath = MaterialExtractor.BumpTexturePath,
				RoughnessTexturePath = MaterialExtractor.RoughnessTexturePath,
				SpecularTexturePath = MaterialExtractor.SpecularTexturePath,
				MaskTexturePath = MaterialExtractor.MaskTexturePath,
				MetalTexturePath = MaterialExtractor.MetalTexturePath,
				BumpRealWorldScale = MaterialExtractor.BumpRealWorldScale,
				RoughnessRealWorldScale = MaterialExtractor.RoughnessRealWorldScale,
				SpecularRealWorldScale = MaterialExtractor.SpecularRealWorldScale,
				MaskRealWorldScale = MaterialExtractor.MaskRealWorldScale,
				MetalRealWorldScale = MaterialExtractor.MetalRealWorldScale,
				BumpRealWorldOffset = MaterialExtractor.BumpRealWorldOffset,
				RoughnessRealWorldOffset = MaterialExtractor.RoughnessRealWorldOffset,
				SpecularRealWorldOffset = MaterialExtractor.SpecularRealWorldOffset,
				MaskRealWorldOffset = MaterialExtractor.MaskRealWorldOffset,
				MetalRealWorldOffset = MaterialExtractor.MetalRealWorldOffset
			};
		}
		/// <summary>
		/// Caches extracted data for the current material, taken from the node's appearance or, if
		/// extraction fails, from an application appearance asset of the same name. With
		/// GroupByAsset, no ConsistentColors and an appearance asset element, the entry is named
		/// and keyed after the appearance asset, so materials sharing that asset share one output
		/// material. Otherwise it is named after the material itself. When both attempts fail,
		/// nothing is cached.
		/// </summary>
		private void GetMaterialRenderingAsset(Material material, MaterialNode node)
		{
			if (material is null)
			{
				return;
			}
			AppearanceAssetElement appearanceAssetElem = materialFinder.Get<AppearanceAssetElement>(material.AppearanceAssetId);
			Asset renderAsset = node.GetAppearance();
			if (renderAsset is null)
			{
				return;
			}
			if (MaterialExtractor.Extract(material, renderAsset.Name, renderAsset, Setting.ConsistentColors)) // use render appearance
			{
				if (Setting.GroupByAsset && !Setting.ConsistentColors && appearanceAssetElem is not null) // appearance asset
				{
					matCache.Add(currentMaterialId, BuildMatData(material, renderAsset, appearanceAssetElem.Name, appearanceAssetElem.Id.IntegerValue.ToString()));
				}
				else
				{
					matCache.Add(currentMaterialId, BuildMatData(material, renderAsset, material.Name, material.Id.IntegerValue.ToString()));
				}
			}
			else
			{
				// predefined asset
				if (this.predefAssets is null)
				{
					// The predefined asset list is built once per context. If loading throws
					// midway, the names added so far stay usable.
					this.predefAssets = new Dictionary<string, Asset>();
					try
					{
						IList<Asset> renderAssets = revitApp.GetAssets(AssetType.Appearance);
						foreach (Asset asset in renderAssets)
						{
							this.predefAssets.Add(asset.Name, asset);
						}
					}
					catch { }
				}
				if (this.predefAssets is not null && this.predefAssets.ContainsKey(renderAsset.Name))
				{
					renderAsset = this.predefAssets[renderAsset.Name];
					if (MaterialExtractor.Extract(material, renderAsset.Name, renderAsset, Setting.ConsistentColors))
					{
						if (Setting.GroupByAsset && !Setting.ConsistentColors && appearanceAssetElem is not null)
						{
							// The retry path names the group after the predefined asset and uses
							// the material's AppearanceAssetId as the id.
							matCache.Add(currentMaterialId, BuildMatData(material, renderAsset, renderAsset.Name, material.AppearanceAssetId.IntegerValue.ToString()));
						}
						else
						{
							matCache.Add(currentMaterialId, BuildMatData(material, renderAsset, material.Name, material.Id.IntegerValue.ToString()));
						}
					}
				}
			}
		}
		/// <summary>
		/// Wraps a value into [0, 1] by whole steps of 1. 0 and 1 themselves are kept, so the two
		/// are not merged. Examples: -0.25 gives 0.75, 2.5 gives 0.5, and 1 stays 1.
		/// </summary>
		private static double ShiftTo01(double val)
		{
			while (val < 0)
			{
				val += 1;
			}
			while (val > 1)
			{
				val -= 1;
			}
			return val;
		}
		/// <summary>
		/// Computes a map's V offset relative to the diffuse mapping, in map tiles: the offset
		/// difference over the map scale plus the scale difference over the map scale, wrapped into
		/// [0, 1]. Example: equal offsets, map scale 50 and diffuse scale 100 give -1, which wraps
		/// to 0. The Specular, Bump and Mask versions below apply the same formula to their own
		/// fields.
		/// </summary>
		private static double TransformVOffsetRoughness(MaterialExtractData extractData)
		{
			return ShiftTo01((extractData.RoughnessRealWorldOffset.Y - extractData.RealWorldOffset.Y) / extractData.RoughnessRealWorldScale.Y + (extractData.RoughnessRealWorldScale.Y - extractData.RealWorldScale.Y) / extractData.RoughnessRealWorldScale.Y);
		}
		private static double TransformVOffsetSpecular(MaterialExtractData extractData)
		{
			return ShiftTo01((extractData.SpecularRealWorldOffset.Y - extractData.RealWorldOffset.Y) / extractData.SpecularRealWorldScale.Y + (extractData.SpecularRealWorldScale.Y - extractData.RealWorldScale.Y) / extractData.SpecularRealWorldScale.Y);
		}
		private static double TransformVOffsetBump(MaterialExtractData extractData)
		{
			return ShiftTo01((extractData.BumpRealWorldOffset.Y - extractData.RealWorldOffset.Y) / extractData.BumpRealWorldScale.Y + (extractData.BumpRealWorldScale.Y - extractData.RealWorldScale.Y) / extractData.BumpRealWorldScale.Y);
		}
		private static double TransformVOffsetMask(MaterialExtractData extractData)
		{
			return ShiftTo01((extractData.MaskRealWorldOffset.Y - extractData.RealWorldOffset.Y) / extractData.MaskRealWorldScale.Y + (extractData.MaskRealWorldScale.Y - extractData.RealWorldScale.Y) / extractData.MaskRealWorldScale.Y);
		}
		/// <summary>
		/// Rotates (x, y) clockwise by radians about (cx, cy) in a Y-up frame. Example: a quarter
		/// turn moves (1, 0) about the origin to (0, -1).
		/// </summary>
		private static Vector RotateAround2DCW(double x, double y, double cx, double cy, double radians)
		{
			Vector point = new();
			double rsin = Math.Sin(radians);
			double rcos = Math.Cos(radians);
			point.X = cx + rcos * (x - cx) + rsin * (y - cy);
			point.Y = cy - rsin * (x - cx) + rcos * (y - cy);
			return point;
		}
		/// <summary>
		/// Follows the chain of override assets named "Decal" through each one's surface_material
		/// connection, collecting the element named by decalelementId. The chain stops at the first
		/// asset with another name. The list is then reversed so the last decal reached comes
		/// first, and the decal exporters let earlier decals hide later ones where they overlap.
		/// </summary>
		private Element[] GetDecalsFromOverrideAsset()
		{
			List<Element> decals = new List<Element>();
			Asset overrideAsset = currentOverrideAsset;
			while (overrideAsset is not null && overrideAsset.Name == "Decal")
			{
				AssetPropertyInteger decalElemIdProp = AppRevit.GetAssetProperty(overrideAsset, "decalelementId") as AssetPropertyInteger;
				Element decalElem = materialFinder.GetElement(decalElemIdProp.Value);
				decals.Add(decalElem);
				overrideAsset = AppRevit.GetAssetProperty(overrideAsset, "surface_material").GetConnectedProperty(0) as Asset;
			}
			decals.Reverse();
			return decals.ToArray();
		}
		/// <summary>
		/// Exports each decal on a planar face as the part that is still visible. The decal is
		/// projected into the face's polygon, clipped to the face and reduced by the decals already
		/// placed, then triangulated in face UV space and sent as its own node. The inverse of the
		/// instance's own transform is used for the projection.
		/// </summary>
		private unsafe void ExportPlanarDecals(Element[] decalsDsc, PlanarFace face)
		{
			List<List<IntPoint>> prevDecals = new List<List<IntPoint>>();
			List<IntPoint> facePoly = PlanarDecalHelper.GetPlanarFacePoly(face);
			Transform transform = transformationStack.Peek();
			Transform localInverse = transformationStackSep.Peek().Inverse;
			for (int i = 0; i < decalsDsc.Length; i++)
			{
				Element elem = decalsDsc[i];
				ElementType elemType = materialFinder.GetElement(elem.GetTypeId()) as ElementType;
				// Decal types without a diffuse map resource are skipped. A type whose diffuse
				// path is missing or empty throws below, which ends the loop for this face through
				// OnFaceBegin's catch.
				if (elemType is null || !elemType.RefersToExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalMap))
				{
					continue;
				}
				string texturePath = null;
				string bumpTexturePath = null;
				string maskTexturePath = null;
				try
				{
					ExternalResourceReference externalResRef = elemType.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalMap);
					if (externalResRef.HasValidDisplayPath())
					{
						texturePath = externalResRef.InSessionPath;
					}
				}
				catch
				{
				}
				try
				{
					ExternalResourceReference externalResRef = elemType.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalBumpMap);
					if (externalResRef.HasValidDisplayPath())
					{
						bumpTexturePath = externalResRef.InSessionPath;
					}
				}
				catch
				{
				}
				try
				{
					ExternalResourceReference externalResRef = elemType.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalCutOut);
					if (externalResRef.HasValidDisplayPath())
					{
						maskTexturePath = externalResRef.InSessionPath;
					}
				}
				catch
				{
				}
				if (texturePath is null || texturePath == "")
				{
					throw new Exception();
				}

				GeometryElement decalGeometry = DecalHelper.GetDecalGeometry(elem);
				List<IntPoint> decalPoly = PlanarDecalHelper.ProjectDecalPoly(face, elem, localInverse);

				if (decalPoly is not null)
				{
					// prevDecals grows with each placed area, which is why decal order matters.
					List<List<IntPoint>> results = ClipperHelper.Intersect(decalPoly, facePoly); // visible decal area
					results = ClipperHelper.Difference(results, prevDecals);
					prevDecals = ClipperHelper.Union(prevDecals, results);
					UV[] uvs = ClipperHelper.PolyToUVs(results);
					System.Numerics.Vector2[] triVertices = null;
					int[] triIndices = null;
					Triangulator.Triangulator.Triangulate(uvs.Select((UV uv) => new System.Numerics.Vector2((float)uv.U, (float)uv.V)).ToArray(), WindingOrder.CounterClockwise, out triVertices, out triIndices);

					PlanarDecalAxes decalAxes = new PlanarDecalAxes(decalGeometry, localInverse);

					float[] trian_posDataMega = new float[triVertices.Length * 3];

					float[] trian_uvDataMega = new float[triVertices.Length * 2];

					string meshId = currentElementIdString + "_" + meshIdCounter++;

					PluginStatus.AddToMeshDatabase(currentElementIdString, meshId);

					int posIndex = 0, uvIndex = 0;
					foreach (System.Numerics.Vector2 faceUV in triVertices)
					{
						// Points are evaluated on the face and lifted 0.001 internal units along
						// the face normal, off the surface; the cylindrical version lifts them
						// 0.01.
						XYZ pointOnFace = face.Evaluate(new UV(faceUV.X, faceUV.Y)) + face.FaceNormal.Normalize() * 0.001;
						trian_posDataMega[posIndex++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(pointOnFace.X);
						trian_posDataMega[posIndex++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(pointOnFace.Y);
						trian_posDataMega[posIndex++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(pointOnFace.Z);

						// The decal UV comes from projecting the lifted point onto the decal's own
						// axes, independent of the face's parameterization.
						UV decalUV = decalAxes.ProjectToUnit(pointOnFace);
						trian_uvDataMega[uvIndex++] = (float)decalUV.U;
						trian_uvDataMega[uvIndex++] = (float)decalUV.V;
					}

					// flip y regardless!
					for (int ii = 0; ii < trian_posDataMega.Length; ii++)
					{
						if (ii % 3 == 0)
						{
							trian_posDataMega[ii + 1] = trian_posDataMega[ii + 1] * (-1);
						}
					}

					long pos_count = 0;
					long uv_count = 0;

					float[] final_trian_posDataMega = new float[triIndices.Length * 3];
					float[] final_trian_uvDataMega = new float[triIndices.Length * 2];

					for (int j = 0; j < triIndices.Length; j++)
					{
						int zSlot = (triIndices[j] + 1) * 3 - 1;
						float x = trian_posDataMega[zSlot - 2];
						float y = trian_posDataMega[zSlot - 1];
						float z = trian_posDataMega[zSlot];
						final_trian_posDataMega[pos_count++] = x;
						final_trian_posDataMega[pos_count++] = y;
						final_trian_posDataMega[pos_count++] = z;

						int vSlot = (triIndices[j] + 1) * 2 - 1;
						float u = trian_uvDataMega[vSlot - 1];
						float v = trian_uvDataMega[vSlot];
						final_trian_uvDataMega[uv_count++] = u;
						final_trian_uvDataMega[uv_count++] = v;
					}

					float[] transformData = new float[]
					{
						(float)transform.BasisX.Y, (float)transform.BasisX.X, (float)transform.BasisX.Z, 0,
						-(float)transform.BasisY.Y, -(float)transform.BasisY.X, -(float)transform.BasisY.Z, 0,
						(float)transform.BasisZ.Y, (float)transform.BasisZ.X, (float)transform.BasisZ.Z, 0,
						(float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transform.Origin.Y), (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transform.Origin.X), (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transform.Origin.Z), 1
					};

					// The decal's output material is keyed by its type id. For MAT_V1 or legacy
					// ids, the name is the type name followed by the texture and mask file names.
					// Example: type Logo with logo.png and mask m.png gives Logo_logo.png_m.png.
					ElementId materialId = elemType.Id;
					string name = elemType.Name;
					string matId = materialId.IntegerValue.ToString();
					if (PluginStatus.GlobalMATVersion == D5MaterialVersion.MAT_V1 || PluginStatus.UseLegacyMaterialId)
					{
						name = elemType.Name + "_" + Path.GetFileName(texturePath);
						if (maskTexturePath is not null)
						{
							name += "_" + Path.GetFileName(maskTexturePath);
						}
						matId = name;
					}

					int numTri = triIndices.Length / 3;

					D5Plugin.D5BeginNodeHint(model, meshId, transformData, numTri, meshId);
					// No normals are passed for decal triangles.
					D5Plugin.MaxAddTriangles(model, PluginStatus.UseMaterialV2NameAsId ? name : matId, numTri, final_trian_posDataMega, null, final_trian_uvDataMega, CoordOrder.XYZ);
					D5Plugin.D5EndNode(model);

					materials.Add(materialId);
					// The decal material is cached once, with only the texture, bump and mask
					// paths set on top of what Extract(null, ...) leaves, so WriteLibraryMaterials
					// writes it like any other material.
					if (!matCache.ContainsKey(materialId))
					{
						MaterialExtractor.Extract(null, null, null, false);
						MaterialExtractData extractData = BuildMatData(null, null, null, null);
						extractData.MaterialId = PluginStatus.UseMaterialV2NameAsId ? name : matId;
						extractData.Name = name;
						extractData.V1GroupName = extractData.Name;
						extractData.TexturePath = texturePath;
						extractData.BumpTexturePath = bumpTexturePath;
						extractData.MaskTexturePath = maskTexturePath;
						matCache.Add(materialId, extractData);
					}

				}
			}
		}
		/// <summary>
		/// Builds a string key from all sixteen values, joined without separators. It is used only
		/// to compare transforms for equality in OnElementEnd.
		/// </summary>
		private static string FlattenTransform(float[] transform)
		{
			return transform[0].ToString() + transform[1].ToString() + transform[2].ToString() + transform[3].ToString() + transform[4].ToString() + transform[5].ToString() + transform[6].ToString() + transform[7].ToString() + transform[8].ToString() + transform[9].ToString() + transform[10].ToString() + transform[11].ToString() + transform[12].ToString() + transform[13].ToString() + transform[14].ToString() + transform[15].ToString();
		}
		/// <summary>
		/// Prefixes the element id with the ids of the enclosing link instances, innermost first,
		/// because a Stack enumerates from its top. Example: element 5 inside link 200 inside link
		/// 100 gives 200-100-5; outside any link it is just 5.
		/// </summary>
		private string GetElementIdStr(Element element)
		{
			StringBuilder sb = new StringBuilder();
			foreach (ElementId id in linkedElementStack)
			{
				sb.Append(id.ToString() + "-");
			}
			sb.Append(element.Id.ToString());
			return sb.ToString();
		}
		/// <summary>
		/// Cylindrical counterpart of ExportPlanarDecals. A decal may project as several pieces,
		/// each clipped to the face and to earlier decals. Empty polygons and empty pieces are
		/// dropped, and the remaining pieces are triangulated and joined into one node per decal.
		/// UVs are the face UVs normalized to the decal's UV bounds.
		/// </summary>
		private unsafe void ExportCylindricalDecals(Element[] decalsDsc, CylindricalFace face)
		{
			List<List<IntPoint>> prevDecals = new List<List<IntPoint>>();
			List<IntPoint> facePoly = CylindricalDecalHelper.GetCylindricalFacePoly(face);
			for (int i = 0; i < decalsDsc.Length; i++)
			{
				Element elem = decalsDsc[i];
				ElementType elemType = materialFinder.GetElement(elem.GetTypeId()) as ElementType;
				if (elemType is null || !elemType.RefersToExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalMap))
				{
					continue;
				}
				string texturePath = null;
				string bumpTexturePath = null;
				string maskTexturePath = null;
				try
				{
					ExternalResourceReference externalResRef = elemType.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalMap);
					if (externalResRef.HasValidDisplayPath())
					{
						texturePath = externalResRef.InSessionPath;
					}
				}
				catch
				{
				}
				try
				{
					ExternalResourceReference externalResRef = elemType.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalBumpMap);
					if (externalResRef.HasValidDisplayPath())
					{
						bumpTexturePath = externalResRef.InSessionPath;
					}
				}
				catch
				{
				}
				try
				{
					ExternalResourceReference externalResRef = elemType.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalCutOut);
					if (externalResRef.HasValidDisplayPath())
					{
						maskTexturePath = externalResRef.InSessionPath;
					}
				}
				catch
				{
				}
				if (texturePath is null || texturePath == "")
				{
					throw new Exception();
				}

				GeometryElement decalGeometry = DecalHelper.GetDecalGeometry(elem);
				List<List<List<IntPoint>>> decalPolys = CylindricalDecalHelper.ProjectDecalPolys(face, elem).Select((decalPoly) => ClipperHelper.Intersect(decalPoly, facePoly)).ToList(); // visible decal area

				decalPolys = decalPolys.Select((decalPoly) => ClipperHelper.Difference(decalPoly, prevDecals)).ToList();
				for (int ii = 0; ii < decalPolys.Count; ii++)
				{
					decalPolys[ii] = decalPolys[ii].Where((poly) => poly.Count > 0).ToList();
				}
				decalPolys = decalPolys.Where((poly) => poly.Count > 0).ToList();

				prevDecals = decalPolys.Aggregate(prevDecals, (merged, next) => ClipperHelper.Union(merged, next)).ToList();

				List<System.Numerics.Vector2> uvVertsAll = new List<System.Numerics.Vector2>();
				List<int> uvIdxsAll = new List<int>();

				foreach (var result in decalPolys)
				{
					UV[] uvs = ClipperHelper.PolyToUVs(result);
					System.Numerics.Vector2[] triVertices = null;
					int[] triIndices = null;
					Triangulator.Triangulator.Triangulate(uvs.Select((UV uv) => new System.Numerics.Vector2((float)uv.U, (float)uv.V)).ToArray(), WindingOrder.CounterClockwise, out triVertices, out triIndices);
					// Indices are offset by the number of vertices already collected, taken before
					// AddRange. Example: if the first piece has 4 vertices, index 0 of the second
					// piece becomes 4.
					uvIdxsAll.AddRange(triIndices.Select(idx => idx + uvVertsAll.Count));
					uvVertsAll.AddRange(triVertices);
				}

				UV[] decalSizeUVBound = CylindricalDecalHelper.GetDecalUVBound(face, decalGeometry);

				float[] trian_posDataMega = new float[uvVertsAll.Count * 3];

				float[] trian_uvDataMega = new float[uvVertsAll.Count * 2];

				string meshId = currentElementIdString + "_" + meshIdCounter++;

				PluginStatus.AddToMeshDatabase(currentElementIdString, meshId);

				int posIndex = 0, uvIndex = 0;
				foreach (System.Numerics.Vector2 faceUV in uvVertsAll)
				{
					UV point = new UV(faceUV.X, faceUV.Y);
					// The normal is computed at each point, since it varies across a cylindrical
					// face.
					XYZ pointOnFace = face.Evaluate(point) + face.ComputeNormal(point).Normalize() * 0.01;
					trian_posDataMega[posIndex++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(pointOnFace.X);
					trian_posDataMega[posIndex++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(pointOnFace.Y);
					trian_posDataMega[posIndex++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(pointOnFace.Z);

					// U and V are scaled so that the decal's UV bounds map to 0..1, with V
					// flipped. Example: bounds of 2 to 4 in U put U 3 at 0.5.
					trian_uvDataMega[uvIndex++] = (float)(faceUV.X - decalSizeUVBound[0].U) / (float)(decalSizeUVBound[1].U - decalSizeUVBound[0].U);
					trian_uvDataMega[uvIndex++] = 1 - (float)(faceUV.Y - decalSizeUVBound[0].V) / (float)(decalSizeUVBound[1].V - decalSizeUVBound[0].V);
				}

				// flip y regardless!
				for (int j = 0; j < trian_posDataMega.Length; j++)
				{
					if (j % 3 == 0)
					{
						trian_posDataMega[j + 1] = trian_posDataMega[j + 1] * (-1);
					}
				}

				int[] uvIdxsAllArr = uvIdxsAll.ToArray();

				long pos_count = 0;
				long uv_count = 0;

				float[] final_trian_posDataMega = new float[uvIdxsAllArr.Length * 3];
				float[] final_trian_uvDataMega = new float[uvIdxsAllArr.Length * 2];

				for (int j = 0; j < uvIdxsAllArr.Length; j++)
				{
					int zSlot = (uvIdxsAllArr[j] + 1) * 3 - 1;
					float x = trian_posDataMega[zSlot - 2];
					float y = trian_posDataMega[zSlot - 1];
					float z = trian_posDataMega[zSlot];
					final_trian_posDataMega[pos_count++] = x;
					final_trian_posDataMega[pos_count++] = y;
					final_trian_posDataMega[pos_count++] = z;

					int vSlot = (uvIdxsAllArr[j] + 1) * 2 - 1;
					float u = trian_uvDataMega[vSlot - 1];
					float v = trian_uvDataMega[vSlot];
					final_trian_uvDataMega[uv_count++] = u;
					final_trian_uvDataMega[uv_count++] = v;
				}

				Transform transform = transformationStack.Peek();

				float[] transformData = new float[]
				{
					(float)transform.BasisX.Y, (float)transform.BasisX.X, (float)transform.BasisX.Z, 0,
					-(float)transform.BasisY.Y, -(float)transform.BasisY.X, -(float)transform.BasisY.Z, 0,
					(float)transform.BasisZ.Y, (float)transform.BasisZ.X, (float)transform.BasisZ.Z, 0,
					(float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transform.Origin.Y), (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transform.Origin.X), (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transform.Origin.Z), 1
				};

				ElementId materialId = elemType.Id;
				string name = elemType.Name;
				string matId = materialId.IntegerValue.ToString();
				if (PluginStatus.GlobalMATVersion == D5MaterialVersion.MAT_V1 || PluginStatus.UseLegacyMaterialId)
				{
					name = elemType.Name + "_" + Path.GetFileName(texturePath);
					if (maskTexturePath is not null)
					{
						name += "_" + Path.GetFileName(maskTexturePath);
					}
					matId = name;
				}

				int numTri = uvIdxsAllArr.Length / 3;

				D5Plugin.D5BeginNodeHint(model, meshId, transformData, numTri, meshId);
				D5Plugin.MaxAddTriangles(model, PluginStatus.UseMaterialV2NameAsId ? name : matId, numTri, final_trian_posDataMega, null, final_trian_uvDataMega, CoordOrder.XYZ);
				D5Plugin.D5EndNode(model);

				materials.Add(materialId);
				if (!matCache.ContainsKey(materialId))
				{
					MaterialExtractor.Extract(null, null, null, false);
					MaterialExtractData extractData = BuildMatData(null, null, null, null);
					extractData.MaterialId = PluginStatus.UseMaterialV2NameAsId ? name : matId;
					extractData.Name = name;
					extractData.V1GroupName = extractData.Name;
					extractData.TexturePath = texturePath;
					extractData.BumpTexturePath = bumpTexturePath;
					extractData.MaskTexturePath = maskTexturePath;
					matCache.Add(materialId, extractData);
				}
			}
		}
		/// <summary>
		/// An element counts as a decal when it is not a FamilyInstance and its type refers to a
		/// DecalMap external resource.
		/// </summary>
		private bool IsDecal(Element elem)
		{
			if (elem is FamilyInstance)
			{
				return false;
			}
			ElementType elemType = materialFinder.GetElement(elem.GetTypeId()) as ElementType;
			if (elemType is null)
			{
				return false;
			}
			if (elemType.RefersToExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalMap))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// A decal is treated as cylindrical when its geometry holds exactly two arcs; any error
		/// counts as planar.
		/// </summary>
		private bool IsCylindricalDecal(Element elem)
		{
			try
			{
				return DecalHelper.GetDecalGeometry(elem).OfType<Arc>().Count() == 2;
			}
			catch 
			{
			}
			return false;
		}
		/// <summary>
		/// Exports a planar decal as one textured quad, without clipping against faces. The four
		/// corners are the origins of the four lines in the decal geometry. Any other count of
		/// lines, or a missing diffuse path, produces no output.
		/// </summary>
		private unsafe void ExportPlanarDecalNaive(Element decalElem)
		{
			ElementType elemType = materialFinder.GetElement(decalElem.GetTypeId()) as ElementType;
			if (elemType is null)
			{
				return;
			}
			string texturePath = null;
			string bumpTexturePath = null;
			string maskTexturePath = null;
			try
			{
				ExternalResourceReference externalResRef = elemType.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalMap);
				if (externalResRef.HasValidDisplayPath())
				{
					texturePath = externalResRef.InSessionPath;
				}
			}
			catch
			{
			}
			try
			{
				ExternalResourceReference externalResRef = elemType.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalBumpMap);
				if (externalResRef.HasValidDisplayPath())
				{
					bumpTexturePath = externalResRef.InSessionPath;
				}
			}
			catch
			{
			}
			try
			{
				ExternalResourceReference externalResRef = elemType.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalCutOut);
				if (externalResRef.HasValidDisplayPath())
				{
					maskTexturePath = externalResRef.InSessionPath;
				}
			}
			catch
			{
			}

			if (string.IsNullOrEmpty(texturePath))
			{
				return;
			}

			GeometryElement decalGeometry = DecalHelper.GetDecalGeometry(decalElem);
			float[] trian_pos_data = new float[12];
			int posIdx = 0;
			foreach (Line line in decalGeometry)
			{
				if (line is not null)
				{
					trian_pos_data[posIdx++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(line.Origin.X);
					trian_pos_data[posIdx++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(line.Origin.Y);
					trian_pos_data[posIdx++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(line.Origin.Z);
				}
			}
			if (posIdx != 12)
			{
				return;
			}
			// The triangles 0-2-1 and 0-3-2 cover the quad, and corner k gets UV pair k of (0,0),
			// (1,0), (1,1), (0,1).
			int[] trian_ind_data = new int[] { 0, 2, 1, 0, 3, 2 };
			float[] trian_uv_data = new float[] { 0, 0, 1, 0, 1, 1, 0, 1 };

			string meshId = currentElementIdString + "_" + meshIdCounter++;
			PluginStatus.AddToMeshDatabase(currentElementIdString, meshId);

			for (int i = 0; i < trian_pos_data.Length; i++)
			{
				if (i % 3 == 0)
				{
					trian_pos_data[i + 1] = trian_pos_data[i + 1] * (-1);
				}
			}

			long pos_count = 0;
			long uv_count = 0;

			float[] final_trian_posData = new float[trian_ind_data.Length * 3];
			float[] final_trian_uvData = new float[trian_ind_data.Length * 2];

			for (int j = 0; j < trian_ind_data.Length; j++)
			{
				int zSlot = (trian_ind_data[j] + 1) * 3 - 1;
				float x = trian_pos_data[zSlot - 2];
				float y = trian_pos_data[zSlot - 1];
				float z = trian_pos_data[zSlot];
				final_trian_posData[pos_count++] = x;
				final_trian_posData[pos_count++] = y;
				final_trian_posData[pos_count++] = z;

				int vSlot = (trian_ind_data[j] + 1) * 2 - 1;
				float u = trian_uv_data[vSlot - 1];
				float v = trian_uv_data[vSlot];
				final_trian_uvData[uv_count++] = u;
				final_trian_uvData[uv_count++] = v;
			}
			float[] transformData = new float[]
			{
				(float)transformationStack.Peek().BasisX.Y, (float)transformationStack.Peek().BasisX.X, (float)transformationStack.Peek().BasisX.Z, 0,
				-(float)transformationStack.Peek().BasisY.Y, -(float)transformationStack.Peek().BasisY.X, -(float)transformationStack.Peek().BasisY.Z, 0,
				(float)transformationStack.Peek().BasisZ.Y, (float)transformationStack.Peek().BasisZ.X, (float)transformationStack.Peek().BasisZ.Z, 0,
				(float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transformationStack.Peek().Origin.Y), (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transformationStack.Peek().Origin.X), (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transformationStack.Peek().Origin.Z), 1,
			};

			ElementId materialId = elemType.Id;
			string name = elemType.Name;
			string matId = materialId.IntegerValue.ToString();
			if (PluginStatus.GlobalMATVersion == D5MaterialVersion.MAT_V1 || PluginStatus.UseLegacyMaterialId)
			{
				name = elemType.Name + "_" + Path.GetFileName(texturePath);
				if (maskTexturePath is not null)
				{
					name += "_" + Path.GetFileName(maskTexturePath);
				}
				matId = name;
			}

			int numTri = trian_ind_data.Length / 3;

			D5Plugin.D5BeginNodeHint(model, meshId, transformData, numTri, meshId);
			D5Plugin.MaxAddTriangles(model, PluginStatus.UseMaterialV2NameAsId ? name : matId, numTri, final_trian_posData, null, final_trian_uvData, CoordOrder.XYZ);
			D5Plugin.D5EndNode(model);

			materials.Add(materialId);
			if (!matCache.ContainsKey(materialId))
			{
				MaterialExtractor.Extract(null, null, null, false);
				MaterialExtractData extractData = BuildMatData(null, null, null, null);
				extractData.MaterialId = PluginStatus.UseMaterialV2NameAsId ? name : matId;
				extractData.Name = name;
				extractData.V1GroupName = extractData.Name;
				extractData.TexturePath = texturePath;
				extractData.BumpTexturePath = bumpTexturePath;
				extractData.MaskTexturePath = maskTexturePath;
				matCache.Add(materialId, extractData);
			}
		}
		/// <summary>
		/// Exports a cylindrical decal as a strip between the tessellations of its first and last
		/// arc. The two tessellations must have the same point count, or nothing is written.
		/// </summary>
		private unsafe void ExportCylindricalDecalNaive(Element decalElem)
		{
			ElementType elemType = materialFinder.GetElement(decalElem.GetTypeId()) as ElementType;
			if (elemType is null)
			{
				return;
			}
			string texturePath = null;
			string bumpTexturePath = null;
			string maskTexturePath = null;
			try
			{
				ExternalResourceReference externalResRef = elemType.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalMap);
				if (externalResRef.HasValidDisplayPath())
				{
					texturePath = externalResRef.InSessionPath;
				}
			}
			catch
			{
			}
			try
			{
				ExternalResourceReference externalResRef = elemType.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalBumpMap);
				if (externalResRef.HasValidDisplayPath())
				{
					bumpTexturePath = externalResRef.InSessionPath;
				}
			}
			catch
			{
			}
			try
			{
				ExternalResourceReference externalResRef = elemType.GetExternalResourceReference(ExternalResourceTypes.BuiltInExternalResourceTypes.DecalCutOut);
				if (externalResRef.HasValidDisplayPath())
				{
					maskTexturePath = externalResRef.InSessionPath;
				}
			}
			catch
			{
			}

			if (string.IsNullOrEmpty(texturePath))
			{
				return;
			}

			GeometryElement decalGeometry = DecalHelper.GetDecalGeometry(decalElem);
			IList<XYZ> cylinderCurve1 = decalGeometry.OfType<Arc>().First().Tessellate();
			IList<XYZ> cylinderCurve2 = decalGeometry.OfType<Arc>().Last().Tessellate();
			if (cylinderCurve1.Count != cylinderCurve2.Count)
			{
				return;
			}
			int segCount = cylinderCurve1.Count;
			// Points along an arc are spread evenly in texture space; with 3 points the step is
			// 0.5.
			float uvStep = 1f / (segCount - 1);

			int posIdx = 0, uvIdx = 0, triIdx = 0;
			// Positions hold the first arc's points at indices 0 to n-1 and the second arc's at n
			// to 2n-1.
			float[] trian_pos_data = new float[segCount * 6];
			float[] trian_uv_data = new float[segCount * 4];
			int[] trian_ind_data = new int[(segCount - 1) * 6];

			for (int i = 0; i < segCount; i++)
			{
				trian_pos_data[posIdx++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(cylinderCurve1[i].X);
				trian_pos_data[posIdx++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(cylinderCurve1[i].Y);
				trian_pos_data[posIdx++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(cylinderCurve1[i].Z);
			}
			for (int i = 0; i < segCount; i++)
			{
				trian_pos_data[posIdx++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(cylinderCurve2[i].X);
				trian_pos_data[posIdx++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(cylinderCurve2[i].Y);
				trian_pos_data[posIdx++] = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(cylinderCurve2[i].Z);
			}

			// Which texture axis runs along the arcs depends on whether the decal geometry starts
			// with an arc. If it does not, U runs along the arcs, reversed on the first, with V at
			// 0 and 1 across. If it does, V runs along the arcs and U is 0 and 1.
			if (decalGeometry.First() as Arc is null)
			{
				for (int i = 0; i < segCount; i++)
				{
					trian_uv_data[uvIdx++] = 1 - i * uvStep;
					trian_uv_data[uvIdx++] = 0;
				}
				for (int i = 0; i < segCount; i++)
				{
					trian_uv_data[uvIdx++] = i * uvStep;
					trian_uv_data[uvIdx++] = 1;
				}
			}
			else
			{
				for (int i = 0; i < segCount; i++)
				{
					trian_uv_data[uvIdx++] = 0;
					trian_uv_data[uvIdx++] = i * uvStep;
				}
				for (int i = 0; i < segCount; i++)
				{
					trian_uv_data[uvIdx++] = 1;
					trian_uv_data[uvIdx++] = 1 - i * uvStep;
				}
			}

			// Each segment makes two triangles, pairing point i of the first arc with point n-1-i
			// of the second, whose order is reversed. Example for n=3: (0,1,5), (1,4,5), (1,2,4),
			// (2,3,4).
			for (int i = 0; i < (segCount - 1) * 1; i++)
			{
				trian_ind_data[triIdx++] = i;
				trian_ind_data[triIdx++] = i + 1;
				trian_ind_data[triIdx++] = segCount * 2 - i - 1;
				trian_ind_data[triIdx++] = i + 1;
				trian_ind_data[triIdx++] = segCount * 2 - i - 2;
				trian_ind_data[triIdx++] = segCount * 2 - i - 1;
			}

			string meshId = currentElementIdString + "_" + meshIdCounter++;
			PluginStatus.AddToMeshDatabase(currentElementIdString, meshId);

			for (int i = 0; i < trian_pos_data.Length; i++)
			{
				if (i % 3 == 0)
				{
					trian_pos_data[i + 1] = trian_pos_data[i + 1] * (-1);
				}
			}

			long pos_count = 0;
			long uv_count = 0;

			float[] final_trian_posData = new float[trian_ind_data.Length * 3];
			float[] final_trian_uvData = new float[trian_ind_data.Length * 2];

			for (int j = 0; j < trian_ind_data.Length; j++)
			{
				int zSlot = (trian_ind_data[j] + 1) * 3 - 1;
				float x = trian_pos_data[zSlot - 2];
				float y = trian_pos_data[zSlot - 1];
				float z = trian_pos_data[zSlot];
				final_trian_posData[pos_count++] = x;
				final_trian_posData[pos_count++] = y;
				final_trian_posData[pos_count++] = z;

				int vSlot = (trian_ind_data[j] + 1) * 2 - 1;
				float u = trian_uv_data[vSlot - 1];
				float v = trian_uv_data[vSlot];
				final_trian_uvData[uv_count++] = u;
				final_trian_uvData[uv_count++] = v;
			}

			Transform transform = transformationStack.Peek();

			float[] transformData = new float[]
			{
				(float)transform.BasisX.Y, (float)transform.BasisX.X, (float)transform.BasisX.Z, 0,
				-(float)transform.BasisY.Y, -(float)transform.BasisY.X, -(float)transform.BasisY.Z, 0,
				(float)transform.BasisZ.Y, (float)transform.BasisZ.X, (float)transform.BasisZ.Z, 0,
				(float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transform.Origin.Y), (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transform.Origin.X), (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(transform.Origin.Z), 1
			};

			ElementId materialId = elemType.Id;
			string name = elemType.Name;
			string matId = materialId.IntegerValue.ToString();
			if (PluginStatus.GlobalMATVersion == D5MaterialVersion.MAT_V1 || PluginStatus.UseLegacyMaterialId)
			{
				name = elemType.Name + "_" + Path.GetFileName(texturePath);
				if (maskTexturePath is not null)
				{
					name += "_" + Path.GetFileName(maskTexturePath);
				}
				matId = name;
			}

			int numTri = trian_ind_data.Length / 3;

			D5Plugin.D5BeginNodeHint(model, meshId, transformData, numTri, meshId);
			D5Plugin.MaxAddTriangles(model, PluginStatus.UseMaterialV2NameAsId ? name : matId, numTri, final_trian_posData, null, final_trian_uvData, CoordOrder.XYZ);
			D5Plugin.D5EndNode(model);

			materials.Add(materialId);
			if (!matCache.ContainsKey(materialId))
			{
				MaterialExtractor.Extract(null, null, null, false);
				MaterialExtractData extractData = BuildMatData(null, null, null, null);
				extractData.MaterialId = PluginStatus.UseMaterialV2NameAsId ? name : matId;
				extractData.Name = name;
				extractData.V1GroupName = extractData.Name;
				extractData.TexturePath = texturePath;
				extractData.BumpTexturePath = bumpTexturePath;
				extractData.MaskTexturePath = maskTexturePath;
				matCache.Add(materialId, extractData);
			}
		}

		/// <summary>
		/// Static, so mesh ids keep counting across all contexts in the process; nothing in this
		/// class resets it.
		/// </summary>
		private static BigInteger meshIdCounter = 0;
		/// <summary>
		/// Static appearance override of the latest OnMaterial node, read by OnFaceBegin and
		/// GetDecalsFromOverrideAsset.
		/// </summary>
		private static Asset currentOverrideAsset = null;
	}
}
