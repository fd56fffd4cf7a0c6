/*
 * Adds a Renga UI action that starts parameter replacement input, and lets other code read the
 * resulting room replacement parameters. The constructor builds the ParameterReplacer.
 * CreateParameterReplacementAction connects a new action's Triggered event to it and stores the
 * event source in the caller's list.
 */
using System;
using System.Collections.Generic;
using Renga;

namespace TalbeTra.Modules.ParameterReplacer
{
    internal class ParameterReplacerModule
    {
        private readonly IApplication m_app;
        private readonly List<ActionEventSource> m_eventSources;
        readonly ParameterReplacer m_parameterReplacer;

        /// <summary>
        /// The eventSources list belongs to the caller, and each action created here appends its
        /// event source to it.
        /// </summary>
        public ParameterReplacerModule(ref IApplication app, ref List<ActionEventSource> eventSources)
        {
            m_parameterReplacer = new ParameterReplacer(app);
            m_app = app;
            m_eventSources = eventSources;
        }

        public IAction CreateParameterReplacementAction()
        {
            IAction action = m_app.UI.CreateAction();
            action.DisplayName = "Замена параметров экспорта";
            action.Icon = Utils.CreateIcon(m_app.UI, "11_export_zamena.png");
            ActionEventSource actionEventSource = new ActionEventSource(action);
            actionEventSource.Triggered += ParameterReplacementAction;

            // Adding the source to the caller's list keeps a reference to it after this method
            // returns.
            m_eventSources.Add(actionEventSource);

            return action;
        }

        private void ParameterReplacementAction(object s, EventArgs e)
        {
            m_parameterReplacer.InputReplaceParameters();
        }

        /// <summary>
        /// Uses the same ParameterReplacer instance that the action's handler calls.
        /// </summary>
        public RoomReplaceParameters GetRoomReplaceParameters()
        {
            return m_parameterReplacer.GetReplaceParameters();
        }

    }
}
