using System;
using System.Collections.Generic;
using System.Linq;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// A class describing a selection, used for returning various selections.
    /// </summary>
    /// <typeparam name="T">The type of elements to select.</typeparam>
    public class NcmGridSelection<T>
    {
        private bool m_IsBlock;
        private List<T> m_Content;

        /// <summary>
        /// Constructor for the selection. The list needs to be set to be optimized. The content must be of reference type.
        /// </summary>
        /// <param name="selected">The content of the selection.</param>
        /// <param name="all">A reference to the entire list of possible candidates for the selection. Used for optimization.</param>
        /// <param name="clear">If the selection should be cleared.</param>
        public NcmGridSelection(ICollection<T> selected, List<T> all, bool clear)
        {
            // Content is always a copy, never the caller's collection, and never null.
            this.m_Content = selected != null ? new List<T>(selected) : new List<T>();
            this.m_IsBlock = false;
            this.ContentType = typeof(T);
            this.ContainsForeign = false;

            // With no selection, or no reference list, IsBlock stays false and ContainsForeign
            // stays false.
            if (selected == null)
            {
                return;
            }

            if (all == null)
            {
                return;
            }

            bool block = true;
            // min starts above any valid index and max at 0, so the first found index sets both.
            int min = all.Count;
            int max = 0;
            // Only items found in all count, so foreign items cannot make a gap look like a block.
            int selCnt = selected.Count(all.Contains);
            List<T> DelList = new List<T>();

            foreach (T item in selected)
            {
                int index = all.IndexOf(item);

                if (index == -1)
                {
                    if (clear)
                    {
                        DelList.Add(item);
                    }

                    this.ContainsForeign = true;
                    continue;
                }

                min = Math.Min(min, index);
                max = Math.Max(max, index);

                // If the spread of found indices reaches the selection size, the items cannot be
                // contiguous. Example: 3 selected at indices 2, 3, 5 gives 5 >= 2 + 3, so it is
                // not a block. Duplicates in all are matched by IndexOf to their first occurrence.
                if (max >= min + selCnt)
                {
                    block = false;
                    // The walk goes on, so foreign items after this point are still flagged and
                    // queued for removal.
                }
            }

            if (clear)
            {
                foreach (T item in DelList)
                {
                    this.m_Content.Remove(item);
                }

                // Foreign items have been removed from Content, so the flag is reset.
                this.ContainsForeign = false;
            }

            this.m_IsBlock = block;
        }

        /// <summary>
        /// Provides access to the selection as a list
        /// </summary>
        public List<T> Content
        {
            get { return this.m_Content; }
        }

        /// <summary>
        /// Provides the information if the selection is a block.
        /// </summary>
        public bool IsBlock
        {
            get { return this.m_IsBlock; }
        }

        /// <summary>
        /// Provides the information if the content contains "foreign" components which could not be identified inside the complete list (of type T).
        /// </summary>
        public bool ContainsForeign { get; private set; }

        /// <summary>
        /// Provides the type of the content.
        /// </summary>
        public Type ContentType { get; private set; }
    }
}
