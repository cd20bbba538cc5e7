/*
 * Marks methods with a data-free attribute that is applicable only to methods.
 */
using System;

[System.AttributeUsage(System.AttributeTargets.Method)]
public class ButtonAttribute : Attribute
{
    public ButtonAttribute() { }
}
