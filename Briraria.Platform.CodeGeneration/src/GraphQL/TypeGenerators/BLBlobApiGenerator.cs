/*
 * Generates, through CodeDOM, a public class derived from BaseDefaultBusinessBlobApi that turns
 * client blob handles into stored Handle values and reports whether a handle is null. The
 * constructor picks the entities to cover, and that list drives every generated member. Generate
 * is the entry point. It finds or creates the target namespace, adds the imports, the class, a
 * service-provider field and constructors, then one GetHandleFor method per entity, an
 * IsNullHandle method and a GetHandle dispatcher. Type is set inside Generate, and every private
 * helper adds members to it, so the helpers can only run after Generate has created the class.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Briraria.Platform.Metadata;

namespace Briraria.Platform.CodeGeneration.GraphQL.TypeGenerators
{
    public class BLBlobApiGenerator
    {
        /// <summary>
        /// Used both to declare the generated field and in generated snippets that read it.
        /// GenerateIsNullEntityMethod writes the same name as a literal, so the two must stay the
        /// same.
        /// </summary>
        private const string ServiceProviderField = "_serviceProvider";
        /// <summary>
        /// Filled by the constructor. Only these entities get a GetHandleFor method, a
        /// static-constructor registration, IsNullHandle conditions and a case in the GetHandle
        /// switch.
        /// </summary>
        public List<EntityAdapter> EntitiesWithHandles;

        public CodeCompileUnit Unit { get; set; }

        public string BLBlobApiFullName { get; }

        public string Namespace { get; }

        public string BLBlobApiName { get; }

        public CodeTypeDeclaration Type { get; private set; }

        /// <summary>
        /// blBlobApiFullName is split into namespace and class name. Generate uses these to place
        /// the generated class.
        /// </summary>
        public BLBlobApiGenerator(CodeCompileUnit unit, string blBlobApiFullName, List<EntityAdapter> allEntities)
        {
            Unit = unit;
            BLBlobApiFullName = blBlobApiFullName;
            (Namespace, BLBlobApiName) = BLBlobApiFullName.Deconstruct();

            // An entity is kept only if it has at least one handle route and a primary key with
            // properties. A null PK or null Properties makes the comparison null-versus-0, which
            // is false, so that entity is excluded.
            EntitiesWithHandles = allEntities.Where(e => e.HandleRoutesIncludingBase.Count > 0 && e.PK?.Properties?.Count > 0).ToList();
        }

        /// <summary>
        /// These are the namespaces that the emitted snippets rely on without qualifying their
        /// names: GetRequiredService, FirstOrDefaultAsync, Task, the blob Handle types and
        /// IMiddlewareContext.
        /// </summary>
        private void EnsureUsings(CodeNamespace codeNamespace)
        {
            codeNamespace.Imports.Add(new CodeNamespaceImport("System"));
            codeNamespace.Imports.Add(new CodeNamespaceImport("System.Linq"));
            codeNamespace.Imports.Add(new CodeNamespaceImport("System.Threading.Tasks"));
            codeNamespace.Imports.Add(new CodeNamespaceImport("Microsoft.Extensions.DependencyInjection"));
            codeNamespace.Imports.Add(new CodeNamespaceImport("Microsoft.EntityFrameworkCore"));
            codeNamespace.Imports.Add(new CodeNamespaceImport("Briraria.Platform.Storage.Blob"));
            codeNamespace.Imports.Add(new CodeNamespaceImport("Briraria.Platform.Storage.Middleware"));
        }

        /// <summary>
        /// The instance constructor stores the injected IServiceProvider in the field that the
        /// generated methods read. The static constructor registers each supported pair of entity
        /// interface and route path once, when the type is first used.
        /// </summary>
        private void AddConstructors()
        {
            var constructor = new CodeConstructor();
            Type.Members.Add(constructor);
            constructor.Attributes = (MemberAttributes.Public);
            constructor.Parameters.Add(new CodeParameterDeclarationExpression("IServiceProvider", "serviceProvider"));

            CodeFieldReferenceExpression serviceProvider = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), BLBlobApiGenerator.ServiceProviderField);
            CodeArgumentReferenceExpression serviceProviderArgument = new CodeArgumentReferenceExpression("serviceProvider");

            constructor.Statements.Add(new CodeAssignStatement(serviceProvider, serviceProviderArgument));

            var staticConstructor = new CodeTypeConstructor();
            Type.Members.Add(staticConstructor);
            staticConstructor.Attributes = (MemberAttributes.Public);

            foreach (var entity in EntitiesWithHandles)
            {
                // One AddSupportedTypeAndPath call per route. An entity with two handle routes
                // gives two calls with the same typeof and different path strings. The call has no
                // target, so it binds to a member visible from the generated class.
                foreach (PropertyRoute route in entity.HandleRoutesIncludingBase)
                    staticConstructor.Statements.Add(new CodeMethodInvokeExpression(null, "AddSupportedTypeAndPath", new CodeSnippetExpression($"typeof({entity.CSInterfaceFullName})"), new CodePrimitiveExpression(route.Path)));
            }
        }

        private void AddClientHandleParam(CodeMemberMethod method, string paramName = "clientHandle")
        {
            method.Parameters.Add(new CodeParameterDeclarationExpression("BlobLoadClientHandle", paramName));
        }

        private void AddHandleParam(CodeMemberMethod method, string paramName = "handle")
        {
            method.Parameters.Add(new CodeParameterDeclarationExpression("Handle", paramName));
        }

        private void AddBaseContextDataParam(CodeMemberMethod method, string paramName = "baseContextData")
        {
            method.Parameters.Add(new CodeParameterDeclarationExpression("IMiddlewareContext", paramName));
        }

        /// <summary>
        /// Emits one private method per entity. It resolves the entity's data context from the
        /// service provider and loads the row whose primary key matches clientHandle.PKValues. It
        /// then returns the property named by the handle's path, or null when there is no row or no
        /// route matches. GenerateGetHandle's switch calls it.
        /// </summary>
        private void GenerateGetHandleForEntity(EntityAdapter entity)
        {
            var method = new CodeMemberMethod();
            // The async modifier is written into the return type name, so the emitted signature
            // becomes async Task<Handle>. CodeDOM has no separate attribute for it.
            method.ReturnType = new CodeTypeReference("async Task<Handle>");
            method.Attributes = (MemberAttributes.Private | MemberAttributes.Final);
            method.Name = CSMethodNames.DefaultBLBlobApi_GetHandleFor(entity);

            string paramName_clientHandle = "clientHandle", paramName_baseContextData = "baseContextData";

            AddClientHandleParam(method, paramName_clientHandle);
            AddBaseContextDataParam(method, paramName_baseContextData);

            var dataContextType = entity.DataContextInterface.GetFinalName();
            var dataContextVarName = entity.DataContextInterface.DefaultVariableName;

            method.Statements.Add(new CodeVariableDeclarationStatement("var", dataContextVarName, new CodeSnippetExpression($"{ServiceProviderField}.GetRequiredService<{dataContextType}>()")));
            // Db is set on the passed middleware context before the query that builds its
            // QueryContext from that same context.
            method.Statements.Add(new CodeSnippetExpression($"{paramName_baseContextData}.Db = {dataContextVarName}"));

            StringBuilder handleMatchCode = new StringBuilder();

            for (int i = 0; i < entity.HandleRoutesIncludingBase.Count; i++)
            {
                var handle = entity.HandleRoutesIncludingBase[i];

                // The first route gives a plain if and each later route an else if. With routes A,
                // B and C the emitted chain is if A, else if B, else if C.
                string elseIf = i > 0 ? "else " : string.Empty;

                // The route path is used both as a string literal and as a member name on
                // dbObject, so it has to be a valid member access on the entity interface.
                handleMatchCode.Append($@"
            {elseIf}if ({paramName_clientHandle}.Path == ""{handle.Path}"")
                return dbObject.{handle.Path};");
            }

            // The PK comparison is generated against the lambda parameter "f", which must match
            // the lambda parameter written in the snippet below.
            var comparePKCode = entity.PK.GenerateInterfacePKMatchesPKValues("f", $"{paramName_clientHandle}.PKValues");

            // The emitted body passes three arguments to FirstOrDefaultAsync: the predicate, the
            // service-provider field and a QueryContext for the entity interface. A missing row
            // returns null before the route chain runs.
            var invocation = new CodeSnippetStatement($@"
            var dbObject = await {dataContextVarName}.{entity.PluralName}.FirstOrDefaultAsync(f =>
                {comparePKCode},
                {ServiceProviderField},
                new QueryContext<{entity.CSInterfaceFullName}>({paramName_baseContextData}));

            if (dbObject == null)
                return null;

{handleMatchCode.ToString()}

            return null;
");

            method.Statements.Add(invocation);

            Type.Members.Add(method);
        }

        /// <summary>
        /// Emits a predicate named IsNull{Path}In{Entity}{Plural}. It takes the entity's key value
        /// and returns true when no row in the heavy-part set has that id with a non-null source
        /// column. The whole body is one snippet expression holding two statements, and the
        /// semicolon appended after the expression closes the return.
        /// </summary>
        private CodeMemberMethod GenerateIsNullEntityMethod(EntityAdapter entity, PropertyRoute handle, string pluralHeavyPart, string idType, string idName, string sourceColumn)
        {
            var method = new CodeMemberMethod
            {
                ReturnType = new CodeTypeReference(typeof(bool)),
                Name = $"IsNull{handle.Path }In{entity.Name}{pluralHeavyPart}",
                Attributes = MemberAttributes.Private
            };
            method.Parameters.Add(new CodeParameterDeclarationExpression(idType, "pkValue"));

            var dbContextType = entity.DataContextInterface.GetFinalName();
            var codeSnippetExpression = new CodeSnippetExpression()
            {
                Value = $@"var db = _serviceProvider.GetRequiredService<{dbContextType}>();
            return !db.{pluralHeavyPart}.Any(x => x.{idName} == pkValue && x.{sourceColumn} != null)"
            };
            method.Statements.Add(codeSnippetExpression);
            return method;
        }

        /// <summary>
        /// Emits the public override IsNullHandle(object, string, string) as a sequence of
        /// independent if statements, one per entity, handle route and heavy part. Each returns for
        /// its own interfaceName and path pair. Pairs without a condition reach the trailing return
        /// false.
        /// </summary>
        private void GenerateIsNull(IEnumerable<EntityAdapter> entities)
        {
            var method = new CodeMemberMethod
            {
                ReturnType = new CodeTypeReference(typeof(bool)),
                Name = "IsNullHandle",
                Attributes = (MemberAttributes.Public | MemberAttributes.Override)
            };

            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "entity"));
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "interfaceName"));
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "path"));

            foreach (var entity in entities)
            {
                // The heavy parts are the mapping entities that have a one-to-one property whose
                // Class equals this entity's name. The query is deferred, so it is evaluated again
                // by each Any and foreach below.
                var defaultHeavyParts = from e in entity.OwnerMapping.Entities
                                        where e.Properties.OfType<HbmOneToOne>().Any(o => o.Class == entity.Name)
                                        select e;

                foreach (PropertyRoute handle in entity.HandleRoutesIncludingBase)
                {
                    // With no heavy part, the mapping entity of the same name is used and the
                    // generated check reads the property straight off the object. If no mapping
                    // entity has that name, the route is skipped.
                    if (!defaultHeavyParts.Any())
                    {
                        var singleEntity = entity.OwnerMapping.Entities.FirstOrDefault(x => x.Name == entity.Name);
                        if (singleEntity == null)
                            continue;

                        FillIsNullCondition(method, entity, singleEntity, handle, false);
                    }

                    // Each condition tests only interfaceName and path. When several heavy parts
                    // exist for one route, the first condition emitted decides the result at
                    // runtime.
                    foreach (var heavyPart in defaultHeavyParts)
                    {
                        FillIsNullCondition(method, entity, heavyPart, handle, true);
                    }
                }
            }

            method.Statements.Add(new CodeSnippetExpression("return false"));

            Type.Members.Add(method);
        }

        /// <summary>
        /// Adds one if statement to IsNullHandle. idProp is the mapped property whose handle equals
        /// the id of the route's first property. When it or the mapping's Id is missing, nothing is
        /// added. The casts require that the route's first property is an EntityHbmPropertyInfo and
        /// that heavyPart is an HbmClass, otherwise InvalidCastException is thrown.
        /// </summary>
        private void FillIsNullCondition(CodeMemberMethod method, EntityAdapter entity, IEntityMapping heavyPart, PropertyRoute handle, bool useIsNullEntityMethod)
        {
            var idProp = heavyPart.Properties.OfType<HbmProperty>().Where(h => h.handle == ((EntityHbmPropertyInfo)handle.Properties[0]).Property.id).FirstOrDefault();
            if (idProp == null)
                return;

            var heavyPartIdMapping = ((HbmClass)heavyPart).Id;
            if (heavyPartIdMapping == null)
                return;

            // Matches on the simple interface name and the exact route path. The trailing space
            // has no effect on the generated expression.
            var check = $@"interfaceName == ""{entity.CSInterfaceName}"" && path == ""{handle.Path}"" ";
            string valueExpr = "false";

            if (useIsNullEntityMethod)
            {
                // The entity id's mapped type name is turned into a C# type name. It is used both
                // for the predicate's parameter and for the cast of the id passed to it.
                var type = entity.Id.Type.name.GetPropertyType().PropertyCType;
                var predicateMethod = GenerateIsNullEntityMethod(entity, handle, heavyPart.PluralName, type, heavyPartIdMapping.Name, idProp.Name);
                Type.Members.Add(predicateMethod);
                // For example, an entity Doc with a route File, linked from DocContents, makes a
                // call to IsNullFileInDocDocContents with the entity's id.
                valueExpr = $"{predicateMethod.Name}(({type})(({entity.CSInterfaceFullName})entity).{entity.Id.Name})";
            }
            else
            {
                valueExpr = $"((({entity.CSInterfaceFullName})entity).{idProp.Name} == null)";
            }

            var cond = new CodeConditionStatement
            (
                new CodeSnippetExpression(check),
                new CodeMethodReturnStatement
                (
                    new CodeSnippetExpression(valueExpr)
                )
            );

            method.Statements.Add(cond);
        }

        /// <summary>
        /// Emits the protected override GetHandle. It returns null for missing or empty PKValues,
        /// otherwise it switches on clientHandle.InterfaceName to the matching per-entity
        /// GetHandleFor method. Unknown names return null.
        /// </summary>
        private void GenerateGetHandle()
        {
            var method = new CodeMemberMethod();
            Type.Members.Add(method);
            method.ReturnType = new CodeTypeReference("async Task<Handle>");
            method.Attributes = (MemberAttributes.Family | MemberAttributes.Override);
            method.Name = "GetHandle";

            string paramName_clientHandle = "clientHandle", paramName_baseContextData = "baseContextData";

            AddClientHandleParam(method, paramName_clientHandle);
            AddBaseContextDataParam(method, paramName_baseContextData);

            string pkValuesExpression = $"{paramName_clientHandle}.PKValues";

            var returnStmt = new CodeConditionStatement(
                new CodeSnippetExpression(pkValuesExpression + " == null || " + pkValuesExpression + ".Length == 0"),
                new CodeMethodReturnStatement(new CodePrimitiveExpression(null))
            );
            method.Statements.Add(returnStmt);

            var multiMethodsInvocation = new StringBuilder();

            multiMethodsInvocation.AppendLine($@"
            switch ({paramName_clientHandle}.InterfaceName)
            {{");

            foreach (var entity in EntitiesWithHandles)
            {
                string methodToInvoke = CSMethodNames.DefaultBLBlobApi_GetHandleFor(entity);

                // nameof on a qualified name yields only its last identifier. A.B.IDoc gives
                // "IDoc", so InterfaceName must carry the simple interface name. The doubled
                // braces in these strings emit single literal braces.
                multiMethodsInvocation.Append($@"
                case nameof({entity.CSInterfaceFullName}): 
                    return await {methodToInvoke}({paramName_clientHandle}, {paramName_baseContextData});");
            }

            multiMethodsInvocation.AppendLine($@"
                default:
                    return null;
            }}");

            method.Statements.Add(new CodeSnippetStatement(multiMethodsInvocation.ToString()));
        }

        /// <summary>
        /// Does nothing unless the ResolversAndOther flag is set. An existing namespace with the
        /// same name in the unit is reused, otherwise a new one is added.
        /// </summary>
        public void Generate(GenerationContentType contentType)
        {
            if (!contentType.HasFlag(GenerationContentType.ResolversAndOther))
                return;

            CodeNamespace codeNamespace = null;

            var result = from CodeNamespace n in Unit.Namespaces
                         where n.Name == Namespace
                         select n;

            codeNamespace = result.FirstOrDefault();
            if (codeNamespace == null)
            {
                codeNamespace = new CodeNamespace(Namespace);
                Unit.Namespaces.Add(codeNamespace);
            }

            EnsureUsings(codeNamespace);

            var type = new CodeTypeDeclaration
            {
                IsClass = true,
                TypeAttributes = TypeAttributes.Public
            };

            type.Name = this.BLBlobApiName;

            codeNamespace.Types.Add(type);
            // Stored before AddConstructors and the Generate helpers, which all add members
            // through Type.
            this.Type = type;

            var field = new CodeMemberField
            {
                Attributes = (MemberAttributes.Private),
                Name = BLBlobApiGenerator.ServiceProviderField,
                Type = new CodeTypeReference("IServiceProvider")
            };

            type.Members.Add(field);

            type.BaseTypes.Add(new CodeTypeReference("BaseDefaultBusinessBlobApi"));

            AddConstructors();

            // With no entities covered, the class gets only the field and the constructors, and
            // the static constructor stays empty.
            if (EntitiesWithHandles.Count > 0)
            {
                foreach (var entity in EntitiesWithHandles)
                {
                    GenerateGetHandleForEntity(entity);
                }

                GenerateIsNull(EntitiesWithHandles);

                GenerateGetHandle();
            }
        }
    }
}
