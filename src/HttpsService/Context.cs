/*
 * Maps each transfer protocol to its URL scheme prefix in a Description attribute; UNKNOWN holds
 * no scheme.
 */
using System.ComponentModel;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    public enum Context
    {
        [Description("http://")]
        HTTP,

        [Description("https://")]
        HTTPS,

        [Description("Unknown")]
        UNKNOWN
    }
}
