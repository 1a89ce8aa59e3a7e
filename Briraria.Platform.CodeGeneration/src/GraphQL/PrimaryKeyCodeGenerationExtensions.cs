/*
 * Turns a primary key's property list into C# source text, such as curried lambdas, "&&"-joined
 * equality or null checks and comma-separated argument lists, and into CodeDOM type references and
 * object creations for KeyRecord, JoinResult, IEnumerable and IQueryable. Key properties and
 * foreign-key fields are paired strictly by list position, so both lists must use the same order
 * and the foreign-key list must be at least as long as the key list. Most BasePKInfo overloads
 * only forward pk.Properties to a List-based overload. Member access on an object goes through
 * CastedObjectDotPropertyName, with an optional cast-target type name passed along.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.CodeDom;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.Exceptions;
using Briraria.Platform.GraphQL.TypeAdapters.PrimaryKey;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.CodeGeneration.Common.Extensions;
using Briraria.Platform.CodeGeneration.Properties;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public static class PrimaryKeyCodeGenerationExtensions
    {
        /// <summary>
        /// Emits a curried lambda: the outer parameter is the key and the inner one is the entity.
        /// For example, a key with Id and Code gives "pk =&gt; x =&gt; &lt;x access&gt;.Id == pk.Id
        /// &amp;&amp; &lt;x access&gt;.Code == pk.Code".
        /// </summary>
        public static string GenerateKeyComparerForPKType(
            this BasePKInfo pk, 
            string pkVariable = "pk", 
            string interfaceVariable = "x", 
            string interfaceTypeFullName = null)
        {
            return $"{pkVariable} => {interfaceVariable} => {pk.GenerateInterfacePKMatchesPK(interfaceVariable, pkVariable, interfaceTypeFullName)}";
        }
        
        /// <summary>
        /// Same curried shape, but the key values are read by field name from a holder object that
        /// carries all the entity's fields, not from a key object.
        /// </summary>
        public static string GenerateKeyComparerForAllFieldsHolder(
            this BasePKInfo pk, 
            string allEntityFieldsOwnerVar = "pk", 
            string interfaceVariable = "x")
        {
            return $"{allEntityFieldsOwnerVar} => {interfaceVariable} => {pk.GenerateInterfacePKMatchesAllFieldsHolder(interfaceVariable, allEntityFieldsOwnerVar)}";
        }
        /// <summary>
        /// The inner lambda compares the key's members with the foreign-key fields of the owner
        /// object, pairing them by index as GenerateCSConiditionToMatchFK does.
        /// </summary>
        public static string GenerateKeyComparerForPKType(
            this BasePKInfo pk, 
            List<EntitySimplePropertyInfo> fkFields, 
            string pkVariable = "pk", 
            string fkOwnerVariable = "fkOwner", 
            string fkOwnerVariableTypeFullName = null)
        {
            return $"{pkVariable} => {fkOwnerVariable} => {pk.GenerateCSConiditionToMatchFK(pkVariable, fkOwnerVariable, fkFields, fkOwnerVariableTypeFullName)}";
        }
        
        public static string GenerateFKHasValue(
            this BasePKInfo usedPK, 
            string fkOwner, 
            List<EntitySimplePropertyInfo> fkFields, 
            string interfaceVarTypeFullName = null)
        {
            return GenerateFKHasValue(usedPK.Properties, fkOwner, fkFields, interfaceVarTypeFullName);
        }

        /// <summary>
        /// The loop bound comes from the key list, but the fields are read from fkFields, so
        /// fkFields needs at least keyProperties.Count entries or the List indexer throws. Only
        /// API-nullable foreign-key fields get a "!= null" check. If there are none, the result is
        /// an empty string rather than a condition, so callers must check for that before joining
        /// it into an expression.
        /// </summary>
        public static string GenerateFKHasValue(
            this List<EntitySimplePropertyInfo> keyProperties, 
            string fkOwner, 
            List<EntitySimplePropertyInfo> fkFields,
            string interfaceVarTypeFullName = null)
        {
            List<EntitySimplePropertyInfo> fkInfos = new List<EntitySimplePropertyInfo>();
            for (int i = 0; i < keyProperties.Count; i++)
            {
                if (fkFields[i].IsApiNullable)
                {
                    fkInfos.Add(fkFields[i]);
                }
            }

            if (fkInfos.Count > 0)
            {
                return string.Join(
                    " && ",
                    fkInfos.Select((f) => EntityPropertyInfoExtensions.CastedObjectDotPropertyName(f, fkOwner, interfaceVarTypeFullName) + " != null"));
            }

            return string.Empty;
        }

        /// <summary>
        /// Non-nullable key members need no check. The null-check lambda reads members by plain
        /// name with no cast, and the literal "null" is returned when no key member is nullable, so
        /// the generated code receives null instead of a lambda.
        /// </summary>
        public static string GeneratePKHasValue(this BasePKInfo pk, string variableName)
        {
            var nullableFields = pk.Properties.Where((p) => p.IsApiNullable).ToList();

            if (nullableFields.Any())
            {
                return variableName + " => " + string.Join(
                    " && ",
                    nullableFields.Select((f) => variableName + "." + f.Name + " != null"));
            }

            return "null";
        }
        
        /// <summary>
        /// Each key property is read from the interface variable with its ensured-value suffix,
        /// giving for example "&lt;x access&gt;.Id&lt;suffix&gt;, &lt;x
        /// access&gt;.Code&lt;suffix&gt;", in key order.
        /// </summary>
        public static string GenerateCSPrimaryKeyArgs(
            this BasePKInfo pk,
            string interfaceVariable, 
            string interfaceVarTypeFullName = null)
        {
            if (pk.Properties.Count == 0)
            {
                return string.Empty;
            }

            return string.Join(
                ", ",
                pk.Properties.Select((field) => field.CastedObjectDotPropertyName(interfaceVariable, true, interfaceVarTypeFullName)));
        }
        
        /// <summary>
        /// keyFields is used only for its count and for the equal-length rule. The argument text
        /// itself comes entirely from fkFields, in their order, each with the ensured-value suffix.
        /// </summary>
        public static string GenerateCSPrimaryKeyArgsFromFK(
            this List<EntitySimplePropertyInfo> keyFields,
            string fkEntityVariable,
            List<EntitySimplePropertyInfo> fkFields,
            string fkEntityVariableTypeFullName = null)
        {
            // A count mismatch is a schema build error, so no partial argument list is ever
            // produced.
            if (fkFields.Count != keyFields.Count)
                throw new BuildSchemaException(Resources.FKAndPKDontMatch);

            var csPkArgs = string.Empty;

            for (int i = 0; i < keyFields.Count; i++)
            {
                string fkObject = fkFields[i].CastedObjectDotPropertyName(fkEntityVariable, true, fkEntityVariableTypeFullName);
                csPkArgs += fkObject;
                if (i < keyFields.Count - 1)
                {
                    csPkArgs += ", ";
                }
            }

            return csPkArgs;
        }

        /// <summary>
        /// Pairs pk.Properties[i] with fkFields[i], with no ensured-value suffix. If the key has no
        /// properties, the condition is an empty string.
        /// </summary>
        public static string GenerateCSConiditionToMatchFK(
            this BasePKInfo pk,
            string pkVariable, 
            string fkOwnerVariable,
            List<EntitySimplePropertyInfo> fkFields, 
            string fkOwnerVariableTypeFullName = null)
        {
            var csCondition = string.Empty;
            for (int i = 0; i < pk.Properties.Count; i++)
            {
                csCondition += $"{pkVariable}.{pk.Properties[i].Name} == {fkFields[i].CastedObjectDotPropertyName(fkOwnerVariable, false, fkOwnerVariableTypeFullName)}";
                if (i < pk.Properties.Count - 1)
                {
                    csCondition += " && ";
                }
            }

            return csCondition;
        }
        
        public static string GenerateCsConditionLinkedByPk(
            this BasePKInfo pk,
            string pkVariable,
            string fkOwnerVariable, 
            List<EntitySimplePropertyInfo> fkFields)
        {
            return pk.Properties.GenerateCsConditionLinkedByPk(pkVariable, fkOwnerVariable, fkFields);
        }
        
        /// <summary>
        /// Unlike the other condition builders, this one casts the owner variable explicitly to
        /// each foreign-key field's own Owner interface. For example, it gives "pk.Id ==
        /// ((Ns.IOrder)o).CustomerId".
        /// </summary>
        public static string GenerateCsConditionLinkedByPk(
            this List<EntitySimplePropertyInfo> keyProperties,
            string pkVariable,
            string fkOwnerVariable, 
            List<EntitySimplePropertyInfo> fkFields)
        {
            var csCondition = string.Empty;
            for (int i = 0; i < keyProperties.Count; i++)
            {
                csCondition += $"{pkVariable}.{keyProperties[i].Name} == (({fkFields[i].Owner.CSInterfaceFullName}){fkOwnerVariable}).{fkFields[i].Name}";
                if (i < keyProperties.Count - 1)
                {
                    csCondition += " && ";
                }
            }

            return csCondition;
        }

        /// <summary>
        /// Each key member is compared with the member of the same name on the key variable. An
        /// empty key yields an empty string, because string.Join is given no items.
        /// </summary>
        public static string GenerateInterfacePKMatchesPK(
            this BasePKInfo pk,
            string interfaceVariable,
            string pkVariable,
            string interfaceTypeFullName = null)
        {
            return string.Join(" && ", pk.Properties.Select((f) => $"{EntityPropertyInfoExtensions.CastedObjectDotPropertyName(f, interfaceVariable, interfaceTypeFullName)} == {pkVariable}.{f.Name}"));
        }
        
        /// <summary>
        /// Key values arrive as an untyped array, so element i is cast to the CSType name of key
        /// property i. For example, index 0 with array "vals" gives "(&lt;type name&gt;)vals[0]".
        /// </summary>
        public static string GenerateInterfacePKMatchesPKValues(
            this BasePKInfo pk,
            string interfaceVariable,
            string pkValuesArrayVariable)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < pk.Properties.Count; i++)
            {
                var field = pk.Properties[i];
                // A null type name is passed, so the interface access uses whatever default
                // CastedObjectDotPropertyName applies when no cast target is given.
                sb.Append($"{field.CastedObjectDotPropertyName(interfaceVariable, false, null)} == " +
                          $"{string.Format("({0}){1}[{2}]", field.CSType.Name, pkValuesArrayVariable, i)}");
                if (i < pk.Properties.Count - 1)
                {
                    sb.Append(" && ");
                }
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// The cast target is always the key owner's interface full name, and any type name a
        /// caller might want is ignored.
        /// </summary>
        public static string GenerateInterfacePKMatchesAllFieldsHolder(
            this BasePKInfo pk,
            string interfaceVariable,
            string allEntityFieldsOwnerVar = "")
        {
            // The dot is added only for a non-empty holder name. With the default "", the
            // right-hand sides become bare field names, such as "== Id".
            if (allEntityFieldsOwnerVar.HasValue())
            {
                allEntityFieldsOwnerVar += ".";
            }
            return string.Join(" && ", pk.Properties.Select((f) => $"{f.CastedObjectDotPropertyName(interfaceVariable, false, pk.Owner.CSInterfaceFullName)} == {allEntityFieldsOwnerVar}{f.Name}"));
        }

        /// <summary>
        /// Returns a materialized list of key property names in key order, or an empty sequence for
        /// a key with no properties.
        /// </summary>
        public static IEnumerable<string> GeneratePKKeysList(this BasePKInfo pk)
        {
            return pk.Properties.Any() ? pk.Properties.Select((p) => p.Name).ToList() : Enumerable.Empty<string>(); 
        }

        /// <summary>
        /// The default for isFunc is false here but true on the List overload. Because this
        /// overload always passes its own value, callers of the BasePKInfo forms get the bare
        /// condition unless they ask for a lambda.
        /// </summary>
        public static string GenerateCsPrimaryKeyAndEntityDynamicExpressions(
            this BasePKInfo pk,
            List<EntitySimplePropertyInfo> propertyInfos,
            string pkVariable = "pk",
            string fkEntityVariable = "entity",
            string interfaceTypeFullName = null,
            bool isFunc = false)
        {
            return GenerateCsPrimaryKeyAndEntityDynamicExpressions(
                pk.Properties,
                propertyInfos, 
                pkVariable, 
                fkEntityVariable,
                interfaceTypeFullName,
                isFunc);
        }
        /// <summary>
        /// The key variable is treated as a tuple-like value whose members are Item1..ItemN by
        /// position. For example, two keys give "pk.Item1 == &lt;entity access A&gt; &amp;&amp;
        /// pk.Item2 == &lt;entity access B&gt;". propertyInfos is indexed up to
        /// keyProperties.Count, so it must be at least that long.
        /// </summary>
        public static string GenerateCsPrimaryKeyAndEntityDynamicExpressions(
            this List<EntitySimplePropertyInfo> keyProperties,
            List<EntitySimplePropertyInfo> propertyInfos,
            string pkVariable = "pk",
            string fkEntityVariable = "entity", 
            string interfaceTypeFullName = null,
            bool isFunc = true)
        {
            var csCondition = string.Empty;
            for (int idx = 0; idx < keyProperties.Count; idx++)
            {
                string csCast = propertyInfos[idx].CastedObjectDotPropertyName(fkEntityVariable, true, interfaceTypeFullName);
                var itemMemberName = "Item" + (idx + 1);
                csCondition += $"{pkVariable}.{itemMemberName} == {csCast}";
                if (idx < keyProperties.Count - 1)
                {
                    csCondition += " && ";
                }
            }

            // Without isFunc the raw condition is returned, so it can be embedded in a larger
            // expression. With isFunc it becomes "pk => <condition>".
            if (!isFunc) return csCondition;
            return $"{pkVariable} => {csCondition}";
        }

        /// <summary>
        /// Compares the tuple items with the entity's own key members by passing pk.Properties as
        /// both the key and entity lists.
        /// </summary>
        public static string GenerateCsPrimaryKeyAndEntityDynamicExpressions(
            this BasePKInfo pk,
            string pkVariable = "pk",
            string fkEntityVariable = "entity",
            string interfaceTypeFullName = null,
            bool isFunc = false)
        {
            return GenerateCsPrimaryKeyAndEntityDynamicExpressions(
                pk,
                pk.Properties,
                pkVariable,
                fkEntityVariable,
                interfaceTypeFullName,
                isFunc);
        }

        public static CodeTypeReference KeyRecordType(
            this BasePKInfo pkInfo)
        {
            return pkInfo.Properties.KeyRecordType();
        }
        
        /// <summary>
        /// One generic argument per property, in order, using the non-nullable type name. For
        /// example, an int? Id and a string Code give KeyRecord&lt;Int32, String&gt; (by type
        /// Name). Argument order must match the order used when building KeyRecord constructor
        /// arguments.
        /// </summary>
        public static CodeTypeReference KeyRecordType(this IEnumerable<EntitySimplePropertyInfo> entitySimplePropertyInfos)
        {
            CodeTypeReference[] typeArguments = entitySimplePropertyInfos.Select(propInfo => new CodeTypeReference(propInfo.CsNotNullableType.Name)).ToArray();
            return new CodeTypeReference("KeyRecord", typeArguments);
        }

        /// <summary>
        /// Each key value becomes its own constructor argument snippet, read with the ensured-value
        /// suffix, so there are as many arguments as KeyRecord type arguments.
        /// </summary>
        public static CodeObjectCreateExpression CreateKeyRecord(this BasePKInfo pkInfo, 
            string interfaceVariable, string interfaceVarTypeFullName = null)
        {
            var vals = pkInfo.Properties
                .Select((field) => (CodeExpression)new CodeSnippetExpression(field.CastedObjectDotPropertyName(interfaceVariable, true, interfaceVarTypeFullName)))
                .ToArray(); 
            return new CodeObjectCreateExpression(
                pkInfo.KeyRecordType(), 
                vals);
        }

        /// <summary>
        /// The whole comma-separated list is wrapped in one snippet, which CodeDOM prints verbatim,
        /// so it reads as several constructor arguments. A length mismatch throws through
        /// GenerateCSPrimaryKeyArgsFromFK.
        /// </summary>
        public static CodeObjectCreateExpression CreateKeyRecord(this BasePKInfo pkInfo,
            string fkObjectVariable,
            List<EntitySimplePropertyInfo> fkFields, 
            string fkObjectVariableTypeFullName = null)
        {
            var csPkArgs = pkInfo.Properties.GenerateCSPrimaryKeyArgsFromFK(fkObjectVariable,fkFields, fkObjectVariableTypeFullName);
            return new CodeObjectCreateExpression(
                pkInfo.KeyRecordType(),
                new CodeSnippetExpression(csPkArgs));
        }
        
        public static CodeObjectCreateExpression CreateKeyRecord(
            this List<EntitySimplePropertyInfo> keyFields,
            string fkObjectVariable,
            List<EntitySimplePropertyInfo> fkFields, 
            string fkObjectVariableTypeFullName = null)
        {
            var csPkArgs = keyFields.GenerateCSPrimaryKeyArgsFromFK(fkObjectVariable,fkFields, fkObjectVariableTypeFullName);
            return new CodeObjectCreateExpression(
                keyFields.KeyRecordType(),
                new CodeSnippetExpression(csPkArgs));
        }
        
        /// <summary>
        /// Passes keyFields as both the key and foreign-key lists, so the counts always match and
        /// the values are read straight from the object's own key fields.
        /// </summary>
        public static CodeObjectCreateExpression CreateKeyRecord(
            this List<EntitySimplePropertyInfo> keyFields,
            string fkObjectVariable,
            string fkObjectVariableTypeFullName = null)
        {
            var csPkArgs = keyFields.GenerateCSPrimaryKeyArgsFromFK(fkObjectVariable,keyFields, fkObjectVariableTypeFullName);
            return new CodeObjectCreateExpression(
                keyFields.KeyRecordType(),
                new CodeSnippetExpression(csPkArgs));
        }
        
        /// <summary>
        /// args is inserted as raw text, so its value count and order must match KeyRecordType.
        /// </summary>
        public static CodeObjectCreateExpression CreateKeyRecord(this BasePKInfo pkInfo, 
            string args)
        {
            return new CodeObjectCreateExpression(
                pkInfo.KeyRecordType(), 
                new CodeSnippetExpression(args));
        }

        public static CodeTypeReference KeyRecordEnumerableType(this BasePKInfo pkInfo)
        {
            return pkInfo.Properties.KeyRecordEnumerableType();
        }
        public static CodeTypeReference KeyRecordEnumerableType(this IEnumerable<EntitySimplePropertyInfo> keyProperties)
        {
            return new CodeTypeReference("IEnumerable", keyProperties.KeyRecordType());
        }
        
        public static CodeTypeReference KeyRecordQueryableType(this BasePKInfo pkInfo)
        {
            return new CodeTypeReference("IQueryable", pkInfo.KeyRecordType());
        }
        
        /// <summary>
        /// Same as KeyRecordType with one double appended as the last type argument. For example,
        /// keys Id and Code give KeyRecord&lt;Int32, String, Double&gt;.
        /// </summary>
        public static CodeTypeReference KeyRecordWithScoreType(this BasePKInfo pkInfo)
        {
            var typeArguments = pkInfo.Properties
                .Select(propInfo => new CodeTypeReference(propInfo.CsNotNullableType.Name)).ToList();
            typeArguments.Add(new CodeTypeReference(typeof(double)));
            return new CodeTypeReference("KeyRecord", typeArguments.ToArray());
        }
        
        public static CodeTypeReference KeyRecordWithScoreEnumerableType(this BasePKInfo pkInfo)
        {
            return new CodeTypeReference("IEnumerable", pkInfo.KeyRecordWithScoreType());
        }

        /// <summary>
        /// The key record is the left type argument, and the interface member name, taken as a raw
        /// type name, is the right one.
        /// </summary>
        public static CodeTypeReference JoinResultType(this BasePKInfo pkInfo, string interfaceJoinMember)
        {
            var genericArgs = new CodeTypeReference[] { pkInfo.KeyRecordType(), new CodeTypeReference(interfaceJoinMember)};
            return new CodeTypeReference("JoinResult", genericArgs);
        }
        
        /// <summary>
        /// The JoinResult creation has no constructor arguments. Left and Right are set through an
        /// object initializer appended after the generated creation text. The result is a
        /// two-parameter lambda text with a leading space, meant for a SelectMany result selector.
        /// </summary>
        public static string CreateJoinResultInSelectMany(this BasePKInfo pkInfo, string interfaceJoinMember,
            string keyRecordVariable = "keyRecord", string attachedVariable = "attached")
        {
            var createJoinResultCode = new CodeObjectCreateExpression(
                pkInfo.JoinResultType(interfaceJoinMember)).GetCode();
            return $" ({keyRecordVariable}, {attachedVariable}) => {createJoinResultCode} {{ Left = {keyRecordVariable}, Right = {attachedVariable} }}";
        }
    }
}
