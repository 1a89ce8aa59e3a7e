/*
 * Collects routes to every handle-typed simple property of a type, including those nested in
 * components. Handles at the current level come first, then each component is searched
 * recursively. The path list is shared across the recursion and always restored to its earlier
 * contents. Example: top-level handle Photo and component Address holding handle Map give routes
 * [Photo] then [Address, Map].
 */
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos
{
    public static class PropertyRouteBuilder
    {
        public static void FillHandleRoutesFrom(this List<PropertyRoute> target, List<EntityBasePropertyInfo> apiProperties, List<EntityBasePropertyInfo> pathProperties = null)
        {
            // Only EntitySimplePropertyInfo entries whose HbmTypeInfo.IsHandle is true produce
            // routes. Other simple properties are skipped.
            foreach (var info in apiProperties.OfType<EntitySimplePropertyInfo>().Where(p => p.HbmTypeInfo.IsHandle))
            {
                if (pathProperties == null)
                {
                    target.Add(new PropertyRoute(info));
                } else
                {
                    // The handle is appended, the route is built from the path, and the handle is
                    // removed. This returns the path to the component chain for the next property.
                    pathProperties.Add(info);
                    target.Add(new PropertyRoute(pathProperties));
                    pathProperties.RemoveAt(pathProperties.Count - 1);
                }
            }

            // Components are processed after all handles of this level, so a level's own routes
            // come before nested ones.
            foreach (var info in apiProperties.OfType<ComponentPropertyInfo>())
            {
                // At the top level the path starts as null. It is created on the first component,
                // and the pop after each recursion leaves it empty again for the next one.
                if (pathProperties == null)
                {
                    pathProperties = new List<EntityBasePropertyInfo>();
                }
                pathProperties.Add(info);
                // Recursion passes the same path list, so handles inside nested components get
                // routes like [Outer, Inner, Handle].
                target.FillHandleRoutesFrom(info.ComponentClass.ApiProperties, pathProperties);
                pathProperties.RemoveAt(pathProperties.Count - 1);
            }
        }
    }
}
