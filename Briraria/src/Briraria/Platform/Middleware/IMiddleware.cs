using System.Threading.Tasks;

namespace Briraria.Platform.Middleware
{
    /// <summary>
    /// One step of a pipeline built by <see cref="Builder{TContext}"/>.
    /// </summary>
    public interface IMiddleware<TContext>
    {
        /// <summary>
        /// Does the step's work and calls <paramref name="next"/> to run the rest of the pipeline.
        /// </summary>
        Task InvokeAsync(TContext context, Delegate<TContext> next);
    }
}
