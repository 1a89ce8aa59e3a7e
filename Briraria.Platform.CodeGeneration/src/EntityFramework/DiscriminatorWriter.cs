/*
 * Generates Entity Framework discriminator configuration for each mapped class hierarchy that
 * declares a discriminator column. As a pipeline step, it runs only when both class and context
 * generation are requested. For each root class it builds one
 * `modelBuilder.Entity<...>().HasDiscriminator(...).HasValue<...>(...)` chain that covers the root
 * and every nested subclass. It then inserts that chain into the generated `OnModelCreating`
 * method, just before the `DoModelCreating(ref modelBuilder);` snippet. The next middleware is
 * always called afterwards.
 */
using Briraria.Platform.Common.Algorithms;
using Briraria.Platform.Metadata;
using Briraria.Platform.Middleware;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class DiscriminatorWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext context, Delegate<CodeContext> next)
        {
            // `HasFlag` with a combined value is true only when both `Classes` and `Context` are
            // set.
            if (context.GenerationType.HasFlag(GenerationType.Classes | GenerationType.Context))
            {
                // Only `HbmClass` entries are treated as roots; subclasses are reached through
                // `GetSubclasses`.
                var roots = context.BaseTypes.Keys.TopologicalSort(key => context.BaseTypes[key]).OfType<HbmClass>();
                foreach (var root in roots)
                {
                    var (discriminator, rootDiscriminatorValue) = root.FindDiscriminator(context.Mappings);

                    if (discriminator != null)
                    {
                        var builder = new StringBuilder();
                        var rootMapping = context.HbmMappings[root];

                        // The second tuple element is the CLR type name used in the `HasValue`
                        // cast, and the fifth is the converter name that decides enum handling.
                        var (_, classPropertyType, _, _, converter) = DataTypeExtension.GetPropertyType(discriminator.type, state: context);
                        var discriminatorValue = GetDiscriminatorValue(discriminator, root, classPropertyType, converter, rootDiscriminatorValue);

                        // The first line has no indent because it opens the expression;
                        // continuation lines use 4 and 5 indent levels.
                        int indent = 3;

                        builder.Indent(0).AppendFormat("modelBuilder.Entity<{0}.{1}>()\n", rootMapping.Name, root.Name);
                        builder.Indent(indent + 1).AppendFormat(".HasDiscriminator(x => x.{0})\n", discriminator.name);
                        // For example, type `int` and value `-1` produce
                        // `.HasValue<Ns.Root>((int)(-1))`.
                        builder.Indent(indent + 2).AppendFormat(".HasValue<{0}.{1}>(({2}){3})", rootMapping.Name, root.Name, classPropertyType, discriminatorValue);

                        // Subclasses come depth-first, each one before its own subclasses, and
                        // each starts on a new line, so the chain has no trailing newline.
                        foreach (var branch in GetSubclasses(context, root))
                        {
                            builder.AppendLine();
                            var discriminatorBranchValue = GetDiscriminatorValue(discriminator, branch, classPropertyType, converter, branch.DiscriminatorValue);
                            var branchMapping = context.HbmMappings[branch];
                            builder.Indent(indent + 2).AppendFormat(".HasValue<{0}.{1}>(({2}){3})", branchMapping.Name, branch.Name, classPropertyType, discriminatorBranchValue);
                        }

                        // `First` throws if the context type has no `OnModelCreating` method or no
                        // `DoModelCreating` snippet. Each insert lands just before that snippet,
                        // so chains keep the order in which roots were processed.
                        var method = context.CompileUnit.GetMainDataContextType().Members.OfType<CodeMemberMethod>().First(m => m.Name == "OnModelCreating");
                        var statement = method.Statements.OfType<CodeSnippetStatement>().First(e => e.Value.Contains("DoModelCreating(ref modelBuilder);"));
                        var index = method.Statements.IndexOf(statement);
                        method.Statements.Insert(index, new CodeExpressionStatement(new CodeSnippetExpression(builder.ToString())));
                    }
                }
            }

            await next(context);
        }

        private static IEnumerable<HbmSubclass> GetSubclasses(CodeContext context, IEntityMapping root)
        {
            foreach (var branch in context.DerivedTypes[root].OfType<HbmSubclass>())
            {
                yield return branch;

                foreach (var item in GetSubclasses(context, branch))
                {
                    yield return item;
                }
            }
        }

        private static string GetDiscriminatorValue(HbmDiscriminator discriminator, IEntityMapping entityMapping, string classPropertyType, string converter, string originalDiscriminatorValue)
        {
            // Falls back to the entity's `MetaId` when no explicit discriminator value is mapped.
            string discriminatorValue = originalDiscriminatorValue ?? entityMapping.MetaId;

            if (converter != null)
            {
                // Enum converters need the value written as an enum member, so the second part of
                // the deconstructed value is qualified with the property type.
                if (converter.Contains("EnumToStringConverter") || converter.Contains("EnumToNumberConverter"))
                {
                    var (_, prop) = discriminatorValue.Deconstruct();
                    discriminatorValue = $"{classPropertyType}.{prop}";
                }
            }

            // A string type gets a quoted literal. A leading minus gets parentheses, so the cast
            // is not read as a subtraction. A Guid type gets a `new Guid("...")` constructor.
            if (discriminator.type == "String")
            {
                discriminatorValue = discriminatorValue.Quote();
            }
            else if (discriminatorValue.TrimStart().StartsWith("-"))
            {
                discriminatorValue = $"({discriminatorValue})";
            }
            else if (discriminator.type == "Guid")
            {
                discriminatorValue = $"new Guid({discriminatorValue.Quote()})";
            }

            return discriminatorValue;
        }
    }
}
