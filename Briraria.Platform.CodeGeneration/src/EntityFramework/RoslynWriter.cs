using System.Linq;
using System.Threading.Tasks;
using Briraria.Platform.Middleware;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    /// <summary>
    /// Last pipeline step: takes the text that CodeWriter wrote, parses it and writes it back with
    /// normalized whitespace. CodeDom cannot declare a static class, so classes marked with the
    /// Static attribute (extension and MetaIds classes) get the static modifier here.
    /// </summary>
    public class RoslynWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext codeContext, Delegate<CodeContext> next)
        {
            // GetText hands back the written text and leaves a fresh writer for the result.
            var text = codeContext.GetText();
            if (text != null)
            {
                var root = CSharpSyntaxTree.ParseText(text).GetRoot();
                root = root.ReplaceNodes(
                    root.DescendantNodes().OfType<ClassDeclarationSyntax>().Where(c => c.AttributeLists.SelectMany(l => l.Attributes)
                        .Any(a => a.Name.ToString() == "Briraria.Platform.Metadata.Attributes.Static")),
                    (_, c) => c.AddModifiers(SyntaxFactory.Token(SyntaxKind.StaticKeyword)));
                root = root.NormalizeWhitespace();
                codeContext.Writer.Write(root.ToFullString());
            }

            await next(codeContext);
        }
    }
}
