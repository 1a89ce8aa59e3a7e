/*
 * Records a chain of properties and the dot-joined path of their names; for properties a, b and c
 * the path is "a.b.c". The parameterless form leaves Path null and the list empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    public class PropertyRoute
    {
        public string Path { get; set; }
        public List<EntityBasePropertyInfo> Properties { get; set; } = new List<EntityBasePropertyInfo>();
        public PropertyRoute()
        {
        }
        public PropertyRoute(EntityBasePropertyInfo propertyInfo)
        {
            Path = propertyInfo.Name;
            Properties.Add(propertyInfo);
        }
        public PropertyRoute(List<EntityBasePropertyInfo> properties)
        {
            Path = string.Join(".", properties.Select(p => p.Name));
            this.Properties.AddRange(properties);
        }
    }
}
