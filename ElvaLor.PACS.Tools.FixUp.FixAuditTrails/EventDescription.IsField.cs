/*
 * Checks whether position ix holds the field named by description, including copies repeated every
 * mRepetitions positions.
 */
using System;

namespace ElvaLor.PACS.Tools.FixUp.FixAuditTrails
{
    internal partial struct EventDescription
    {
        public bool isField(String description, int ix)
        {
            if (ix < 0)
                return false;

            int fixedIndex = getFieldIndex(description);

            if (fixedIndex < 0)
                return false;

            // For example, with field index 2 and mRepetitions 5, positions 2, 7 and 12 match;
            // without positive repetitions, only index 2 does.
            return (
                   (ix == fixedIndex)
                || (mRepetitions > 0 && ix >= fixedIndex && (ix % mRepetitions) == (fixedIndex % mRepetitions))
            );
        }


    };
}
