/*
 * Describes a named reference that keeps two concurrent string-keyed maps, one of cached types and
 * one of versions, so several threads can fill them at once.
 */
using System.Collections.Concurrent;

namespace Briraria.Platform.CodeGeneration.EntityFramework;

public class CachedReference
{
    public string Name { get; set; }

    public ConcurrentDictionary<string, CachedType> Types { get; } = new ConcurrentDictionary<string, CachedType>();
    
    public ConcurrentDictionary<string, System.Version> Versions { get; } = new ConcurrentDictionary<string, System.Version>();
}
