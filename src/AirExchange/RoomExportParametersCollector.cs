/*
 * Turns room ids into RoomExportParams for the air-exchange export, reading each value from the
 * source that the matching RoomReplaceParameters entry picks. Level, number, name and height use
 * the room's built-in parameter when the entry type is Defeault. Area and volume use a calculated
 * quantity when the type is Quantity. Otherwise a user property is read by the entry's Guid. The
 * collector keeps only the object collection and the replace settings, and reads the model again
 * for each room.
 */
using System.Collections.Generic;
using Renga;

using TalbeTra.Modules.ParameterReplacer;

namespace TalbeTra.Modules.AirExchange
{
    internal class RoomExportParametersCollector
    {
        /// <summary>
        /// Used both to fetch rooms and, in GetRoomLevelName, to fetch level objects.
        /// </summary>
        private readonly IModelObjectCollection m_currentModelObjects;
        private readonly RoomReplaceParameters m_roomReplaceParameters;

        public RoomExportParametersCollector(ref IModelObjectCollection currentModelObjects, RoomReplaceParameters roomReplaceParameters)
        {
            m_currentModelObjects = currentModelObjects;
            m_roomReplaceParameters = roomReplaceParameters;
        }

        /// <summary>
        /// The output follows roomIds one to one in order and length, so a duplicate id gives a
        /// duplicate row.
        /// </summary>
        public List<RoomExportParams> CollectRoomExportParams(List<int> roomIds)
        {
            var roomsExportParams = new List<RoomExportParams>(roomIds.Count);
            foreach (int roomId in roomIds)
            {
                IModelObject room = m_currentModelObjects.GetById(roomId);
                RoomExportParams roomExportParams = GetRoomExportParams(room);
                roomsExportParams.Add(roomExportParams);
            }
            return roomsExportParams;
        }

        /// <summary>
        /// Guid is the room's UniqueId, which is the key the importer later uses to find the room
        /// again.
        /// </summary>
        protected RoomExportParams GetRoomExportParams(IModelObject room)
        {
            var roomParameters = room.GetParameters();
            var roomProperties = room.GetProperties();
            var roomQuantities = room.GetQuantities();
            return new RoomExportParams
            {
                Guid = room.UniqueId,
                LevelName = GetRoomLevelName(roomParameters, roomProperties),
                Number = GetRoomNumber(roomParameters, roomProperties),
                Name = GetRoomName(roomParameters, roomProperties),
                Area = GetRoomArea(roomQuantities, roomProperties),
                Height = GetHeight(roomParameters, roomProperties),
                Volume = GetVolume(roomQuantities, roomProperties),
                BlockNumber = GetRoomBlockNumber(roomProperties)
            };
        }

        /// <summary>
        /// With Defeault the level name is not stored on the room. The room's LevelId parameter
        /// gives the level object's id, and the name is read from that object's LevelName
        /// parameter. Any other type reads the property as a string.
        /// </summary>
        protected string GetRoomLevelName(IParameterContainer roomParameters, IPropertyContainer roomProperties)
        {
            var roomLevelEntry = m_roomReplaceParameters.LevelEntry;
            if (roomLevelEntry.Type == EntryType.Defeault)
            {
                var id = roomParameters.Get(Parameters.LevelId).GetIntValue();
                return m_currentModelObjects.GetById(id).GetParameters().Get(Parameters.LevelName).GetStringValue();
            }
            else
            {
                return roomProperties.Get(roomLevelEntry.Guid).GetStringValue();
            }
        }

        /// <summary>
        /// Makes the same choice as the level name, but the default reads the room's own RoomNumber
        /// parameter.
        /// </summary>
        protected string GetRoomNumber(IParameterContainer roomParameters, IPropertyContainer roomProperties)
        {
            var roomNumberEntry = m_roomReplaceParameters.NumberEntry;
            if (roomNumberEntry.Type == EntryType.Defeault)
            {
                return roomParameters.Get(Parameters.RoomNumber).GetStringValue();
            }
            else
            {
                return roomProperties.Get(roomNumberEntry.Guid).GetStringValue();
            }
        }

        /// <summary>
        /// Works as GetRoomNumber does, but with the RoomName parameter.
        /// </summary>
        protected string GetRoomName(IParameterContainer roomParameters, IPropertyContainer roomProperties)
        {
            var roomNameEntry = m_roomReplaceParameters.NameEntry;
            if (roomNameEntry.Type == EntryType.Defeault)
            {
                return roomParameters.Get(Parameters.RoomName).GetStringValue();
            }
            else
            {
                return roomProperties.Get(roomNameEntry.Guid).GetStringValue();
            }
        }

        /// <summary>
        /// Only the Quantity type reads the calculated area, in m². Every other type, Defeault
        /// included, goes through GetPropertyEntryValue with the entry's Guid.
        /// </summary>
        private double GetRoomArea(IQuantityContainer roomQuantities, IPropertyContainer roomProperties)
        {
            var roomSquareEntry = m_roomReplaceParameters.SquareEntry;

            if (roomSquareEntry.Type == EntryType.Quantity)
            {
                return roomQuantities.Get(roomSquareEntry.Guid).AsArea(AreaUnit.AreaUnit_Meters2);
            }

            return GetPropertyEntryValue(roomSquareEntry, roomProperties);
        }

