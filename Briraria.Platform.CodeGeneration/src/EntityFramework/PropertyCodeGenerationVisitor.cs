using System.Collections.Generic;
using System.Linq;

using Briraria.Platform.Metadata;

namespace Briraria.Platform.CodeGeneration.EntityFramework;

/// <summary>
/// Base type for adding the navigation properties other types bookside as per the <see cref="IConventionSet"/> in use.
/// </summary>
/// <remarks>
/// Some metadata elements are implemented in multiple Briraria.Platform.CodeGeneration.EntityFramework.GenerationVisitors, the element itself expresses a partner property on the destination type of the relationship. This abstract type captures the common logic for dealing with that.
/// </remarks>
public abstract class PropertyCodeGenerationVisitor : CodeGenerationVisitor
{
	/// <summary>
	/// When a <see cref="HbmSet"/> is visited, decide if a reference property should be added. 
	/// </summary>
	/// <param name="leaf">The nhibernate metadata model element describing the navigation property found on the class.</param>
	/// <param name="state">Contains the current namespace, set to write types into.</param>
	/// <returns>False if the element or the entity mapping it refers to isn't mapped to a database object, otherwise true.</returns>
	public override bool EnterHbmSet(HbmSet leaf, CodeContext state)
	{
		// Only one-to-many sets get a property; any other element relationship is skipped.
		if (leaf.ElementRelationship is not HbmOneToMany element)
			return false;
		// Mapped state of the related entity is looked up in the namespace currently on top of the
		// stack, so that stack must be populated.
		var (mapping, _) = element.Class.GetEntityMapping(state.Mappings, TypeNamespaces.Peek().Name);
		return leaf.mapped && mapping.Mapped;
	}

	/// <summary>
	/// When a <see cref="HbmOneToOne"/> is visited, decide if a reference property should be added. 
	/// </summary>
	/// <param name="leaf">The nhibernate metadata model element describing the navigation property found on the class.</param>
	/// <param name="state">Contains the current namespace, set to write types into.</param>
	/// <returns>False if the element or the entity mapping it refers to isn't mapped to a database object, otherwise true.</returns>
	public override bool EnterHbmOneToOne(HbmOneToOne leaf, CodeContext state)
	{
		// Both this element and the related entity must be mapped, otherwise the reference would
		// point at something not generated.
		var (mapping, _) = leaf.Class.GetEntityMapping(state.Mappings, TypeNamespaces.Peek().Name);
		return leaf.mapped && mapping.Mapped;
	}

	/// <inheritdoc cref="EnterHbmSet"/>
	public override bool EnterHbmManyToOne(HbmManyToOne leaf, CodeContext state)
	{
		// Same rule as the one-to-one case: the property and its target must both be mapped.
		var (mapping, _) = leaf.Class.GetEntityMapping(state.Mappings, TypeNamespaces.Peek().Name);
		return leaf.mapped && mapping.Mapped;
	}

	/// <summary>
	/// Helper method to return to the properties that form the foreign key that a collection maps. The name of the property and its type are resolved from the generated types are from those in the nhibernate metadata model.
	/// </summary>
	/// <param name="leaf">Wrapper that contains true properties of a collection in a class.</param>
	/// <param name="state">Contains the current namespace, set to write types into.</param>
	/// <returns>A collection of properties from the class being mapped by the nhibernate metadata.</returns>
	protected IReadOnlyCollection<FoundProperty> GetCurrentKeyProperties(HbmSet leaf, CodeContext state)
	{
		// Defaults to the type currently being generated; changed only when a component supplies
		// the key.
		string className = Types.Peek().Name;

		// A set removes duplicate key names, so each property is looked up once; its order is not
		// the metadata order.
		var keys = new HashSet<string>();
		// explicit instruction 
		if (!string.IsNullOrEmpty(leaf.Key.propertyref))
		{
			keys.Add(leaf.Key.propertyref);
			
			// A property-ref inside a component is resolved against the innermost component's
			// class, because component members are flattened into it.
			if (Components.Count > 0)
				className = Components.Last().Class;
		}

		// implicit relationship
		if (keys.Count == 0)
		{
			// use the primary key process as there's no property ref.
			var hbmClass = Classes.Peek().GetHbmClass(state.Mappings);
			// With no property-ref, the collection key is taken to be the owning class's primary
			// key.
			keys.UnionWith(hbmClass.GetKeyNames());
		}
		
		// Join the previously generated properties types as (property name, type name) for the metadata defined keys.
		return keys
			.Select(keyName => state.CompileUnit.FindProperty(
					// when there are components involved everything has to be flattened, hence using the last child component as the type source and TypeNamespaces as each component is a property that will be in TypeNamespaces
					entityName: className, 
					defaultNamespace: TypeNamespaces.Peek(), 
					propertyName: keyName
					))
			.Select(p => new FoundProperty(p))
			.ToArray();
	}

