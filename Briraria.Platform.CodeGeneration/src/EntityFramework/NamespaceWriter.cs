/*
 * Makes sure the compile unit holds one CodeDOM namespace for each distinct namespace named by the
 * mappings, and gives each newly created namespace a fixed set of imports. It also clears the
 * schema of any mapping whose schema is "dbo" or "public". All of this runs before the context is
 * handed to the next middleware, so later stages find the namespaces already in place. Any
 * exception from this step or from the rest of the chain is caught and passed to the generator
 * execution context.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Platform.Middleware;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class NamespaceWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext context, Delegate<CodeContext> next)
        {
            try
            {
                Write(context.Mappings, context.CompileUnit);
                await next(context);
            }
            catch (Exception ex)
            {
                // When no generator execution context is set, the exception is neither logged nor
                // rethrown, and the pipeline simply ends here.
                context.GeneratorExecutionContext?.LogErrorAndStopBuild(ex);
            }
        }

        private void Write(IList<HbmMapping> mappings, CodeCompileUnit compileUnit)
        {
            foreach (var mapping in mappings)
            {
                // The mapping object is changed in place, so every later middleware reading the
                // same mapping sees a null schema; any other schema name is kept as it is.
                if (mapping.schema == "dbo" || mapping.schema == "public")
                    mapping.schema = null;

                // Matching on the namespace name means two mappings both in "Sales" yield a single
                // CodeNamespace, and the fourteen imports below are added only when that namespace
                // is first created.
                var namespaceDeclaration = compileUnit.Namespaces.OfType<CodeNamespace>().FirstOrDefault(n => n.Name == mapping.@namespace);
                if (namespaceDeclaration is null)
                {
                    namespaceDeclaration = new CodeNamespace(mapping.@namespace);
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("System"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("System.Linq"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("System.ComponentModel"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("System.ComponentModel.DataAnnotations"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("System.ComponentModel.DataAnnotations.Schema"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("System.Runtime.InteropServices"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("System.Threading"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("System.Threading.Tasks"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("System.Security.Claims"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("Microsoft.Extensions.Caching.Memory"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("Briraria.Platform.Storage"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("Briraria.Platform.Storage.Metadata"));
                    namespaceDeclaration.Imports.Add(new CodeNamespaceImport("Briraria.Platform.Storage.Middleware"));
                    compileUnit.Namespaces.Add(namespaceDeclaration);
                }
            }
        }
    }
}
