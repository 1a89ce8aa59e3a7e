/*
 * Finds types declared in the compilation's own sources by full name through Roslyn symbols and
 * builds a CachedType with each property's name and display type. The result is cached in
 * state.Sources unless the type is partial. It returns null without a GeneratorExecutionContext,
 * or when no class, enum or interface symbol's display string equals the full name.
 */
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Briraria.Platform.Metadata;
using SyntaxKind = Microsoft.CodeAnalysis.CSharp.SyntaxKind;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public static class CodeContextSourcesCachingExtension
    {
        public static CachedType? FindSourceType(this CodeContext state, string fullName)
        {
            if (state.GeneratorExecutionContext is null)
                return null;

            if (state.Sources.TryGetValue(fullName, out CachedType cachedType))
                return cachedType;

            // As usual we don't need all-all sources every time user calls the generator, so let's cache only types we need on demand.
            Compilation compilation = state.GeneratorExecutionContext.Value.Compilation;
            // Symbols are searched by simple name and then matched on their full display string. A
            // generic type displays with its parameters, for example "N.Box<T>", so "N.Box" does
            // not match. Structs and delegates are never matched.
            var (_, typeName) = fullName.Deconstruct();
            var typeSymbol = compilation.GetSymbolsWithName(typeName)
                .OfType<INamedTypeSymbol>()
                .FirstOrDefault(symbol =>
                    symbol.TypeKind is TypeKind.Class or TypeKind.Enum or TypeKind.Interface
                    && symbol.ToString() == fullName);

            if (typeSymbol is null)
                return null;

            var cache = true;
            // Only the first declaration's modifiers are checked for the partial keyword.
            var syntaxRef = typeSymbol.DeclaringSyntaxReferences.First();
            if (syntaxRef.GetSyntax() is TypeDeclarationSyntax classSyntax)
            {
                // Partial types are never cached, so they are looked up again on each call because
                // other parts may add members.
                if (classSyntax.Modifiers.Any(SyntaxKind.PartialKeyword))
                    cache = false;
            }

            cachedType = new CachedType() { Name = fullName, IsEnum = typeSymbol.TypeKind == TypeKind.Enum };
            if (cache)
                state.Sources.TryAdd(fullName, cachedType);
            // GetMembers lists only members declared on the type itself, so inherited properties
            // are left out.
            foreach (var propertySymbol in typeSymbol.GetMembers().OfType<IPropertySymbol>().ToArray())
            {
                // Properties sharing a name, such as overloaded indexers, keep the first one's
                // type.
                cachedType.Properties.GetOrAdd(propertySymbol.Name, (s =>
                {
                    return new CachedProperty
                        { Name = s, ReturnType = propertySymbol.Type.ToDisplayString() };
                }));
            }

            return cachedType;
        }

        public static CachedType? FindSourceType(this CodeContext state, string namespaceName, string typeName)
        {
            return state.FindSourceType(namespaceName + "." + typeName);
        }
    }
}
