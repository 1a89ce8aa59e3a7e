using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briraria.Platform.Middleware
{
    /// <summary>
    /// Chains middleware steps in the order they are added.
    /// </summary>
    public class Builder<TContext>
    {
        private readonly List<System.Func<IMiddleware<TContext>>> _steps = new List<System.Func<IMiddleware<TContext>>>();

        /// <summary>
        /// Adds a step; it is created when <see cref="Build"/> is called.
        /// </summary>
        public Builder<TContext> Use<TMiddleware>()
            where TMiddleware : IMiddleware<TContext>, new()
        {
            _steps.Add(() => new TMiddleware());
            return this;
        }

        /// <summary>
        /// Returns the pipeline: each step's next is the step after it, and the last step's next
        /// ends the run with a completed task.
        /// </summary>
        public Delegate<TContext> Build()
        {
            Delegate<TContext> pipeline = context => Task.CompletedTask;

            // Built from the last step back, so each step closes over the one after it.
            for (var i = _steps.Count - 1; i >= 0; i--)
            {
                var step = _steps[i]();
                var next = pipeline;
                pipeline = context => step.InvokeAsync(context, next);
            }

            return pipeline;
        }
    }
}
