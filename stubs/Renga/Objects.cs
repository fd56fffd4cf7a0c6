// Stand-in for the Renga API: model objects (levels, walls, rooms, windows, routes, ducts, equipment,
// fittings, accessories, route points) and the plain 2D/3D curves they are drawn with.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renga.StandIn
{
    public class ModelObject : IModelObject
    {
        public Project Project;
        public int Id { get; set; }
        public Guid UniqueId { get; set; }
        public string UniqueIdS => UniqueId.ToString();
        public string Name { get; set; }
        public Guid ObjectType { get; set; }
        /// <summary>A level's elevation, or an object's elevation above its level (mm).</summary>
        public double Elevation;
        public readonly ParameterContainer Parameters = new ParameterContainer();
        public readonly Dictionary<Guid, object> PropertyValues = new Dictionary<Guid, object>();
        public readonly Dictionary<Guid, double> QuantityValues = new Dictionary<Guid, double>();

        public IParameterContainer GetParameters() => Parameters;
        public IPropertyContainer GetProperties() => new PropertyContainer(this);
        public IQuantityContainer GetQuantities() => new QuantityContainer(QuantityValues);
    }

    public class Level : ModelObject, ILevel
    {
        double ILevel.Elevation => Elevation;
    }

    public class LevelObject : ModelObject, ILevelObject
    {
        public double ElevationAboveLevel => Elevation;
    }

    public class Wall : LevelObject
    {
        public Point2D Begin, End;
    }

    public class Room : LevelObject, IRoom, IBaseline2DObject, IRoomRegionDescription, IRegion2D
    {
        public bool Automatic { get; set; }
        public List<Point2D> Outline = new List<Point2D>();

        public Point2D ControlPoint => new Point2D { X = Outline.Average(p => p.X), Y = Outline.Average(p => p.Y) };

        /// <summary>The closed outline, its segments numbered by TrackingId.</summary>
        private PolyCurve2D Contour(Func<Point2D, Point2D> transform) =>
            new PolyCurve2D(Outline.Select((p, i) => new Line2D(transform(p), transform(Outline[(i + 1) % Outline.Count]), i)));

        public ICurve2D GetBaselineInCS(Placement2D placement) => Contour(p => Geometry.ToPlacement(p, placement));

        public IRoomRegionDescription CalculateRegion(Point2D point) => this;
        public IRegion2D Region => this;
        public int GetContourCount() => 1;
        public ICurve2D GetContour(int index) => Contour(p => p);

        /// <summary>The wall a segment of the outline runs along (within half its thickness), else the room.</summary>
        public int GetObjectId(int trackingId)
        {
            var segment = new Line2D(Outline[trackingId], Outline[(trackingId + 1) % Outline.Count], trackingId);
            var middle = segment.GetPointOn(segment.MaxParameter / 2);
            foreach (var wall in Project.ModelImpl.Objects.OfType<Wall>())
            {
                var baseline = new Line2D(wall.Begin, wall.End, 0);
                var thickness = wall.Parameters.Get(Renga.Parameters.WallThickness).GetDoubleValue();
                var onWall = baseline.GetPointOn(baseline.PointProjection(middle));
                if (Geometry.IsParallel(segment, baseline) && Geometry.Distance(onWall, middle) <= thickness / 2 + 1)
                    return wall.Id;
            }
            return Id;
        }
    }

    public class Window : LevelObject, IWindowParams
    {
        /// <summary>The plan projection: along the wall, with the outside on its left.</summary>
        public List<Point2D> Projection = new List<Point2D>();
        public int[] Walls = new int[0];

        public ICurve2D CalculateProjection()
        {
            var lines = Projection.Skip(1).Select((p, i) => new Line2D(Projection[i], p, i)).ToList();
            return lines.Count == 1 ? (ICurve2D)lines[0] : new PolyCurve2D(lines);
        }

        public int[] GetAffectedObjectIds() => Walls;
    }

    public class Port : IPort, IPortDuctParams
    {
        public string Name { get; set; }
        public int RouteId;
        public DuctProfile DuctProfile { get; set; }
        public double NominalDiameter { get; set; }
        public double NominalHeight { get; set; }
        public double NominalWidth { get; set; }
        public object PortConnectionParams => this;
        public bool HasConnectionWithRoute() => RouteId != 0;
        public int ConnectedRouteId() => RouteId;
    }

    /// <summary>Equipment, fittings, accessories and route points.</summary>
    public class ObjectWithPorts : LevelObject, IObjectWithPorts
    {
        public readonly List<Port> Ports = new List<Port>();
        public int Count => Ports.Count;
        public IPort GetByIndex(int index) => Ports[index];
    }

    public class Placement : IObjectOnRoutePlacement, IFlowSegmentPlacement
    {
        public int Id { get; set; }
        public double parameter { get; set; }
        public ICurve3D Baseline;
        public ICurve3D GetBaseline() => Baseline;
    }

    public class Route : ModelObject, IRouteParams
    {
        public Polyline3D Contour;
        public int SourceModelObjectId { get; set; }
        public int TargetModelObjectId { get; set; }
        public int SystemStyleId { get; set; }
        public List<int> Joints = new List<int>();
        public List<Placement> ObjectsOnRoute = new List<Placement>();
        public List<Placement> FlowSegments = new List<Placement>();

        public ICurve3D GetContour() => Contour;
        public int GetJointCount() => Joints.Count;
        public JointParams GetJointParams(int index) => new JointParams { routeId = Joints[index] };
        public int GetObjectOnRouteCount() => ObjectsOnRoute.Count;
        public IObjectOnRoutePlacement GetObjectOnRoutePlacement(int index) => ObjectsOnRoute[index];
        public int GetFlowSegmentCount() => FlowSegments.Count;
        public IFlowSegmentPlacement GetFlowSegmentPlacement(int index) => FlowSegments[index];
    }

    // ---- curves ----

    /// <summary>A 3D polyline parametrised by its length.</summary>
    public class Polyline3D : ICurve3D
    {
        public readonly List<Point3D> Points;
        public Polyline3D(List<Point3D> points) { Points = points; }

        private static double Length(Point3D a, Point3D b) => Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y) + (b.Z - a.Z) * (b.Z - a.Z));

        public double MinParameter => 0;
        public double MaxParameter => GetLength();
        public double GetLength() => Points.Skip(1).Select((p, i) => Length(Points[i], p)).Sum();
        public Point3D GetBeginPoint() => Points.First();
        public Point3D GetEndPoint() => Points.Last();

        public Point3D GetPointOn(double parameter)
        {
            for (int i = 1; i < Points.Count; i++)
            {
                var length = Length(Points[i - 1], Points[i]);
                if (parameter <= length || i == Points.Count - 1)
                {
                    var t = length == 0 ? 0 : Math.Max(0, Math.Min(1, parameter / length));
                    var a = Points[i - 1];
                    var b = Points[i];
                    return new Point3D { X = a.X + (b.X - a.X) * t, Y = a.Y + (b.Y - a.Y) * t, Z = a.Z + (b.Z - a.Z) * t };
                }
                parameter -= length;
            }
            return Points.First();
        }

        /// <summary>The parameter of the nearest point of the polyline.</summary>
        public double PointProjection(Point3D point)
        {
            double best = double.MaxValue, result = 0, start = 0;
            for (int i = 1; i < Points.Count; i++)
            {
                var a = Points[i - 1];
                var b = Points[i];
                var length = Length(a, b);
                var t = length == 0 ? 0 : ((point.X - a.X) * (b.X - a.X) + (point.Y - a.Y) * (b.Y - a.Y) + (point.Z - a.Z) * (b.Z - a.Z)) / (length * length);
                t = Math.Max(0, Math.Min(1, t));
                var distance = Length(point, new Point3D { X = a.X + (b.X - a.X) * t, Y = a.Y + (b.Y - a.Y) * t, Z = a.Z + (b.Z - a.Z) * t });
                if (distance < best - 1e-9)
                {
                    best = distance;
                    result = start + t * length;
                }
                start += length;
            }
            return result;
        }

        /// <summary>The part between two parameters, e.g. a duct's baseline along its route.</summary>
        public Polyline3D Part(double from, double to)
        {
            var points = new List<Point3D> { GetPointOn(from) };
            double start = 0;
            for (int i = 1; i < Points.Count - 1; i++)
            {
                start += Length(Points[i - 1], Points[i]);
                if (start > from && start < to)
                    points.Add(Points[i]);
            }
            points.Add(GetPointOn(to));
            return new Polyline3D(points);
        }
    }

    public class Line2D : ICurve2D
    {
        public readonly Point2D Begin, End;
        public Line2D(Point2D begin, Point2D end, int trackingId) { Begin = begin; End = end; TrackingId = trackingId; }

        public Curve2DType Curve2DType => Curve2DType.Line2D;
        public double MinParameter => 0;
        public double MaxParameter => Geometry.Distance(Begin, End);
        public int TrackingId { get; }

        public Point2D GetPointOn(double parameter)
        {
            var t = MaxParameter == 0 ? 0 : parameter / MaxParameter;
            return new Point2D { X = Begin.X + (End.X - Begin.X) * t, Y = Begin.Y + (End.Y - Begin.Y) * t };
        }

        public double PointProjection(Point2D point)
        {
            var length = MaxParameter;
            if (length == 0)
                return 0;
            var t = ((point.X - Begin.X) * (End.X - Begin.X) + (point.Y - Begin.Y) * (End.Y - Begin.Y)) / length;
            return Math.Max(0, Math.Min(length, t));
        }
    }

    public class PolyCurve2D : ICurve2D, IPolyCurve2D
    {
        private readonly List<Line2D> m_segments;
        public PolyCurve2D(IEnumerable<Line2D> segments) { m_segments = segments.ToList(); }

        public Curve2DType Curve2DType => Curve2DType.PolyCurve2D;
        public double MinParameter => 0;
        public double MaxParameter => m_segments.Sum(s => s.MaxParameter);
        public int TrackingId => -1;
        public int GetSegmentCount() => m_segments.Count;
        public ICurve2D GetSegment(int index) => m_segments[index];

        public Point2D GetPointOn(double parameter)
        {
            foreach (var segment in m_segments)
            {
                if (parameter <= segment.MaxParameter || segment == m_segments.Last())
                    return segment.GetPointOn(parameter);
                parameter -= segment.MaxParameter;
            }
            return new Point2D();
        }

        public double PointProjection(Point2D point)
        {
            double best = double.MaxValue, result = 0, start = 0;
            foreach (var segment in m_segments)
            {
                var t = segment.PointProjection(point);
                var distance = Geometry.Distance(segment.GetPointOn(t), point);
                if (distance < best)
                {
                    best = distance;
                    result = start + t;
                }
                start += segment.MaxParameter;
            }
            return result;
        }
    }

    public static class Geometry
    {
        public static double Distance(Point2D a, Point2D b) => Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));

        public static bool IsParallel(Line2D a, Line2D b)
        {
            var cross = (a.End.X - a.Begin.X) * (b.End.Y - b.Begin.Y) - (a.End.Y - a.Begin.Y) * (b.End.X - b.Begin.X);
            return Math.Abs(cross) <= 1e-6 * a.MaxParameter * b.MaxParameter;
        }

        /// <summary>A point in the coordinate system of a placement (origin and x axis).</summary>
        public static Point2D ToPlacement(Point2D p, Placement2D placement)
        {
            var length = Math.Sqrt(placement.xAxis.X * placement.xAxis.X + placement.xAxis.Y * placement.xAxis.Y);
            double ux = placement.xAxis.X / length, uy = placement.xAxis.Y / length;
            double dx = p.X - placement.Origin.X, dy = p.Y - placement.Origin.Y;
            return new Point2D { X = dx * ux + dy * uy, Y = -dx * uy + dy * ux };
        }
    }
}
