namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils
{
    /// <summary>
    /// The ASN.1 string type used for the values of a distinguished name.
    /// </summary>
    public enum Asn1CharacterType
    {
        /// <summary>PrintableString (a restricted ASCII set).</summary>
        PrintableString,

        /// <summary>UTF8String.</summary>
        Utf8String
    }
}
