using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using BIM.CyteTra;
using ClipperLib;
using Triangulator;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace CyteTra.Tests
{
    // The export's parts that run here. The walk itself (ExecuteExport, every sync) cannot: the exporter's Start
    // names its WPF progress window.
    public class ExportTests
    {
        // A Hardwood asset through the extractor: the stain replaces the wood colour, the finish sets roughness,
        // and a custom relief amount is read in the host's -10…10 range. Water keeps its type and its opacity,
        // and an asset without some of the maps its handler reads still gives its colour.
        [Fact]
        public void AssetsGiveTheirColourFinishReliefAndType()
        {
            Asset asset = new Asset("HardwoodSchema");
            asset.Add(new AssetPropertyDoubleArray4d(Hardwood.HardwoodColor, 0.6, 0.4, 0.2));
            // The stain 0.2/0.4/0.8 times 255 is 51/102/204, the bytes asserted below, so the
            // 0.6/0.4/0.2 wood colour must have been replaced.
            asset.Add(new AssetPropertyInteger(Hardwood.HardwoodTintEnabled, (int)HardwoodTintEnabledType.ColorChoice));
            asset.Add(new AssetPropertyDoubleArray4d(Hardwood.HardwoodTintColor, 0.2, 0.4, 0.8));
            asset.Add(new AssetPropertyInteger(Hardwood.HardwoodFinish, (int)HardwoodFinishType.Gloss));
            asset.Add(new AssetPropertyInteger(Hardwood.HardwoodImperfections, (int)HardwoodImperfectionsType.Custom));
            // The test expects 0.6 for this amount of 2, which is (2 + 10) / 20, its place on the
            // -10…10 scale put onto 0…1.
            asset.Add(new AssetPropertyDouble(Hardwood.HardwoodImperfectionsAmount, 2));
            // The amount is kept only with a relief map whose file is found.
            string bumpFile = Path.GetTempFileName();
            // The relief map hangs under the imperfections shader as a connected asset, and its
            // four real-world scale and offset distances are 1 cm each.
            Asset bump = new Asset("BumpMapSchema");
            bump.Add(new AssetPropertyString(BumpMap.BumpmapBitmap, bumpFile));
            foreach (string name in new[] { BumpMap.TextureRealWorldScaleX, BumpMap.TextureRealWorldScaleY, BumpMap.TextureRealWorldOffsetX, BumpMap.TextureRealWorldOffsetY })
            {
                bump.Add(new AssetPropertyDistance(name, 1, UnitTypeId.Centimeters));
            }
            AssetPropertyReference shader = new AssetPropertyReference(Hardwood.HardwoodImperfectionsShader);
            shader.AddConnectedProperty(bump);
            asset.Add(shader);

            // As a session sets it for a renderer that takes the second material version.
            PluginStatus.SetGlobalMaterialVersion(D5MaterialVersion.MAT_V2);
            // Extract reports only success; its readings land in MaterialExtractor's static
            // properties, so each assertion reads what the latest call left there.
            Assert.True(MaterialExtractor.Extract(new Material("Oak", new Color(0, 0, 0)), asset.Name, asset, false));

            Assert.Equal(new byte[] { 51, 102, 204, 255 }, MaterialExtractor.DiffuseColor);
            // The expected key is the three colour bytes joined by dashes, without the alpha.
            Assert.Equal("51-102-204", MaterialExtractor.UniqueString);
            Assert.Equal(0.1f, MaterialExtractor.Roughness);
            Assert.Equal(1f, MaterialExtractor.Opacity);
            // Float compared to four decimal places.
            Assert.Equal(0.6f, MaterialExtractor.BumpAmount, 4);
            Assert.Equal(bumpFile, MaterialExtractor.BumpTexturePath);
            File.Delete(bumpFile);

            Asset water = new Asset("WaterSchema");
            water.Add(new AssetPropertyInteger(Water.WaterType, 0));
            // With only its type set, the water asset still yields a colour-independent type and
            // an opacity of 0.6.
            Assert.True(MaterialExtractor.Extract(new Material("Pool", new Color(0, 0, 0)), water.Name, water, false));
            Assert.Equal(D5MaterialType.MT_WATER, MaterialExtractor.d5MaterialType);
            Assert.Equal(0.6f, MaterialExtractor.Opacity);

            Asset generic = new Asset("GenericSchema");
            // Only the diffuse colour is set, and the same 0.2/0.4/0.8 must give the same bytes as
            // the stained wood.
            generic.Add(new AssetPropertyDoubleArray4d(Generic.GenericDiffuse, 0.2, 0.4, 0.8));
            Assert.True(MaterialExtractor.Extract(new Material("Plain", new Color(0, 0, 0)), generic.Name, generic, false));
            Assert.Equal(new byte[] { 51, 102, 204, 255 }, MaterialExtractor.DiffuseColor);
        }

        // A decal is clipped to its face and triangulated; a later decal keeps only what earlier ones left
        // uncovered (here an L shape), as ExportPlanarDecals does.
        [Fact]
        public void DecalsAreClippedToTheFaceAndNeverOverlap()
        {
            // The face's corners come once each and in order, whichever way its edges run.
            XYZ[] c = { XYZ.Zero, new XYZ(2, 0, 0), new XYZ(2, 2, 0), new XYZ(0, 2, 0) };
            // Edges c3→c2 and c3→c0 run against the loop, yet the expected result is still c0, c1,
            // c2, c3 in that order.
            PlanarFace square = new PlanarFace(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, new Curve[] { Line.CreateBound(c[0], c[1]), Line.CreateBound(c[1], c[2]), Line.CreateBound(c[3], c[2]), Line.CreateBound(c[3], c[0]) });
            Assert.Equal(c.Select(p => (p.X, p.Y)), PlanarDecalHelper.GetFacePolygon(square).Select(p => (p.X, p.Y)));

            List<IntPoint> face = Square(0, 0, 2);
            List<List<IntPoint>> covered = new List<List<IntPoint>>();

            // The first decal, [1,3]², cut to the face [0,2]², is [1,2]² with area 1; nothing is
            // covered yet, so Difference keeps it whole.
            List<List<IntPoint>> first = ClipperHelper.Difference(ClipperHelper.Intersect(Square(1, 1, 2), face), covered);
            // Covered must grow after each decal; without this the second decal would overlap the
            // first.
            covered = ClipperHelper.Union(covered, first);
            // The second decal, [-1,1.5]², cut to the face is [0,1.5]² with area 2.25; taking away
            // the covered corner [1,1.5]² of 0.25 leaves the six-corner L of area 2.
            List<List<IntPoint>> second = ClipperHelper.Difference(ClipperHelper.Intersect(Square(-1, -1, 2.5), face), covered);

            Vector2[] firstVertices = Triangulated(first, out int[] firstIndices);
            // The unit square splits into two triangles.
            Assert.Equal(2, firstIndices.Length / 3);
            Assert.Equal(1, Area(firstVertices, firstIndices), 3);
            Assert.All(firstVertices, v => Assert.True(v.X >= 1 && v.X <= 2 && v.Y >= 1 && v.Y <= 2));

            Vector2[] secondVertices = Triangulated(second, out int[] secondIndices);
            // A simple six-corner polygon triangulates into 6 − 2 = 4 triangles.
            Assert.Equal(4, secondIndices.Length / 3);
            Assert.Equal(1.5 * 1.5 - 0.25, Area(secondVertices, secondIndices), 3);
        }

        // Sync Lights: fixtures of the view typed by their light source definition, filtered by the settings,
        // placed relative to the base point in centimetres with Y mirrored as the camera is, and sent as XML.
        [Fact]
        public unsafe void LightsGoToTheRendererRelativeToTheBasePoint()
        {
            Document doc = new Document("Lights", "/tmp/ExportTests.rvt");
            View3D view = doc.AddElement(new View3D("3D"));
            doc.ActiveView = view;
            BasePoint.GetProjectBasePoint(doc).Position = new XYZ(4, 2, 0);
            // Rotated 30° about X, then 90° about Z; the test expects Rotation (-30, 0, -90) from
            // this placement.
            Transform tilted = Transform.CreateRotation(XYZ.BasisZ, Math.PI / 2).Multiply(Transform.CreateRotation(XYZ.BasisX, Math.PI / 6));
            tilted.Origin = new XYZ(10, 5, 3);
            FamilyInstance spot = Fixture(doc, StringRes.PointSpot, tilted);
            FamilyInstance line = Fixture(doc, StringRes.LineSpherical, Transform.Identity);
            Fixture(doc, StringRes.PointSpherical, Transform.Identity);

            PluginStatus.CurrentUIApplication = new UIApplication(new Application(), doc);
            typeof(AppRevit).GetProperty(nameof(AppRevit.LinkOn)).SetValue(null, true);
            PluginStatus.InitSessions();
            bool pointLights = Setting.PointLights;
            // With point lights off, the PointSpherical fixture is dropped, and only the spot and
            // the line go out.
            Setting.PointLights = false;
            try
            {
                ExportContextLight.SendLight(false);
                XElement[] lights = SentLights(doc);
                Assert.Equal(new[] { spot.Id.ToString(), line.Id.ToString() }, lights.Select(l => (string)l.Element("Id")));

                XElement sent = lights[0];
                Assert.Equal("Spot", (string)sent.Element("Type"));
                // Origin (10,5,3) minus base point (4,2,0) is (6,3,3) ft; times 30.48 cm per foot,
                // with Y negated, that gives (182.88, -91.44, 91.44).
                AssertXYZ(sent.Element("Position"), 6 * 30.48, -3 * 30.48, 3 * 30.48);
                AssertXYZ(sent.Element("Rotation"), -30, 0, -90);
                // The π/3 field angle set in Fixture comes out as 60 degrees.
                Assert.Equal(60, (double)sent.Element("SpotAngle"), 6);

                // With only the line's id in the filter set, SendLight(true) sends that fixture
                // alone.
                PluginStatus.D5AfilteredElementIds = new HashSet<ElementId> { line.Id };
                ExportContextLight.SendLight(true);
                Assert.Equal(new[] { "Line" }, SentLights(doc).Select(l => (string)l.Element("Type")));
            }
            finally
            {
                // Puts back the point-light setting, empties the filter, and ends the link that
                // was switched on by reflection above.
                Setting.PointLights = pointLights;
                PluginStatus.D5AfilteredElementIds.Clear();
                AppRevit.StopRecord();
                PluginStatus.CurrentUIApplication = null;
            }
        }

        /// <summary>
        /// Builds one family, type and instance per light. The family is named by the light source
        /// definition, the type sits in Lighting Fixtures with that definition and a π/3 spot field
        /// angle, and the instance takes the given placement.
        /// </summary>
        private static FamilyInstance Fixture(Document doc, string definition, Transform placement)
        {
            Family family = doc.AddElement(new Family { Name = definition });
            FamilySymbol symbol = doc.AddElement(new FamilySymbol(family, "Type") { Category = Category.GetCategory(doc, BuiltInCategory.OST_LightingFixtures) });
            symbol.SetParameter(StringRes.LightDefParameterKey, definition);
            symbol.SetParameter(StringRes.SpotFieldAngle, Math.PI / 3);
            return doc.AddElement(new FamilyInstance(symbol, placement));
        }

        /// <summary>
        /// Saves the session's processed state to a temp file and takes its single line starting
        /// with "lights". Field 1 must be the document path, and field 2 holds the XML whose Light
        /// elements are returned.
        /// </summary>
        private static unsafe XElement[] SentLights(Document doc)
        {
            string file = Path.GetTempFileName();
            try
            {
                D5Plugin.D5SaveProcessedToFile(PluginStatus.GetModelPtr(false), file);
                string[] fields = File.ReadAllLines(file).Single(l => l.StartsWith("lights\t")).Split('\t');
                Assert.Equal(doc.PathName, fields[1]);
                return XElement.Parse(fields[2]).Elements("Light").ToArray();
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Each coordinate is compared to three decimal places.
        /// </summary>
        private static void AssertXYZ(XElement e, double x, double y, double z)
        {
            Assert.Equal(x, (double)e.Element("X"), 3);
            Assert.Equal(y, (double)e.Element("Y"), 3);
            Assert.Equal(z, (double)e.Element("Z"), 3);
        }

        /// <summary>
        /// Corners run counter-clockwise from (x, y), each converted to Clipper's integer points.
        /// </summary>
        private static List<IntPoint> Square(double x, double y, double size) => new List<IntPoint>
        {
            ClipperHelper.PointFromDouble(x, y), ClipperHelper.PointFromDouble(x + size, y),
            ClipperHelper.PointFromDouble(x + size, y + size), ClipperHelper.PointFromDouble(x, y + size)
        };

        /// <summary>
        /// Flattens the polygons to UV points, narrows them to floats, and triangulates
        /// counter-clockwise; the indices point into the returned vertices.
        /// </summary>
        private static Vector2[] Triangulated(List<List<IntPoint>> polys, out int[] indices)
        {
            Vector2[] input = ClipperHelper.PolyToUVs(polys).Select(uv => new Vector2((float)uv.U, (float)uv.V)).ToArray();
            Triangulator.Triangulator.Triangulate(input, WindingOrder.CounterClockwise, out Vector2[] output, out indices);
            return output;
        }

        /// <summary>
        /// Sums half the absolute cross product of each triangle's two edges. For (0,0), (1,0),
        /// (0,1) that is |1·1 − 0·0| / 2 = 0.5.
        /// </summary>
        private static double Area(Vector2[] v, int[] indices)
        {
            double area = 0;
            for (int i = 0; i < indices.Length; i += 3)
            {
                Vector2 a = v[indices[i]], b = v[indices[i + 1]], c = v[indices[i + 2]];
                area += Math.Abs((b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y)) / 2;
            }
            return area;
        }
    }
}
