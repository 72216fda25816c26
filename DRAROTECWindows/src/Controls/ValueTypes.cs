using System;

namespace DRAROTEC.Windows.Controls
{
    /// <summary>
    /// Tipi di valore
    /// </summary>
    public enum ValueTypes
    {
        /// <summary>
        /// NoNumeric is zero, so a default ValueTypes value means no number.
        /// </summary>
        NoNumeric = 0,
        Integer = 1,
        Double = 2,
    }
}
