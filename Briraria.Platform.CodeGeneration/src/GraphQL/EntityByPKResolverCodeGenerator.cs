/*
 * Emits members into the `_EntityByPKResolvers` class. It adds a resolver method that loads one
 * entity by its primary key through a batch loader, and cached static delegates that map an entity
 * interface instance to its key record. Method parameters, standard variables and the loader
 * declaration come from the base resolver generator, and this class adds only the key arguments
 * and the return statement.
 */
using System.CodeDom;
using System.Linq;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.GraphQL;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using System.Collections.Generic;
using Briraria.Platform.CodeGeneration.Common.Extensions;

namespace Briraria.Platform.CodeGeneration.GraphQL
{
    public class EntityByPKResolverCodeGenerator : BaseResolverGenerator
    {
        public override string ClassName => "_EntityByPKResolvers";

        public EntityAdapter Entity => (EntityAdapter)Type;

        public EntityByPKResolverCodeGenerator(CodeNamespace codeNamespace, EntityAdapter entity, CodeContext state) : base(codeNamespace, entity, state)
        {
        }

        /// <summary>
        /// Adds nothing for an entity whose primary key has no properties. Otherwise the method
        /// body is: parameters, standard variables, the PK batch loader, then the return.
        /// </summary>
        public void AddResolveEntityByPKMethod()
        {
            var resultType = ResultType;
            var entity = Entity;
            if (entity.PK.Properties.Count == 0)
            {
                return;
            }
            var method = new CodeMemberMethod();
            resultType.Members.Add(method);
            method.Attributes = ResolveMethodAttributes;
            method.Name = CSMethodNames.ResolveEntityByPK(entity);
            method.ReturnType = new CodeTypeReference(VariousCodeGenerator.ResolverReturnType(entity.CSInterfaceName));

            // --Параметры метода
            AddParameters(method);
            // --
            // --Декларация переменных
            AddStandardVariables(method, null, true);
            // --
            // --Лоадер
            AddBatchLoaderByPK(method, entity.PK, false);
            // --
            string arguments = string.Join(", ", entity.PK.Properties.Select(f => $"({f.CsNotNullableType.GetFinalName(f.Namespace)})resolverArgs.ResolveContext.Arguments[\"{f.Name.ToFLLC()}\"].Value"));
            // Each PK property becomes a cast of `resolverArgs.ResolveContext.Arguments[...]` to
            // its non-nullable type, keyed by the property name passed through ToFLLC. The
            // comma-joined casts are wrapped in a key record and handed to LoadAsync on the loader
            // variable.
            var loadAsyncInvoke = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(LoaderVarName), "LoadAsync", entity.PK.CreateKeyRecord(arguments));
            // --Возврат
            var methodReturnStatement = new CodeMethodReturnStatement { Expression = loadAsyncInvoke };
            method.Statements.Add(methodReturnStatement);
            // --
        }

/// <summary>
/// Fields are cached by name. For entity "Order" with properties Id and Code, the field name is
/// "OrderToIdAndCodeKeyFunc", so a repeated call returns the same field.
/// </summary>
public CodeMemberField EnsureEntityToKeyFunc(List<EntitySimplePropertyInfo> simplePropertyInfos)
{
    var entity = this.Entity;
    
    string funcFieldName = Entity.Name + "To" + string.Join("And", simplePropertyInfos.Select(p => p.Name)) + "KeyFunc";
    var funcField = ResultType.Members.OfType<CodeMemberField>().FirstOrDefault(x => x.Name == funcFieldName); 
    if (funcField != null)
        return funcField;
    
    funcField = ResultType.Members.OfType<CodeMemberField>().FirstOrDefault(c => c.Name == null);
    if (funcField != null)
        return funcField;

    // The key-record body refers to "pkOwner", which must match the lambda parameter in the
    // initializer below. The field's type is Func of the entity interface and the key record type.
    var funcBody = simplePropertyInfos.CreateKeyRecord("pkOwner", entity.CSInterfaceFullName).GetCode();
    funcField = new CodeMemberField(new CodeTypeReference(@"Func", new CodeTypeReference(entity.CSInterfaceName), simplePropertyInfos.KeyRecordType()), funcFieldName)
    {
        Attributes = MemberAttributes.Public | MemberAttributes.Static,
        InitExpression = new CodeSnippetExpression("pkOwner => " + funcBody)
    };
    ResultType.Members.Add(funcField); 
    
    return funcField;
}

    }
}
