// Stand-in for the host's settings service, loaded by the name "Siemens.Automation.CommonServices.SettingsService"
// (a namespace of that name exists, so the class carries the name in DlcClassName).
using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;

namespace Siemens.Automation.CommonServices.SettingsService
{
    /// <summary>
    /// Settings by id, with handlers called when a setting changes.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>Tells whether the setting has a value.</summary>
        bool SettingExists(string settingId);

        /// <summary>Gets the setting's value.</summary>
        T GetValue<T>(string settingId);

        /// <summary>Calls the handler whenever the setting changes.</summary>
        void AddSettingChangedEventHandler(string settingId, EventHandler<SettingChangedEventArgs> handler);

        /// <summary>Stops calling the handler.</summary>
        void RemoveSettingChangedEventHandler(string settingId, EventHandler<SettingChangedEventArgs> handler);
    }

    /// <summary>
    /// Tells that a setting changed.
    /// </summary>
    public class SettingChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Keeps the settings of a working context in memory.
    /// </summary>
    [DlcClassName("Siemens.Automation.CommonServices.SettingsService")]
    public sealed class SettingsStore : DlcBase, ISettingsService
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        private readonly Dictionary<string, EventHandler<SettingChangedEventArgs>> m_Handlers = new Dictionary<string, EventHandler<SettingChangedEventArgs>>();

        /// <inheritdoc/>
        public bool SettingExists(string settingId)
        {
            return m_Values.ContainsKey(settingId);
        }

        /// <summary>
        /// Gets the setting's value; a missing setting throws KeyNotFoundException.
        /// </summary>
        public T GetValue<T>(string settingId)
        {
            return (T)m_Values[settingId];
        }

        /// <summary>
        /// Sets the setting's value and calls its handlers.
        /// </summary>
        public void SetValue<T>(string settingId, T value)
        {
            m_Values[settingId] = value;
            m_Handlers.TryGetValue(settingId, out EventHandler<SettingChangedEventArgs> handler);
            handler?.Invoke(this, new SettingChangedEventArgs());
        }

        /// <inheritdoc/>
        public void AddSettingChangedEventHandler(string settingId, EventHandler<SettingChangedEventArgs> handler)
        {
            m_Handlers.TryGetValue(settingId, out EventHandler<SettingChangedEventArgs> handlers);
            m_Handlers[settingId] = handlers + handler;
        }

        /// <inheritdoc/>
        public void RemoveSettingChangedEventHandler(string settingId, EventHandler<SettingChangedEventArgs> handler)
        {
            if (m_Handlers.TryGetValue(settingId, out EventHandler<SettingChangedEventArgs> handlers))
            {
                m_Handlers[settingId] = handlers - handler;
            }
        }
    }
}
