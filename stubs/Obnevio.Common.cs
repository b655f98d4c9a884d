// Stand-ins for the maker's common library (namespaces Obnevio, Obnevio.ComponentModel and
// Obnevio.Collections), holding the types that the process plug-in names.
using System;

namespace Obnevio
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}

namespace Obnevio.ComponentModel
{
    /// <summary>Names the class that stands for an enum member, of baseType's kind.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EnumDesignerAttribute : Attribute
    {
        public EnumDesignerAttribute(Type designerType, Type baseType)
        {
            DesignerType = designerType;
            BaseType = baseType;
        }

        public Type DesignerType { get; private set; }
        public Type BaseType { get; private set; }
    }
}

namespace Obnevio.Collections
{
    public class SelectionChangedEventArgs : EventArgs
    {
    }

    public class FieldsChangedEventArgs : EventArgs
    {
    }
}
