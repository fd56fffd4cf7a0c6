// Stand-in for the Renga API (namespace Renga): the interfaces, enums and ids the plug-in calls.
// Not the host's library; a plain in-memory replacement so the plug-in can run without Renga.
using System;

namespace Renga
{
    public interface IPlugin
    {
        bool Initialize(string pluginFolder);
        void Stop();
    }

    public interface IApplication
    {
        IProject Project { get; }
        IUI UI { get; }
        ISelection Selection { get; }
        IView ActiveView { get; }
        bool HasProject();
    }

    public interface IUI
    {
        IAction CreateAction();
        IImage CreateImage();
        IUIPanelExtension CreateUIPanelExtension();
        void AddExtensionToPrimaryPanel(IUIPanelExtension panel);
    }

    public interface IUIPanelExtension
    {
        void AddToolButton(IAction action);
    }

    public interface IImage
    {
        void LoadFromFile(string path);
    }

    public interface IAction
    {
        string DisplayName { get; set; }
        IImage Icon { get; set; }
    }

    public interface ISelection
    {
        int[] GetSelectedObjects();
        void SetSelectedObjects(int[] objectIds);
    }

    public enum ViewType { eViewType3D, eViewTypeLevel }

    public interface IView
    {
        ViewType Type { get; }
    }

    public interface IView3DParams
    {
        ICamera3D Camera { get; }
    }

    public interface ICamera3D
    {
        FloatPoint3D FocusPoint { get; }
        FloatPoint3D Position { get; }
        FloatVector3D UpVector { get; }
        void LookAt(FloatPoint3D focusPoint, FloatPoint3D position, FloatVector3D upVector);
    }

    public interface IProject
    {
        IModel Model { get; }
        IPropertyManager PropertyManager { get; }
        ISystemStyleManager SystemStyleManager { get; }
        IEntityCollection DuctStyles { get; }
        IEntityCollection DuctFittingStyles { get; }
        IEntityCollection DuctAccessoryStyles { get; }
        IEntityCollection MechanicalEquipmentStyles { get; }
        IEntityCollection WindowStyles { get; }
        IEntityCollection Materials { get; }
        IEntityCollection DuctFittingCategories { get; }
        IEntityCollection DuctAccessoryCategories { get; }
        IOperation StartOperation();
        IOperation CreateOperation();
        IOperation CreateOperationWithUndo(int modelId);
    }

    public interface IOperation
    {
        void Start();
        void Apply();
        void Rollback();
    }

    public interface IEntityCollection
    {
        int Count { get; }
        IEntity GetByIndex(int index);
        IEntity GetById(int id);
        IEntity GetByUniqueId(Guid uniqueId);
        INewEntityArgs CreateNewEntityArgs();
        IEntity Create(INewEntityArgs args);
    }

    public interface INewEntityArgs
    {
        int CategoryId { get; set; }
        Guid TypeId { get; set; }
    }

    public interface IEntity
    {
        int Id { get; }
        string Name { get; }
        Guid UniqueId { get; }
    }

    public interface ISystemStyleManager
    {
        ISystemStyle GetSystemStyle(int systemStyleId);
    }

    public interface ISystemStyle
    {
        string Name { get; }
        Color Color { get; }
        SystemCategory SystemCategory { get; }
    }

    public enum SystemCategory
    {
        DuctSupplyAir, DuctExhaustAir, DuctSupplySmoke, DuctExhaustSmoke, DuctDustExtraction, DuctOther,
        /// <summary>A pipe system: its routes may connect to duct equipment, and the plug-in leaves them out.</summary>
        PipeHeating,
    }

    public interface IModel
    {
        int Id { get; }
        IModelObjectCollection GetObjects();
    }

    public interface IModelObjectCollection
    {
        int Count { get; }
        IModelObject GetByIndex(int index);
        IModelObject GetById(int id);
        IModelObject GetByUniqueId(Guid uniqueId);
    }

