/*
 * Marker attribute valid only on methods; CheatsManager tags its static reset method with it.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public class StaticCleanAttribute : Attribute
{
}
