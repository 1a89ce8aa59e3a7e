/*
 * Generates an IEqualityComparer class for a key record type, but only when the key reports that
 * it needs one. EnsureTypeIfNeeded searches the namespace for the comparer's name so the class is
 * declared once. When the class is missing, AddClass creates it and stores it in ResultType before
 * Equals and GetHashCode are added to it. Both methods walk the key properties in order, mapping
 * property i to the record member Item(i+1).
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public class PrimaryKeyComparerGenerator
    {
        public CodeNamespace CodeNamespace { get; set; }
        public BasePKInfo PK { get; set; }

        public CodeTypeDeclaration ResultType { get; private set; }

        public PrimaryKeyComparerGenerator(CodeNamespace codeNamespace, BasePKInfo pk)
        {
            CodeNamespace = codeNamespace;
            PK            = pk;
        }

        private void AddEqualsMethod(CodeTypeReference primaryKeyClassName)
        {
            var codeMethod = new CodeMemberMethod();

            codeMethod.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            codeMethod.Name       = "Equals";
            codeMethod.ReturnType = new CodeTypeReference(typeof(bool));
            ResultType.Members.Add(codeMethod);

            codeMethod.Parameters.Add(new CodeParameterDeclarationExpression(primaryKeyClassName, "x"));
            codeMethod.Parameters.Add(new CodeParameterDeclarationExpression(primaryKeyClassName, "y"));

            var conditions = new List<string>();

            for (int i = 0; i < PK.Properties.Count; i++)
            {
                EntitySimplePropertyInfo property = PK.Properties[i];

                // Strings that are not case sensitive are compared with string.Compare ignoring
                // case. For a key (int Id, string Code) with Code case-insensitive, the result is
                // "x.Item1 == y.Item1 && string.Compare(x.Item2, y.Item2, true) == 0".
                if (property.IsStringType && !property.CaseSensitive)
                {
                    conditions.Add(string.Format("string.Compare(x.Item{0}, y.Item{1}, true) == 0", i + 1, i + 1));

                    continue;
                }

                conditions.Add(string.Format("x.Item{0} == y.Item{1}", i + 1, i + 1));
            }

            codeMethod.Statements.Add(new CodeMethodReturnStatement(
                                                                    new CodeSnippetExpression(
                                                                                              String.Join(" && ", conditions))));
        }

        private void AddGetHashCodeMethod(CodeTypeReference primaryKeyClassName)
        {
            var codeMethod = new CodeMemberMethod();

            codeMethod.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            codeMethod.Name       = "GetHashCode";
            codeMethod.ReturnType = new CodeTypeReference(typeof(int));
            ResultType.Members.Add(codeMethod);

            const string parameter = "obj";
            codeMethod.Parameters.Add(new CodeParameterDeclarationExpression(primaryKeyClassName, parameter));

            // Starting with "1" keeps the sum a valid expression even when every property is
            // skipped.
            var hashCodes = new List<string> {"1"};

            for (int i = 0; i < PK.Properties.Count; i++)
            {
                EntitySimplePropertyInfo property = PK.Properties[i];

                // Case-insensitive strings are left out of the hash because their ordinary hash
                // codes differ by case. Keys that Equals treats as equal must still hash the same.
                // For the example above, the hash is "1 + obj.Item1.GetHashCode()".
                if (property.IsStringType && !property.CaseSensitive)
                    continue;

                hashCodes.Add($"{parameter}.Item{i + 1}.{nameof(GetHashCode)}()");
            }

            codeMethod.Statements.Add(new CodeMethodReturnStatement(
                                                                    new CodeSnippetExpression(
                                                                                              String.Join(" + ", hashCodes))));
        }

        private void AddClass(string typeName)
        {
            var codeClass = ResultType = new CodeTypeDeclaration(typeName)
                                         {
                                             IsClass        = true,
                                             TypeAttributes = TypeAttributes.Public
                                         };

            var     primaryKeyClassName = PK.KeyRecordType();

            CodeNamespace.Types.Add(codeClass);

            codeClass.BaseTypes.Add(new CodeTypeReference("IEqualityComparer",
                                                          primaryKeyClassName));

            AddEqualsMethod(primaryKeyClassName);
            AddGetHashCodeMethod(primaryKeyClassName);
        }

        public CodeTypeDeclaration EnsureTypeIfNeeded()
        {
            // Returns null, and adds nothing, for keys that need no custom comparer.
            if (!PK.NeedsComparer)
                return null;

            string comparerClassName = CSNames.CSEqualityComparerName(PK);

            var definedClass = CodeNamespace
                              .Types
                              .Cast<CodeTypeDeclaration>()
                              .FirstOrDefault(t => t.Name == comparerClassName);

            if (definedClass == null)
                AddClass(comparerClassName);

            return definedClass;
        }
    }
}
