using System;
using System.Collections.Generic;

using Renga;


namespace TalbeTra.Modules.AirExchange
{
    /// <summary>
    /// Compared by default struct equality, field by field, so a chosen property matches a listed
    /// one only if its type, id, name and property type are all unchanged.
    /// </summary>
    public struct ReplacementEntry
    {
        public EntryType Type;
        public Guid Guid;
        public string Name;
        public PropertyType PropertyType;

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
    };


    public enum EntryType
    {
        None,
        Defeault,
        Property,
    };

    
    public struct ReplaceParameters
    {
        public ReplacementEntry LevelEntry;
        public ReplacementEntry NumberEntry;
        public ReplacementEntry NameEntry;
        public ReplacementEntry SquareEntry;
        public ReplacementEntry HeightEntry;
        public ReplacementEntry BlockNumberEntry;
    }


    class ParameterReplacer
    {
        readonly IApplication m_app;
        readonly ParameterReplacementForm m_replacementForm;
        ReplaceParameters m_currentReplaceParameters;

        /// <summary>
        /// Block number starts as "none" and the other roles start on the default source.
        /// </summary>
        public ParameterReplacer(IApplication app)
        {
            m_app = app;
            m_replacementForm = new ParameterReplacementForm();

            m_currentReplaceParameters = new ReplaceParameters()
            {
                LevelEntry = ReplacementEntry.DefaultEntry,
                NumberEntry = ReplacementEntry.DefaultEntry,
                NameEntry = ReplacementEntry.DefaultEntry,
                SquareEntry = ReplacementEntry.DefaultEntry,
                HeightEntry = ReplacementEntry.DefaultEntry,
                BlockNumberEntry = ReplacementEntry.NoneEntry
            };
        }

        /// <summary>
        /// Stale choices are reset before the form is filled, so the form only receives entries
        /// that are present in its list. If the dialog is cancelled, the previous mapping is kept.
        /// </summary>
        public void InputReplaceParameters()
        {
            var roomProperties = CollectRoomProperties();
            CheckReplaceParameters(roomProperties);

            m_replacementForm.InitWithReplacements(roomProperties, m_currentReplaceParameters);

            if (m_replacementForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                m_currentReplaceParameters = m_replacementForm.GetReplaceParameters();
            }
        }

        /// <summary>
        /// Validation reads the project's property list, so it is skipped when no project is open.
        /// In that case the stored mapping is returned as it is.
        /// </summary>
        public ReplaceParameters GetReplaceParameters()
        {
            if (m_app.HasProject())
            {
                var roomProperties = CollectRoomProperties();
                CheckReplaceParameters(roomProperties);
            }
            return m_currentReplaceParameters;
        }

        /// <summary>
        /// Returns "none", then "default", then the room properties in name order.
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
                            PropertyType = type }
                    );
                }
            }

            // The two fixed entries are inserted after sorting, so they stay at the top whatever
            // the property names are.
            roomProperties.Sort(
                (ReplacementEntry e1, ReplacementEntry e2) =>
                {
                    return e1.Name.CompareTo(e2.Name);
                }
            );

            roomProperties.Insert(0, ReplacementEntry.DefaultEntry);
            // This insert comes second, so "none" ends up at index 0, ahead of "default".
            roomProperties.Insert(0, ReplacementEntry.NoneEntry);

            return roomProperties;
        }

        /// <summary>
        /// A choice whose property was removed, renamed or retyped no longer equals any listed
        /// entry, so it falls back. Block number falls back to "none" and every other role falls
        /// back to "default".
        /// </summary>
        void CheckReplaceParameters(List<ReplacementEntry> roomProperties)
        {
            if (!roomProperties.Contains(m_currentReplaceParameters.LevelEntry))
                m_currentReplaceParameters.LevelEntry = ReplacementEntry.DefaultEntry;

            if (!roomProperties.Contains(m_currentReplaceParameters.NumberEntry))
                m_currentReplaceParameters.NumberEntry = ReplacementEntry.DefaultEntry;

            if (!roomProperties.Contains(m_currentReplaceParameters.NameEntry))
                m_currentReplaceParameters.NameEntry = ReplacementEntry.DefaultEntry;

            if (!roomProperties.Contains(m_currentReplaceParameters.SquareEntry))
                m_currentReplaceParameters.SquareEntry = ReplacementEntry.DefaultEntry;

            if (!roomProperties.Contains(m_currentReplaceParameters.HeightEntry))
                m_currentReplaceParameters.HeightEntry = ReplacementEntry.DefaultEntry;

            if (!roomProperties.Contains(m_currentReplaceParameters.BlockNumberEntry))
                m_currentReplaceParameters.BlockNumberEntry = ReplacementEntry.NoneEntry;
        }
    }
}
