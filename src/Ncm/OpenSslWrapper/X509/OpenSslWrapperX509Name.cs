using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Utils;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.X509
{
    /// <summary>
    /// A distinguished name: either taken from a certificate, or built by appending entries in the order they are set.
    /// </summary>
    public class OpenSslWrapperX509Name : OpenSslWrapperBase
    {
        private X509Name m_Name;
        private readonly List<DerObjectIdentifier> m_Oids = new List<DerObjectIdentifier>();
        private readonly List<string> m_Values = new List<string>();

        private sealed class EntryConverter : X509NameEntryConverter
        {
            private readonly Asn1CharacterType m_Mask;

            public EntryConverter(Asn1CharacterType mask)
            {
                m_Mask = mask;
            }

            public override Asn1Object GetConvertedValue(DerObjectIdentifier oid, string value)
            {
                if (oid.Equals(X509Name.EmailAddress) || oid.Equals(X509Name.DC))
                {
                    return new DerIA5String(value);
                }

                if (oid.Equals(X509Name.C) || m_Mask == Asn1CharacterType.PrintableString)
                {
                    return new DerPrintableString(value);
                }

                return new DerUtf8String(value);
            }
        }

        /// <summary>
        /// Creates an empty name.
        /// </summary>
        public OpenSslWrapperX509Name()
            : base(true)
        {
        }

        internal OpenSslWrapperX509Name(X509Name name)
            : base(true)
        {
            m_Name = name;
        }

        /// <summary>
        /// String type for entries other than country, e-mail and domain component.
        /// </summary>
        public Asn1CharacterType Asn1StringDefaultMask { get; set; }

        /// <summary>Appends a common name (CN).</summary>
        public string CommonName { set => Append(X509Name.CN, value); }

        /// <summary>Appends a country (C).</summary>
        public string Country { set => Append(X509Name.C, value); }

        /// <summary>Appends an organization (O).</summary>
        public string Organization { set => Append(X509Name.O, value); }

        /// <summary>Appends a locality (L).</summary>
        public string Location { set => Append(X509Name.L, value); }

        /// <summary>Appends an organizational unit (OU).</summary>
        public string OrganizationUnit { set => Append(X509Name.OU, value); }

        /// <summary>Appends a state or province (ST).</summary>
        public string StateOrProvince { set => Append(X509Name.ST, value); }

        /// <summary>Appends a domain component (DC).</summary>
        public string DomainComponent { set => Append(X509Name.DC, value); }

        /// <summary>Appends an e-mail address (emailAddress).</summary>
        public string Email { set => Append(X509Name.EmailAddress, value); }

        internal X509Name Name => m_Name ?? new X509Name(m_Oids, m_Values, new EntryConverter(Asn1StringDefaultMask));

        /// <inheritdoc/>
        protected override object Native => Name;

        private void Append(DerObjectIdentifier oid, string value)
        {
            if (m_Name != null)
            {
                m_Oids.AddRange(m_Name.GetOidList());
                m_Values.AddRange(m_Name.GetValueList());
                m_Name = null;
            }

            m_Oids.Add(oid);
            m_Values.Add(value);
        }

        /// <inheritdoc/>
        protected override void Release()
        {
            m_Name = null;
            m_Oids.Clear();
            m_Values.Clear();
        }
    }
}
