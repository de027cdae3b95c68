// Stand-in for Microsoft.Graph.Core's System.Text.Json converters that Graph 4.x models name in their
// attributes. Newtonsoft.Json reads every attribute of a model type when it builds its contract, so
// these types must load; this project serializes Graph models with Newtonsoft.Json only, which never
// runs them, so they convert nothing.
using System;

namespace Microsoft.Graph
{
    /// <summary>
    /// Named by Graph models for polymorphic (de)serialization; a placeholder here.
    /// </summary>
    public class DerivedTypeConverter<T>
    {
    }

    /// <summary>
    /// Named by Graph models for their "@odata.nextLink" properties; a placeholder here.
    /// </summary>
    public class NextLinkConverter
    {
    }

    /// <summary>
    /// Named by Graph models for their interface-typed collection pages; a placeholder here.
    /// </summary>
    public class InterfaceConverter<T>
    {
    }

    /// <summary>
    /// Marks an interface-typed property with the converter for its concrete type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Interface)]
    public class InterfaceConverterAttribute : Attribute
    {
        public InterfaceConverterAttribute(Type ConverterType)
        {
            this.ConverterType = ConverterType;
        }

        public Type ConverterType { get; }
    }
}
