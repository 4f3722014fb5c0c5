using System;

// ReSharper disable CheckNamespace
namespace ALDATO.Annotations
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Marks a method that raises PropertyChanged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
