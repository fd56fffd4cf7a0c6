// Stand-in for the Renga API: reads a project file (JSON, its shape described in the README) into
// the in-memory project. Figures the file leaves out are worked out from its geometry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Renga.StandIn
{
    public static class ProjectFile
    {
        public static Project Load(string path)
        {
            var root = JObject.Parse(File.ReadAllText(path));
            var project = new Project();
            foreach (var material in Items(root, "materials"))
                AddEntity(project.Materials, material);
            foreach (var style in Items(root, "systemStyles"))
            {
                var rgb = style["color"]?.Select(c => (float)c).ToArray() ?? new float[] { 0, 0, 0 };
                project.SystemStyles.Styles[(int)style["id"]] = new SystemStyle
                {
                    Name = (string)style["name"],
                    SystemCategory = (SystemCategory)Enum.Parse(typeof(SystemCategory), (string)style["category"]),
                    Color = new Color { Alpha = 255, Red = rgb[0], Green = rgb[1], Blue = rgb[2] },
                };
            }
            LoadCategories(root, "ductFittingCategories", project.DuctFittingCategories);
            LoadCategories(root, "ductAccessoryCategories", project.DuctAccessoryCategories);
            foreach (var (key, collection) in new[] {
                ("ductStyles", project.DuctStyles), ("ductFittingStyles", project.DuctFittingStyles),
                ("ductAccessoryStyles", project.DuctAccessoryStyles), ("mechanicalEquipmentStyles", project.MechanicalEquipmentStyles),
                ("windowStyles", project.WindowStyles) })
                foreach (var style in Items(root, key))
                    SetParameters(AddEntity(collection, style), style["parameters"]);
            foreach (var property in Items(root, "properties"))
            {
                var definition = new PropertyDefinition
                {
                    Name = (string)property["name"],
                    Type = (PropertyType)Enum.Parse(typeof(PropertyType), "PropertyType_" + (string)property["type"]),
                    Items = property["items"]?.ToObject<string[]>() ?? new string[0],
                };
                var id = new Guid((string)property["id"]);
                project.Properties.RegisterProperty2(id, definition);
                foreach (var type in property["types"])
                    project.Properties.AssignPropertyToType(id, EntityType((string)type));
            }
            foreach (var item in Items(root, "objects"))
                project.ModelImpl.Objects.Add(LoadObject(project, item));
            WorkOutQuantities(project);
            return project;
        }

        private static IEnumerable<JToken> Items(JObject root, string key) => root[key] ?? new JArray();

        private static Guid EntityType(string name) => (Guid)typeof(EntityTypes).GetField(name).GetValue(null);

        private static Guid UniqueId(JToken item) =>
            item["uniqueId"] != null ? new Guid((string)item["uniqueId"]) : new Guid((int)item["id"], 0, 0, new byte[8]);

        private static Entity AddEntity(EntityCollection collection, JToken item) =>
            collection.Add((int)item["id"], UniqueId(item), (string)item["name"], (int?)item["category"] ?? 0);

        private static void LoadCategories(JObject root, string key, EntityCollection categories)
        {
            foreach (var item in Items(root, key))
            {
                var category = AddEntity(categories, item);
                foreach (var parameter in item["parameters"] ?? new JArray())
                {
                    var name = (string)parameter["name"];
                    category.StyleParameters.Add(new ParameterDefinition
                    {
                        Id = ParameterDefinition.IdFromName(name),
                        Name = name,
                        ValueType = (ParameterValueType)Enum.Parse(typeof(ParameterValueType), "PVT_" + (string)parameter["type"], true),
                        ParameterType = (bool?)parameter["angle"] == true ? ParameterType.PT_AngleOrInterval : ParameterType.PT_Other,
                        Items = parameter["items"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>(),
                        DefaultValue = parameter["default"]?.ToObject<object>(),
                    });
                }
            }
        }

        /// <summary>Keys are Renga.Parameters field names or a category's own parameter names.</summary>
        private static void SetParameters(ParameterContainer container, JToken parameters)
        {
            foreach (var pair in (JObject)parameters ?? new JObject())
            {
                var parameter = (Parameter)container.Get(ParameterDefinition.IdFromName(pair.Key))
                    ?? container.Add(ParameterDefinition.BuiltIn(pair.Key) ?? new ParameterDefinition
                    {
                        Id = ParameterDefinition.IdFromName(pair.Key),
                        Name = pair.Key,
                        ValueType = pair.Value.Type == JTokenType.String ? ParameterValueType.PVT_String : ParameterValueType.PVT_Double,
                    });
                parameter.SetFromFile(pair.Value.ToObject<object>());
            }
        }

        private static Point2D Point2(JToken p) => new Point2D { X = (double)p[0], Y = (double)p[1] };

        private static ModelObject LoadObject(Project project, JToken item)
        {
            var type = (string)item["type"];
            ModelObject result;
            switch (type)
            {
                case "Level": result = new Level(); break;
                case "Wall":
                    result = new Wall { Begin = Point2(item["baseline"][0]), End = Point2(item["baseline"][1]) };
                    break;
                case "Room":
                    result = new Room { Automatic = (bool?)item["automatic"] ?? false, Outline = item["outline"].Select(Point2).ToList() };
                    break;
                case "Window":
                    result = new Window { Projection = item["projection"].Select(Point2).ToList(), Walls = item["walls"].ToObject<int[]>() };
                    break;
                case "Route":
                    var contour = new Polyline3D(item["contour"].Select(p => new Point3D { X = (double)p[0], Y = (double)p[1], Z = (double)p[2] }).ToList());
                    result = new Route
                    {
                        Contour = contour,
                        SourceModelObjectId = (int)item["source"],
                        TargetModelObjectId = (int)item["target"],
                        SystemStyleId = (int)item["systemStyle"],
                        Joints = item["joints"]?.ToObject<List<int>>() ?? new List<int>(),
                        ObjectsOnRoute = (item["objects"] ?? new JArray()).Select(o => new Placement { Id = (int)o["id"], parameter = (double)o["at"] }).ToList(),
                        FlowSegments = (item["segments"] ?? new JArray()).Select(s => new Placement { Id = (int)s["id"], Baseline = contour.Part((double)s["from"], (double)s["to"]) }).ToList(),
                    };
                    break;
                case "MechanicalEquipment":
                case "DuctFitting":
                case "DuctAccessory":
                case "RoutePoint":
                    var withPorts = new ObjectWithPorts();
                    foreach (var port in item["ports"] ?? new JArray())
                        withPorts.Ports.Add(new Port
                        {
                            Name = (string)port["name"],
                            RouteId = (int?)port["route"] ?? 0,
                            DuctProfile = (string)port["shape"] == "rectangle" ? DuctProfile.DuctProfile_Rectangular : DuctProfile.DuctProfile_Circle,
                            NominalDiameter = (double?)port["diameter"] ?? 0,
                            NominalHeight = (double?)port["height"] ?? 0,
                            NominalWidth = (double?)port["width"] ?? 0,
                        });
                    result = withPorts;
                    break;
                default: result = new LevelObject(); break;
            }
            result.Project = project;
            result.Id = (int)item["id"];
            result.UniqueId = UniqueId(item);
            result.Name = (string)item["name"] ?? type;
            result.ObjectType = EntityType(type);
            result.Elevation = (double?)item["elevation"] ?? 0;
            SetParameters(result.Parameters, item["parameters"]);
            CategoryFromStyle(result, Parameters.DuctFittingStyleId, project.DuctFittingStyles);
            CategoryFromStyle(result, Parameters.DuctAccessoryStyleId, project.DuctAccessoryStyles);
            foreach (var pair in (JObject)item["properties"] ?? new JObject())
                result.PropertyValues[new Guid(pair.Key)] = pair.Value.ToObject<object>();
            foreach (var pair in (JObject)item["quantities"] ?? new JObject())
                result.QuantityValues[(Guid)typeof(Quantities).GetField(pair.Key).GetValue(null)] = (double)pair.Value;
            return result;
        }

        /// <summary>A fitting or accessory is of its style's category.</summary>
        private static void CategoryFromStyle(ModelObject modelObject, Guid styleParameter, EntityCollection styles)
        {
            var styleId = modelObject.Parameters.Get(styleParameter);
            if (styleId == null || !(styles.GetById(styleId.GetIntValue()) is Entity style))
                return;
            foreach (var name in new[] { "Category", "CategoryId" })
                modelObject.Parameters.Add(ParameterDefinition.BuiltIn(name)).SetStringValue(style.Get(ParameterDefinition.BuiltIn(name).Id).GetStringValue());
        }

        /// <summary>Duct lengths from their baselines, room area and volume from the outline and height, window area from its size.</summary>
        private static void WorkOutQuantities(Project project)
        {
            var objects = project.ModelImpl.Objects;
            foreach (var segment in objects.OfType<Route>().SelectMany(r => r.FlowSegments))
            {
                var duct = objects.First(o => o.Id == segment.Id);
                if (!duct.QuantityValues.ContainsKey(Quantities.NominalLength))
                    duct.QuantityValues[Quantities.NominalLength] = segment.Baseline.GetLength();
            }
            foreach (var room in objects.OfType<Room>())
            {
                var outline = room.Outline;
                var area = Math.Abs(outline.Select((p, i) => p.X * outline[(i + 1) % outline.Count].Y - outline[(i + 1) % outline.Count].X * p.Y).Sum()) / 2 / 1e6;
                if (!room.QuantityValues.ContainsKey(Quantities.NetFloorArea))
                    room.QuantityValues[Quantities.NetFloorArea] = area;
                if (!room.QuantityValues.ContainsKey(Quantities.NetVolume))
                    room.QuantityValues[Quantities.NetVolume] = area * room.Parameters.Get(Parameters.RoomHeight).GetDoubleValue() / 1000;
            }
            foreach (var window in objects.OfType<Window>())
                if (!window.QuantityValues.ContainsKey(Quantities.Area))
                    window.QuantityValues[Quantities.Area] = window.Parameters.Get(Parameters.WindowWidth).GetDoubleValue() * window.Parameters.Get(Parameters.WindowHeight).GetDoubleValue() / 1e6;
        }
    }
}
