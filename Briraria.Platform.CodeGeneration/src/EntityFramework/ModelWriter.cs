/*
 * When both class and context generation are requested, serialises all mappings to a Base64
 * string. The generated OnModelCreating then stores that string as the HbmModel annotation on the
 * model, and the context passes on.
 */
using System.CodeDom;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Platform.Middleware;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class ModelWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext context, Middleware.Delegate<CodeContext> next)
        {
            // HasFlag with the combined value needs both flags set; either one alone skips this
            // step.
            if (context.GenerationType.HasFlag(GenerationType.Classes | GenerationType.Context))
            {
                var methodOnModelCreating = context.CompileUnit.GetMainDataContextType().Members
                    .OfType<CodeMemberMethod>().First(m => m.Name == "OnModelCreating");

                // First throws if the method or the DoModelCreating call is missing, so both must
                // already be in the generated context type.
                var statement = methodOnModelCreating.Statements.OfType<CodeSnippetStatement>().First(e => e.Value.Contains("DoModelCreating(ref modelBuilder);"));

                var index = methodOnModelCreating.Statements.IndexOf(statement);
                var modelBase64 = HbmConverter.ToBase64String(new HbmModel { hibernatemapping = context.Mappings.ToArray() });

                // Inserting at the call's index puts the annotation ahead of DoModelCreating, so
                // it is already set when that runs.
                methodOnModelCreating.Statements.Insert(index, new CodeSnippetStatement($"            modelBuilder.Model.SetAnnotation(\"HbmModel\", \"{modelBase64}\");"));
            }

            await next(context);
        }
    }
}
