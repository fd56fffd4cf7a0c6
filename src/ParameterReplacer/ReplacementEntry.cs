/*
 * Describes one choice of where a replacement value comes from, as an entry type, a display name,
 * a Guid and a Renga property value type. Shared static entries stand for the default choice and
 * the none choice. Two more are the default area and volume sources, which point at the room's
 * NetFloorArea and NetVolume quantities. Value equality over all four fields lets entries be
 * compared and used as keys in sets or dictionaries.
 */
using Renga;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace TalbeTra.Modules.ParameterReplacer
{
    public class ReplacementEntry
    {
        public EntryType Type;
        public string Name { get; set; }
        public Guid Guid;
        public PropertyType ValueType;

        /// <summary>
        /// Guid and ValueType keep their default values here, so matching this entry depends on
        /// Type and Name.
        /// </summary>
        public static ReplacementEntry DefaultEntry = new ReplacementEntry()
        {
            Type = EntryType.Defeault,
            Name = "По умолчанию",
        };

        public static ReplacementEntry NoneEntry = new ReplacementEntry()
        {
            Type = EntryType.None,
            Name = "(нет)",
        };

        /// <summary>
        /// The default sources of area and volume: the room's own quantities, shown as "default".
        /// </summary>
        public static ReplacementEntry DefaultAreaEntry = new ReplacementEntry()
        {
            Type = EntryType.Quantity,
            Guid = Quantities.NetFloorArea,
            Name = "По умолчанию",
        };

        public static ReplacementEntry DefaultVolumeEntry = new ReplacementEntry()
        {
            Type = EntryType.Quantity,
            Guid = Quantities.NetVolume,
            Name = "По умолчанию",
        };
        /// <summary>
        /// Entries are equal only when they have the same runtime type and the same Type, Guid,
        /// Name and ValueType. DefaultAreaEntry and DefaultVolumeEntry share a Name but are not
        /// equal, because their Guids differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = (ReplacementEntry)obj;
            return Type == other.Type &&
                   Guid == other.Guid &&
                   Name == other.Name &&
                   ValueType == other.ValueType;
        }
        /// <summary>
        /// Hashes the same four fields that Equals compares, so equal entries produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (Type, Guid, Name, ValueType).GetHashCode();
        }
    }
}
