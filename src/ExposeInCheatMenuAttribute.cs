/*
 * Attributes that carry a display name for classes or fields, plus a float min and max for fields
 * meant to be edited within a range.
 */
using System;

// 치트메뉴에 노출합니다. MonoBehaviour에만 적용.
[System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Field)]
public class ExposeInCheatMenuAttribute : System.Attribute
{
    public readonly string name;

    public ExposeInCheatMenuAttribute(string name)
    {
        this.name = name;
    }
}

/// <summary>
/// Field-only subclass, so a reflection lookup by the base attribute type also returns it along
/// with its name.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class ExposeInCheatMenuAsRangeAttribute : ExposeInCheatMenuAttribute
{
    public readonly float min;
    public readonly float max;

    public ExposeInCheatMenuAsRangeAttribute(string name, float min, float max)
        : base(name)
    {
        this.min = min;
        this.max = max;
    }
}
