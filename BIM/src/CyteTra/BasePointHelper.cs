using Autodesk.Revit.DB;

namespace BIM.CyteTra
{
    /// <summary>
    /// The frame everything is sent in: model coordinates made relative to the project base point
    /// or the survey point (Setting.BasePointType).
    /// </summary>
    internal static class BasePointHelper
    {
        /// <summary>
        /// Radians about +Z, applied after the base-point shift. The export sets π/2 for the
        /// geometry, whose X and Y are swapped later; everything else reads it as 0.
        /// </summary>
        public static double ExtraAngle { get; set; } = 0;

        public static BasePoint GetBasePoint(BaseType type, Document doc)
        {
            return type == BaseType.Survey ? BasePoint.GetSurveyPoint(doc) : BasePoint.GetProjectBasePoint(doc);
        }

        public static Transform GetReverseBasePointTransform(BasePoint basePoint)
        {
            return GetReverseBasePointTransform(basePoint, ExtraAngle);
        }

        /// <summary>
        /// Moves the base point to the origin, then turns by extraAngle about Z. With 0 this is the
        /// camera's frame (AppRevit.CurrentDocBaseInvTrans).
        /// </summary>
        public static Transform GetReverseBasePointTransform(BasePoint basePoint, double extraAngle)
        {
            return Transform.CreateRotation(XYZ.BasisZ, extraAngle).Multiply(Transform.CreateTranslation(-basePoint.Position));
        }
    }
}
