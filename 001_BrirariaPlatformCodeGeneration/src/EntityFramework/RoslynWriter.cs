using System.Threading.Tasks;
using Briraria.Platform.Middleware;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    /// <summary>
    /// Last pipeline step: takes the text that CodeWriter wrote, parses it and writes it back with
    /// normalized whitespace.
    /// </summary>
    public class RoslynWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext codeContext, Delegate<CodeContext> next)
        {
            // GetText hands back the written text and leaves a fresh writer for the result.
            var text = codeContext.GetText();
            if (text != null)
            {
                var root = CSharpSyntaxTree.ParseText(text).GetRoot().NormalizeWhitespace();
                codeContext.Writer.Write(root.ToFullString());
            }

            await next(codeContext);
        }
    }
}
