/*
 * A marker attribute allowed only on classes, with no members or data.
 */
using System;

namespace NExtensions.InversionOfControl
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SingletonAttribute : Attribute
    {
    }
}
