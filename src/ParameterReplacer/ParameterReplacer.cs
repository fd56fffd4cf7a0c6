/*
 * Keeps the user's choice of source for each room role (level, number, name, area, height, volume,
 * block number) and lets the user edit those choices in a dialog. Each time the choices are
 * edited, and when they are read while a project is open, the project's room properties are
 * gathered into a sorted list. Any stored choice not found in that list is reset before use. The
 * choices live in this instance and carry over from one dialog session to the next.
 */
using System;
using System.Collections.Generic;

using Renga;


namespace TalbeTra.Modules.ParameterReplacer
{
    /// <summary>
    /// Holds one entry per room role, each naming where that role's value comes from.
    /// </summary>
    public struct RoomReplaceParameters
    {
        public ReplacementEntry LevelEntry;
        public ReplacementEntry NumberEntry;
        public ReplacementEntry NameEntry;
        public ReplacementEntry SquareEntry;
        public ReplacementEntry HeightEntry;
        public ReplacementEntry VolumeEntry;
        public ReplacementEntry BlockNumberEntry;
    }


    class ParameterReplacer
    {
        readonly IApplication m_app;
        /// <summary>
        /// The form is created once, so its instance is reused by every dialog session.
        /// </summary>
        readonly ParameterReplacementForm m_replacementForm;
        /// <summary>
        /// Mutable struct field, updated by CheckReplaceParameters and by the dialog's result.
        /// </summary>
        RoomReplaceParameters m_currentReplaceParameters;

        /// <summary>
        /// Block number starts as "none", area and volume on the room's quantities, and the other
        /// roles on the default source.
        /// </summary>
        public ParameterReplacer(IApplication app)
        {
            m_app = app;
            m_replacementForm = new ParameterReplacementForm();

            m_currentReplaceParameters = new RoomReplaceParameters()
            {
                LevelEntry = ReplacementEntry.DefaultEntry,
                NumberEntry = ReplacementEntry.DefaultEntry,
                NameEntry = ReplacementEntry.DefaultEntry,
                SquareEntry = ReplacementEntry.DefaultAreaEntry,
                HeightEntry = ReplacementEntry.DefaultEntry,
                VolumeEntry = ReplacementEntry.DefaultVolumeEntry,
                BlockNumberEntry = ReplacementEntry.NoneEntry
            };
        }

        /// <summary>
        /// Reads m_app.Project without checking HasProject, so it relies on a project being open.
        /// </summary>
        public void InputReplaceParameters()
        {
            var roomProperties = CollectRoomProperties();
            // Stale choices are reset before the form sees them, so the form is always given
            // choices drawn from the current list.
            CheckReplaceParameters(roomProperties);

            m_replacementForm.InitWithReplacements(roomProperties, m_currentReplaceParameters);

            // Cancelling or closing the dialog leaves the previous choices untouched.
            if (m_replacementForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                m_currentReplaceParameters = m_replacementForm.GetReplaceParameters();
            }
        }

        /// <summary>
        /// With no project open, the stored choices come back without being checked against any
        /// property list.
        /// </summary>
        public RoomReplaceParameters GetReplaceParameters()
        {
            if (m_app.HasProject())
            {
                var roomProperties = CollectRoomProperties();
                CheckReplaceParameters(roomProperties);
            }
            return m_currentReplaceParameters;
        }

        /// <summary>
        /// Builds the candidate list: every property assigned to rooms, sorted by name, with the
        /// two special entries in front.
        /// </summary>
        List<ReplacementEntry> CollectRoomProperties()
        {
            var roomProperties = new List<ReplacementEntry>();

            var propertyManager = m_app.Project.PropertyManager;
            for (int i = 0; i < propertyManager.PropertyCount; ++i)
            {
                Guid id = propertyManager.GetPropertyId(i);
                if (propertyManager.IsPropertyAssignedToType(id, EntityTypes.Room))
                {
                    PropertyType type = propertyManager.GetPropertyType(id);
                    string name = propertyManager.GetPropertyName(id);
                    roomProperties.Add(
                        new ReplacementEntry() {
                            Type = EntryType.Property,
                            Guid = id,
                            Name = name,
                            ValueType = type }
                    );
                }
            }

            // string.CompareTo compares by the current culture, so the order can differ between
            // locales.
            roomProperties.Sort(
                (ReplacementEntry e1, ReplacementEntry e2) =>
                {
                    return e1.Name.CompareTo(e2.Name);
                }
            );

            // Inserting Default first and then None at index 0 leaves None at index 0 and Default
            // at index 1.
            roomProperties.Insert(0, ReplacementEntry.DefaultEntry);
            roomProperties.Insert(0, ReplacementEntry.NoneEntry);

            return roomProperties;
        }

        /// <summary>
        /// A choice whose property was removed, renamed or retyped no longer equals any listed
        /// entry, so it falls back. Block number falls back to "none", area and volume to the room's
        /// quantities, and every other role falls back to "default".
        /// </summary>
        void CheckReplaceParameters(List<ReplacementEntry> roomProperties)
        {
            // Contains compares by the entry type's equality, so an entry matches only if that
            // comparison finds an equal listed entry.
            if (!roomProperties.Contains(m_currentReplaceParameters.LevelEntry))
                m_currentReplaceParameters.LevelEntry = ReplacementEntry.DefaultEntry;

            if (!roomProperties.Contains(m_currentReplaceParameters.NumberEntry))
                m_currentReplaceParameters.NumberEntry = ReplacementEntry.DefaultEntry;

            if (!roomProperties.Contains(m_currentReplaceParameters.NameEntry))
                m_currentReplaceParameters.NameEntry = ReplacementEntry.DefaultEntry;

            if (!roomProperties.Contains(m_currentReplaceParameters.SquareEntry))
                m_currentReplaceParameters.SquareEntry = ReplacementEntry.DefaultAreaEntry;

            if (!roomProperties.Contains(m_currentReplaceParameters.HeightEntry))
                m_currentReplaceParameters.HeightEntry = ReplacementEntry.DefaultEntry;

            if (!roomProperties.Contains(m_currentReplaceParameters.VolumeEntry))
                m_currentReplaceParameters.VolumeEntry = ReplacementEntry.DefaultVolumeEntry;

            if (!roomProperties.Contains(m_currentReplaceParameters.BlockNumberEntry))
                m_currentReplaceParameters.BlockNumberEntry = ReplacementEntry.NoneEntry;
        }
    }
}
