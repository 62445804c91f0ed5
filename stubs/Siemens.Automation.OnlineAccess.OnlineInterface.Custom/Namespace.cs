// Stand-in for a namespace of the host that the code imports but takes nothing from.
namespace Siemens.Automation.OnlineAccess.OnlineInterface.Custom
{
    /// <summary>
    /// Makes the namespace exist in the stand-in assembly, so that a using of it compiles.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
