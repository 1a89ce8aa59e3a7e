/*
 * Extends ITypePartAdapter with a C# interface name, its full name and the type's list of API
 * properties.
 */
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using System.Collections.Generic;

namespace Briraria.Platform.GraphQL.TypeAdapters.Interfaces
{
    public interface IHasApiProperties : ITypePartAdapter
    {
        string CSInterfaceName { get; }
        string CSInterfaceFullName { get; }
        List<EntityBasePropertyInfo> ApiProperties { get; }
    }
}
