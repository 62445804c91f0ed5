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
            m_Version = new System.Version(major, minor, build, revision);
        }

        private readonly System.Version m_Version;

        /// <summary>
        /// Gets the version as "major.minor.build.revision".
        /// </summary>
        public override string ToString()
        {
            return m_Version.ToString();
        }
    }
}
