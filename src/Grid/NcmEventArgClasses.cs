using System;
using System.Collections.Generic;
using Siemens.Automation.ObjectFrame.SE;
using Siemens.Automation.Basics;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// Commit event arguments
    /// </summary>
	public class NcmGridCommitEventArgs : EventArgs
	{
		private bool m_Store;
		private bool m_Handled;
		private object m_Parameters;
        private CommitChangesDelegate m_CommitChanges;
        private IWorkingContext m_WorkingContext;
		private bool m_Undoing;

        /// <summary>
        /// Indicates if this is a changed value, or a store command
        /// </summary>
        public bool Store
        {
            get { return m_Store; }
        }

		/// <summary>
		/// true if the call is made during undo process, else false.
		/// </summary>
		public bool Undoing
		{
			get { return this.m_Undoing; }
		}

        /// <summary>
        /// This field delegates the commit method
        /// </summary>
        public CommitChangesDelegate CommitChanges
        {
            get { return m_CommitChanges; }
            set { m_CommitChanges = value; }
        }

        /// <summary>
        /// The working context this commit takes place
        /// </summary>
        public IWorkingContext WorkingContext
        {
            get { return m_WorkingContext; }
            set { m_WorkingContext = value; }
        }

		/// <summary>
		/// Set this flag if this event is completely handed.
		/// Setting this flag prevents failure, when the system evaluates an unhandled event.
		/// </summary>
		public bool Handled
		{
			get { return this.m_Handled; }
			set { this.m_Handled = value; }
		}

        /// <summary>
        /// Initializes a new instance of the NcmGridCommitEventArgs class
        /// </summary>
        /// <param name="parameters">the parameters passed to the commit method</param>
        /// <param name="store">indicates if this is a changed value, or a store command</param>
		/// <param name="createdDuringUndo">Indicates if this object is made while undo process</param>
		public NcmGridCommitEventArgs(object parameters, bool store, bool createdDuringUndo)
		{
			m_Store = store;
			m_Undoing = createdDuringUndo;
			m_Parameters = parameters;
		}

        /// <summary>
        /// runs the commit
        /// </summary>
        public void RunCommit()
        {
            // Nothing is committed without both a commit delegate and parameters, so a commit with
            // null parameters is silently skipped.
            if (this.CommitChanges != null && m_Parameters != null)
            {
                // WorkingContext may still be null here if no one set it before the commit.
                this.CommitChanges(this.m_Parameters, this.m_WorkingContext);
            }
        }

    }

    /// <summary>
    /// Config cell event arguments
    /// </summary>
    public class NcmGridConfigCellEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the associated conditional settings
        /// </summary>
        public List<NcmGridSetting> Settings { get; }

        /// <summary>
        /// initializes a new instance of NcmGridConfigCellEventArgs
        /// </summary>
        /// <param name="settings">the settings</param>
        public NcmGridConfigCellEventArgs(List<NcmGridSetting> settings)
        {
            // The list is kept as given, so it can be the same list the column description holds;
            // changes to it reach the column.
            Settings = settings;
        }
    }
}
