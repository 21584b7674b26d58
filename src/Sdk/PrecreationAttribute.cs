using System;

namespace Plugin.Sdk.Attributes
{
    /// <summary>Marks an events handler that the plugin creates as it starts.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}