	/// <summary>
	/// Helper method to return to the properties that form a foreign key relationship. The name of the property and its type are resolved by property name or column name from the metadata represented as the one-to-one partner either.
	/// </summary>
	/// <param name="leaf">Wrapper that contains true properties for one end of a one-to-one relationship.</param>
	/// <param name="state">Contains the current namespace, set to write types into.</param>
	/// <returns>A collection of properties from the class being mapped by the nhibernate metadata.</returns>
	protected IReadOnlyCollection<FoundProperty> GetCurrentKeyProperties(HbmOneToOne leaf, CodeContext state)
	{
		// Defaults to the type being generated; only the formula path can switch it to a
		// component.
		string className = Types.Peek().Name;

		// entityMapping is the related entity's mapping; its one-to-one children are gathered to
		// find the partner pointing back here.
		var children = leaf.Class.GetEntityMapping(state.Mappings, TypeNamespaces.Peek().Name).entityMapping
			.GetChildren(state.Mappings, true, true)
			.OfType<HbmOneToOne>()
			.ToArray();

		// find the partner with a reference to _this_.
		var inverseLeaf = FindInverseOneToOne(leaf, children);
		// A set avoids adding the same name twice when property-ref and formula agree.
		var keys = new HashSet<string>();

		// explicit instruction 
		if (!string.IsNullOrWhiteSpace(inverseLeaf?.propertyref))
			keys.Add(inverseLeaf!.propertyref!);
		// Formula and the partner's property-ref can both contribute, so the key set may hold both
		// names.
		if (!string.IsNullOrWhiteSpace(leaf.formula1))
		{
			keys.Add(leaf.formula1!);

			// Only the formula path reads from the innermost component's class; a property-ref
			// alone keeps the current type.
			if (Components.Count > 0)
				className = Components.Last().Class;
		}

		// implicit relationship
		if (keys.Count == 0)
		{
			// use the primary key process as there's no explicit relationship.
			var hbmClass = Classes.Peek().GetHbmClass(state.Mappings);
			keys.UnionWith(hbmClass.GetKeyNames());
		}

		// Join the previously generated properties types as (property name, type name) for the metadata defined keys.
		return keys
			.Select(keyName => state.CompileUnit.FindProperty(
				// when there are components involved everything has to be flattened, hence using the last child component as the type source and TypeNamespaces as each component is a property that will be in TypeNamespaces
				entityName: className,
				defaultNamespace: TypeNamespaces.Peek(),
				propertyName: keyName
			))
			.Select(p => new FoundProperty(p))
			.ToArray();
	}

	/// <inheritdoc cref="GetCurrentKeyProperties(HbmSet,CodeContext)" />
	/// <param name="leaf">Wrapper that contains true properties for one end of a many-to-one.</param>
	/// <param name="state">Contains the current namespace, set to write types into.</param>
	protected IReadOnlyCollection<FoundProperty> GetCurrentKeyProperties(HbmManyToOne leaf, CodeContext state)
	{
		// Results are collected as a set so duplicate resolved properties collapse to one.
		var found = new HashSet<FoundProperty>();
		string className = Types.Peek().Name;
		
		// explicit property
		if (!string.IsNullOrWhiteSpace(leaf.formula))
		{
			if (Components.Count > 0)
				className = Components.Last().Class;
			
			found.Add(new FoundProperty(state.CompileUnit.FindProperty(className, TypeNamespaces.Peek(), propertyName: leaf.formula)));
		}

		// Columns are used only when the formula gave nothing; a formula match takes precedence.
		if (found.Count == 0 && leaf.Columns != null)
		{
			if (Components.Count > 0)
			{
				className = Components.Last().Class;
				
				var component = Components.Last();
				// Only the first column of the many-to-one is matched, and First throws if no
				// property of the last component maps a column with that name.
				var columnProperty = component.Children.OfType<HbmProperty>().First(p => p.Columns.Any(c => c.name == leaf.Columns.First().name));

				found.Add(new FoundProperty(state.CompileUnit.FindProperty(className, TypeNamespaces.Peek(), propertyName: columnProperty.Name)));
			}
			else 
				found.UnionWith(leaf.Columns
					.Select(c => new FoundProperty(state.CompileUnit.FindProperty(className, TypeNamespaces.Peek(), propertyName: null, columnName: c.name))));
		}

		// Falling back to the class keys happens only when neither formula nor columns resolved a
		// property.
		if (found.Count != 0)
			return found;

		// otherwise, match the keys on the class with the hbm.xml class
		var hbmClass = Classes.Peek().GetHbmClass(state.Mappings);
		// The fallback keeps the class name from Types, even when components are open, since the
		// component switch only happens inside the branches above.
		found.UnionWith(hbmClass.GetKeyNames().Select(c => new FoundProperty(state.CompileUnit.FindProperty(
			entityName: className,
			defaultNamespace: TypeNamespaces.Peek(),
			propertyName: c))));
		return found;
	}
	
	/// <summary>
	/// Being a record, equality is by value, so the HashSet in the many-to-one lookup drops two
	/// columns resolving to the same property.
	/// </summary>
	protected record FoundProperty(string Name, string Type, string? ExtensionInterface, string? ExtensionNamespace, bool IsNullable = false)
	{
		/// <summary>
		/// The property element must be non-null; the class and namespace may be null and then
		/// leave the extension fields null.
		/// </summary>
		public FoundProperty((System.CodeDom.CodeMemberProperty? Property, System.CodeDom.CodeTypeDeclaration? Class, System.CodeDom.CodeNamespace? Namespace) tuple) 
			: this(tuple.Property!.Name, GetType(tuple.Property), tuple.Class?.Name, tuple.Namespace?.Name, IsNull(tuple.Property))
		{
		}

		/// <summary>
		/// Nullable marker is stripped so the type name matches the non-nullable form, and array
		/// rank is re-appended, e.g. BaseType "int?" with rank 1 gives "int[]".
		/// </summary>
		private static string GetType(System.CodeDom.CodeMemberProperty property) => property.Type.BaseType.TrimEnd('?') + (property.Type.ArrayRank > 0 ? "[]" : "");

		/// <summary>
		/// Nullability is read only from a trailing "?" on the base type name; a nullable written
		/// any other way reports false.
		/// </summary>
		private static bool IsNull(System.CodeDom.CodeMemberProperty property) => property.Type.BaseType.EndsWith("?");
	}
}