        private double GetHeight(IParameterContainer roomParameters, IPropertyContainer roomProperties)
        {
            var roomHeightEntry = m_roomReplaceParameters.HeightEntry;
            if (roomHeightEntry.Type == EntryType.Defeault)
            {
                // Divided by 1000 to give metres, e.g. 3000 becomes 3.0. A property-based height
                // is taken as it is, a length property in metres.
                return roomParameters.Get(Parameters.RoomHeight).GetDoubleValue() / 1000.0;
            }

            return GetPropertyEntryValue(roomHeightEntry, roomProperties);
        }

        /// <summary>
        /// Mirrors GetRoomArea: a Quantity entry gives the calculated volume in m³, and any other
        /// type gives a property value.
        /// </summary>
        private double GetVolume(IQuantityContainer roomQuantities, IPropertyContainer roomProperties)
        {
            var roomVolumeEntry = m_roomReplaceParameters.VolumeEntry;

            if (roomVolumeEntry.Type == EntryType.Quantity)
            {
                return roomQuantities.Get(roomVolumeEntry.Guid).AsVolume(VolumeUnit.VolumeUnit_Meters3);

            }

            return GetPropertyEntryValue(roomVolumeEntry, roomProperties);
        }

        protected string GetRoomBlockNumber(IPropertyContainer roomProperties)
        {
            var blockNumberEntry = m_roomReplaceParameters.BlockNumberEntry;

            // None means no block source was chosen, so the JSON gets null for block.
            if (blockNumberEntry.Type == EntryType.None)
            {
                return null;
            }

            return GetBlockNumberEntryValue(blockNumberEntry, roomProperties);
        }

        /// <summary>
        /// Maps the three-state value to the same yes and no words used for booleans. Any value
        /// other than false or true becomes the word for unknown.
        /// </summary>
        private string LogicalValueToString(Logical logical)
        {
            return logical switch
            {
                Logical.Logical_False => "Нет",
                Logical.Logical_True => "Да",
                _ => "Неизвестно",
            };
        }

        /// <summary>
        /// Text-like types are returned as text, booleans as the yes and no words, and an undefined
        /// type as null. Numeric types fall through to GetPropertyEntryValue and are formatted with
        /// double.ToString under the current culture, so an integer block of 2 becomes "2".
        /// </summary>
        private string GetBlockNumberEntryValue(ReplacementEntry entry, IPropertyContainer roomProperties)
        {
            switch (entry.ValueType)
            {
                case PropertyType.PropertyType_Boolean:
                    return roomProperties.Get(entry.Guid).GetBooleanValue() ? "Да" : "Нет";
                case PropertyType.PropertyType_Logical:
                    return LogicalValueToString(roomProperties.Get(entry.Guid).GetLogicalValue());
                case PropertyType.PropertyType_Enumeration:
                    return roomProperties.Get(entry.Guid).GetEnumerationValue();
                case PropertyType.PropertyType_String:
                    return roomProperties.Get(entry.Guid).GetStringValue();
                case PropertyType.PropertyType_Undefined:
                    return null;
                default:
                    return GetPropertyEntryValue(entry, roomProperties).ToString();
            }
        }

        /// <summary>
        /// Each typed value is read in a fixed unit: degrees, m², m, kg or m³. Other types are
        /// read as plain doubles.
        /// </summary>
        private double GetPropertyEntryValue(ReplacementEntry entry, IPropertyContainer roomProperties)
        {
            switch (entry.ValueType)
            {
                case PropertyType.PropertyType_Angle:
                    return roomProperties.Get(entry.Guid).GetAngleValue(AngleUnit.AngleUnit_Degrees);
                case PropertyType.PropertyType_Area:
                    return roomProperties.Get(entry.Guid).GetAreaValue(AreaUnit.AreaUnit_Meters2);
                case PropertyType.PropertyType_Double:
                    return roomProperties.Get(entry.Guid).GetDoubleValue();
                case PropertyType.PropertyType_Integer:
                    // Integer values widen to double, so 3 becomes 3.0.
                    return roomProperties.Get(entry.Guid).GetIntegerValue();
                case PropertyType.PropertyType_Length:
                    return roomProperties.Get(entry.Guid).GetLengthValue(LengthUnit.LengthUnit_Meters);
                case PropertyType.PropertyType_Mass:
                    return roomProperties.Get(entry.Guid).GetMassValue(MassUnit.MassUnit_Kilograms);
                case PropertyType.PropertyType_Volume:
                    return roomProperties.Get(entry.Guid).GetVolumeValue(VolumeUnit.VolumeUnit_Meters3);

                default:
                    // Any other type, including ones with no unit mapping above, is read with
                    // GetDoubleValue.
                    return roomProperties.Get(entry.Guid).GetDoubleValue();
            }
        }
    }
}
