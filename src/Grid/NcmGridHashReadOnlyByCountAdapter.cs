/*
 * Hash-backed grid adapter whose value is also read-only when the item marks the member read-only
 * or when the hashtable is missing or holds fewer than two entries. Setting false only clears the
 * base flag, so these conditions still apply.
 */
using System;
using System.Collections;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    public class NcmGridHashReadOnlyByCountAdapter : NcmGridHashAdapter
    {
        public NcmGridHashReadOnlyByCountAdapter(NcmGridColumnDescription columnDesc, NcmGridItem item, PropertyValueGetDelegate getter, PropertyValueSetDelegate setter)
            : base(columnDesc, item, getter, setter)
        {
        }

        public NcmGridHashReadOnlyByCountAdapter(NcmGridHashReadOnlyByCountAdapter other)
            : base(other)
        {
        }

        public override bool ReadOnly
        {
            get
            {
                return base.ReadOnly ||
                       Item.GetMemberReadOnly(Header) ||
                       Hashtable == null ||
                       Hashtable.Count < 2;
            }
            set
            {
                base.ReadOnly = value;
            }
        }

        /// <summary>
        /// The copy constructor keeps this type, so a clone follows the same count rule.
        /// </summary>
        public override NcmGridPropertyAdapter Clone()
        {
            return new NcmGridHashReadOnlyByCountAdapter(this);
        }
    }
}
