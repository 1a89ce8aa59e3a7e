/*
 * Holds a property's name and its return type, both as plain strings.
 */
namespace Briraria.Platform.CodeGeneration.EntityFramework;

public class CachedProperty
{
    public string Name { get; set; }

    public string ReturnType { get; set; }
}
