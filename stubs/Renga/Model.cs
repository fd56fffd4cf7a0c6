// Stand-in for the Renga API: the in-memory project (styles, categories, properties, model objects).
// Not the host's code; a plain model that holds what the project file gives and what the plug-in writes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Renga.StandIn
{
    public class Project : IProject
    {
        public readonly Model ModelImpl = new Model();
        public readonly PropertyManager Properties = new PropertyManager();
        public readonly SystemStyleManager SystemStyles = new SystemStyleManager();
        public readonly EntityCollection Materials = new EntityCollection(null);
        public readonly EntityCollection MechanicalEquipmentStyles = new EntityCollection(null);
        public readonly EntityCollection WindowStyles = new EntityCollection(null);
        public readonly EntityCollection DuctFittingCategories = new EntityCollection(null);
        public readonly EntityCollection DuctAccessoryCategories = new EntityCollection(null);
        public readonly EntityCollection DuctStyles;
        public readonly EntityCollection DuctFittingStyles;
        public readonly EntityCollection DuctAccessoryStyles;

        public Project()
        {
            DuctStyles = new EntityCollection(null, "NominalDuctDiameter", "DuctHeight", "DuctWidth", "MaterialId", "EntityName");
            DuctFittingStyles = new EntityCollection(DuctFittingCategories, "Category", "CategoryId", "EntityName");
            DuctAccessoryStyles = new EntityCollection(DuctAccessoryCategories, "Category", "CategoryId", "EntityName");
        }

        public IModel Model => ModelImpl;
        public IPropertyManager PropertyManager => Properties;
        public ISystemStyleManager SystemStyleManager => SystemStyles;
        IEntityCollection IProject.DuctStyles => DuctStyles;
        IEntityCollection IProject.DuctFittingStyles => DuctFittingStyles;
        IEntityCollection IProject.DuctAccessoryStyles => DuctAccessoryStyles;
        IEntityCollection IProject.MechanicalEquipmentStyles => MechanicalEquipmentStyles;
        IEntityCollection IProject.WindowStyles => WindowStyles;
        IEntityCollection IProject.Materials => Materials;
        IEntityCollection IProject.DuctFittingCategories => DuctFittingCategories;
        IEntityCollection IProject.DuctAccessoryCategories => DuctAccessoryCategories;

        public IOperation StartOperation() { var operation = new Operation(); operation.Start(); return operation; }
        public IOperation CreateOperation() => new Operation();
        /// <summary>
        /// modelId is ignored and no undo step is kept, unlike Renga, where this operation's
        /// changes can be undone.
        /// </summary>
        public IOperation CreateOperationWithUndo(int modelId) => new Operation();
    }

    /// <summary>Changes are written at once; Apply tells the host window to refresh. The stand-in keeps
    /// no undo history, so Rollback leaves the changes made so far and refreshes the window too.</summary>
    public class Operation : IOperation
    {
        /// <summary>
        /// Start does nothing here, unlike Renga, where the model is changed only inside a started
        /// operation.
        /// </summary>
        public void Start() { }
        public void Apply() => Host.RaiseModelChanged();
        public void Rollback() => Host.RaiseModelChanged();
    }

    public class Model : IModel, IModelObjectCollection
    {
        public readonly List<ModelObject> Objects = new List<ModelObject>();
        public int Id => 1;
        public IModelObjectCollection GetObjects() => this;
        public int Count => Objects.Count;
        public IModelObject GetByIndex(int index) => Objects[index];
        public IModelObject GetById(int id) => Objects.FirstOrDefault(o => o.Id == id);
        public IModelObject GetByUniqueId(Guid uniqueId) => Objects.FirstOrDefault(o => o.UniqueId == uniqueId);
    }

    // ---- parameters ----

    public class ParameterDefinition : IParameterDefinition
    {
        public Guid Id;
        public string Name { get; set; }
        public ParameterValueType ValueType;
        public ParameterType ParameterType { get; set; }
        /// <summary>Enumeration items: stored key to shown text.</summary>
        public Dictionary<string, string> Items = new Dictionary<string, string>();
        public object DefaultValue;
        public string[] EnumerationItemTexts => Items.Values.ToArray();

        /// <summary>Built-in parameters by the field name of Renga.Parameters.</summary>
        public static ParameterDefinition BuiltIn(string name)
        {
            var field = typeof(Parameters).GetField(name);
            if (field == null)
                return null;
            var valueType = name.EndsWith("Id") && name != "CategoryId" ? ParameterValueType.PVT_Int
                : new[] { "Category", "CategoryId", "EntityName", "LevelName", "RoomName", "RoomNumber" }.Contains(name) ? ParameterValueType.PVT_String
                : ParameterValueType.PVT_Double;
            return new ParameterDefinition { Id = (Guid)field.GetValue(null), Name = name, ValueType = valueType };
        }

        /// <summary>A category's own parameter gets an id made from its name, the same in every style.</summary>
        public static Guid IdFromName(string name)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
        }
    }

    public class Parameter : IParameter
    {
        private readonly ParameterDefinition m_definition;
        private object m_value;

        public Parameter(ParameterDefinition definition)
        {
            m_definition = definition;
            m_value = definition.DefaultValue;
        }

        public IParameterDefinition Definition => m_definition;
        public bool HasValue => m_value != null;
        public ParameterValueType ValueType => m_definition.ValueType;

        public bool GetBoolValue() => Convert.ToBoolean(m_value ?? false);
        public void SetBoolValue(bool value) => m_value = value;
        public int GetIntValue() => Convert.ToInt32(m_value ?? 0);
        public void SetIntValue(int value) => m_value = value;
        public double GetDoubleValue() => Convert.ToDouble(m_value ?? 0.0);
        public void SetDoubleValue(double value) => m_value = value;

        /// <summary>An enumerated parameter keeps its key and reads as the key's text.</summary>
        public string GetStringValue()
        {
            var text = m_value?.ToString() ?? "";
            return m_definition.Items.TryGetValue(text, out var shown) ? shown : text;
        }

        public void SetStringValue(string value)
        {
            var key = m_definition.Items.FirstOrDefault(item => item.Value == value).Key;
            m_value = key ?? value;
        }

        /// <summary>Sets a value read from the project file in the parameter's own type.</summary>
        public void SetFromFile(object value)
        {
            switch (ValueType)
            {
                case ParameterValueType.PVT_Bool: SetBoolValue(Convert.ToBoolean(value)); break;
                case ParameterValueType.PVT_Int: SetIntValue(Convert.ToInt32(value)); break;
                case ParameterValueType.PVT_Double: SetDoubleValue(Convert.ToDouble(value)); break;
                default: SetStringValue(Convert.ToString(value)); break;
            }
        }
    }

    public class ParameterContainer : IParameterContainer, IGuidCollection
    {
        public readonly List<Parameter> AllParameters = new List<Parameter>();
        private readonly List<Guid> m_ids = new List<Guid>();

        public Parameter Add(ParameterDefinition definition)
        {
            var existing = (Parameter)Get(definition.Id);
            if (existing != null)
                return existing;
            var parameter = new Parameter(definition);
            AllParameters.Add(parameter);
            m_ids.Add(definition.Id);
            return parameter;
        }

        /// <summary>Null for a parameter the container does not hold.</summary>
        public IParameter Get(Guid parameterId)
        {
            var index = m_ids.IndexOf(parameterId);
            return index < 0 ? null : AllParameters[index];
        }

        public IGuidCollection GetIds() => this;
        public int Count => m_ids.Count;
        Guid IGuidCollection.Get(int index) => m_ids[index];
    }

    // ---- styles, categories, materials ----

    public class Entity : ParameterContainer, IEntity
    {
        private readonly string m_name;
        public int Id { get; set; }
        public Guid UniqueId { get; set; }
        public int CategoryId;
        /// <summary>For a category: the parameters its styles hold.</summary>
        public readonly List<ParameterDefinition> StyleParameters = new List<ParameterDefinition>();

        public Entity(string name) { m_name = name; }

        /// <summary>A style's name is its EntityName parameter.</summary>
        public string Name => ((Parameter)Get(Parameters.EntityName))?.GetStringValue() ?? m_name;
    }

    public class NewEntityArgs : INewEntityArgs
    {
        public int CategoryId { get; set; }
        public Guid TypeId { get; set; }
    }

    public class EntityCollection : IEntityCollection
    {
        public readonly List<Entity> Entities = new List<Entity>();
        private readonly EntityCollection m_categories;
        private readonly string[] m_builtInParameters;

        public EntityCollection(EntityCollection categories, params string[] builtInParameters)
        {
            m_categories = categories;
            m_builtInParameters = builtInParameters;
        }

        public int Count => Entities.Count;
        public IEntity GetByIndex(int index) => Entities[index];
        public IEntity GetById(int id) => Entities.FirstOrDefault(e => e.Id == id);
        public IEntity GetByUniqueId(Guid uniqueId) => Entities.FirstOrDefault(e => e.UniqueId == uniqueId);
        public INewEntityArgs CreateNewEntityArgs() => new NewEntityArgs();

        /// <summary>A new style holds the collection's built-in parameters and, in a category, the category's own.</summary>
        public IEntity Create(INewEntityArgs args) => Add(Entities.Select(e => e.Id).DefaultIfEmpty(0).Max() + 1, Guid.NewGuid(), "", args.CategoryId);

        public Entity Add(int id, Guid uniqueId, string name, int categoryId)
        {
            var entity = new Entity(name) { Id = id, UniqueId = uniqueId, CategoryId = categoryId };
            foreach (var builtIn in m_builtInParameters)
                entity.Add(ParameterDefinition.BuiltIn(builtIn));
            var category = (Entity)m_categories?.GetById(categoryId);
            if (category != null)
            {
                ((Parameter)entity.Get(Parameters.Category)).SetStringValue(category.Name);
                ((Parameter)entity.Get(Parameters.CategoryId)).SetStringValue(category.UniqueId.ToString());
                foreach (var definition in category.StyleParameters)
                    entity.Add(definition);
            }
            ((Parameter)entity.Get(Parameters.EntityName))?.SetStringValue(name);
            Entities.Add(entity);
            return entity;
        }
    }

    public class SystemStyle : ISystemStyle
    {
        public string Name { get; set; }
        public Color Color { get; set; }
        public SystemCategory SystemCategory { get; set; }
    }

    public class SystemStyleManager : ISystemStyleManager
    {
        public readonly Dictionary<int, SystemStyle> Styles = new Dictionary<int, SystemStyle>();
        public ISystemStyle GetSystemStyle(int systemStyleId) => Styles[systemStyleId];
    }

    // ---- properties ----

    public class PropertyDefinition : IPropertyDescription
    {
        public Guid Id;
        public string Name;
        public PropertyType Type;
        public string[] Items = new string[0];
        public readonly HashSet<Guid> ObjectTypes = new HashSet<Guid>();
        public void SetEnumerationItems(string[] items) => Items = items;
    }

    public class PropertyManager : IPropertyManager
    {
        public readonly List<PropertyDefinition> Definitions = new List<PropertyDefinition>();

        public PropertyDefinition Find(Guid id) => Definitions.FirstOrDefault(d => d.Id == id);
        public int PropertyCount => Definitions.Count;
        public Guid GetPropertyId(int index) => Definitions[index].Id;
        public string GetPropertyName(Guid propertyId) => Find(propertyId).Name;
        public PropertyType GetPropertyType(Guid propertyId) => Find(propertyId).Type;
        public bool IsPropertyAssignedToType(Guid propertyId, Guid objectType) => Find(propertyId)?.ObjectTypes.Contains(objectType) ?? false;
        public IPropertyDescription CreatePropertyDescription(string name, PropertyType type) => new PropertyDefinition { Name = name, Type = type };

        public void RegisterProperty(Guid propertyId, PropertyDescription description) =>
            RegisterProperty2(propertyId, new PropertyDefinition { Name = description.Name, Type = description.Type });

        /// <summary>Registering an id again changes nothing.</summary>
        public void RegisterProperty2(Guid propertyId, IPropertyDescription description)
        {
            if (Find(propertyId) != null)
                return;
            var definition = (PropertyDefinition)description;
            definition.Id = propertyId;
            Definitions.Add(definition);
        }

        public void AssignPropertyToType(Guid propertyId, Guid objectType) => Find(propertyId).ObjectTypes.Add(objectType);
    }

    /// <summary>One property of one object; the value lives in the object, kept by property id.</summary>
    public class Property : IProperty
    {
        private readonly Dictionary<Guid, object> m_values;
        private readonly PropertyDefinition m_definition;

        public Property(Dictionary<Guid, object> values, PropertyDefinition definition)
        {
            m_values = values;
            m_definition = definition;
        }

        private object Value => m_values.TryGetValue(m_definition.Id, out var value) ? value : null;
        private double Number => Convert.ToDouble(Value ?? 0.0);
        private void Set(object value) => m_values[m_definition.Id] = value;

        public bool HasValue() => Value != null;
        public double GetDoubleValue() => Number;
        public void SetDoubleValue(double value) => Set(value);
        public string GetStringValue() => Value?.ToString() ?? "";
        public void SetStringValue(string value) => Set(value);
        public int GetIntegerValue() => Convert.ToInt32(Value ?? 0);
        public void SetIntegerValue(int value) => Set(value);
        public bool GetBooleanValue() => Convert.ToBoolean(Value ?? false);
        public Logical GetLogicalValue() => GetBooleanValue() ? Logical.Logical_True : Logical.Logical_False;
        /// <summary>An enumeration with no value reads as its first item.</summary>
        public string GetEnumerationValue() => Value?.ToString() ?? m_definition.Items.FirstOrDefault();
        public void SetEnumerationValue(string value) => Set(value);
        public double GetAngleValue(AngleUnit unit) => Number;
        /// <summary>Areas are kept in m², lengths in mm, volumes in m³, masses in kg.</summary>
        public double GetAreaValue(AreaUnit unit) => unit == AreaUnit.AreaUnit_Meters2 ? Number : Number * 1e6;
        public double GetLengthValue(LengthUnit unit) => unit == LengthUnit.LengthUnit_Millimeters ? Number : Number / 1000;
        public double GetMassValue(MassUnit unit) => Number;
        public double GetVolumeValue(VolumeUnit unit) => Number;
    }

    public class PropertyContainer : IPropertyContainer
    {
        private readonly ModelObject m_object;
        public PropertyContainer(ModelObject modelObject) { m_object = modelObject; }

        private PropertyDefinition Assigned(Guid id)
        {
            var definition = m_object.Project.Properties.Find(id);
            return definition != null && definition.ObjectTypes.Contains(m_object.ObjectType) ? definition : null;
        }

        /// <summary>Null for a property not assigned to the object's type.</summary>
        public IProperty Get(Guid propertyId)
        {
            var definition = Assigned(propertyId);
            return definition == null ? null : new Property(m_object.PropertyValues, definition);
        }

        public bool Contains(Guid propertyId) => Assigned(propertyId) != null;
    }

    // ---- quantities ----

    /// <summary>Lengths are kept in mm, areas in m², volumes in m³.</summary>
    public class Quantity : IQuantity
    {
        private readonly double m_value;
        public Quantity(double value) { m_value = value; }
        public double AsLength(LengthUnit unit) => unit == LengthUnit.LengthUnit_Meters ? m_value / 1000 : m_value;
        public double AsArea(AreaUnit unit) => unit == AreaUnit.AreaUnit_Meters2 ? m_value : m_value * 1e6;
        public double AsVolume(VolumeUnit unit) => m_value;
    }

    public class QuantityContainer : IQuantityContainer
    {
        private readonly Dictionary<Guid, double> m_values;
        public QuantityContainer(Dictionary<Guid, double> values) { m_values = values; }
        public IQuantity Get(Guid quantityId) => m_values.TryGetValue(quantityId, out var value) ? new Quantity(value) : null;
    }
}
