/*
 * Builds export parameter objects for ducts, duct fittings, duct accessories and mechanical
 * equipment from a Renga model. Each public Get…ExportParams method fills Guid and ObjectType
 * through GetCommonParams and resolves the style name from the project's style collection by the
 * object's style id. It then adds type-specific values: other objects take Consumption as the
 * largest value among their neighbouring ducts, while a duct takes its own. Fitting style
 * parameters are read by dotted names and routed to the branch or dimensions setters.
 * CalculateClosestToStartPointPortNumber compares an already filled fitting with the preceding
 * duct's sizes to pick port 1 or 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renga;
using TalbeTra.Modules.Aerodynamics.RoutePathInteraction.RouteExporter.ExportParams;
using static TalbeTra.Modules.ConsumptionsSumming.Properties;

namespace TalbeTra.Modules.Aerodynamics.RoutePathInteraction.RouteExporter
{
    class RouteObjectsParametersGetter
    {
        /// <summary>
        /// Application handle used to reach the current model and the project's style, material and
        /// system style collections.
        /// </summary>
        readonly IApplication m_app;
        /// <summary>
        /// The parameter names below are matched against the part after the dot in a fitting style
        /// parameter name, e.g. "dimensions.elbow_angle" yields "elbow_angle".
        /// </summary>
        private readonly string NominalDiameterParamName = "nominal_diameter";
        private readonly string NominalWidthParamName = "nominal_width";
        private readonly string NominalHeightParamName = "nominal_height";
        private readonly string DeflectionAngleParamName = "elbow_angle";
        private readonly string DeflectionTypeParamName = "elbow_type";
        private readonly string BendRadiusParamName = "bend_radius";
        private readonly string NeckTypeParamName = "neck_type";
        private readonly string BackTypeParamName = "back_type";
        private readonly string NeckRadiusParamName = "neck_radius";
        private readonly string DeflectionSegmentCountParamName = "segment_number";
        /// <summary>
        /// Deflection-type values (one per language spelling) for which the segment count is
        /// exported; List.Contains matches them exactly and case-sensitively.
        /// </summary>
        readonly List<string> SectoralDeflectionTypeParamValues = new List<string>()
        {
            "Секторный",
            "Segmented"
        };
        /// <summary>
        /// Fitting categories whose ports are read to fill the Port1 and Port2 sizes; for other
        /// categories those fields stay null.
        /// </summary>
        readonly List<Utils.DuctFittingCategory> DuctFittingCategoriesWith2Ports = new List<Utils.DuctFittingCategory>()
        {
            Utils.DuctFittingCategory.Elbow,
            Utils.DuctFittingCategory.Reducer,
            Utils.DuctFittingCategory.Tee
        };
        /// <summary>
        /// Keeps the passed application; nothing is written back through the ref.
        /// </summary>
        public RouteObjectsParametersGetter(ref IApplication app)
        {
            m_app = app;
        }

        (Guid, Guid) GetCommonParams(IModelObject obj)
        {
            // Returns the object's unique id and object type id, which every export parameter
            // object carries.
            return (
                obj.UniqueId,
                obj.ObjectType
                );
        }

        double? GetDuctConsumption(IModelObject duct)
        {
            // Reads the duct's Consumption property; a missing property or one without a value
            // gives null rather than zero.
            var consumptionProperty = duct.GetProperties()
                .Get(Consumption.Guid);
            if (consumptionProperty == null ||
                !consumptionProperty.HasValue())
                return null;
            return consumptionProperty
                .GetDoubleValue();
        }

        double? CalculateMaxConsumption(List<int> objectNeighbourIds)
        {
            // Neighbour ids are resolved in the current model's object collection, and only ducts
            // among them are considered.
            var currentModelObjects = Utils.getCurrentModel(m_app)
                .GetObjects();
            var objAdjacentDucts = objectNeighbourIds
                .Select(id => currentModelObjects.GetById(id))
                .Where(obj => obj.ObjectType == EntityTypes.Duct);

            // Enumerable.Max over double? skips nulls and returns null when nothing has a value.
            // For example, neighbour consumptions 120, null and 300 give 300, and no neighbouring
            // ducts gives null.
            return objAdjacentDucts
                .Select(duct => GetDuctConsumption(duct))
                .Max();

        }

        /// <summary>
        /// Заполняет params объекта MechanicalEquipment
        /// </summary>
        /// <param name="mechanicalEquipment">Оборудование</param>
        /// <returns></returns>
        public IRouteObjectExportParams GetMechanicalEquipmentExportParams(IModelObject mechanicalEquipment, List<int> objectNeighbourIds)
        {

            var mechanicalEquipmentExportParams = new MechanicalEquipmentExportParams();
            var (guid, objectType) = GetCommonParams(mechanicalEquipment);
            mechanicalEquipmentExportParams.Guid = guid;
            mechanicalEquipmentExportParams.ObjectType = objectType;

            // The style id stored on the object selects the style in the project's mechanical
            // equipment styles; Category is the object's own category string.
            IParameterContainer parameterContainer = mechanicalEquipment.GetParameters();
            int styleId = parameterContainer.Get(Parameters.MechanicalEquipmentStyleId).GetIntValue();
            mechanicalEquipmentExportParams.Style = m_app.Project.MechanicalEquipmentStyles
                                                        .GetById(styleId).Name;
            mechanicalEquipmentExportParams.Category = parameterContainer.Get(Parameters.Category).GetStringValue();
            // Equipment takes no consumption of its own here; it gets the largest value among
            // adjacent ducts.
            mechanicalEquipmentExportParams.Consumption = CalculateMaxConsumption(objectNeighbourIds);

            return mechanicalEquipmentExportParams;
        }

        /// <summary>
        /// Заполняет params объекта DuctAccessory
        /// </summary>
        /// <param name="ductAccessory">Арматура воздуховода</param>
        /// <returns></returns>
        public IRouteObjectExportParams GetDuctAccessoryExportParams(IModelObject ductAccessory, List<int> objectNeighbourIds)
        {
            var ductAccessoryExportParams = new DuctAccessoryExportParams();
            var (guid, objectType) = GetCommonParams(ductAccessory);
            ductAccessoryExportParams.Guid = guid;
            ductAccessoryExportParams.ObjectType = objectType;

            // Same pattern as for equipment: the style id comes from the object's parameters, and
            // the name from the project's duct accessory styles.
            int styleId = ductAccessory.GetParameters().Get(Parameters.DuctAccessoryStyleId).GetIntValue();
            ductAccessoryExportParams.Style = m_app.Project.DuctAccessoryStyles
                                                        .GetById(styleId).Name;
            ductAccessoryExportParams.Consumption = CalculateMaxConsumption(objectNeighbourIds);

            return ductAccessoryExportParams;
        }

        /// <summary>
        /// Copies one branch parameter into the matching Branch field by its short name;
        /// unrecognised names are ignored and leave the fields null.
        /// </summary>
        private void SetBranchParams(ref DuctFittingExportParams ductFittingExportParams, IParameter parameter, string parameterName)
        {
            if (parameterName == NominalDiameterParamName)
            {
                ductFittingExportParams.BranchNominalDiameter = parameter.GetDoubleValue();
            }
            else if (parameterName == NominalHeightParamName)
            {
                ductFittingExportParams.BranchNominalHeight = parameter.GetDoubleValue();
            }
            else if (parameterName == NominalWidthParamName)
            {
                ductFittingExportParams.BranchNominalWidth = parameter.GetDoubleValue();
            }
        }

        /// <summary>
        /// Copies one dimensions parameter into the matching Dimensions field. Type names read
        /// strings and the rest read doubles. segment_number is not handled here but in the caller,
        /// because it depends on the deflection type.
        /// </summary>
        private void SetDimensionsParams(ref DuctFittingExportParams ductFittingExportParams, IParameter parameter, string parameterName)
        {
            if (parameterName == DeflectionAngleParamName)
            {
                ductFittingExportParams.DimensionsDeflectionAngle = parameter.GetDoubleValue();
            }
            else if (parameterName == DeflectionTypeParamName)
            {
                ductFittingExportParams.DimensionsDeflectionType = parameter.GetStringValue();
            }
            else if (parameterName == BendRadiusParamName)
            {
                ductFittingExportParams.DimensionsBendRadius = parameter.GetDoubleValue();
            }
            else if (parameterName == NeckTypeParamName)
            {
                ductFittingExportParams.DimensionsNeckType = parameter.GetStringValue();
            }
            else if (parameterName == BackTypeParamName)
            {
                ductFittingExportParams.DimensionsBackType = parameter.GetStringValue();
            }
            else if (parameterName == NeckRadiusParamName)
            {
                ductFittingExportParams.DimensionsNeckRadius = parameter.GetDoubleValue();
            }
        }

        /// <summary>
        /// Заполняет params объекта DuctFitting
        /// </summary>
        /// <param name="ductFitting">Соединительная деталь</param>
        /// <returns></returns>
        public IRouteObjectExportParams GetDuctFittingExportParams(IModelObject ductFitting, List<int> objectNeighbourIds)
        {
            var ductFittingExportParams = new DuctFittingExportParams();
            var (guid, objectType) = GetCommonParams(ductFitting);
            ductFittingExportParams.Guid = guid;
            ductFittingExportParams.ObjectType = objectType;

            IParameterContainer ductFittingParamContainer = ductFitting.GetParameters();
            int styleId = ductFittingParamContainer.Get(Parameters.DuctFittingStyleId).GetIntValue();

            // The style entity also serves as the parameter container below, so branch and
            // dimensions values come from the style, not from the fitting itself.
            IEntity ductFittingStyle = m_app.Project.DuctFittingStyles.GetById(styleId);
            ductFittingExportParams.Style = ductFittingStyle.Name;

            IParameterContainer styleParameterContainer = (ductFittingStyle as IParameterContainer);
            // Walks every parameter id of the style, so the result does not depend on the order in
            // which the ids are returned.
            IGuidCollection parameterStyleGuids = styleParameterContainer.GetIds();

            int? segmentCount = null;
            for (int i = 0; i < parameterStyleGuids.Count; ++i)
            {
                Guid parameterGuid = parameterStyleGuids.Get(i);
                IParameter parameter = styleParameterContainer.Get(parameterGuid);
                if (!parameter.HasValue) // параметр (еще) пустой
                    continue;
                // Names are expected as "subtable.name", and only the first two dot-separated
                // parts are used, so "dimensions.bend_radius" goes to SetDimensionsParams as
                // "bend_radius".
                string[] splitParamName = parameter.Definition.Name.Split('.');
                if (splitParamName.Length < 2) // имя параметра хранится в shorted формате
                    continue;

                string paramName = splitParamName[1];
                string subtableName = splitParamName[0];
                // Parameters from any subtable other than branch and dimensions are skipped.
                if (subtableName == "branch") { // параметры штуцера детали
                    SetBranchParams(ref ductFittingExportParams, parameter, paramName);
                }
                else if (subtableName == "dimensions")
                {
                    SetDimensionsParams(ref ductFittingExportParams, parameter, paramName);
                    // The count is held in a local because the deflection type may be read later
                    // in the same loop; it is applied only after the loop.
                    if (paramName == DeflectionSegmentCountParamName) // количество сегментов (секторов)
                    {
                        segmentCount = parameter.GetIntValue();
                    }
                }
            }

            // The segment count is exported only when the deflection type is one of the sectoral
            // values; for other types the field stays null even if the style has a count.
            if (segmentCount != null && ductFittingExportParams.DimensionsDeflectionType != null
                && SectoralDeflectionTypeParamValues.Contains(ductFittingExportParams.DimensionsDeflectionType))
            {
                ductFittingExportParams.DimensionsDeflectionSegmentCount = segmentCount;
            }

            // The fitting's own category string, not its style's, decides whether port sizes are
            // read.
            Utils.DuctFittingCategory category = Utils.GetDuctFittingCategory(ductFittingParamContainer.Get(Parameters.Category).GetStringValue());

            // 2-йной соединитель
            if (DuctFittingCategoriesWith2Ports.Contains(category))
            {
                var ductFittingObjWithPorts = (ductFitting as IObjectWithPorts);
                for (int i = 0; i < ductFittingObjWithPorts.Count; ++i)
                {
                    // Ports are assigned by name. A name containing '1' fills the Port1 fields;
                    // otherwise a name containing '2' fills Port2. A name containing neither is
                    // ignored.
                    IPort port = ductFittingObjWithPorts.GetByIndex(i);

                    var portName = port.Name;
                    var portDuctParams = port.PortConnectionParams as IPortDuctParams;
                    if (portName.Contains('1'))
                    {
                        // A rectangular port gives width and height; any other profile is treated
                        // as round and gives only a diameter.
                        if (portDuctParams.DuctProfile == DuctProfile.DuctProfile_Rectangular)
                        {
                            ductFittingExportParams.Port1NominalWidth = portDuctParams.NominalWidth;
                            ductFittingExportParams.Port1NominalHeight = portDuctParams.NominalHeight;
                        }
                        else
                        {
                            ductFittingExportParams.Port1NominalDiameter = portDuctParams.NominalDiameter;
                        }
                    }
                    else if (portName.Contains('2'))
                    {
                        if (portDuctParams.DuctProfile == DuctProfile.DuctProfile_Rectangular)
                        {
                            ductFittingExportParams.Port2NominalWidth = portDuctParams.NominalWidth;
                            ductFittingExportParams.Port2NominalHeight = portDuctParams.NominalHeight;
                        }
                        else
                        {
                            ductFittingExportParams.Port2NominalDiameter = portDuctParams.NominalDiameter;
                        }
                    }
                }
            }
            // As for accessories and equipment, consumption is the maximum over adjacent ducts.
            ductFittingExportParams.Consumption = CalculateMaxConsumption(objectNeighbourIds);

            return ductFittingExportParams;
        }

        /// <summary>
        /// Looks up the label for a system category in Utils.DuctSystemCategories; categories
        /// missing from the map get a fixed fallback label.
        /// </summary>
        private string GetSystemCategory(SystemCategory category)
        {
            if (Utils.DuctSystemCategories.ContainsKey(category))
            {
                return Utils.DuctSystemCategories[category];
            }
            else
            {
                return "Неизвестная система";
            }
        }

        /// <summary>
        /// Заполняет params объекта Duct
        /// </summary>
        /// <param name="duct">Воздуховод</param>
        /// <returns></returns>
        public IRouteObjectExportParams GetDuctExportParams(IModelObject duct, IRouteParams commonRoute)
        {
            var ductExportParams = new DuctExportParams();

            var (guid, objectType) = GetCommonParams(duct);
            ductExportParams.Guid = guid;
            ductExportParams.ObjectType = objectType;

            // The style id from the duct's parameters resolves the duct style, whose parameters
            // hold the nominal sizes and the material id.
            int styleId = duct.GetParameters().Get(Parameters.DuctStyleId).GetIntValue();
            IEntity ductStyle = m_app.Project.DuctStyles.GetById(styleId);
            ductExportParams.Style = ductStyle.Name;

            IParameterContainer ductStyleParameterContainer = (ductStyle as IParameterContainer);
            // Each nominal size is set only when the style has a value, so diameter or width and
            // height may stay null. CalculateClosestToStartPointPortNumber chooses round or
            // rectangular matching from which of them are set.
            IParameter diameter = ductStyleParameterContainer.Get(Parameters.NominalDuctDiameter);
            if (diameter.HasValue)
            {
                ductExportParams.StyleNominalDiameter = diameter.GetDoubleValue();
            }
            IParameter height = ductStyleParameterContainer.Get(Parameters.DuctHeight);
            if (height.HasValue)
            {
                ductExportParams.StyleNominalHeight = height.GetDoubleValue();
            }
            IParameter width = ductStyleParameterContainer.Get(Parameters.DuctWidth);
            if (width.HasValue)
            {
                ductExportParams.StyleNominalWidth = width.GetDoubleValue();
            }

            // Length is taken from the duct's quantities, converted to meters.
            ductExportParams.NominalLength = duct.GetQuantities().Get(Quantities.NominalLength).AsLength(LengthUnit.LengthUnit_Meters);
            // The material name is resolved from the project's materials by the material id stored
            // on the duct style.
            ductExportParams.StyleMaterial = m_app.Project.Materials
                .GetById(ductStyleParameterContainer.Get(Parameters.MaterialId).GetIntValue()).Name;

            // The system category comes from the route's system style, not from the duct, so all
            // ducts exported with the same route get the same label.
            ductExportParams.SystemListCategory = GetSystemCategory(
                m_app.Project.SystemStyleManager.GetSystemStyle(commonRoute.SystemStyleId).SystemCategory
            );

            // A duct exports its own consumption property rather than a maximum over neighbours.
            ductExportParams.Consumption = GetDuctConsumption(duct);

            return ductExportParams;
        }


        /// <summary>
        /// Возвращает номер порта соединительной детали, находящийся ближе к началу трассы.
        /// Номера портов: 1, 2.
        /// </summary>
        /// <param name="ductFitting">Соединительная деталь</param>
        /// <param name="ductFittingExportParams">Параметры соединительной детали</param>
        /// <param name="prevDuctExportParams">Предыдущий воздуховод</param>
        /// <returns></returns>
        public int? CalculateClosestToStartPointPortNumber(IModelObject ductFitting, DuctFittingExportParams ductFittingExportParams, DuctExportParams prevDuctExportParams)
        {
            // Only reducers get a port number; every other category returns null.
            if (Utils.GetDuctFittingCategory(ductFitting.GetParameters().Get(Parameters.Category).GetStringValue()) != Utils.DuctFittingCategory.Reducer)
            {
                return null;
            }

            // Round matching is used whenever the previous duct has a diameter, and the
            // rectangular branch is then skipped. Port 1 is tested first, so if both ports match
            // the result is 1.
            if (prevDuctExportParams.StyleNominalDiameter != null)
            {
                double? port1NominalDiameter = ductFittingExportParams.Port1NominalDiameter;
                double? port2NominalDiameter = ductFittingExportParams.Port2NominalDiameter;
                // The comparison is exact on double values, with no tolerance.
                if (port1NominalDiameter != null && prevDuctExportParams.StyleNominalDiameter == port1NominalDiameter)
                {
                    return 1;
                }
                if (port2NominalDiameter != null && prevDuctExportParams.StyleNominalDiameter == port2NominalDiameter)
                {
                    return 2;
                }
            }
            else if (prevDuctExportParams.StyleNominalWidth != null && prevDuctExportParams.StyleNominalHeight != null)
            {
                double? port1NominalWidth = ductFittingExportParams.Port1NominalWidth;
                double? port1NominalHeight = ductFittingExportParams.Port1NominalHeight;

                double? port2NominalWidth = ductFittingExportParams.Port2NominalWidth;
                double? port2NominalHeight = ductFittingExportParams.Port2NominalHeight;
                // PortSize compares both fields by value, so width and height must match in the
                // same order. For example, a previous 500×300 duct against port 1 at 400×200 and
                // port 2 at 500×300 gives 2, while a 300×500 port would not match.
                PortSize prevPortSize = new PortSize()
                {
                    Width = prevDuctExportParams.StyleNominalWidth.Value,
                    Height = prevDuctExportParams.StyleNominalHeight.Value
                };
                if (port1NominalWidth != null && port1NominalHeight != null)
                {
                    PortSize port1Size = new PortSize()
                    {
                        Width = port1NominalWidth.Value,
                        Height = port1NominalHeight.Value
                    };
                    if (prevPortSize.Equals(port1Size))
                    {
                        return 1;
                    }
                }
                if (port2NominalWidth != null && port2NominalHeight != null)
                {
                    PortSize port2Size = new PortSize()
                    {
                        Width = port2NominalWidth.Value,
                        Height = port2NominalHeight.Value
                    };
                    if (prevPortSize.Equals(port2Size))
                    {
                        return 2;
                    }
                }
            }

            // Reached when no size matches, or when the previous duct has neither a diameter nor
            // both width and height.
            return null;
        }

        /// <summary>
        /// Pair of rectangular sizes compared only through the default value-based struct Equals.
        /// </summary>
        private struct PortSize
        {
            public double Width;
            public double Height;
        }

    }
}
