// Stand-in for the host's assertion helper on bool.
using System;

namespace Siemens.Automation.Basics
{
    /// <summary>
    /// Assertions on conditions.
    /// </summary>
    public static class BoolExtensions
    {
        /// <summary>
        /// Throws when the condition is false.
        /// </summary>
        public static void Assert(this bool condition)
        {
            if (!condition)
            {
                throw new InvalidOperationException("Assertion failed.");
            }
        }
    }
}
