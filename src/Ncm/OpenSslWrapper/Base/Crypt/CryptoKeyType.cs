namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt
{
    /// <summary>
    /// Kind of an asymmetric key.
    /// </summary>
    public enum CryptoKeyType
    {
        /// <summary>No key, or a kind not supported.</summary>
        None,

        /// <summary>RSA key.</summary>
        RSA,

        /// <summary>Elliptic-curve key.</summary>
        EC
    }
}
