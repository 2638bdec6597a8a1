using System.Windows;


namespace NExtensions.Data
{
    /// <summary>
    /// element will be visible if IfTrue and value is equal to Value
    /// or if IfFalse and value is not equal to Value
    /// </summary>
    public class VisibilityConverterParameter
    {
        /// <summary>
        /// VisibilityConverter treats any value other than IfTrue as the inverse case.
        /// </summary>
        public VisibilityCondition Condition { get; set; }


        /// <summary>
        /// value to compare against the source value
        /// </summary>
        public object Value { get; set; }
    }
}
