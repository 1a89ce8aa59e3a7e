using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Briraria.Platform.Middleware;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    /// <summary>
    /// Worker that writes entity classes for Entity Framework model generation.
    /// </summary>
    public class ClassWriter : IMiddleware<CodeContext>
    {
        /// <summary>
        /// Processes the given context, generating model using Entity Framework.
        /// </summary>
        /// <param name="context">The active code context.</param>
        /// <param name="next">Next middleware to execute.</param>
        public async Task InvokeAsync(CodeContext context, Delegate<CodeContext> next)
        {
            // Each mapping is visited with a fresh visitor, so the namespace, mapping, class and
            // extends stacks never carry state from one mapping into the next.
            foreach (var mapping in context.Mappings)
            {
                mapping.Accept(new Visitor(), context);
            }
            // The next writer runs only after every mapping has been visited, so later stages can
            // rely on all entity and component types already being in the compile unit.
            await next(context);
        }

        /// <summary>
        /// Class visitor.
        /// </summary>
        class Visitor : Visitor<CodeContext>
        {
            /// <summary>
            /// Parallel stacks follow the nesting of the visit; each push is matched by a pop after
            /// the base visit returns, so the top always describes the element that currently
            /// encloses the visit.
            /// </summary>
            private readonly Stack<string> _extends = new Stack<string>();
            private readonly Stack<CodeNamespace> _interfaceNamespaces = new Stack<CodeNamespace>();
            private readonly Stack<HbmMapping> _mappings = new Stack<HbmMapping>();
            private readonly Stack<CodeNamespace> _typeNamespaces = new Stack<CodeNamespace>();
            private readonly Stack<IEntityMapping> _classes = new Stack<IEntityMapping>();

            /// <summary>
            /// Visits given mapping schema and selects its namespace.
            /// </summary>
            /// <param name="composite">The mapping schema object.</param>
            /// <param name="state">Data context.</param>
            /// <remarks>
            /// Identifies the namespace for generated classes.
            /// </remarks>
            public override CodeContext VisitHbmMapping(HbmMapping composite, CodeContext state)
            {
                _mappings.Push(composite);
                // First throws if no namespace of this name was declared earlier, so a
                // namespace-creating stage must run before this writer.
                var nameSpace = state.CompileUnit.Namespaces.Cast<CodeNamespace>().First(n => n.Name == composite.@namespace);
                _interfaceNamespaces.Push(nameSpace);
                _typeNamespaces.Push(nameSpace);
                // The namespace is pushed before the base visit so that nested classes and
                // components resolve it by peeking; it is popped in reverse order of the pushes.
                state = base.VisitHbmMapping(composite, state);
                _typeNamespaces.Pop();
                _interfaceNamespaces.Pop();
                _mappings.Pop();
                return state;
            }

            /// <summary>
            /// Visits given class element and type declaration.
            /// </summary>
            /// <param name="composite">The class object to visit.</param>
            /// <param name="state">Context for code generation.</param>
            public override CodeContext VisitHbmClass(HbmClass composite, CodeContext state)
            {
                var mapping = _mappings.Peek();
                // A class with no schema of its own takes the schema of its mapping; this writes
                // back into the metadata that later writers read.
                composite.schema ??= mapping.schema;

                if (string.IsNullOrWhiteSpace(composite.Table))
                {
                    // With no table given, the table name defaults to the class name.
                    composite.table = composite.Name;
                    if (!string.IsNullOrWhiteSpace(composite.View) && string.Equals(composite.Name, composite.View))
                    {
                        // When the view has the same name as the class, the MetaId becomes the
                        // table name so the table does not share the view's name.
                        composite.table = composite.MetaId;
                    }
                }

                state = base.VisitHbmClass(composite, state);
                return state;
            }

            /// <summary>
            /// Visits given subclass element and type declaration.
            /// </summary>
            /// <param name="composite">The class object to visit.</param>
            /// <param name="state">Context for code generation.</param>
            public override CodeContext VisitHbmSubclass(HbmSubclass composite, CodeContext state)
            {
                // The extends value of a subclass is pushed so that VisitEntityMapping can give
                // the generated class that base.
                _extends.Push(composite.extends);
                state = base.VisitHbmSubclass(composite, state);
                _extends.Pop();
                return state;
            }

            /// <summary>
            /// Visits given joined subclass element and type declaration.
            /// </summary>
            /// <param name="composite">The class object to visit.</param>
            /// <param name="state">Context for code generation.</param>
            public override CodeContext VisitHbmJoinedSubclass(HbmJoinedSubclass composite, CodeContext state)
            {
                var mapping = _mappings.Peek();
                // Joined subclasses inherit the mapping schema when none is set, in the same way
                // as classes.
                composite.schema ??= mapping.schema;

                _extends.Push(composite.extends);
                state = base.VisitHbmJoinedSubclass(composite, state);
                _extends.Pop();
                return state;
            }

            /// <summary>
            /// Visits given union subclass element and type declaration.
            /// </summary>
            /// <param name="composite">The class object to visit.</param>
            /// <param name="state">Context for code generation.</param>
            public override CodeContext VisitHbmUnionSubclass(HbmUnionSubclass composite, CodeContext state)
            {
                var mapping = _mappings.Peek();
                // Union subclasses also inherit the mapping schema when none is set.
                composite.schema ??= mapping.schema;

                _extends.Push(composite.extends);
                state = base.VisitHbmUnionSubclass(composite, state);
                _extends.Pop();
                return state;
            }

            /// <summary>
            /// Visits given entity mapping and creates the type.
            /// </summary>
            /// <param name="composite">The class object to visit.</param>
            /// <param name="state">Context for code generation.</param>
            public override CodeContext VisitEntityMapping(IEntityMapping composite, CodeContext state)
            {
                // TryPeek leaves extends null for a root class with no enclosing subclass, so
                // CreateClass receives no base.
                _extends.TryPeek(out var extends);

                var mapping = _mappings.Peek();
                _typeNamespaces.Peek().CreateClass(state, mapping, composite, extends);
                // The entity is pushed so that components nested in it can check whether their
                // owner is mapped.
                _classes.Push(composite);
                state = base.VisitEntityMapping(composite, state);
                _classes.Pop();
                return state;
            }

            /// <summary>
            /// Visits given extension subclass and type declaration.
            /// </summary>
            /// <param name="composite">The class object to visit.</param>
            /// <param name="state">Context for code generation.</param>
            public override CodeContext VisitHbmExtensionSubclass(HbmExtensionSubclass composite, CodeContext state)
            {
                foreach (var t in composite.Targets)
                {
                    var (@namespace, _) = t.name.Deconstruct();
                    // A target name with no namespace resolves against the current mapping's
                    // namespace.
                    var (cls, _) = t.name.GetEntityMapping(state.Mappings, @namespace ?? _mappings.Peek().Name);
                    _classes.Push(cls);
                    // The base visit is run once per target, each time with that target's entity
                    // on top of the class stack, so nested components are built for each target
                    // owner.
                    state = base.VisitHbmExtensionSubclass(composite, state);
                    _classes.Pop();
                }
                return state;
            }

            /// <summary>
            /// Visits given component and creates types for it.
            /// </summary>
            /// <param name="composite">The property object to visit.</param>
            /// <param name="state">Context for code generation.</param>
            public override CodeContext VisitHbmComponent(HbmComponent composite, CodeContext state)
            {
                // A component class name with no namespace falls back to the enclosing mapping's
                // namespace.
                var nameSpaceName = composite.Class.GetNamespaceName() ?? _mappings.Peek().Name;

                // FirstOrDefault returns null here when the namespace is missing, and
                // CreateComponentType dereferences it right away.
                var nameSpace = state.CompileUnit.Namespaces.OfType<CodeNamespace>().FirstOrDefault(n => n.Name == nameSpaceName);

                CreateComponentType(nameSpace, _mappings.Peek(), composite, state);

                return base.VisitHbmComponent(composite, state);
            }

            /// <summary>
            /// Creates types for a component.
            /// </summary>
            /// <param name="codeNamespace">The namespace where to create the type.</param>
            /// <param name="mapping">The metadata mapping.</param>
            /// <param name="composite">The mapped component.</param>
            /// <param name="state">Context for code generation.</param>
            private void CreateComponentType(CodeNamespace codeNamespace, HbmMapping mapping, HbmComponent composite, CodeContext state)
            {
                var componentClassName = composite.Class.GetClassName();

                var owner = composite.parent;

                var classDeclaration = codeNamespace.Types.OfType<CodeTypeDeclaration>().FirstOrDefault(t => t.Name == componentClassName);
                // A component type is created only once per namespace; a later component with the
                // same class name reuses the first declaration and adds no new members.
                if (classDeclaration != null) return;

                // Declares the .Net interface of the standalone component.
                var interfaceDeclaration = state.CreateTypeDeclaration(codeNamespace, "I" + componentClassName, mapping);
                interfaceDeclaration.IsInterface = true;
                interfaceDeclaration.IsPartial = true;

                interfaceDeclaration.AddComments(composite.resources ?? mapping.resources, state, componentClassName);

                interfaceDeclaration.AddExternalInterfaces(composite, state);

                // Declare the .Net type of the standalone component.
                classDeclaration = state.CreateTypeDeclaration(codeNamespace, componentClassName, mapping);
                classDeclaration.IsClass = true;
                classDeclaration.IsPartial = true;
                classDeclaration.TypeAttributes = TypeAttributes.Public;

                var constructor = new CodeConstructor { Attributes = MemberAttributes.Public };
                classDeclaration.Members.Add(constructor);

                var method = new CodeMemberMethod
                {
                    Attributes = MemberAttributes.Public,
                    ReturnType = new CodeTypeReference(typeof(Type)),
                    Name = "GetMainInterface"
                };

                method.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression("typeof(" + interfaceDeclaration.Name + ")")));
                classDeclaration.Members.Add(method);

                var attributeName = "NotMapped";
                // The owning entity decides the generated shape. A mapped owner makes the
                // component Owned and forwards the owner's key; otherwise it is marked NotMapped
                // and gets no key members.
                if (_classes.Peek().Mapped)
                {
                    var iKeyedEntity = "IKeyedEntity";
                    var iKeyedEntityTypeReference = new CodeTypeReference(iKeyedEntity);
                    attributeName = "Owned";

                    interfaceDeclaration.BaseTypes.Add(new CodeTypeReference("IKeyedEntity"));

                    // The property takes the component's parent name, or "_Owner" when no parent
                    // is declared. The interface and class declare it under this same name.
                    var propertyName = owner?.name ?? "_Owner";
                    var keyedEntityProperty = new CodeMemberProperty
                    {
                        Name = propertyName,
                        Type = iKeyedEntityTypeReference,
                        Attributes = MemberAttributes.Public
                    };
                    // The interface property gets one empty placeholder statement, so it is
                    // treated as having a getter and no setter.
                    keyedEntityProperty.GetStatements.Add(new CodeExpression());
                    interfaceDeclaration.Members.Add(keyedEntityProperty);

                    var keyedEntityField = new CodeMemberField
                    {
                        Attributes = MemberAttributes.Private,
                        Type = iKeyedEntityTypeReference,
                        Name = "_keyedEntity"
                    };
                    classDeclaration.Members.Add(keyedEntityField);

                    keyedEntityProperty = new CodeMemberProperty
                    {
                        Name = propertyName,
                        Type = iKeyedEntityTypeReference,
                        Attributes = MemberAttributes.Public
                    };
                    keyedEntityProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), keyedEntityField.Name)));
                    keyedEntityProperty.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), keyedEntityField.Name), new CodePropertySetValueReferenceExpression()));
                    classDeclaration.Members.Add(keyedEntityProperty);

                    constructor = new CodeConstructor
                    {
                        Attributes = MemberAttributes.Assembly
                    };
                    constructor.Parameters.Add(new CodeParameterDeclarationExpression(iKeyedEntity, "keyedEntity"));
                    // An empty chained argument makes the generated constructor call this(), so
                    // the public parameterless constructor still runs before the field is set.
                    constructor.ChainedConstructorArgs.Add(new CodeSnippetExpression(""));
                    constructor.Statements.Add(new CodeSnippetExpression($"{keyedEntityField.Name} = keyedEntity"));
                    classDeclaration.Members.Add(constructor);

                    var keyValuesProperty = new CodeMemberProperty
                    {
                        Name = "KeyValues",
                        Type = new CodeTypeReference("object []"),
                        Attributes = MemberAttributes.Public
                    };
                    // KeyValues is read straight from the owning entity, so the component has no
                    // key of its own; it is marked NotMapped so it is not mapped to a column.
                    keyValuesProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), keyedEntityField.Name + ".KeyValues")));
                    keyValuesProperty.AddNotMappedAttribute();

                    classDeclaration.Members.Add(keyValuesProperty);
                }

                // attributeName is "Owned" or "NotMapped" and names the attribute applied to the generated
                // class.
                var customAttribute = new CodeAttributeDeclaration(new CodeTypeReference(attributeName));

                classDeclaration.CustomAttributes.Add(customAttribute);

                var interfaceFullName = codeNamespace.Name + "." + interfaceDeclaration.Name;
                // The class implements its own interface through the fully qualified name, e.g.
                // "Sales.IAddress" for component Address in namespace Sales.
                classDeclaration.BaseTypes.Add(new CodeTypeReference(interfaceFullName));

                classDeclaration.AddDisplayNameAttribute(codeNamespace, composite.resources ?? mapping.resources, state);
            }
        }
    }
}
