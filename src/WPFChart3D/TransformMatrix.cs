// The chart's view: a projection that fits the data box around the origin, and a view rotated
// by dragging the mouse and scaled by the wheel; maps data points to viewport pixels.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace WPFChart3D
{
    public class TransformMatrix
    {
        public Matrix3D m_viewMatrix = Matrix3D.Identity;
        private Matrix3D m_projMatrix = Matrix3D.Identity;
        public Matrix3D m_totalMatrix = Matrix3D.Identity;
        private Point m_lastPt;
        private bool m_isDragging;

        public TransformMatrix()
        {
            // start tilted so that the data's z axis points up on the screen
            m_viewMatrix.Rotate(new Quaternion(new Vector3D(0, 0, 1), -30));
            m_viewMatrix.Rotate(new Quaternion(new Vector3D(1, 0, 0), -60));
            m_totalMatrix = m_projMatrix * m_viewMatrix;
        }

        // Maps [xMin, xMax] x [yMin, yMax] x [zMin, zMax] onto [-k, k] on each axis.
        public void CalculateProjectionMatrix(double xMin, double xMax, double yMin, double yMax, double zMin, double zMax, double k)
        {
            m_projMatrix = Matrix3D.Identity;
            m_projMatrix.Translate(new Vector3D(-(xMin + xMax) / 2, -(yMin + yMax) / 2, -(zMin + zMax) / 2));
            m_projMatrix.Scale(new Vector3D(2 * k / Span(xMin, xMax), 2 * k / Span(yMin, yMax), 2 * k / Span(zMin, zMax)));
            m_totalMatrix = m_projMatrix * m_viewMatrix;
        }

        private static double Span(double min, double max) { return max > min ? max - min : 1; }

        public void OnLBtnDown(Point pt)
        {
            m_lastPt = pt;
            m_isDragging = true;
        }

        public void OnLBtnUp() { m_isDragging = false; }

        // Dragging across the whole viewport turns the view by 180 degrees.
        public void OnMouseMove(Point pt, Viewport3D viewport)
        {
            if (!m_isDragging || viewport.ActualWidth <= 0 || viewport.ActualHeight <= 0) return;
            double dx = (pt.X - m_lastPt.X) * 180 / viewport.ActualWidth, dy = (pt.Y - m_lastPt.Y) * 180 / viewport.ActualHeight;
            m_lastPt = pt;
            if (dx != 0) m_viewMatrix.Rotate(new Quaternion(new Vector3D(0, 1, 0), dx));
            if (dy != 0) m_viewMatrix.Rotate(new Quaternion(new Vector3D(1, 0, 0), dy));
            m_totalMatrix = m_projMatrix * m_viewMatrix;
        }

        // One wheel notch (120) zooms by 10%.
        public void OnZoom(int delta)
        {
            double s = Math.Pow(1.1, delta / 120.0);
            m_viewMatrix.Scale(new Vector3D(s, s, s));
            m_totalMatrix = m_projMatrix * m_viewMatrix;
        }

        // Screen pixel position of a data point; Z grows towards the viewer.
        public Point3D VertexToScreenPt3(Point3D pt, Viewport3D viewport)
        {
            Point3D p = m_totalMatrix.Transform(pt);
            ProjectionCamera camera = viewport.Camera as ProjectionCamera;
            if (camera == null) return p;
            Vector3D look = camera.LookDirection, right = Vector3D.CrossProduct(look, camera.UpDirection);
            look.Normalize(); right.Normalize();
            Vector3D up = Vector3D.CrossProduct(right, look), d = p - camera.Position;
            double depth = Vector3D.DotProduct(d, look), w = viewport.ActualWidth;
            PerspectiveCamera perspective = camera as PerspectiveCamera;
            double scale = perspective != null ? w / (2 * depth * Math.Tan(perspective.FieldOfView * Math.PI / 360))
                                               : w / ((OrthographicCamera)camera).Width;
            return new Point3D(w / 2 + Vector3D.DotProduct(d, right) * scale, viewport.ActualHeight / 2 - Vector3D.DotProduct(d, up) * scale, -depth);
        }

        public Point VertexToViewportPt(Point3D pt, Viewport3D viewport)
        {
            Point3D p = VertexToScreenPt3(pt, viewport);
            return new Point(p.X, p.Y);
        }

        // Turns a mesh by rotZ degrees about z, then by rotY about y, then moves it to center.
        public static void Transform(Mesh3D mesh, Point3D center, double rotZ = 0, double rotY = 0)
        {
            Matrix3D m = Matrix3D.Identity;
            m.Rotate(new Quaternion(new Vector3D(0, 0, 1), rotZ));
            m.Rotate(new Quaternion(new Vector3D(0, 1, 0), rotY));
            m.Translate(new Vector3D(center.X, center.Y, center.Z));
            m.Transform(mesh.m_points);
            mesh.m_xMin = mesh.m_points.Min(p => p.X); mesh.m_xMax = mesh.m_points.Max(p => p.X);
            mesh.m_yMin = mesh.m_points.Min(p => p.Y); mesh.m_yMax = mesh.m_points.Max(p => p.Y);
            mesh.m_zMin = mesh.m_points.Min(p => p.Z); mesh.m_zMax = mesh.m_points.Max(p => p.Z);
        }
    }
}
