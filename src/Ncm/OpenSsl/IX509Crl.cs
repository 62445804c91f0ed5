using System.Collections.Generic;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl
{
    /// <summary>
    /// A signed certificate revocation list.
    /// </summary>
    public interface IX509Crl
    {
        /// <summary>The list as DER.</summary>
        IList<byte> X509CrlAsDer { get; }
    }
}
