namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.CompileCache
{
    /// <summary>
    /// Kind of compile result kept per object in the <see cref="NcmCompileCache"/>.
    /// </summary>
    public enum NcmCacheElementType
    {
        /// <summary>Compiled certificate data.</summary>
        Certificates,

        /// <summary>Compiled firewall rules.</summary>
        FirewallRules,

        /// <summary>Compiled user management data.</summary>
        Users,

        /// <summary>Compiled VPN connections.</summary>
        VpnConnections
    }
}
