using System;

/// <summary>
/// Marks a method that a DORRATECEvent may be configured to call.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class DORRATECEventExposeAttribute : Attribute
{
}
