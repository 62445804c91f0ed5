using System.Collections.Generic;
using System.Linq;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Certificates
{
    internal static class UIntExtensions
    {
        /// <summary>
        /// Finds missing uints of a list and returns these unints. 
        /// 
        /// </summary>
        /// <param name="list">List to search in</param>
        /// <returns> A list of uints</returns>
        public static IEnumerable<uint> FindMissing(this List<uint> list)
        {
            // Sorts the caller's list in place, so the caller sees the new order afterwards.
            list.Sort();
            // Throws on an empty list.
            var first = list.First();
            var last = list.Last();
            // Range covers first up to last minus one; last is always in the list, so it is never
            // missing. For {7, 2, 5}: range 2..6, result 3, 4, 6.
            return Range(first, last - first).Except(list);
        }
        /// <summary>
        /// Yield return a list of numbers between start and count
        /// </summary>
        /// <param name="start">The number to begin with</param>
        /// <param name="count">the count of numbers to return</param>
        /// <returns>A IEnumerable with count numbers starting with start</returns>
        private static IEnumerable<uint> Range(this uint start, uint count)
        {
            for (uint i = 0; i < count; i++)
            {
                // start + i never exceeds last, so it cannot overflow.
                yield return start + i;
            }
        }
    }

}
