namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    /// <summary>
    /// Different types of character string for accessing an address.
    /// </summary>
    public enum AddressType
    {
        /// <summary>
        /// IP-String or DNS-Name.
        /// </summary>
        STANDARD,

        /// <summary>
        /// Type string for TCSB address studio with IP or URL in combination with @.
        /// </summary>
        TCSB,
    }
}
