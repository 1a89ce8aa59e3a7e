/*
 * Describes a named type, whether it is an enum, the reference it points back to, and a concurrent
 * string-keyed map of its cached properties.
 */
using System.Collections.Concurrent;

namespace Briraria.Platform.CodeGeneration.EntityFramework;

public class CachedType
{
    public string Name { get; set; }

    public bool IsEnum { get; set; }
    
    public CachedReference CachedReference { get; set; }

    public ConcurrentDictionary<string, CachedProperty> Properties { get; } = new ConcurrentDictionary<string, CachedProperty>();
}
