using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIM.CyteTra;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace CyteTra.Tests
{
    // The live link on the stand-in host and the native stand-in. A whole sync cannot run here: the exporter's
    // Start names its WPF progress window. So the link is put in the state StartRecord leaves (LinkOn, fresh
    // sessions), and the steps of a sync are taken one by one.
    public class LinkTests : IDisposable
    {
        private readonly Document doc = new Document("Link", "/tmp/LinkTests.rvt");
        private readonly View3D view;
        private readonly UIApplication app;

        public LinkTests()
        {
            view = doc.AddElement(new View3D("Cam A"));
            doc.AddElement(new View3D("Cam B"));
            doc.AddElement(new View3D("Plan 3D", false));
            doc.ActiveView = view;
            app = new UIApplication(new Application(), doc);
            PluginStatus.CurrentUIApplication = app;
            typeof(AppRevit).GetProperty(nameof(AppRevit.LinkOn)).SetValue(null, true);
            PluginStatus.InitSessions();
        }

        public void Dispose()
        {
            if (AppRevit.LinkOn)
            {
                AppRevit.StopRecord();
            }
            ExportContextGetCameraInfo.ActiveView = null;
            PluginStatus.CurrentUIApplication = null;
        }

        [Fact]
        public unsafe void StopEndsTheLinkAndEmptiesItsCaches()
        {
            AppRevit.CameraOn = true;
            PluginStatus.ElementCacheAdd(new[] { new ElementId(5) });
            PluginStatus.LiveElementIdsCacheAdd(new[] { new ElementId(5) });
            PluginStatus.LiveMaterialIdsAdd(new ElementId(7));

            string message = null;
            Assert.Equal(Result.Succeeded, new StopCommand().Execute(new ExternalCommandData(app), ref message, new ElementSet()));

            Assert.False(AppRevit.LinkOn);
            Assert.False(AppRevit.CameraOn);
            // The freed sessions are not handed out, nor freed again.
            Assert.True(PluginStatus.GetModelPtr(false) == null && PluginStatus.GetModelPtr(true) == null);
            Assert.Empty(PluginStatus.AllowedElements);
            Assert.Empty(PluginStatus.LiveElementIds);
            Assert.Empty(PluginStatus.LiveMaterialIds);
        }

        // Sync Cameras: the status check passes on a running link, and every perspective 3D view goes to the
        // renderer as a scene.
        [Fact]
        public unsafe void SyncCamerasSendsThePerspectiveViewsAsScenes()
        {
            string message = null;
            Assert.Equal(Result.Succeeded, new SendScenesCommand().Execute(new ExternalCommandData(app), ref message, new ElementSet()));

            string[] lines = Saved(PluginStatus.GetModelPtr(false));
            Assert.Contains("scenes\t" + doc.PathName + "\t2", lines);
            Assert.Equal(new[] { "Cam A", "Cam B" }, lines.Where(l => l.StartsWith("scene\t")).Select(l => l.Split('\t')[2]));
        }

        // Camera On/Off and the camera after a sync: a perspective view's camera reaches the renderer in centimetres,
        // relative to the base point, with Y negated, with its field of view; an unchanged camera is not sent again,
        // a moved one is. An orthographic view, before any perspective view has given a field of view, sends none.
        [Fact]
        public unsafe void TheCameraGoesToTheRendererInTheBasePointFrameOnlyWhenItMoves()
        {
            void* model = PluginStatus.GetModelPtr(false);
            typeof(ExportContextGetCameraInfo).GetProperty("FOV", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            ExportContextGetCameraInfo.ActiveView = AppRevit.GetAll3DView(doc).Single(v => !v.IsPerspective);
            ExportContextGetCameraInfo.SyncCameraStatus();
            Assert.DoesNotContain(Saved(model), l => l.StartsWith("camera\t"));

            BasePoint.GetProjectBasePoint(doc).Position = new XYZ(1, 2, 0);
            view.SetOrientation(new ViewOrientation3D(new XYZ(11, 12, 3), XYZ.BasisZ, XYZ.BasisY));
            ExportContextGetCameraInfo.ActiveView = view;

            ExportContextGetCameraInfo.SyncCameraStatus(true);
            // The stand-in's views have extent 1 at distance 1: a field of view of 2 * atan(1 / 2).
            Assert.Equal(new[] { 304.8, -304.8, 91.44, 0, -30.48, 0, 0, 0, 30.48, 53.1301 }, Camera(model), new RoundedEquality());

            // A camera the renderer got otherwise stays while the view's camera is unchanged.
            D5Plugin.SendCameraTransformFov(model, new float[10], 0);
            ExportContextGetCameraInfo.SyncCameraStatus();
            Assert.Equal(new double[10], Camera(model));

            view.SetOrientation(new ViewOrientation3D(new XYZ(1, 2, 3), XYZ.BasisZ, XYZ.BasisY));
            ExportContextGetCameraInfo.SyncCameraStatus();
            Assert.Equal(new[] { 0, 0, 91.44 }, Camera(model).Take(3), new RoundedEquality());
        }

        // What a sync removes from the renderer: a deleted element's nodes, and for a deleted link every node
        // sent for the elements inside it; other nodes stay.
        [Fact]
        public unsafe void DeletedElementsAndLinksLeaveTheRenderer()
        {
            void* model = PluginStatus.GetModelPtr(false);
            Sent(model, "12", "12_0");
            Sent(model, "13", "13_1");
            Sent(model, "30-4", "30-4_2");
            PluginStatus.AddLink(new ElementId(30), "30-4");

            PluginStatus.ElementCacheDelete(new[] { new ElementId(12), new ElementId(30) });
            SyncCommand.RemoveDeletedElements(model, false);

            Assert.Equal(new[] { "13_1" }, Saved(model).Where(l => l.StartsWith("node\t")).Select(l => l.Split('\t')[1]));
            Assert.False(PluginStatus.IsLink(new ElementId(30)));
        }

        // The full-resend decision: with the snapshots stored, an unchanged view needs no full resend, while a
        // moved section box does.
        [Fact]
        public void OnlyAChangedViewAsksForAFullResend()
        {
            view.SetSectionBox(new BoundingBoxXYZ { Min = new XYZ(-10, -10, -10), Max = new XYZ(10, 10, 10) });
            PluginStatus.DetailLevelStore(view, false);
            PluginStatus.SettingsHashStore(false);
            PluginStatus.SectionBoxBoundingBoxStore(view, false);

            Assert.False(PluginStatus.DetailLevelChanged(view, false) || PluginStatus.SettingsHashChanged(false) || PluginStatus.SectionBoxBoundingChanged(view, false));

            view.SetSectionBox(new BoundingBoxXYZ { Min = new XYZ(-10, -10, -10), Max = new XYZ(10, 10, 4) });
            Assert.True(PluginStatus.SectionBoxBoundingChanged(view, false));
        }

        private static unsafe void Sent(void* model, string elementId, string meshId)
        {
            D5Plugin.D5BeginNodeHint(model, meshId, null, 1, meshId);
            D5Plugin.D5EndNode(model);
            PluginStatus.AddToMeshDatabase(elementId, meshId);
        }

        private static unsafe double[] Camera(void* model)
        {
            return Saved(model).Single(l => l.StartsWith("camera\t")).Split('\t')[2].Split(' ').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        private class RoundedEquality : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-3;
            public int GetHashCode(double value) => 0;
        }

        private static unsafe string[] Saved(void* model)
        {
            string file = Path.GetTempFileName();
            try
            {
                D5Plugin.D5SaveProcessedToFile(model, file);
                return File.ReadAllLines(file);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
