// Stand-in for the host's version number of DLCs and object types.
namespace Siemens.Automation.Basics
{
    /// <summary>
    /// A four-part version number.
    /// </summary>
    public sealed class DlcVersion
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DlcVersion"/> class.
        /// </summary>
        public DlcVersion(int major, int minor, int build, int revision)
        {
            Major = major;
            Minor = minor;
            Build = build;
            Revision = revision;
        }

        /// <summary>Gets the major part.</summary>
        public int Major { get; }

        /// <summary>Gets the minor part.</summary>
        public int Minor { get; }

        /// <summary>Gets the build part.</summary>
        public int Build { get; }

        /// <summary>Gets the revision part.</summary>
        public int Revision { get; }

        /// <summary>
        /// Gets the version as "major.minor.build.revision".
        /// </summary>
        public override string ToString()
        {
            return Major + "." + Minor + "." + Build + "." + Revision;
        }
    }
}
