using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using Autodesk.Revit.DB;

namespace BIM.CyteTra
{
    /// <summary>
    /// Sends the lighting fixtures to the renderer as one XML text (the Beta window's light
    /// buttons).
    /// </summary>
    internal static class ExportContextLight
    {
        /// <summary>
        /// All fixtures of the active 3D view, or with selectedOnly the ones
        /// PluginStatus.DetectSelection left in D5AfilteredElementIds. A fixture is sent only when
        /// its family's light source definition gives a type that Setting allows. Without a running
        /// link the reason is shown and nothing is sent.
        /// </summary>
        public static unsafe void SendLight(bool selectedOnly)
        {
            Document doc = PluginStatus.CurrentDocument;
            if (doc == null || !ConnectionResultHandler.CheckD5Status(true))
            {
                return;
            }

            IEnumerable<Element> fixtures;
            if (selectedOnly)
            {
                fixtures = PluginStatus.D5AfilteredElementIds.Select(id => doc.GetElement(id)).Where(e => e != null);
            }
            else
            {
                View3D view = AppRevit.Get3DViewActiveFirst(doc);
                if (view == null)
                {
                    return;
                }
                fixtures = new FilteredElementCollector(doc, view.Id).OfCategory(BuiltInCategory.OST_LightingFixtures).WhereElementIsNotElementType();
            }

            PluginStatus.RequestLaterSyncEnd(GA4SyncType.lights);
            // The same frame as the camera, so the lights sit where the geometry is.
            Transform baseTransform = AppRevit.CurrentDocBaseInvTrans;
            int count = 0;
            string xml;
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                writer.Write("<Lights>");
                foreach (Element element in fixtures)
                {
                    if (element is FamilyInstance fixture && WriteLight(writer, fixture, baseTransform))
                    {
                        count++;
                    }
                }
                writer.Write("</Lights>");
                xml = writer.ToString();
            }

            // Like the scenes, the list is sent even when empty; only a non-empty one is reported.
            void* model = PluginStatus.GetModelPtr(false);
            if (ConnectionResultHandler.Handle(D5Plugin.D5ProcessedSyncConnect(model)) != ConnectionHandleResult.Success)
            {
                PluginStatus.RequiresSyncEndReport = false;
                return;
            }
            D5Plugin.SendLightsDataXml(model, doc.PathName, xml);
            D5Plugin.DisConnect(model);
            if (count > 0)
            {
                PluginStatus.ReportSyncEndIfRequire();
            }
            PluginStatus.RequiresSyncEndReport = false;
        }

