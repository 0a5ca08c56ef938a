using System;
using Autodesk.Revit.DB;

namespace BIM.CyteTra
{
    /// <summary>
    /// Rotation helpers for placed instances: Euler angles of a transform and their quaternion.
    /// </summary>
    internal static class LightExtractor
    {
        /// <summary>
        /// Returns [x, y, z] in degrees such that the rotation of t is the product of the axis
        /// rotations in the order's sequence, left to right: ZYX means Rz(z)·Ry(y)·Rx(x). At a
        /// right angle on the middle axis the last axis' angle is taken as 0.
        /// </summary>
        public static double[] RotationToEulerAnglesDegree(Transform t, EulerAngleOrder order)
        {
            // r[row, column]; the columns are the images of the axes.
            XYZ[] basis = { t.BasisX, t.BasisY, t.BasisZ };
            double[,] r = new double[3, 3];
            for (int c = 0; c < 3; c++)
            {
                r[0, c] = basis[c].X;
                r[1, c] = basis[c].Y;
                r[2, c] = basis[c].Z;
            }

            // Axis indices of the first, middle and last rotation; s is +1 when they run in the
            // cyclic sense X→Y→Z.
            string name = order.ToString();
            int i = name[0] - 'X', j = name[1] - 'X', k = name[2] - 'X';
            double s = (j - i + 3) % 3 == 1 ? 1 : -1;

            double sinMiddle = Math.Max(-1, Math.Min(1, s * r[i, k]));
            double[] angles = new double[3];
            angles[j] = Math.Asin(sinMiddle);
            if (Math.Abs(sinMiddle) < 1 - 1e-9)
            {
                angles[i] = Math.Atan2(-s * r[j, k], r[k, k]);
                angles[k] = Math.Atan2(-s * r[i, j], r[i, i]);
            }
            else
            {
                angles[i] = Math.Atan2(s * r[k, j], r[j, j]);
                angles[k] = 0;
            }

            for (int a = 0; a < 3; a++)
            {
                angles[a] = angles[a] * 180 / Math.PI;
            }
            return angles;
        }

        /// <summary>
        /// The quaternion [x, y, z, w] of Euler angles [x, y, z] in degrees, ZYX order (as
        /// RotationToEulerAnglesDegree gives them for EulerAngleOrder.ZYX).
        /// </summary>
        public static double[] ToQuaternion(double[] eulerDeg)
        {
            double hx = eulerDeg[0] * Math.PI / 360, hy = eulerDeg[1] * Math.PI / 360, hz = eulerDeg[2] * Math.PI / 360;
            double cx = Math.Cos(hx), sx = Math.Sin(hx);
            double cy = Math.Cos(hy), sy = Math.Sin(hy);
            double cz = Math.Cos(hz), sz = Math.Sin(hz);
            return new double[]
            {
                sx * cy * cz - cx * sy * sz,
                cx * sy * cz + sx * cy * sz,
                cx * cy * sz - sx * sy * cz,
                cx * cy * cz + sx * sy * sz
            };
        }
    }
}
