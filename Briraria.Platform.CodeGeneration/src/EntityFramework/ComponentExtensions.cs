/*
 * Rewrites a mapping element so that one child item is removed and an HQL query is appended
 * instead, whichever class, subclass or component kind the parent is. The arrays are replaced
 * rather than edited in place.
 */
using Briraria.Platform.Metadata;
using Briraria.Platform.Middleware;
using Briraria.Platform.Metadata.ComponentModel;
using System.Linq;
using Briraria.Platform.CodeGeneration;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public static class ComponentExtensions
    {
        internal static void ReplacePropertyWithQuery(this IComponent parent, object property, HbmQuery hbmQuery)
        {
            // Each case drops the property from Items and appends the query to that kind's query
            // array: classes use Items2, the other kinds Items1. A parent of any other kind is
            // left unchanged.
            switch (parent)
            {
                case HbmClass persistent:
                    if (persistent.Items != null)
                        persistent.Items = persistent.Items.Except(new[] {property}).ToArray();
                    // A null query array counts as empty, giving a one-element array.
                    persistent.Items2 = (persistent.Items2 ?? new object[0]).Concat(new[] {hbmQuery}).ToArray();
                    break;
                case HbmSubclass subclass:
                    if (subclass.Items != null)
                        subclass.Items = subclass.Items.Except(new[] {property}).ToArray();
                    subclass.Items1 = (subclass.Items1 ?? new object[0]).Concat(new[] {hbmQuery}).ToArray();
                    break;
                case HbmJoinedSubclass joinedSubclass:
                    if (joinedSubclass.Items != null)
                        joinedSubclass.Items = joinedSubclass.Items.Except(new[] {property}).ToArray();
                    joinedSubclass.Items1 = (joinedSubclass.Items1 ?? new object[0]).Concat(new[] {hbmQuery}).ToArray();
                    break;
                case HbmUnionSubclass unionSubclass:
                    if (unionSubclass.Items != null)
                        unionSubclass.Items = unionSubclass.Items.Except(new[] {property}).ToArray();
                    unionSubclass.Items1 = (unionSubclass.Items1 ?? new object[0]).Concat(new[] {hbmQuery}).ToArray();
                    break;
                case HbmExtensionSubclass extensionSubclass:
                    if (extensionSubclass.Items != null)
                        extensionSubclass.Items = extensionSubclass.Items.Except(new[] {property}).ToArray();
                    extensionSubclass.Items1 = (extensionSubclass.Items1 ?? new object[0]).Concat(new[] {hbmQuery}).ToArray();
                    break;
                case HbmComponent hbmComponent:
                    if (hbmComponent.Items != null)
                        hbmComponent.Items = hbmComponent.Items.Except(new[] {property}).ToArray();
                    // Here the existing queries come from HqlQueries instead of Items1 itself.
                    hbmComponent.Items1 = hbmComponent.HqlQueries.Concat(new[] {hbmQuery}).ToArray();
                    break;
                default:
                    return;
            }
        }
    }
}