        /// <summary>
        /// Position in centimetres and rotation in degrees, both with Y negated for the renderer's
        /// axes as the camera is; colour, temperature (K) and intensity (cd) from the fixture's
        /// photometric parameters.
        /// </summary>
        private static bool WriteLight(StringWriter writer, FamilyInstance fixture, Transform baseTransform)
        {
            D5LightType? type = GetLightType(fixture.Symbol.LookupParameter(StringRes.LightDefParameterKey)?.AsString());
            if (type == null || !IsAllowed(type.Value))
            {
                return false;
            }

            Transform placement = baseTransform.Multiply(fixture.GetTotalTransform());
            XYZ position = placement.Origin;
            // Mirroring Y turns the rotations about X and Z the other way.
            double[] rotation = LightExtractor.RotationToEulerAnglesDegree(placement, EulerAngleOrder.ZYX);
            int color = GetParameter(fixture, BuiltInParameter.FBX_LIGHT_COLOR_FILTER)?.AsInteger() ?? 0xFFFFFF;

            writer.Write("<Light>");
            writer.Write("<Id>" + fixture.Id.ToString() + "</Id>");
            writer.Write("<Name>" + SecurityElement.Escape(fixture.Symbol.FamilyName + ": " + fixture.Symbol.Name) + "</Name>");
            writer.Write("<Type>" + type.Value + "</Type>");
            writer.Write(string.Format(CultureInfo.InvariantCulture, "<Position><X>{0}</X><Y>{1}</Y><Z>{2}</Z></Position>",
                UnitConvert.ConvertFromInteralUnitsToCentimeters(position.X),
                UnitConvert.ConvertFromInteralUnitsToCentimeters(-position.Y),
                UnitConvert.ConvertFromInteralUnitsToCentimeters(position.Z)));
            writer.Write(string.Format(CultureInfo.InvariantCulture, "<Rotation><X>{0}</X><Y>{1}</Y><Z>{2}</Z></Rotation>", -rotation[0], rotation[1], -rotation[2]));
            // The host keeps a colour as red + green·256 + blue·65536.
            writer.Write("<Color>#" + (color & 0xFF).ToString("X2") + ((color >> 8) & 0xFF).ToString("X2") + ((color >> 16) & 0xFF).ToString("X2") + "</Color>");
            writer.Write(string.Format(CultureInfo.InvariantCulture, "<Temperature>{0}</Temperature>", GetParameter(fixture, BuiltInParameter.FBX_LIGHT_INITIAL_COLOR_TEMPERATURE)?.AsDouble() ?? 6500));
            writer.Write(string.Format(CultureInfo.InvariantCulture, "<Intensity>{0}</Intensity>", GetParameter(fixture, BuiltInParameter.FBX_LIGHT_LIMUNOUS_INTENSITY)?.AsDouble() ?? 0));
            if (type == D5LightType.Spot)
            {
                Parameter angle = fixture.LookupParameter(StringRes.SpotFieldAngle) ?? fixture.Symbol.LookupParameter(StringRes.SpotFieldAngle);
                if (angle != null)
                {
                    writer.Write(string.Format(CultureInfo.InvariantCulture, "<SpotAngle>{0}</SpotAngle>", angle.AsDouble() * 180 / Math.PI));
                }
            }
            writer.Write("</Light>");
            return true;
        }

        /// <summary>
        /// The shape decides line and rectangle lights; a point or circle with a spot distribution
        /// is a spot light, and any other point or circle a point light.
        /// </summary>
        private static D5LightType? GetLightType(string definition)
        {
            if (definition == null)
            {
                return null;
            }
            if (definition == StringRes.PointSpot || definition == StringRes.CircleSpot)
            {
                return D5LightType.Spot;
            }
            if (definition == StringRes.PointSpherical || definition == StringRes.PointHemiSpherical || definition == StringRes.PointPhotometricWeb
                || definition == StringRes.CircleSpherical || definition == StringRes.CircleHemiSpherical || definition == StringRes.CirclePhotometricWeb)
            {
                return D5LightType.Point;
            }
            if (definition == StringRes.LineSpot || definition == StringRes.LineSpherical || definition == StringRes.LineHemiSpherical || definition == StringRes.LinePhotometricWeb)
            {
                return D5LightType.Line;
            }
            if (definition == StringRes.RectangleSpot || definition == StringRes.RectangleSpherical || definition == StringRes.RectangleHemiSpherical || definition == StringRes.RectanglePhotometricWeb)
            {
                return D5LightType.Rectangle;
            }
            return null;
        }

        private static bool IsAllowed(D5LightType type)
        {
            switch (type)
            {
                case D5LightType.Point:
                    return Setting.PointLights;
                case D5LightType.Spot:
                    return Setting.SpotLights;
                case D5LightType.Line:
                    return Setting.LineLights;
                case D5LightType.Rectangle:
                    return Setting.RectangularLights;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Photometric values are type parameters unless the family makes them per instance.
        /// </summary>
        private static Parameter GetParameter(FamilyInstance fixture, BuiltInParameter parameter)
        {
            return fixture.get_Parameter(parameter) ?? fixture.Symbol.get_Parameter(parameter);
        }
    }
}
