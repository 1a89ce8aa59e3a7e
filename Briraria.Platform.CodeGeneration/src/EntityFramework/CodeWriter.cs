/*
 * Pipeline step that renders the shared CodeDom compile unit as C# text. It splits the unit into
 * up to three filtered units and writes them one after another to the context's writer: shared
 * interfaces and enums, plain entity classes, and context or configuration classes. The split
 * depends on the GenerationType flags and on marker attributes compared by full name, the same
 * names the DataAnnotationExtension helpers attach. External-marked types are left out of every
 * unit, and all output is written before the next middleware runs.
 */
using Briraria.Platform.Metadata;
using Briraria.Platform.Middleware;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class CodeWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext codeContext, Delegate<CodeContext> next)
        {
            // Output is complete and flushed before later steps are invoked.
            await Write(codeContext.CompileUnit, codeContext.GenerationType, codeContext.Writer);
            await next(codeContext);
        }

        private async Task Write(CodeCompileUnit compileUnit, GenerationType generationType, TextWriter writer)
        {
            CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp");
            // C bracing puts braces on their own lines, and blank lines separate members.
            CodeGeneratorOptions options = new CodeGeneratorOptions { BracingStyle = "C", BlankLinesBetweenMembers = true };

            List<CodeCompileUnit> compileUnits = new List<CodeCompileUnit>();

            // interfaces
            if (generationType.HasFlag(GenerationType.Interfaces))
            {
                // Classes carrying the Shared marker go into this interfaces unit rather than the
                // classes unit.
                compileUnits.Add(CopyCompileUnit(compileUnit, t =>
                        t.IsInterface ||
                        t.IsEnum ||
                        t.IsClass && t.CustomAttributes.OfType<CodeAttributeDeclaration>()
                                .Any(a => a.Name == "Briraria.Platform.Metadata.Attributes.Shared"),
                        "Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations",
                        "Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations.Extensions",
                        "Microsoft.EntityFrameworkCore"
                ));
            }

            // classes
            if (generationType.HasFlag(GenerationType.Classes))
            {
                // A class with the Shared, Context or Configuration marker is never placed in this
                // unit.
                compileUnits.Add(CopyCompileUnit(compileUnit, t =>
                        t.IsClass && t.CustomAttributes.OfType<CodeAttributeDeclaration>()
                        .All(a =>
                                a.Name != "Briraria.Platform.Metadata.Attributes.Shared" &&
                                a.Name != "Briraria.Platform.Metadata.Attributes.Context" &&
                                a.Name != "Briraria.Platform.Metadata.Attributes.Configuration"
                        ),
                        // special namespaces
                        "Microsoft.EntityFrameworkCore",
                        "Microsoft.EntityFrameworkCore.Infrastructure"
                ));
            }

            // HasFlag with a combined value is true only when both Classes and Context are set;
            // Context alone produces nothing here.
            if (generationType.HasFlag(GenerationType.Classes | GenerationType.Context))
            {
                compileUnits.Add(CopyCompileUnit(compileUnit, t =>
                        t.IsClass && t.CustomAttributes.OfType<CodeAttributeDeclaration>()
                        .Any(a => a.Name == "Briraria.Platform.Metadata.Attributes.Context" || a.Name == "Briraria.Platform.Metadata.Attributes.Configuration"),
                        // special namespaces
                        "System.Configuration",
                        "System.Linq",
                        "Microsoft.EntityFrameworkCore",
                        "Microsoft.EntityFrameworkCore.Metadata.Builders",
                        "Microsoft.EntityFrameworkCore.Infrastructure",
                        "Microsoft.EntityFrameworkCore.Storage.ValueConversion",
                        "Briraria.Platform.Storage.ValueConversion",
                        "Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations.Extensions"
                ));
            }

            // generate code
            foreach (var cu in compileUnits)
            {
                // Each unit is emitted in full with its own namespace blocks, so one namespace can
                // appear up to three times in the output.
                provider.GenerateCodeFromCompileUnit(cu, writer, options);
                await writer.FlushAsync();
            }
        }

        /// <summary>
        /// Builds a filtered unit by recreating each source namespace with the same name, its
        /// imports plus the extra ones, and the matching types. Types are added by reference, not
        /// cloned, so edits to them also show in the source unit. Namespaces left without types are
        /// dropped, so the returned unit can be empty.
        /// </summary>
        internal static CodeCompileUnit CopyCompileUnit(CodeCompileUnit source, Func<CodeTypeDeclaration, bool> predicate, params string[] imports)
        {
            CodeCompileUnit destination = new CodeCompileUnit();

            foreach (CodeNamespace sourceNamespace in source.Namespaces)
            {
                CodeNamespace destinationNamespace = new CodeNamespace(sourceNamespace.Name);
                foreach (CodeNamespaceImport import in sourceNamespace.Imports)
                {
                    destinationNamespace.Imports.Add(new CodeNamespaceImport(import.Namespace));
                }
                // add special namespaces
                foreach (string ns in imports)
                {
                    destinationNamespace.Imports.Add(new CodeNamespaceImport(ns));
                }

                // The External check applies on top of every caller's predicate.
                var query = from CodeTypeDeclaration t in sourceNamespace.Types
                            where predicate(t) && t.CustomAttributes.OfType<CodeAttributeDeclaration>().All(a => a.Name != "Briraria.Platform.Metadata.Attributes.External")
                            select t;
                foreach (CodeTypeDeclaration t in query)
                {
                    destinationNamespace.Types.Add(t);
                }

                if (destinationNamespace.Types.Count > 0)
                {
                    destination.Namespaces.Add(destinationNamespace);
                }
            }

            return destination;
        }
    }
}