    public interface IModelObject
    {
        int Id { get; }
        Guid UniqueId { get; }
        string UniqueIdS { get; }
        string Name { get; }
        Guid ObjectType { get; }
        IParameterContainer GetParameters();
        IPropertyContainer GetProperties();
        IQuantityContainer GetQuantities();
    }

    public interface ILevel
    {
        double Elevation { get; }
    }

    public interface ILevelObject
    {
        double ElevationAboveLevel { get; }
    }

    public interface IParameterContainer
    {
        IParameter Get(Guid parameterId);
        IGuidCollection GetIds();
    }

    public interface IGuidCollection
    {
        int Count { get; }
        Guid Get(int index);
    }

    public interface IParameter
    {
        IParameterDefinition Definition { get; }
        bool HasValue { get; }
        ParameterValueType ValueType { get; }
        bool GetBoolValue();
        void SetBoolValue(bool value);
        int GetIntValue();
        void SetIntValue(int value);
        double GetDoubleValue();
        void SetDoubleValue(double value);
        string GetStringValue();
        void SetStringValue(string value);
    }

    public interface IParameterDefinition
    {
        string Name { get; }
        ParameterType ParameterType { get; }
        string[] EnumerationItemTexts { get; }
    }

    public enum ParameterType { PT_Other, PT_AngleOrInterval }

    public enum ParameterValueType { PVT_Bool, PVT_Int, PVT_Double, PVT_String }

    public interface IPropertyContainer
    {
        IProperty Get(Guid propertyId);
        bool Contains(Guid propertyId);
    }

    public interface IProperty
    {
        bool HasValue();
        double GetDoubleValue();
        void SetDoubleValue(double value);
        string GetStringValue();
        void SetStringValue(string value);
        int GetIntegerValue();
        void SetIntegerValue(int value);
        bool GetBooleanValue();
        Logical GetLogicalValue();
        string GetEnumerationValue();
        void SetEnumerationValue(string value);
        double GetAngleValue(AngleUnit unit);
        double GetAreaValue(AreaUnit unit);
        double GetLengthValue(LengthUnit unit);
        double GetMassValue(MassUnit unit);
        double GetVolumeValue(VolumeUnit unit);
    }

    public interface IPropertyManager
    {
        int PropertyCount { get; }
        Guid GetPropertyId(int index);
        string GetPropertyName(Guid propertyId);
        PropertyType GetPropertyType(Guid propertyId);
        bool IsPropertyAssignedToType(Guid propertyId, Guid objectType);
        void RegisterProperty(Guid propertyId, PropertyDescription description);
        void RegisterProperty2(Guid propertyId, IPropertyDescription description);
        void AssignPropertyToType(Guid propertyId, Guid objectType);
        IPropertyDescription CreatePropertyDescription(string name, PropertyType type);
    }

    public interface IPropertyDescription
    {
        void SetEnumerationItems(string[] items);
    }

    public struct PropertyDescription
    {
        public string Name;
        public PropertyType Type;
    }

    public enum PropertyType
    {
        PropertyType_Undefined, PropertyType_Angle, PropertyType_Area, PropertyType_Boolean, PropertyType_Double,
        PropertyType_Enumeration, PropertyType_Integer, PropertyType_Length, PropertyType_Logical, PropertyType_Mass,
        PropertyType_String, PropertyType_Volume,
    }

    public enum Logical { Logical_False, Logical_True }

    public interface IQuantityContainer
    {
        IQuantity Get(Guid quantityId);
    }

    public interface IQuantity
    {
        double AsLength(LengthUnit unit);
        double AsArea(AreaUnit unit);
        double AsVolume(VolumeUnit unit);
    }

    public enum LengthUnit { LengthUnit_Meters, LengthUnit_Millimeters }
    public enum AreaUnit { AreaUnit_Meters2, eAreaUnitMillimeterSquared }
    public enum VolumeUnit { VolumeUnit_Meters3 }
    public enum AngleUnit { AngleUnit_Degrees }
    public enum MassUnit { MassUnit_Kilograms }

