using System;
using System.Collections.Generic;
using System.Linq;
using Renga;
using TalbeTra.Modules.HeatInflows.Compass;

namespace TalbeTra.Modules.HeatInflows
{
    /// <summary>
    /// Writes to each window the cardinal direction its outside faces.
    /// </summary>
    internal class ObjectsOrientationSetter
    {
        private readonly IApplication m_app;

        public ObjectsOrientationSetter(ref IApplication app)
        {
            m_app = app;
        }

        /// <summary>
        /// A window whose plan projection lines all face one direction gets it written; one whose
        /// lines face different directions (a window turning a corner) is left and returned.
        /// </summary>
        public List<IModelObject> SetOrientationPropertyForWindows(List<IModelObject> windows, double trueNorthAngle)
        {
            var combinedWindows = new List<IModelObject>();
            var operation = m_app.Project.CreateOperation();
            operation.Start();
            foreach (var window in windows)
            {
                var directions = GetLines((window as IWindowParams).CalculateProjection())
                    .Select(line => GetDirection(line, trueNorthAngle)).Distinct().ToList();
                if (directions.Count == 1)
                    SetOrientation(window, Properties.CardinalPointsOrientation.EnumerationItems[1 + (int)directions[0]]);
                else
                    combinedWindows.Add(window);
            }
            operation.Apply();
            return combinedWindows;
        }

        public static void SetOrientation(IModelObject window, string orientation)
        {
            window.GetProperties().Get(Properties.CardinalPointsOrientation.Guid).SetEnumerationValue(orientation);
        }

        private static IEnumerable<ICurve2D> GetLines(ICurve2D curve)
        {
            if (curve.Curve2DType != Curve2DType.PolyCurve2D)
                return new[] { curve };
            var polyCurve = curve as IPolyCurve2D;
            return Enumerable.Range(0, polyCurve.GetSegmentCount()).SelectMany(i => GetLines(polyCurve.GetSegment(i)));
        }

        /// <summary>
        /// A projection line runs with the outside on its left, so it faces to its left. The angle
        /// of that facing from true north, clockwise, rounded to the nearest 45 degrees.
        /// </summary>
        public static Direction GetDirection(ICurve2D line, double trueNorthAngle)
        {
            Utils.Distance(line.GetPointOn(line.MinParameter), line.GetPointOn(line.MaxParameter), out double dx, out double dy);
            double faceX = -dy, faceY = dx;
            var north = Utils.VectorFromAngle(trueNorthAngle);
            var angle = Math.Atan2(faceX * north.Y - faceY * north.X, faceX * north.X + faceY * north.Y) * 180 / Math.PI;
            return (Direction)((int)Math.Round((angle + 360) % 360 / 45) % 8);
        }
    }
}
