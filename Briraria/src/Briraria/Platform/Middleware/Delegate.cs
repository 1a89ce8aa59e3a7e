using System.Threading.Tasks;

namespace Briraria.Platform.Middleware
{
    /// <summary>
    /// The rest of a pipeline, from one step to its end.
    /// </summary>
    public delegate Task Delegate<TContext>(TContext context);
}
