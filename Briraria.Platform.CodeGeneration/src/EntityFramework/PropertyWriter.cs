/*
 * Adds generated members for mapped properties and components to the code model held in the
 * CodeContext, then passes the context on to the next middleware. A fresh Visitor walks each
 * mapping and reads the current class, interface, type, namespace and component from its stacks.
 * For each property it adds a member to the type on top of the Types stack. When the property's
 * type definition names a handle class, it also emits code that builds the handle lazily in the
 * getter. Before that, it looks for a second mapped entity on the same table that carries the same
 * handle.
 */
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Briraria.Platform.Metadata.TextFormatter;
using Microsoft.Extensions.Logging;
using System;
using System.CodeDom;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Platform.Middleware;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
	[CodeGenerationWriter(CodeGenerationLevel.EntityFramework)]
	public class PropertyWriter : IMiddleware<CodeContext>
	{
		/// <summary>
		/// Every mapping gets its own Visitor instance, so no visitor object is shared between
		/// mappings. The next middleware runs only after every mapping has been walked, so it sees
		/// all the added members.
		/// </summary>
		public async Task InvokeAsync(CodeContext codeContext, Middleware.Delegate<CodeContext> next)
		{
			foreach (var mapping in codeContext.Mappings)
			{
				mapping.Accept(new Visitor(), codeContext);
			}

			await next(codeContext);
		}

		private class Visitor : CodeGenerationVisitor
		{
			public override CodeContext VisitProperty(IProperty leaf, CodeContext state)
			{
				// First() throws when the property has no columns, and any columns after the first
				// are ignored.
				var column = leaf.Columns.First();
				var namespaceInterface = GetInterfaceNamespace();
				// The column's nullability wins over the API flag. Because ApiNotNull is reset on
				// the metadata object itself, anything that reads this property later also sees it
				// as nullable.
				if (column.notnull == false && leaf.ApiNotNull)
				{
					var message = $"PropertyWriter: Property {namespaceInterface.Name}.{Types.Peek().Name}.{leaf.Name} is not nullable, but has a null column {column.name}, so property will be generated as nullable.";
					state.GeneratorExecutionContext?.LogWarning(message, Warning.CodeGeneration);
					leaf.ApiNotNull = false;
				}

				// A component on top of the stack that has its own resources overrides the
				// mapping's resources. Otherwise the mapping's resources are used.
				var resources = Mappings.Peek().resources;
				if (Components.TryPeek(out var component) && component.resources != null)
				{
					resources = component.resources;
				}

				var memberProperty = Types.Peek().AddProperty(Classes.Peek(), Interfaces.Peek(), namespaceInterface, TypeNamespaces.Peek(),
					leaf.Name, leaf.Type.name, leaf.Default, column.name ?? leaf.Name, column.sqltype, column.length, column.notnull, resources,
					state, leaf.Mapped, leaf.Formula, leaf.Required, column.precision, column.scale, column.@default, column.FixedLength, column.Unicode, column.Timezone, column.Accuracy, false, column.details, leaf.ApiNotNull, leaf.MinValue, leaf.MaxValue,
					Owners.Peek(), MappedMetaData.Peek());

				// The property's type name is looked up among the type definitions of all
				// mappings, and the first match wins. Only when the matched class is a handle type
				// does the extra getter code get emitted.
				var mapType = state.Mappings.SelectMany(m => m.TypeDefinitions).FirstOrDefault(t => t.name == leaf.Type.name)?.@class;
				if (mapType != null && StringExtension.IsHandleType(mapType))
				{
					VisitHandleProperty(leaf, mapType, memberProperty, state);
				}

				return base.VisitProperty(leaf, state);
			}

			public override CodeContext VisitHbmComponent(HbmComponent composite, CodeContext state)
			{
				// When the component class carries no namespace, the current mapping's name is
				// used as the namespace to search for its declarations.
				var namespaceName = composite.Class.GetNamespaceName() ?? Mappings.Peek().Name;
				var (_, compositeInterface, compositeClass) = state.CompileUnit.GetTypeDeclaration(composite.Class, state.CompileUnit.Namespaces.OfType<CodeNamespace>().FirstOrDefault(n => n.Name == namespaceName));

				var namespaceInterface = GetInterfaceNamespace();
				CodeTypeDeclarationExtension.AddProperty(Types.Peek(), Classes.Peek(), TypeNamespaces.Peek(), 
					Interfaces.Peek(), namespaceInterface, 
					composite.Name, compositeClass.GetRelativeName(TypeNamespaces.Peek()), 
					_prefixedTextFormatter.FormatText(composite.Name), compositeInterface.GetRelativeName(TypeNamespaces.Peek()), 
					Mappings.Peek().resources, MappedMetaData.Peek(), state);
				return base.VisitHbmComponent(composite, state);
			}

			private readonly PrefixedTextFormatter _prefixedTextFormatter = new PrefixedTextFormatter("_");

			private void VisitHandleProperty(IProperty leaf, string propertyType, CodeMemberProperty memberProperty, CodeContext state)
			{
				// The "heavy" mapping must be mapped and share the current class's table. It must
				// also have an HbmProperty with the same handle, plus a one-to-one back to the
				// current class. SingleOrDefault throws if more than one mapping qualifies.
				var entityMapping = Classes.Peek();
				var table = entityMapping.GetTable(state.Mappings);
				var handle = leaf.MetaId;
				var mapping = state.Mappings
					.SelectMany(m => m.GetEntityMappings())
					.Where(e => e.Mapped)
					.Where(e =>
					{
						if (e.GetTable(state.Mappings) == table)
						{
							if (e.Properties.OfType<HbmProperty>().Any(p => p.handle == handle))
							{
								return e.Properties.OfType<HbmOneToOne>().Any(o => o.Class == entityMapping.Name);
							}
						}

						return false;
					}).SingleOrDefault();
				// A missing heavy mapping only logs information. The generated constructor call
				// then gets the literal null for the heavy type and field.
				if (mapping == null)
				{
					var message = $"PropertyWriter: Heavy class not found for handle property {InterfaceNamespaces.Peek().Name}.{Types.Peek().Name}.{leaf.Name}.";
					state.GeneratorExecutionContext?.LogInformation(message);
				}

				var heavyPropertyName = "this";
				var heavyProperty = leaf.Name;
				// Outside a component the path is simply the leaf name and the owner is "this".
				// For nested components, each component after the top adds a cast around a member
				// access. For example, with two components the owner becomes "((X)this.P)", where
				// P is the second component's parent name (or "_Owner") and X is the third
				// interface on the stack.
				if (Components.Any())
				{
					var names = Components.Skip(1).Select(c => c.parent?.name ?? "_Owner").ToArray();
					var classNames = Interfaces.Select(i => i.Name).ToArray();
					for (var i = 0; i < names.Length; i++)
					{
						var parentPropertyName = names[i];
						var className = classNames[i + 2];
						heavyPropertyName = $"(({className}){heavyPropertyName}.{parentPropertyName})";
					}

					var propertyNames = Components.Reverse().Select(c => c.Name).ToArray();
					// Component names in reverse stack order joined with the leaf make a dotted
					// path, e.g. ["Address", "Geo"] and "Lat" give "Address.Geo.Lat".
					heavyProperty = string.Join(".", propertyNames.Concat(new [] { leaf.Name }));
				}

				// Whenever mapping is non-null, this lookup finds a property, because the mapping
				// was selected for having one with this handle.
				var hbmProperty = mapping != null ? mapping.Properties.OfType<HbmProperty>().FirstOrDefault(p => p.handle == handle) : null;
				var propertyTypeName = $"typeof(I{entityMapping.Name})";
				var propertyName = $"nameof({Interfaces.Peek().Name}.{leaf.Name})";
				var heavyPropertyType = "null";
				var heavyPropertyField = "null";
				if (mapping != null)
				{
					heavyPropertyType = $"typeof(I{mapping.Name})";
					heavyPropertyField = $"nameof(I{mapping.Name}.{hbmProperty.Name})";
				}

				// With no heavy mapping, a leaf "Code" on class "Order" yields: new T("Code",
				// typeof(IOrder), nameof(<interface>.Code), null, null, this).
				var expression = $"new {propertyType}({heavyProperty.Quote()}, {propertyTypeName}, {propertyName}, {heavyPropertyType}, {heavyPropertyField}, {heavyPropertyName})";
				// The leaf must be an HbmProperty, or this cast throws.
				var attributes = ((HbmProperty)leaf).MappedMetaData.Values.ToArray();
				if (Components.Any())
				{
					Components.TryPeek(out var component);
					// The second type on the stack declares the member named after the current
					// component, and that member's accessors receive the generated code.
					var property = Types.ToArray()[1].Members.OfType<CodeMemberProperty>().First(p => p.Name == component.Name);
					// Inside a component the handle lives on the component's backing field. The
					// code is therefore guarded so it runs only when that field is non-null, and
					// the handle is created only when it is still null.
					var parentIf = new CodeConditionStatement(new CodeSnippetExpression($"this._{Components.Peek().Name} != null"));
					var ifStatement = parentIf.TrueStatements.OfType<CodeConditionStatement>().FirstOrDefault();
					if (ifStatement is null)
					{
						ifStatement = new CodeConditionStatement(new CodeSnippetExpression($"this._{Components.Peek().Name}.{leaf.Name} == null"));
						var statementSnippet = new CodeSnippetExpression($"this._{Components.Peek().Name}.{leaf.Name} = {expression}");
						ifStatement.TrueStatements.Add(statementSnippet);
						parentIf.TrueStatements.Add(ifStatement);
					}

					foreach (var attribute in attributes)
					{
						var name = attribute.Name.Quote();
						var value = attribute.Value.Quote();
						parentIf.TrueStatements.Add(new CodeAssignStatement(
							new CodeSnippetExpression($"this._{Components.Peek().Name}.{leaf.Name}[{name}]"),
							new CodeSnippetExpression(value)
							)
						);
					}

					// The same statement object is placed just before the last getter statement
					// and appended to the setter. This way the handle exists both when the
					// component is read and after it is assigned.
					property.GetStatements.Insert(property.GetStatements.Count - 1, parentIf);
					property.SetStatements.Add(parentIf);
				}
				else
				{
					// Outside a component, the getter first creates the handle into the property's
					// own field when it is null. Each metadata assignment is inserted just before
					// the getter's last statement, so the assignments keep their order.
					var fieldName = memberProperty.GetFieldName();
					var fieldReference = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), fieldName ?? "");
					var equalityExpression = new CodeBinaryOperatorExpression(fieldReference, CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(null));
					var statement = new CodeAssignStatement(fieldReference, new CodeSnippetExpression(expression ?? ""));
					var ifStatement = new CodeConditionStatement(equalityExpression, statement);
					memberProperty.GetStatements.Insert(0, ifStatement);
					foreach (var attribute in attributes)
					{
						var name = attribute.Name.Quote();
						var value = attribute.Value.Quote();
						memberProperty.GetStatements.Insert(memberProperty.GetStatements.Count - 1, new CodeAssignStatement(new CodeSnippetExpression($"this.{fieldName}[{name}]"), new CodeSnippetExpression(value)));
					}

					// Clearing the setter body makes assignments to the property do nothing, so
					// the lazily built handle is the only value it holds.
					memberProperty.SetStatements.Clear();
				}
			}
		}
	}
}
