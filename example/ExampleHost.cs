using Siemens.Welrator.HwConfiguration.Basics.Basics;

namespace Example
{
    internal static class ExampleHost
    {
        public static IConfigObject NewConfigObject()
        {
            return new CfgObj();
        }
    }
}
