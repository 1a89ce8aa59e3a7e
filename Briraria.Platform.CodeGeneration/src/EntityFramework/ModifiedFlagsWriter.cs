/*
 * When interface or class generation is requested, adds change tracking to every generated class
 * except those marked Static, Context or Configuration. Only properties with a Display attribute
 * are tracked. Each such class gets a private BitArray field with one bit per tracked property,
 * and setter code that sets that property's bit. It also gets an IsModified method that reads a
 * bit by property name and a ResetModifiedFlags method that clears all bits. Classes whose base
 * type is another generated class override both methods and defer to the base for names they do
 * not track.
 */
using System;
using System.Collections;
using System.CodeDom;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Platform.Middleware;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class ModifiedFlagsWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext context, Middleware.Delegate<CodeContext> next)
        {
            if (context.GenerationType.HasFlag(GenerationType.Interfaces) || context.GenerationType.HasFlag(GenerationType.Classes))
            {
                foreach (CodeNamespace currentNamespace in context.CompileUnit.Namespaces)
                {
                    foreach (var codeTypeDeclaration in currentNamespace.Types.OfType<CodeTypeDeclaration>()
                        .Where(t => t.IsClass && t.CustomAttributes.OfType<CodeAttributeDeclaration>().All(a => a.Name != "Briraria.Platform.Metadata.Attributes.Static" 
                            && a.Name != "Briraria.Platform.Metadata.Attributes.Context" && a.Name != "Briraria.Platform.Metadata.Attributes.Configuration")))
                    {
                        // The order of these properties fixes the bit indexes. With Display
                        // properties Name and Price, Name uses bit 0, Price uses bit 1, and the
                        // BitArray is created with length 2.
                        var displayNameProperties = codeTypeDeclaration.Members.OfType<CodeMemberProperty>()
                            .Where(p => p.CustomAttributes.OfType<CodeAttributeDeclaration>().Any(a => a.Name == "Display")).ToArray();

                        // At the moment BitArray is only generated for classes.

                        var flagsType = new CodeTypeReference(typeof(BitArray));
                        var modifiedFlags = new CodeMemberField()
                        {
                            Name = "__modifiedFlags",
                            Type = flagsType,
                            Attributes = MemberAttributes.Private,
                            InitExpression = new CodeSnippetExpression($"new ({displayNameProperties.Length}, false)")
                        };
                        codeTypeDeclaration.Members.Add(modifiedFlags);

                        // Built as a chain of name comparisons, each returning its bit, followed
                        // by either the base call or the throw added below.
                        var isModified = new CodeMemberMethod 
                        { 
                            Attributes = MemberAttributes.Public,
                            Name = "IsModified", 
                            ReturnType = new CodeTypeReference(typeof(bool)),
                        };
                        isModified.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "propertyName"));
                        codeTypeDeclaration.Members.Add(isModified);

                        // Decides whether both methods override a base implementation; only base
                        // types found as classes in this compile unit count.
                        var isExtendedEntity = codeTypeDeclaration.BaseTypes.OfType<CodeTypeReference>().Any(r => IsClass(r, context));

                        for (var propertyIndexNumber = 0; propertyIndexNumber < displayNameProperties.Length; propertyIndexNumber++)
                        {
                            var currentMemberProperty = displayNameProperties[propertyIndexNumber];
                            var condition = new CodeConditionStatement(
                                new CodeBinaryOperatorExpression(
                                        new CodeArgumentReferenceExpression("propertyName"),
                                                        CodeBinaryOperatorType.ValueEquality,
                                        new CodePrimitiveExpression(currentMemberProperty.Name)),
                                new CodeMethodReturnStatement(
                                    new CodeSnippetExpression($"__modifiedFlags.Get({propertyIndexNumber})")));

                            isModified.Statements.Add(condition);

                            // Appended after the setter's existing statements, so the bit is set
                            // on every assignment, even when the value is unchanged.
                            currentMemberProperty.SetStatements.Add(
                                new CodeSnippetExpression($"__modifiedFlags.Set({propertyIndexNumber}, true)"));
                        }

                        // Each class clears only its own private field, which is why derived
                        // classes also call the base version.
                        var resetModifiedFlags = new CodeMemberMethod
                        {
                            Attributes = MemberAttributes.Public,
                            Name = "ResetModifiedFlags",
                            Statements = { new CodeSnippetExpression("__modifiedFlags.SetAll(false)") }
                        };
                        codeTypeDeclaration.Members.Add(resetModifiedFlags);

                        if (isExtendedEntity)
                        {
                            // Make isModified method fall back to the base entity.
                            isModified.Attributes = MemberAttributes.Public | MemberAttributes.Override;
                            // Added after all the name checks, so the base is only asked about
                            // names this class does not track.
                            isModified.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression("base.IsModified(propertyName)")));

                            // Reset flags on base entity also.
                            resetModifiedFlags.Attributes = MemberAttributes.Public | MemberAttributes.Override;
                            resetModifiedFlags.Statements.Add(new CodeSnippetExpression("base.ResetModifiedFlags()"));
                        }
                        else
                        {
                            // Throws ArgumentOutOfRangeException in case the name wasn't found.
                            var throwExceptionStatement = new CodeThrowExceptionStatement(
                                new CodeObjectCreateExpression(
                                    new CodeTypeReference(typeof(ArgumentOutOfRangeException)),
                                    new CodePrimitiveExpression("propertyName"),
                                    new CodeArgumentReferenceExpression("propertyName")));

                            isModified.Statements.Add(throwExceptionStatement);
                        }
                    }
                }
            }

            await next(context);
        }

        /// <summary>
        /// True only if the reference resolves to a generated class; a namespace-qualified name
        /// missing from the compile unit is not one.
        /// </summary>
        static bool IsClass(CodeTypeReference reference, CodeContext context)
        {
            // The base type's full name is split into a namespace and a class. If either part is
            // missing, the reference cannot be matched and is treated as not a generated class.
            var (namespaceName, className) = reference.BaseType.Deconstruct();

            if (namespaceName == null || className == null)
                return false;

            // Looks up the namespace, then the type, each by exact name; a missing namespace or
            // type yields false through the null-conditional chain.
            return context.CompileUnit.Namespaces.OfType<CodeNamespace>()
                .FirstOrDefault(n => n.Name == namespaceName)
                ?.Types.OfType<CodeTypeDeclaration>().FirstOrDefault(t => t.Name == className)
                ?.IsClass ?? false;
        }
    }
}
