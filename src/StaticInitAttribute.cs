/*
 * Method-only attribute holding an integer priority that is fixed when the attribute is
 * constructed.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public class StaticInitAttribute : Attribute
{
    public readonly int priority;

    public StaticInitAttribute(int callPriority)
    {
        priority = callPriority;
    }
}
