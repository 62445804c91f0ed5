namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary> During conditional settings for an attribute, this structure is used to tell what cell style needs to be modified for
    /// a column.
    /// </summary>
    public class NcmGridSetting
    {
        /// <summary>
        /// All three values are fixed at construction; no setters are exposed.
        /// </summary>
        private string m_Column;
        private string m_CellSetting;
        private object m_Value;

        /// <summary>
        /// Provides a way to obtain the column that needs to be modified.
        /// </summary>
        public string Column
        {
            get { return this.m_Column; }
        }
        
        /// <summary>
        /// Provides a way to obtain the setting that can be modified.
        /// </summary>
        public string CellSetting
        {
            get { return this.m_CellSetting; }
        }
        

        /// <summary>
        /// Provides a way to obtain the value that should be set.
        /// </summary>
        public object Setting
        {
            get { return this.m_Value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="column">Column that should be changed</param>
        /// <param name="cellSetting">Setting that should be changed</param>
        /// <param name="value">New value for the setting</param>
        public NcmGridSetting(string column, string cellSetting, object value)
        {
            this.m_Column = column;
            this.m_CellSetting = cellSetting;
            this.m_Value = value;
        }
    }
}
