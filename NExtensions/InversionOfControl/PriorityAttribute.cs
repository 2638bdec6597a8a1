/*
 * A class-only attribute carrying an integer Priority, which is zero unless set.
 */
using System;

namespace NExtensions.InversionOfControl
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PriorityAttribute : Attribute
    {
        public int Priority { get; set; }
    }
}
