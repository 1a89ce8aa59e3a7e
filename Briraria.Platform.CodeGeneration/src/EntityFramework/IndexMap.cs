/*
 * A dictionary from string keys to lists of strings, adding no members.
 */
using System.Collections.Generic;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class IndexMap : Dictionary<string, List<string>>
    {
    }
}
