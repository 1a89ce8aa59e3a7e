/*
 * Helpers for building CodeDom trees and printing them as C#. Namespaces, the `_LambdaExpressions`
 * class and constructor-injected fields are looked up before they are created, so repeated
 * generator passes reuse what already exists. `CreateLoop` builds a counting for-loop as two
 * statements: an index declaration and the iteration statement. `GetOrAddField` also changes the
 * first constructor of the type, adding a parameter and an assignment, so that constructor must
 * already exist. `WriteCode` prints a finished compile unit with the C# provider.
 */
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.GraphQL.Common;
using System.Reflection;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public static class CodeDomExtensions
    {
        /// <summary>
        /// Matches on the exact namespace name. If none matches, a new namespace is appended, so
        /// repeated calls with the same name share one instance.
        /// </summary>
        public static CodeNamespace EnsureCodeNamespace(this CodeCompileUnit unit, string @namespace)
        {
            var result = unit.Namespaces.OfType<CodeNamespace>().FirstOrDefault(n => n.Name == @namespace);
            if (result == null)
            {
                result = new CodeNamespace(@namespace);
                unit.Namespaces.Add(result);
            }

            return result;
        }

        /// <summary>
        /// Bracing style "C" puts each brace on its own line, and blank lines are emitted between
        /// members.
        /// </summary>
        public static void WriteCode(this CodeCompileUnit unit, TextWriter writer)
        {
            var generator = CodeDomProvider.CreateProvider("CSharp");
            var options = new CodeGeneratorOptions { BracingStyle = "C", BlankLinesBetweenMembers = true };
            generator.GenerateCodeFromCompileUnit(unit, writer, options);
        }

        /// <summary>
        /// Buffers the generated text in a StringWriter and returns it whole.
        /// </summary>
        public static string WriteCode(this CodeCompileUnit unit)
        {
            TextWriter writer = new StringWriter();

            unit.WriteCode(writer);

            return writer.ToString();
        }

        /// <summary>
        /// Returns the appended field so the caller can still set an initializer or other details
        /// on it.
        /// </summary>
        public static CodeMemberField AddField(this CodeTypeDeclaration containingType, CodeTypeReference fieldType, string fieldName, MemberAttributes attributes)
        {
            var result = new CodeMemberField
            {
                Attributes = attributes,
                Name = fieldName,
                Type = fieldType
            };

            containingType.Members.Add(result);
            return result;
        }

        /// <summary>
        /// The index is declared before the loop because CodeDom's init slot takes an assignment,
        /// not a declaration. For example, CreateLoop("i", count, body) gives `int i; for (i = 0; i
        /// &lt; count; i = i + 1) {...}`. Calling it twice with the same name in one method emits
        /// two declarations of that variable.
        /// </summary>
        public static List<CodeStatement> CreateLoop(string indexVariableName, CodeExpression maxValue, CodeStatement[] body)
        {
            var result = new List<CodeStatement>();

            var indexVariableDeclaration = new CodeVariableDeclarationStatement(typeof(int), indexVariableName);
            result.Add(indexVariableDeclaration);

            //   for (index = 0; index < {collectionNamePrefix}.Count; index++) {...}
            var codeIterationStatement =
                new CodeIterationStatement(
                    // TInitStatement
                    new CodeAssignStatement(new CodeVariableReferenceExpression(indexVariableDeclaration.Name),
                        new CodePrimitiveExpression(0)),
                    // TTestExpression
                    new CodeBinaryOperatorExpression(
                        new CodeVariableReferenceExpression(indexVariableDeclaration.Name),
                        CodeBinaryOperatorType.LessThan,
                        maxValue),
                    // TIncrementStatement
                    new CodeAssignStatement(new CodeVariableReferenceExpression(indexVariableDeclaration.Name),
                        new CodeBinaryOperatorExpression(
                            new CodeVariableReferenceExpression(indexVariableDeclaration.Name), CodeBinaryOperatorType.Add,
                            new CodePrimitiveExpression(1))),
                    // TStatement[] statements
                    body
                );

            result.Add(codeIterationStatement);
            return result;
        }

        /// <summary>
        /// Appends the declaration and then the loop, in that order, to the end of the method body.
        /// </summary>
        public static void CreateLoop(this CodeMemberMethod method, string indexVariableName, CodeExpression maxValue, CodeStatement[] body)
        {
            CreateLoop(indexVariableName, maxValue, body).ForEach(s => method.Statements.Add(s));
        }

        /// <summary>
        /// When the class is absent, it is created public and added to the namespace, so later
        /// calls return that same declaration.
        /// </summary>
        public static CodeTypeDeclaration GetOrAddLambdaExpressionsClass(this CodeNamespace codeNamespace)
        {
            var result = codeNamespace.GetClassByName("_LambdaExpressions");
            if (result != null)
                return result;

            result = new CodeTypeDeclaration()
            {
                IsClass = true, TypeAttributes = TypeAttributes.Public, 
                Name = "_LambdaExpressions"
            };
            codeNamespace.Types.Add(result);

            return result;
        }

        

        /// <summary>
        /// Any field whose type's BaseType equals the resolved type name is reused. Otherwise the
        /// method tries the field name DefaultFieldName followed by the index, which is empty when
        /// the index is null. If that name is free, it adds a private field, a constructor
        /// parameter and `this.field = parameter`. It then calls itself, and that call finds the
        /// new field by its type. If the name is taken by a field of another type, the suffix
        /// grows: "", then 2, then 3 and so on.
        /// </summary>
        public static CodeMemberField GetOrAddField(this CodeTypeDeclaration typeDeclaration, CSTypeInfo csTypeInfo, string defaultNamespace, int? index = null)
        {
            var type = csTypeInfo.GetNameConsiderNamespace(defaultNamespace);
            var field = typeDeclaration.Members.OfType<CodeMemberField>().FirstOrDefault(f => f.Type.BaseType == type);
            if (field != null)
            {
                return field;
            }

            var fieldName = $"{csTypeInfo.DefaultFieldName}{index}";
            var variableName = $"{csTypeInfo.DefaultVariableName}{index}";

            // True when no field already uses this name.
            var isNameFree = typeDeclaration.Members.OfType<CodeMemberField>().All(f => f.Name != fieldName);

            if (isNameFree)
            {
                field = new CodeMemberField
                {
                    Attributes = MemberAttributes.Private,
                    Name = fieldName,
                    Type = new CodeTypeReference(type)
                };

                typeDeclaration.Members.Add(field);

                // Takes the first declared constructor; it throws InvalidOperationException if the
                // type has none.
                var constructor = typeDeclaration.Members.OfType<CodeConstructor>().First();
                var parameter = new CodeParameterDeclarationExpression()
                {
                    Name = variableName,
                    Type = new CodeTypeReference(type)
                };

                constructor.Parameters.Add(parameter);
                constructor.Statements.Add(new CodeAssignStatement(
                    new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name),
                    new CodeArgumentReferenceExpression(parameter.Name))
                );
            }

            // A null index becomes 2, so the second candidate name is the base name plus 2, then
            // 3, and so on.
            index = index == null ? 2 : index + 1;
            return typeDeclaration.GetOrAddField(csTypeInfo, defaultNamespace, index);
        }
    }
}
