/*
 * Turns SQL-query mappings that name a SQL function into database-function members. For each
 * mapping, the declaration visitor runs first. It adds a method to the data-context interface,
 * plus a static method with a throwing body to a "Functions" extensions type. The definition
 * visitor then adds the concrete method to the main data-context class and inserts HasDbFunction
 * registrations into OnModelCreating. Both visitors map parameters the same way: value types
 * become nullable. The return type comes from the first return-scalar item, else IQueryable of the
 * first return class, else stays unset.
 */
using System.CodeDom;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Briraria.Platform.Middleware;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class FunctionsWriter : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext context, Middleware.Delegate<CodeContext> next)
        {
            foreach (HbmMapping map in context.Mappings)
            {
                map.Accept(new CreateFunctionDeclarationVisitor(), context);
                map.Accept(new CreateFunctionDefinitionVisitor(), context);
            }
            await next(context);
        }

        private class CreateFunctionDeclarationVisitor : CodeGenerationVisitor
        {
            public override bool EnterHbmSqlQuery(HbmSqlQuery leaf, CodeContext state)
            {
                // HasFlag with a combined value needs both Interfaces and Context set; queries
                // without a SQL function name are not visited.
                return !string.IsNullOrWhiteSpace(leaf.sqlfunctionname) &&
                       state.GenerationType.HasFlag(GenerationType.Interfaces | GenerationType.Context);
            }

            public override CodeContext VisitHbmSqlQuery(HbmSqlQuery leaf, CodeContext state)
            {
                // The extensions type is wrapped in Lazy, so GetOrCreateExtensionsType runs only
                // when Value is read below.
                ExtensionTypes.Push(
                    new System.Lazy<CodeTypeDeclaration>(
                        () => state.GetOrCreateExtensionsType(Mappings.Peek(), extensionName: "Functions")
                    )
                );
                var type = state.GetOrCreateDataContextInterfaceType(Mappings.Peek());

                var parameters = leaf.Items.OfType<HbmQueryParam>().ToArray();
                var scalars = leaf.Items.OfType<HbmReturnScalar>().ToArray();
                var returns = leaf.Items.OfType<HbmReturn>().ToArray();

                var function = new CodeMemberMethod()
                {
                    Name = leaf.name,
                };

                foreach (HbmQueryParam parameter in parameters)
                {
                    // GetPropertyType's primary type is used when present, otherwise the second
                    // type; for example "int" becomes the parameter type "int?".
                    var (propertyType, propertyCType, _, isValueType, _) 
                        = parameter.type.GetPropertyType(null, state);
                    var resolveType = propertyType ?? propertyCType;
                    if (isValueType)
                    {
                        resolveType += "?";
                    }
                    function.Parameters.Add((new CodeParameterDeclarationExpression(resolveType, parameter.name)));
                }

                // A scalar return takes precedence over a class return when both items are
                // present.
                var scalar = scalars.FirstOrDefault();
                if (scalar != null)
                {
                    function.ReturnType = new CodeTypeReference(scalar.type);
                }
                else
                {
                    var @return = returns.FirstOrDefault();
                    if (@return != null)
                    {
                        function.ReturnType = new CodeTypeReference($"IQueryable<{@return.@class}>");
                    }
                }

                type.Members.Add(function);

                // The static counterpart has the same name, return type and parameter list as the
                // interface method.
                var functionExtensionMethod = new CodeMemberMethod
                {
                    Name = function.Name,
                    ReturnType = function.ReturnType,
                    Attributes = MemberAttributes.Static | MemberAttributes.Public,
                };
                functionExtensionMethod.Parameters.AddRange(function.Parameters);

                // The body only throws, because the method is never meant to run directly.
                functionExtensionMethod.Statements.Add(
                    new CodeSnippetExpression("throw new NotSupportedException()"));

                ExtensionTypes.Peek().Value.Members.Add(functionExtensionMethod);

                // The pop balances the push above before the base visit continues.
                ExtensionTypes.Pop();

                return base.VisitHbmSqlQuery(leaf, state);
            }
        }

        private class CreateFunctionDefinitionVisitor : CodeGenerationVisitor
        {
            public override bool EnterHbmSqlQuery(HbmSqlQuery leaf, CodeContext state)
            {
                // Both Classes and Context must be requested for definitions to be written into
                // the data context.
                return !string.IsNullOrWhiteSpace(leaf.sqlfunctionname) &&
                       state.GenerationType.HasFlag(GenerationType.Classes | GenerationType.Context);
            }

            public override CodeContext VisitHbmSqlQuery(HbmSqlQuery leaf, CodeContext state)
            {
                var scalars = leaf.Items.OfType<HbmReturnScalar>().ToArray();
                var returns = leaf.Items.OfType<HbmReturn>().ToArray();

                var defaultValues = new StringBuilder();
                var parameterNames = new StringBuilder();

                var parameters = leaf.Items.OfType<HbmQueryParam>().ToArray();
                // Builds two comma-separated lists; parameters a and b give "default, default" and
                // "a, b", and no parameters leave both empty.
                if (parameters.Any())
                {
                    var lastParameter = parameters.Last();
                    foreach (HbmQueryParam parameter in parameters)
                    {
                        defaultValues.Append("default");
                        parameterNames.Append(parameter.name);
                        // Separators are added after every parameter except the last, found by
                        // reference comparison.
                        if (parameter != lastParameter)
                        {
                            defaultValues.Append(", ");
                            parameterNames.Append(", ");
                        }
                    }
                }

                var type = state.CompileUnit.GetMainDataContextType();

                // The data context must already have OnModelCreating containing a
                // DoModelCreating(ref modelBuilder); snippet, since First throws otherwise.
                var definingMember = type.Members.OfType<CodeMemberMethod>().First(m => m.Name == "OnModelCreating");

                var statement =
                    definingMember.Statements.OfType<CodeSnippetStatement>()
                        .First(e => e.Value.Contains("DoModelCreating(ref modelBuilder);"));
                // Inserting at this index places the new statements before the DoModelCreating
                // call.
                var position = definingMember.Statements.IndexOf(statement);

                // For example, mapping namespace "Ns" gives "Ns.Functions.", which qualifies the
                // static stub written by the declaration visitor.
                var functionNamespace = $"{Mappings.Peek().@namespace}.Functions.";

                // Registers the static stub under the SQL function name, passing default for each
                // argument.
                definingMember.Statements.Insert(position,
                    new CodeSnippetStatement($@"
            modelBuilder.HasDbFunction(() => {functionNamespace}{leaf.name}({defaultValues}))
                .HasName(""{leaf.sqlfunctionname}"");"));

                if (returns.Any())
                {
                    // This goes in at the same index and so lands above the previous insert; it
                    // registers the instance method as well for queries returning classes.
                    definingMember.Statements.Insert(position,
                        new CodeSnippetStatement($@"
            modelBuilder.HasDbFunction(() => {leaf.name}({defaultValues}))
                .HasName(""{leaf.sqlfunctionname}"");"));
                }

                // Public and Final make the generated method public and non-virtual.
                var function = new CodeMemberMethod()
                {
                    Attributes = MemberAttributes.Public | MemberAttributes.Final,
                    Name = leaf.name,
                };

                foreach (HbmQueryParam parameter in parameters)
                {
                    var (propertyType, propertyCType, _, isValueType, _)
                        = parameter.type.GetPropertyType(null, state);
                    var resolveType = propertyType ?? propertyCType;
                    if (isValueType)
                    {
                        resolveType += "?";
                    }
                    function.Parameters.Add((new CodeParameterDeclarationExpression(resolveType, parameter.name)));
                }

                var scalar = scalars.FirstOrDefault();
                if (scalar != null)
                {
                    function.ReturnType = new CodeTypeReference(scalar.type);
                    // Scalar functions get a throwing body.
                    function.Statements.Add(
                        new CodeSnippetExpression("throw new NotSupportedException()"));
                }
                else
                {
                    var @return = returns.FirstOrDefault();
                    if (@return != null)
                    {
                        function.ReturnType = new CodeTypeReference($"IQueryable<{@return.@class}>");
                        // For example, query Q with parameters a and b gets the body return
                        // FromExpression(() => Q(a, b)).
                        function.Statements.Add(
                         new CodeSnippetExpression($"return FromExpression(() => {leaf.name}({parameterNames}))"));
                    }
                }

                type.Members.Add(function);

                return base.VisitHbmSqlQuery(leaf, state);
            }
        }
    }
}
