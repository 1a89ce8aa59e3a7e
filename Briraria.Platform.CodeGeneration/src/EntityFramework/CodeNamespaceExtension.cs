/*
 * Builds a partial interface and a partial class for one entity mapping inside a CodeDom
 * namespace. Depending on the GenerationType flags, it also adds data-context members and an
 * IEntityTypeConfiguration class. CreateClass drives the work: first the interface, then the class
 * that implements it, then the context, configuration and initialization members. The
 * configuration's Configure method is stored in the namespace's UserData, so GetConfigureMethod
 * can hand it back to code that appends more statements. The lookup helpers find generated types
 * by name.
 */
using System;
using System.CodeDom;
using System.Linq;
using System.Reflection;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Briraria.Platform.Metadata.TextFormatter;
using static Briraria.Platform.Metadata.StringExtension;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
	public static class CodeNamespaceExtension
	{
		/// <summary>
		/// The class name is derived from the entity name, and the interface is always that name
		/// prefixed with "I". GetInterfaceByName relies on this rule.
		/// </summary>
		public static void CreateClass(this CodeNamespace codeNamespace, CodeContext state, HbmMapping mapping,
			IEntityMapping entityMapping, string extends)
		{
			string className = entityMapping.Name.GetClassName();

			// Create interface
			var interfaceType = state.CreateTypeDeclaration(codeNamespace, "I" + className, mapping);
			interfaceType.IsInterface = true;
			interfaceType.IsPartial = true;
			interfaceType.AddComments(mapping.resources, state, className);
			interfaceType.AddExternalInterfaces(entityMapping, state);

			// Create class
			var type = state.CreateTypeDeclaration(codeNamespace, className, mapping);
			type.IsClass = true;
			type.IsPartial = true;
			type.TypeAttributes = TypeAttributes.Public;
			if (!entityMapping.Mapped)
			{
				type.AddNotMappedAttribute();
			}

			if (entityMapping.Shared)
			{
				type.AddSharedAttribute();
			}

			// With no extends, only a mapped entity's interface inherits IKeyedEntity. With
			// extends, the class derives from the named base, and the interface derives from the
			// base's I-prefixed interface. When Deconstruct yields no namespace, the current one
			// is used: extends "Base" in namespace "N" gives "N.Base" and "N.IBase".
			if (string.IsNullOrWhiteSpace(extends))
			{
				if (entityMapping.Mapped)
				{
					interfaceType.BaseTypes.Add(new CodeTypeReference("IKeyedEntity"));
				}
			}
			else
			{
				var (@namespace, name) = extends.Deconstruct();
				@namespace = @namespace ?? codeNamespace.Name;
				type.BaseTypes.Add(new CodeTypeReference($"{@namespace}.{name}"));
				interfaceType.BaseTypes.Add(new CodeTypeReference($"{@namespace}.I{name}"));
			}

			// The own interface is added after any base class, so the base class stays first in
			// the emitted base list, as C# requires.
			type.BaseTypes.Add(interfaceType.Name);

			type.AddDisplayNameAttribute(codeNamespace, mapping.resources, state);

			// The constructor starts public and is added even for unmapped entities. Later steps
			// may narrow its access or give it a body.
			var constructor = new CodeConstructor()
			{
				Attributes = MemberAttributes.Public
			};
			type.Members.Add(constructor);

			// An explicit plural name wins. Otherwise the class name is pluralised, and that
			// plural is passed to the data-context writer.
			string pluralName = entityMapping.PluralName ?? Inflector.MakePlural(className);

			// The context property declaration needs only the Context flag. Its definition and the
			// configuration class also need Classes, and the configuration class is made only for
			// mapped entities.
			if (state.GenerationType.HasFlag(GenerationType.Context))
			{
				DataContextWriter.AddContextPropertyDeclaration(interfaceType.Name, className, codeNamespace, mapping, pluralName, entityMapping.Mapped, state);

				if (state.GenerationType.HasFlag(GenerationType.Classes))
				{
					DataContextWriter.AddContextPropertyDefinition(interfaceType.Name, className, codeNamespace, mapping, state.CompileUnit, pluralName, entityMapping.Mapped);

					if (entityMapping.Mapped)
					{
						codeNamespace.CreateClassConfiguration(state, interfaceType.Name, className, entityMapping);
					}
				}
			}

			// Interfaces-only generation still emits these members for shared entities.
			if (state.GenerationType.HasFlag(GenerationType.Classes) || (state.GenerationType.HasFlag(GenerationType.Interfaces) && entityMapping.Shared))
			{
				if (entityMapping.Mapped)
				{
					if (!entityMapping.Shared)
					{
						// An unshared mapped entity gets a non-public constructor.
						constructor.Attributes = MemberAttributes.FamilyAndAssembly;
					}

					// Type and name are raw text, so the emitted member reads as a partial void
					// Initialize() declaration. The constructor calls it further down.
					var initialize = new CodeMemberField()
					{
						Attributes = MemberAttributes.ScopeMask,
						Type = new CodeTypeReference("partial void"),
						Name = $"Initialize()"
					};
					type.Members.Add(initialize);

					// The body returns typeof of the generated interface, for example
					// typeof(IOrder) for class Order.
					var methodReturnsType = new CodeMemberMethod
					{
						Attributes = MemberAttributes.Public,
						ReturnType = new CodeTypeReference(typeof(Type)),
						Name = "GetMainInterface",
					};
					methodReturnsType.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression($"typeof({interfaceType.Name})")));

					type.Members.Add(methodReturnsType);

					// KeyValues is generated only for entities without extends. It returns an
					// object array holding each key property, read through a cast of this to the
					// interface. For keys Id and Code it returns { Id, Code } in the order
					// GetKeyNames gives.
					if (string.IsNullOrWhiteSpace(extends))
					{
						var keyNames = entityMapping.GetHbmClass(state.Mappings).GetKeyNames();
						var codeExpressions = keyNames.Select(k =>
							(CodeExpression)new CodePropertyReferenceExpression(
								new CodeCastExpression(interfaceType.Name, new CodeThisReferenceExpression()), k)).ToArray();
						var keyValues
							= new CodeArrayCreateExpression(typeof(object), codeExpressions);

						var property = new CodeMemberProperty
						{
							Name = "KeyValues",
							Type = new CodeTypeReference("object []"),
							Attributes = MemberAttributes.Public
						};
						property.GetStatements.Add(new CodeMethodReturnStatement(keyValues));
						property.AddNotMappedAttribute();
						type.Members.Add(property);
					}
					else
					{
						// With extends, the method is marked override.
						methodReturnsType.Attributes = MemberAttributes.Public | MemberAttributes.Override;
					}

					constructor.Statements.Add(new CodeSnippetExpression($"Initialize()"));
				}
			}

			// HasFlag with a combined value is true only when both Classes and Context are set.
			if (state.GenerationType.HasFlag(GenerationType.Classes | GenerationType.Context))
			{
				DataContextWriter.ApplyConfiguration(className, codeNamespace, state.CompileUnit, entityMapping.Mapped);
			}
		}

		/// <summary>
		/// The class generated here implements IEntityTypeConfiguration for the entity. Its
		/// constructor takes an IModelOptionsExtension and stores it in a private field.
		/// </summary>
		private static void CreateClassConfiguration(this CodeNamespace codeNamespace, CodeContext state, string interfaceName, string className, IEntityMapping entityMapping)
		{
			var type = state.CreateTypeDeclaration(codeNamespace, $"{className}Configuration");
			type.IsClass = true;
			type.TypeAttributes = TypeAttributes.Public;
			type.BaseTypes.Add($"IEntityTypeConfiguration<{className}>");
			type.AddConfigurationAttribute();

			var constructor = new CodeConstructor()
			{
				Attributes = MemberAttributes.Public | MemberAttributes.Final
			};
			var extension = new CodeTypeReference("IModelOptionsExtension");
			constructor.Parameters.Add(new CodeParameterDeclarationExpression(extension, "modelOptionsExtension"));
			constructor.Statements.Add(new CodeSnippetExpression("_modelOptionsExtension = modelOptionsExtension"));
			type.Members.Add(constructor);

			var optionsField = new CodeMemberField()
			{
				Attributes = MemberAttributes.Private,
				Type = extension,
				Name = "_modelOptionsExtension"
			};
			type.Members.Add(optionsField);

			var method = new CodeMemberMethod
			{
				Attributes = MemberAttributes.Public | MemberAttributes.Final,
				Name = "Configure"
			};
			
			method.Parameters.Add(new CodeParameterDeclarationExpression($"EntityTypeBuilder<{className}>", "builder"));
			// These snippets declare annotation and providerType locals inside the generated
			// Configure method, so statements appended later through GetConfigureMethod can use
			// them.
			method.Statements.Add(new CodeSnippetExpression($"var annotation = builder.Metadata.Model.GetAnnotation(Briraria.Platform.Metadata.Constants.ProviderType)"));
			method.Statements.Add(new CodeSnippetExpression($"var providerType = (Briraria.Platform.Metadata.HbmProviderType) annotation.Value"));
			var metaId = entityMapping.MetaId;
			var interfaceFullName = codeNamespace.Name + "." + interfaceName;
			var classFullNameExpression = $"typeof({className}).FullName";
			// Three model annotations are written. The first maps the interface's full name to the
			// class's full name. The other two map that interface name to MetaId and back, under
			// keys prefixed "InterfaceNameToMetaId:" and "MetaIdToInterfaceName:".
			method.Statements.Add(new CodeSnippetExpression($"builder.Metadata.Model.SetAnnotation(\"{interfaceFullName}\", {classFullNameExpression})"));
			method.Statements.Add(new CodeSnippetExpression($"builder.Metadata.Model.SetAnnotation(\"InterfaceNameToMetaId:{interfaceFullName}\", \"{metaId}\")"));
			method.Statements.Add(new CodeSnippetExpression($"builder.Metadata.Model.SetAnnotation(\"MetaIdToInterfaceName:{metaId}\", \"{interfaceFullName}\")"));
			type.Members.Add(method);

			// The key is the class name followed by "configure". UserData.Add throws if a
			// configuration for the same class name is created twice in one namespace.
			codeNamespace.UserData.Add($"{className}configure", method);
		}

		public static CodeMemberMethod GetConfigureMethod(this CodeNamespace codeNamespace, CodeTypeDeclaration type)
		{
			return GetConfigureMethod(codeNamespace, type.Name);
		}

		/// <summary>
		/// Returns null when no configuration was stored for that class name, for example for
		/// unmapped entities or when Classes or Context generation is off.
		/// </summary>
		private static CodeMemberMethod GetConfigureMethod(this CodeNamespace codeNamespace, string className)
		{
			return (CodeMemberMethod)codeNamespace.UserData[$"{className}configure"];
		}

		/// <summary>
		/// Matches only interfaces, adding the "I" prefix itself. It returns null when none is
		/// found.
		/// </summary>
		public static CodeTypeDeclaration GetInterfaceByName(this CodeNamespace codeNamespace, string className)
		{
			return codeNamespace.Types.OfType<CodeTypeDeclaration>()
				.FirstOrDefault(t => t.IsInterface && t.Name == ("I" + className));
		}

		/// <summary>
		/// Matches the first type of any kind whose name equals className exactly, or returns null.
		/// </summary>
		public static CodeTypeDeclaration GetClassByName(this CodeNamespace codeNamespace, string className)
		{
			return codeNamespace.Types.OfType<CodeTypeDeclaration>()
				.FirstOrDefault(t => t.Name == className);
		}
	}
}
