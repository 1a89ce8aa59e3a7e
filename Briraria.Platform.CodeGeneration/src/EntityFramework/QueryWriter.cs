/*
 * Turns each mapped query into generated code while the mappings are walked. It can add a
 * not-mapped property on the current type (or the main data context), initialise that property's
 * collection in a constructor, and add a static extension method. The method is emitted into a
 * per-mapping "Queries" type. It takes the interface as "@this", and its body is the query's text.
 * Which of these are produced depends on the context's GenerationType flags. The query text is
 * rewritten in place so that it forms a valid method body.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.TextFormatter;
using System.Diagnostics.CodeAnalysis;

using Briraria.Platform.Middleware;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
	[CodeGenerationWriter(CodeGenerationLevel.EntityFramework)]
	public class QueryWriter : IMiddleware<CodeContext>
	{
		/// <summary>
		/// Each mapping is walked by its own Visitor before the next middleware is called.
		/// </summary>
		public async Task InvokeAsync(CodeContext context, Middleware.Delegate<CodeContext> next)
		{
			foreach (var mapping in context.Mappings)
			{
				mapping.Accept(new Visitor(), context);
			}

			await next(context);
		}

		private class Visitor : CodeGenerationVisitor
		{
			public override CodeContext VisitHbmQuery(HbmQuery leaf, CodeContext state)
			{
				// The Queries type is wrapped in a Lazy, so it is fetched or created only if a
				// method is actually added to it.
				ExtensionTypes.Push(new Lazy<CodeTypeDeclaration>(() => state.GetOrCreateExtensionsType(Mappings.Peek(), "Queries")));

				// SingleOrDefault throws when a query has more than one element of either kind.
				// Exactly one return or return-scalar is accepted.
				var hbmReturn = leaf.Items.OfType<HbmReturn>().SingleOrDefault();
				var hbmReturnScalar = leaf.Items.OfType<HbmReturnScalar>().SingleOrDefault();
				if ((hbmReturn == null) && (hbmReturnScalar == null))
				{
					throw new MappingException("QueryWriter: neither element 'return' nor element 'return-scalar' are specified");
				}

				if ((hbmReturn != null) && (hbmReturnScalar != null))
				{
					throw new MappingException("QueryWriter: both elements 'return' and element 'return-scalar' are specified");
				}

				var parameters = leaf.Items.OfType<HbmQueryParam>().ToArray();
				var contextInterfaceType = state.GetOrCreateDataContextInterfaceType(Mappings.Peek());
				var contextType = state.CompileUnit.GetMainDataContextType();

				// Outside any class, the mapping's data-context interface and the main
				// data-context type stand in as the targets.
				Interfaces.TryPeek(out var interfaceType);
				if (interfaceType == null)
				{
					interfaceType = contextInterfaceType;
				}

				Types.TryPeek(out var type);
				if (type == null)
				{
					type = contextType;
				}

				// For a return-scalar whose type names a type definition, that definition's class
				// is used. Otherwise the scalar's type is used as is, and for a return the
				// returned class is used.
				var typedef = state.Mappings.SelectMany(m => m.TypeDefinitions).FirstOrDefault(t => t.name == hbmReturnScalar?.type);
				var mapType = typedef?.@class ?? hbmReturnScalar?.type;
				mapType ??= hbmReturn?.@class;

				var interfacePropertyType = mapType;
				var classPropertyType = mapType;

				var propertyName = leaf.Name;
				CodeMemberProperty memberProperty = null;
				if (interfaceType != null)
				{
					// An interface property with this name and no parameters already exists, which
					// suppresses adding another.
					memberProperty = interfaceType.Members.OfType<CodeMemberProperty>().SingleOrDefault(m => m.Name == propertyName && m.Parameters.Count == 0);
				}

				mapType ??= "";
				var baseTypeReference = new CodeTypeReference(mapType);
				CodeExpression snippet = null;

				if (hbmReturn != null)
				{
					// For a returned class C, the method returns IQueryable of C's interface name.
					// A single-row query types the property as that interface (or as the
					// namespaced name on the class). Otherwise it uses IEnumerable on the
					// interface and ICollection on the class.
					var (_, mappedName, mappedNameWithNamespace) = hbmReturn.@class.MakeInterfaceName(TypeNamespaces.Peek().Name);
					baseTypeReference = new CodeTypeReference($"IQueryable<{mappedName}>");
					if (leaf.singlerow)
					{
						interfacePropertyType = mappedName;
						classPropertyType = mappedNameWithNamespace;
					}
					else
					{
						interfacePropertyType = $"IEnumerable<{mappedName}>";
						classPropertyType = $"ICollection<{mappedNameWithNamespace}>";
					}

					if (state.GenerationType.HasFlag(GenerationType.Classes))
					{
						if (!leaf.singlerow)
						{
							snippet = new CodeSnippetExpression($"new HashSet<{mappedNameWithNamespace}>()");
						}
					}
				}

				if (state.GenerationType.HasFlag(GenerationType.Interfaces) || state.GenerationType.HasFlag(GenerationType.Classes))
				{
					if (memberProperty == null)
					{
						if ((interfaceType != null) || (type != null))
						{
							var fieldName = new PrefixedTextFormatter("_").FormatText(propertyName);
							if (state.GenerationType.HasFlag(GenerationType.Classes) && snippet != null)
							{
								// First() requires the type to have a constructor. The collection
								// field is initialised to an empty HashSet there.
								var classConstructor = type.Members.OfType<CodeConstructor>().First();
								var fieldReference = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), fieldName);
								classConstructor.Statements.Add(new CodeAssignStatement(fieldReference, snippet));
							}

							Classes.TryPeek(out var mapping);
							MappedMetaData.TryPeek(out var metaData);
							var namespaceInterface = GetInterfaceNamespace();

							// The property is marked not mapped, since its value comes from the
							// query rather than from a column.
							memberProperty = type.AddProperty(mapping, TypeNamespaces.Peek(), interfaceType, namespaceInterface,
								propertyName, classPropertyType, fieldName, interfacePropertyType, Mappings.Peek().resources, metaData, state);
							if (memberProperty != null)
							{
								memberProperty.AddNotMappedAttribute();
							}
						}
					}
				}

				// HasFlag with a combined value is true only when both Interfaces and Context are
				// set.
				if (state.GenerationType.HasFlag(GenerationType.Interfaces | GenerationType.Context))
				{
					var methodProperty = new CodeMemberMethod
					{
						Name = leaf.Name,
						ReturnType = baseTypeReference,
						Attributes = MemberAttributes.Public | MemberAttributes.Static
					};
					foreach (var param in parameters)
					{
						var (propertyType, propertyCType, _, _, _) = param.type.GetPropertyType(null, state);
						var propType = propertyType ?? propertyCType;
						methodProperty.Parameters.Add(new CodeParameterDeclarationExpression(propType, param.name));
					}

					// The leading "this" parameter makes the method an extension on the interface,
					// and the rewritten query text refers to it as "@this".
					methodProperty.Parameters.Insert(0, new CodeParameterDeclarationExpression($"this {interfaceType.Name}", "@this"));
					for (var i = 0; i < leaf.Text.Length; i++)
					{
						var content = leaf.Text[i];
						// Every "this" keyword in the query text is rewritten to "@this" (words that
						// hold it and "@this" itself stay), and the mapping's text is changed in place.
						leaf.Text[i] = Regex.Replace(content, @"(?<![@\w])this\b", "@this");
					}

					// The "return" and ";" are added only when missing. Since the text is changed
					// in place, walking the same query again does not stack them.
					if (leaf.Text.Length > 0)
					{
						var concatString = leaf.Text.JoinString().TrimStart();
						if (!concatString.StartsWith("return") && !concatString.StartsWith("if"))
						{
							leaf.Text[0] = "return " + leaf.Text[0].TrimStart();
						}

						var lastLine = leaf.Text[leaf.Text.Length - 1].TrimEnd();
						if (!lastLine.EndsWith(";"))
						{
							leaf.Text[leaf.Text.Length - 1] = lastLine + ";";
						}
					}

					methodProperty.Statements.Add(new CodeSnippetExpression(leaf.Text.JoinString() ?? ""));

					// A same-named method is added anyway when its parameter names or base types
					// differ from the first existing method's, which allows overloads.
					var exists = ExtensionTypes.Peek().Value.Members.OfType<CodeMemberMethod>().FirstOrDefault(m => m.Name == leaf.Name);
					if ((exists == null) || !exists.Parameters.OfType<CodeParameterDeclarationExpression>().SequenceEqual(methodProperty.Parameters.OfType<CodeParameterDeclarationExpression>(), CodeParameterDeclarationExpressionEqualityComparer.Default))
					{
						ExtensionTypes.Peek().Value.Members.Add(methodProperty);
					}
				}

				// The entry pushed at the start is popped before the base visit, so the stack is
				// back to its previous depth.
				ExtensionTypes.Pop();

				return base.VisitHbmQuery(leaf, state);
			}
		}

		/// <summary>
		/// Parameters are equal when their names and CodeTypeReference.BaseType match. Generic type
		/// arguments and array ranks are not compared.
		/// </summary>
		private class CodeParameterDeclarationExpressionEqualityComparer : IEqualityComparer<CodeParameterDeclarationExpression>
		{
			public bool Equals(CodeParameterDeclarationExpression x, CodeParameterDeclarationExpression y)
			{
				if (ReferenceEquals(x, y)) return true;
				if (ReferenceEquals(x, null)) return false;
				if (ReferenceEquals(y, null)) return false;
				if (x.GetType() != y.GetType()) return false;
				return x.Name == y.Name && Equals(x.Type.BaseType, y.Type.BaseType);
			}

			public int GetHashCode(CodeParameterDeclarationExpression obj)
			{
				// The hash uses the same two values as Equals, so parameters that compare equal
				// get the same hash.
				return HashCode.Combine(obj.Name, obj.Type.BaseType);
			}

			public static readonly CodeParameterDeclarationExpressionEqualityComparer Default = new();
		}
	}
}
