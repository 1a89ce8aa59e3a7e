/*
 * Walks a tree of mapping metadata while keeping parallel stacks that record where the walk
 * currently is: the mapping, the namespaces, the generated owner type and interfaces, the entity,
 * the component, and per-level index maps. Derived generators use these stacks to emit CodeDom
 * declarations in the right place. Each Visit override pushes context for its node, runs the Start
 * hooks, lets the base visitor descend, runs the End hooks, then pops in reverse order, so Peek
 * always gives the innermost enclosing node. Subclasses override the four hooks to produce code,
 * and they use the Find helpers to pair the two ends of a relationship by owning class name and
 * key column names. The CodeContext is passed into every call and the value it returns is what
 * gets passed on.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Microsoft.CodeAnalysis;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
  public abstract class CodeGenerationVisitor : Visitor<CodeContext>
  {
    /// <summary>
    /// The extensions type is wrapped in a Lazy, so it is only obtained or created if a subclass
    /// reads its Value while the mapping is being visited.
    /// </summary>
    protected readonly Stack<Lazy<CodeTypeDeclaration>> ExtensionTypes = new Stack<Lazy<CodeTypeDeclaration>>();
    protected readonly Stack<IEntityMapping> Classes = new Stack<IEntityMapping>();
    protected readonly Stack<HbmComponent> Components = new Stack<HbmComponent>();
    protected readonly Stack<IComposite> Parents = new Stack<IComposite>();
    protected readonly Stack<IndexMap> Indexes = new Stack<IndexMap>();
    protected readonly Stack<CodeNamespace> InterfaceNamespaces = new Stack<CodeNamespace>();
    protected readonly Stack<CodeTypeDeclaration> Interfaces = new Stack<CodeTypeDeclaration>();
    protected readonly Stack<CodeTypeDeclaration> TypeInterfaces = new Stack<CodeTypeDeclaration>();
    protected readonly Stack<HbmMapping> Mappings = new Stack<HbmMapping>();
    protected readonly Stack<CodeTypeDeclaration> Owners = new Stack<CodeTypeDeclaration>();
    protected readonly Stack<CodeNamespace> TypeNamespaces = new Stack<CodeNamespace>();
    protected readonly Stack<CodeTypeDeclaration> Types = new Stack<CodeTypeDeclaration>();
    protected readonly Stack<IndexMap> UniqueIndexes = new Stack<IndexMap>();
    protected readonly Stack<IDictionary<string, MetaAttribute>> MappedMetaData = new Stack<IDictionary<string, MetaAttribute>>();
    protected readonly Stack<HbmExtensionSubclass> ExtensionSubclasses = new Stack<HbmExtensionSubclass>();
    /// <summary>
    /// Starts at 2 and rises by one for each entity or component level entered, then falls again on
    /// exit.
    /// </summary>
    protected int Indent = 2;

    public override CodeContext VisitHbmMapping(HbmMapping composite, CodeContext state)
    {
      var context = state;

      // For example, if the context's class name is "Orders", the extensions type is named
      // "OrdersGeneratedExtensions".
      var extensionName = composite.context.GetClassName() + "GeneratedExtensions";
      // The lambda captures the local copy made on entry rather than state, which is reassigned
      // below, so the Lazy always builds from the context the mapping was entered with.
      ExtensionTypes.Push(new Lazy<CodeTypeDeclaration>(() => context.GetOrCreateExtensionsType(composite, extensionName)));
      Mappings.Push(composite);
      
      // First throws if the compile unit has no namespace named after the mapping, so those
      // namespaces must already exist before visiting.
      var @namespace = state.CompileUnit.Namespaces
                                        .Cast<CodeNamespace>()
                                        .First(n => n.Name == composite.@namespace);
      // The same namespace seeds both stacks; nested entities later push their own TypeNamespaces
      // entry, while InterfaceNamespaces keeps the mapping's namespace.
      InterfaceNamespaces.Push(@namespace);
      TypeNamespaces.Push(@namespace);

      state = base.VisitHbmMapping(composite, state);

      TypeNamespaces.Pop();
      InterfaceNamespaces.Pop();
      Mappings.Pop();
      ExtensionTypes.Pop();
      
      return state;
    }

    /// <summary>
    /// Pushes the extension interface once, then repeats the whole entity setup and child visit for
    /// each target, so the subclass's children are visited once per target class.
    /// </summary>
    public override CodeContext VisitHbmExtensionSubclass(HbmExtensionSubclass composite, CodeContext state)
    {
      ExtensionSubclasses.Push(composite);
      var extensionInterface = TypeNamespaces.Peek().GetInterfaceByName(composite.Name);
      Interfaces.Push(extensionInterface);

      foreach(var target in composite.Targets)
      {
        // Each target is resolved relative to the enclosing mapping's name; the second element of
        // the result is not used.
        var (entityMapping, _) = target.name.GetEntityMapping(state.Mappings, Mappings.Peek().Name);
        var (@namespace, interfaceType, owner) = state.CompileUnit.GetTypeDeclaration(target.name, TypeNamespaces.Peek());
        TypeNamespaces.Push(@namespace);
        TypeInterfaces.Push(interfaceType);
        Owners.Push(owner);
        // Unlike VisitEntityMapping, Interfaces keeps the extension interface here, while
        // TypeInterfaces gets the target's own interface.
        Types.Push(owner);
        Classes.Push(entityMapping);
        Parents.Push(entityMapping);
        Indexes.Push(new IndexMap());
        UniqueIndexes.Push(new IndexMap());
        MappedMetaData.Push(composite.MappedMetaData);
        Indent++;
        // Hooks nest as component-start, entity-start, children, entity-end, component-end, so an
        // entity is also treated as a component by the hooks.
        state = StartVisitComponent(entityMapping, state);
        state = StartVisitEntityMapping(entityMapping, state);
        state = base.VisitHbmExtensionSubclass(composite, state);
        state = EndVisitEntityMapping(entityMapping, state);
        state = EndVisitComponent(entityMapping, state);
        Indent--;
        MappedMetaData.Pop();
        UniqueIndexes.Pop();
        Indexes.Pop();
        Parents.Pop();
        Classes.Pop();
        Types.Pop();
        Owners.Pop();
        TypeInterfaces.Pop();
        TypeNamespaces.Pop();
      }

      Interfaces.Pop();
      ExtensionSubclasses.Pop();
      return state;
    }

    public override CodeContext VisitEntityMapping(IEntityMapping composite, CodeContext state)
    {
      // Pushes are mirrored by pops in reverse order below; adding a stack means adding both, or
      // Peek in later nodes sees a stale entry.
      var (@namespace, interfaceType, owner) = state.CompileUnit.GetTypeDeclaration(composite.Name, TypeNamespaces.Peek());
      TypeNamespaces.Push(@namespace);
      Interfaces.Push(interfaceType);
      Owners.Push(owner);
      Types.Push(owner);
      TypeInterfaces.Push(interfaceType);
      Classes.Push(composite);
      Parents.Push(composite);
      Indexes.Push(new IndexMap());
      UniqueIndexes.Push(new IndexMap());
      MappedMetaData.Push(composite.MappedMetaData);
      Indent++;
      state = StartVisitComponent(composite, state);
      state = StartVisitEntityMapping(composite, state);
      state = base.VisitEntityMapping(composite, state);
      state = EndVisitEntityMapping(composite, state);
      state = EndVisitComponent(composite, state);
      Indent--;
      MappedMetaData.Pop();
      UniqueIndexes.Pop();
      Indexes.Pop();
      Parents.Pop();
      Classes.Pop();
      TypeInterfaces.Pop();
      Types.Pop();
      Owners.Pop();
      Interfaces.Pop();
      TypeNamespaces.Pop();
      return state;
    }

    public override CodeContext VisitHbmComponent(HbmComponent composite, CodeContext state)
    {
      // A namespace-qualified component class decides its own namespace; otherwise the enclosing
      // mapping's interface namespace is used.
      var namespaceName = composite.Class.GetNamespaceName() ?? InterfaceNamespaces.Peek().Name;
      // SingleOrDefault gives null when no namespace matches and throws when more than one does.
      var componentNamespace = state.CompileUnit.Namespaces.OfType<CodeNamespace>().SingleOrDefault(n => n.Name == namespaceName);

      var (@namespace, interfaceType, owner) = state.CompileUnit.GetTypeDeclaration(composite.Class, componentNamespace);
      // Owners and Classes are not pushed, so inside a component Owners.Peek and Classes.Peek
      // still give the enclosing entity, while Types and Parents move to the component.
      Components.Push(composite);
      TypeNamespaces.Push(@namespace);
      Interfaces.Push(interfaceType);
      Types.Push(owner);
      Parents.Push(composite);
      Indexes.Push(new IndexMap());
      UniqueIndexes.Push(new IndexMap());
      MappedMetaData.Push(composite.MappedMetaData);
      Indent++;
      // Only the component hooks run here; the entity hooks are not called for components.
      state = StartVisitComponent(composite, state);
      state = base.VisitHbmComponent(composite, state);
      state = EndVisitComponent(composite, state);
      Indent--;
      MappedMetaData.Pop();
      UniqueIndexes.Pop();
      Indexes.Pop();
      Parents.Pop();
      Types.Pop();
      Interfaces.Pop();
      TypeNamespaces.Pop();
      Components.Pop();
      return state;
    }

    /// <summary>
    /// The four hooks return state unchanged by default; overrides must return the context to keep
    /// threading it through.
    /// </summary>
    protected virtual CodeContext StartVisitComponent(IComponent composite, CodeContext state)
    {
      return state;
    }

    protected virtual CodeContext EndVisitComponent(IComponent composite, CodeContext state)
    {
      return state;
    }

    protected virtual CodeContext StartVisitEntityMapping(IEntityMapping composite, CodeContext state)
    {
      return state;
    }

    protected virtual CodeContext EndVisitEntityMapping(IEntityMapping composite, CodeContext state)
    {
      return state;
    }

    /// <summary>
    /// Warns only inside an extension subclass and only when the class name carries no namespace;
    /// if there is no execution context, no warning is logged.
    /// </summary>
    protected void CheckNamespaceName(IComponent reference, string className, CodeContext state)
    {
      var namespaceName = className.GetNamespaceName();
      if (ExtensionSubclasses.TryPeek(out var extension) && namespaceName == null)
      {
        var warning = $"Extension subclass \"{Mappings.Peek().Name}.{extension.name}\" contains property \"{reference.Name}\" of type \"{className}\" with no namespace specified.";
        state.GeneratorExecutionContext?.LogWarning(warning, Warning.CodeGeneration);
      }
    }

    /// <summary>
    /// Keeps candidates whose class name equals the current parent's name. With two or more, it
    /// prefers one whose property-ref or formula equals left's formula, then left's property-ref;
    /// otherwise it returns the first, or null if none. For example, if left.formula1 is "code" and
    /// the second candidate has propertyref "code", the second is returned.
    /// </summary>
    protected HbmOneToOne FindInverseOneToOne(HbmOneToOne left, IEnumerable<HbmOneToOne> candidates)
    {
      var parent = Parents.Peek();
      var candidateArray = candidates.Where(o => o.Class.GetClassName() == parent.Name).ToArray();
      if (candidateArray.Length > 1)
      {
        if (left.formula1 != null)
        {
          var match = candidateArray.FirstOrDefault(r => r.propertyref == left.formula1 || r.formula1 == left.formula1);
          if (match != null)
          {
            return match;
          }
        }

        if (left.propertyref != null)
        {
          var match = candidateArray.FirstOrDefault(r => r.propertyref == left.propertyref || r.formula1 == left.propertyref);
          if (match != null)
          {
            return match;
          }
        }
      }

      return candidateArray.FirstOrDefault();
    }

    /// <summary>
    /// Candidates must point back to the current parent and have the same key column names in the
    /// same order as the set's key; SequenceEqual is order-sensitive, so ("a","b") does not match
    /// ("b","a").
    /// </summary>
    protected HbmManyToOne FindInverseManyToOne(HbmSet left, IEnumerable<HbmManyToOne> candidates)
    {
      var parent = Parents.Peek();
      var candidateArray = candidates.Where(r => r.Class.GetClassName() == parent.Name).ToArray();
      var columns = left.key.Columns.ToArray();
      return candidateArray.FirstOrDefault(r => r.Columns.Select(c => c.name).SequenceEqual(columns.Select(c => c.name)));
    }

    /// <summary>
    /// Looks among the referenced entity's sets for a one-to-many back to the current parent whose
    /// key columns equal the many-to-one's columns, in order.
    /// </summary>
    protected HbmSet FindInverseSet(HbmManyToOne left, IEntityMapping referenced, CodeContext state)
    {
      var sets = referenced.GetChildren(state.Mappings, true, true)
                .OfType<HbmSet>()
                .ToArray();
      var parent = Parents.Peek();
      var setArray = sets.Where(r => r.ElementRelationship is HbmOneToMany x && x.Class.GetClassName() == parent.Name).ToArray();
      var columns = left.Columns.ToArray();
      return setArray.FirstOrDefault(r => r.key.Columns.Select(c => c.name).SequenceEqual(columns.Select(c => c.name)));
    }

    protected HbmSet FindManyToManyFromJoinClassManyToOne(IEntityMapping joinClass, HbmManyToOne manyToOne, IEntityMapping manyToOneClass, CodeContext state)
    {
      // Returns null when there is no join class or it has no table, since the match below is by
      // table name.
      if (joinClass == null || joinClass.Table == null)
      {
        return null;
      }
      var setArray = manyToOneClass.GetChildren(state.Mappings, true, true)
                .OfType<HbmSet>()
                .Where(s => s.table != null)
                .ToArray();

      foreach (var set in setArray)
      {
        // Table names are compared ignoring case with the invariant culture, and key columns must
        // equal the many-to-one's columns in the same order.
        if (string.Equals(joinClass.Table, set.table, StringComparison.InvariantCultureIgnoreCase) &&
            set.key.Columns.Select(c => c.name).SequenceEqual(manyToOne.Columns.Select(c => c.name)))
        {
          return set;
        }
      }

      return null;
    }

    /// <summary>
    /// Finds the opposite side of a many-to-many: a set on the other class that points back to the
    /// current parent, uses the same table ignoring case, and has a key equal to this side's
    /// many-to-many columns.
    /// </summary>
    protected HbmSet FindInverseManyToManySet(HbmSet manyToManySet, HbmManyToMany manyToMany, IEntityMapping manyToManyClass, CodeContext state)
    {
      var sets = manyToManyClass.GetChildren(state.Mappings, true, true)
                .OfType<HbmSet>()
                .ToArray();
      var parent = Parents.Peek();
      var setArray = sets.Where(r => r.ElementRelationship is HbmManyToMany x && x.Class.GetClassName() == parent.Name && string.Equals(manyToManySet.table, r.table, StringComparison.InvariantCultureIgnoreCase)).ToArray();
      var columns = manyToMany.Columns.ToArray();
      return setArray.FirstOrDefault(r => r.key.Columns.Select(c => c.name).SequenceEqual(columns.Select(c => c.name)));
    }

    /// <summary>
    /// Considers the parent's other sets with a table and many-to-many elements whose table equals
    /// either the one-to-many class string or that class's mapped table, and returns the first
    /// whose key columns equal the leaf's key.
    /// </summary>
    protected HbmSet FindManyToManyFromOneToMany(IComposite parent, HbmSet leaf, HbmOneToMany oneToMany, IEntityMapping oneToManyClass, CodeContext state)
    {
      return parent.GetChildren(state.Mappings, true, true)
          .OfType<HbmSet>()
          .Where(s => s != leaf)
          .Where(s => s.table != null)
          .Where(s => s.ElementRelationship is HbmManyToMany)
          .Where(s => string.Equals(s.table, oneToMany.Class, StringComparison.InvariantCultureIgnoreCase) || string.Equals(s.table, oneToManyClass.Table, StringComparison.InvariantCultureIgnoreCase))
          .ToArray()
          .FirstOrDefault(set => set.key.Columns.Select(c => c.name).SequenceEqual(leaf.key.Columns.Select(c => c.name)));
    }

    /// <summary>
    /// Among the parent's other sets sharing the many-to-many set's key columns, returns the first
    /// one-to-many whose class resolves to the given join class.
    /// </summary>
    protected HbmSet FindJoinClassSet(IComposite parent, HbmSet manyToManySet, IEntityMapping joinClass, CodeContext state)
    {
      if(joinClass == null)
      {
        return null;
      }

      var sets = parent.GetChildren(state.Mappings, true, true)
                .OfType<HbmSet>()
                .Where(s => s != manyToManySet)
                .ToArray();
      var memberSets = sets.Where(s => s.key.Columns.Select(c => c.name).SequenceEqual(manyToManySet.key.Columns.Select(c => c.name))).ToArray();

      foreach (var set in memberSets)
      {
        if (set.ElementRelationship is HbmOneToMany oneToMany)
        {
          // The class name is resolved relative to the current type namespace, and the match below
          // compares the resolved mapping by reference.
          var oneToManyClass = oneToMany.Class.GetEntityMapping(state.Mappings, TypeNamespaces.Peek().Name).entityMapping;
          if (oneToManyClass == joinClass)
          {
            return set;
          }
        }
      }

      return null;
    }

    protected HbmManyToOne FindJoinClassManyToOne(IEntityMapping joinClass, HbmSet manyToManySet, CodeContext state)
    {
      if(joinClass == null)
      {
        return null;
      }
      // Class names inside the join class are resolved relative to the join class's own mapping,
      // not the current one.
      var nsName = state.HbmMappings[joinClass].Name;
      var relationships = joinClass.GetChildren(state.Mappings, true, true)
                .OfType<HbmManyToOne>()
                .ToArray();

      if (manyToManySet.ElementRelationship is HbmManyToMany manyToMany)
      {
        foreach (var manyToOne in relationships)
        {
          var manyToOneClass = manyToOne.Class.GetEntityMapping(state.Mappings, nsName).entityMapping;
          var manyToManyClass = manyToMany.Class.GetEntityMapping(state.Mappings, nsName).entityMapping;
          if (manyToOneClass == manyToManyClass)
          {
            // A match needs the same target class and the same column names in the same order as
            // the many-to-many side.
            if (manyToMany.Columns.Select(c => c.name).SequenceEqual(manyToOne.Columns.Select(c => c.name)))
            {
              return manyToOne;
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Matches the table against each class's Table, or its Name when Table is null, ignoring case
    /// with the current culture, and returns the first match across the mappings in order.
    /// </summary>
    protected HbmClass FindJoinClass(string table, ICollection<HbmMapping> mappings)
    {
      return mappings.SelectMany(mapping => mapping.Entities.OfType<HbmClass>())
        .FirstOrDefault(hbmClass => string.Equals(table, hbmClass.Table ?? hbmClass.Name, StringComparison.CurrentCultureIgnoreCase));
    }

    /// <summary>
    /// Inside a component, interfaces go to the namespace of the component's own type; otherwise
    /// they go to the mapping's namespace.
    /// </summary>
    protected CodeNamespace GetInterfaceNamespace()
    {
      var @namespace = InterfaceNamespaces.Peek();
      if (Components.Any())
      {
        @namespace = Types.Peek().GetNamespace();
      }
      return @namespace;
    }
  }
}