    /// <summary>Built-in parameter ids. Only static Guid fields: the plug-in reads them by reflection.</summary>
    public static class Parameters
    {
        public static readonly Guid Category = new Guid("4a633f43-abd1-4b0a-ab9b-f21ec6444e1a");
        public static readonly Guid CategoryId = new Guid("222cebe1-9a66-4994-b9dc-74d398f085c2");
        public static readonly Guid DuctAccessoryStyleId = new Guid("6c576942-ab68-4619-944f-18a0bdcb0410");
        public static readonly Guid DuctFittingStyleId = new Guid("28fd55c0-a592-446a-b452-0823ce232a94");
        public static readonly Guid DuctHeight = new Guid("409b3715-5e7e-4716-a924-608d838be2cd");
        public static readonly Guid DuctStyleId = new Guid("325f2eab-329d-4c36-9fc9-7c71f0573607");
        public static readonly Guid DuctWidth = new Guid("cf612734-19b7-4342-b6cf-cb1aa7723c97");
        public static readonly Guid EntityName = new Guid("3ea640ab-904c-4ffb-babe-cea19f23119e");
        public static readonly Guid LevelId = new Guid("8ec8c0f0-e19c-4b1c-afe0-77f658f66ec7");
        public static readonly Guid LevelName = new Guid("e2bcaf32-cfa8-48aa-b81d-5408161762ff");
        public static readonly Guid MaterialId = new Guid("f7f6dc55-0bd5-43d1-814f-325421b9706d");
        public static readonly Guid MechanicalEquipmentStyleId = new Guid("e7c619f1-3a8b-419e-9a36-dcde82fae9fd");
        public static readonly Guid NominalDuctDiameter = new Guid("ffa3a8fb-1565-4bac-8ffb-d7cc1073e4a8");
        public static readonly Guid RoomHeight = new Guid("784f9758-9dc8-422c-ae48-43e21ab31332");
        public static readonly Guid RoomName = new Guid("27e511bb-cac2-4ba7-bb56-a23db077c876");
        public static readonly Guid RoomNumber = new Guid("daca4533-1831-4dbd-9e75-381237e54df4");
        public static readonly Guid WallThickness = new Guid("7feaa3c6-265f-43e1-ab77-f0e5553af39f");
        public static readonly Guid WindowDepth = new Guid("cf11c134-8d76-481c-a30e-093812b4395d");
        public static readonly Guid WindowHeight = new Guid("3a3cd19e-1851-409e-9a25-9ccbb851b078");
        public static readonly Guid WindowLiningDepth = new Guid("5086766c-65c1-40be-ab5f-3a5996abe5af");
        public static readonly Guid WindowStyleId = new Guid("3a537735-f4d1-4ed1-af6d-6857437e167d");
        public static readonly Guid WindowWidth = new Guid("9ff5b09e-e18b-4267-9d79-3699fb667c1a");
    }

    public static class Quantities
    {
        public static readonly Guid Area = new Guid("86b9f2c7-db8d-4e1e-a4fa-b6f5ff87e5c1");
        public static readonly Guid NominalLength = new Guid("2848d51d-f422-4b8f-955f-680670e41c40");
        public static readonly Guid NetFloorArea = new Guid("ef2b512d-5abb-45f8-b7e0-543c24a3fa0c");
        public static readonly Guid NetVolume = new Guid("b8b69a7a-3cc5-4055-a24d-44fb47e795f1");
    }

