using System;

namespace ZalnoVex.AnalysisApplication.ImageSet.Annotations
{
    /// <summary>
    /// Marks a member that is used by reflection or through a binding, so that it is not reported
    /// as unused. It has no behaviour of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