    public static class EntityTypes
    {
        public static readonly Guid Duct = new Guid("6d6d4f4b-eb5c-486e-920d-06158a4d64f3");
        public static readonly Guid DuctAccessory = new Guid("c13f72ea-2466-41d2-8d07-922d336512e8");
        public static readonly Guid DuctAccessoryStyle = new Guid("b9d14a21-be5f-4b24-a023-7aecd4831289");
        public static readonly Guid DuctFitting = new Guid("405707ae-78d6-478b-85e3-3e86232dd206");
        public static readonly Guid DuctFittingStyle = new Guid("b6fd670c-cd9d-4bc6-a283-896fcc04dc08");
        public static readonly Guid DuctStyle = new Guid("acc403f6-baed-4bed-a913-c3aedd32632d");
        public static readonly Guid Level = new Guid("a21e2edd-9412-4db1-bcc5-e7cfcb28c019");
        public static readonly Guid MechanicalEquipment = new Guid("6805fb23-ef9f-4279-80aa-e9b8af08eadc");
        public static readonly Guid Room = new Guid("95b40f71-28f6-4bb3-8c10-d14da86e862f");
        public static readonly Guid Route = new Guid("f0673e74-0b63-4925-8b9b-757c7724b6e7");
        public static readonly Guid RoutePoint = new Guid("c2f5fbe2-76c2-47bc-aaad-723a80e18f93");
        public static readonly Guid Wall = new Guid("7b3601db-c7fe-46c4-810c-936f2dc58a52");
        public static readonly Guid Window = new Guid("82cd7a33-7184-43e6-bb80-ea38bee012ca");
    }

    public interface IRouteParams
    {
        int SourceModelObjectId { get; }
        int TargetModelObjectId { get; }
        int SystemStyleId { get; }
        ICurve3D GetContour();
        int GetJointCount();
        JointParams GetJointParams(int index);
        int GetObjectOnRouteCount();
        IObjectOnRoutePlacement GetObjectOnRoutePlacement(int index);
        int GetFlowSegmentCount();
        IFlowSegmentPlacement GetFlowSegmentPlacement(int index);
    }

    public struct JointParams
    {
        public int routeId;
    }

    public interface IObjectOnRoutePlacement
    {
        int Id { get; }
        double parameter { get; }
    }

    public interface IFlowSegmentPlacement
    {
        int Id { get; }
        ICurve3D GetBaseline();
    }

    public interface IObjectWithPorts
    {
        int Count { get; }
        IPort GetByIndex(int index);
    }

    public interface IPort
    {
        string Name { get; }
        object PortConnectionParams { get; }
        bool HasConnectionWithRoute();
        int ConnectedRouteId();
    }

    public interface IPortDuctParams
    {
        DuctProfile DuctProfile { get; }
        double NominalDiameter { get; }
        double NominalHeight { get; }
        double NominalWidth { get; }
    }

    public enum DuctProfile { DuctProfile_Circle, DuctProfile_Rectangular }

    public interface IRoom
    {
        bool Automatic { get; }
        Point2D ControlPoint { get; }
        IRoomRegionDescription CalculateRegion(Point2D point);
    }

    public interface IRoomRegionDescription
    {
        IRegion2D Region { get; }
        int GetObjectId(int trackingId);
    }

    public interface IRegion2D
    {
        int GetContourCount();
        ICurve2D GetContour(int index);
    }

    public interface IBaseline2DObject
    {
        ICurve2D GetBaselineInCS(Placement2D placement);
    }

    public interface IWindowParams
    {
        ICurve2D CalculateProjection();
        int[] GetAffectedObjectIds();
    }

    public interface ICurve3D
    {
        double MinParameter { get; }
        double MaxParameter { get; }
        double GetLength();
        Point3D GetPointOn(double parameter);
        Point3D GetBeginPoint();
        Point3D GetEndPoint();
        double PointProjection(Point3D point);
    }

    public interface ICurve2D
    {
        Curve2DType Curve2DType { get; }
        double MinParameter { get; }
        double MaxParameter { get; }
        int TrackingId { get; }
        Point2D GetPointOn(double parameter);
        double PointProjection(Point2D point);
    }

    public interface IPolyCurve2D
    {
        int GetSegmentCount();
        ICurve2D GetSegment(int index);
    }

    public enum Curve2DType { Line2D, Arc2D, PolyCurve2D }

    public struct Point3D { public double X; public double Y; public double Z; }
    public struct Point2D { public double X; public double Y; }
    public struct Vector2D { public double X; public double Y; }
    public struct Placement2D { public Point2D Origin; public Vector2D xAxis; }
    public struct FloatPoint3D { public float X; public float Y; public float Z; }
    public struct FloatVector3D { public float X; public float Y; public float Z; }
    public struct Color { public float Alpha; public float Red; public float Green; public float Blue; }
}
