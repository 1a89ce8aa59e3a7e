/*
 * Generates, as CodeDom, the Entity Framework data context for a set of mappings when the Context
 * generation flag is set, then always passes the state down the middleware chain. Write declares
 * an abstract self-referencing generic context class and a concrete subclass for the main mapping.
 * It registers the abstract class and its namespace on the compile unit and makes that class
 * implement the other mappings' context interfaces. The static helpers fill each mapping's
 * interface, add DbSet members and explicit interface implementations to the registered class, and
 * insert per-entity configuration calls into its OnModelCreating, so the last two read what Write
 * registered.
 */
using System;
using Briraria.Platform.Metadata;
using Briraria.Platform.Middleware;
using System.CodeDom;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class DataContextWriter:IMiddleware<CodeContext>
    {
        /// <summary>
        /// Works in two passes: the first covers every mapping and declares classes for the main
        /// one only, and the second links the other mappings' interfaces into the main class.
        /// </summary>
        private void Write(CodeContext state)
        {
            // Compared below by reference, not by name, so only this exact mapping instance gets
            // the context classes.
            var mainMapping = state.GetMainMapping();
            foreach (var mapping in state.Mappings)
            {
                // Each mapping's namespace must already exist in the compile unit, because First
                // throws when none has that name.
                var codeNamespace = state.CompileUnit.Namespaces.OfType<CodeNamespace>()
                    .First(n => n.Name == mapping.@namespace);
                // Fetched for every mapping, but only the main mapping's interface becomes a
                // direct base type of the class declared below.
                var contextInterface = state.GetOrCreateDataContextInterfaceType(mapping);
                if (ReferenceEquals(mapping, mainMapping))
                {
                    // Recorded so the static helpers can compare an entity's namespace with this
                    // one and qualify type names when they differ.
                    state.CompileUnit.SetMainDataContextNamespace(codeNamespace);
                    if (state.GenerationType.HasFlag(GenerationType.Classes))
                    {
                        // For a context named ShopContext this declares abstract partial
                        // ShopContext<T> where T : ShopContext<T>, based on DbContext and the
                        // mapping's interface. The protected constructor calls Initialize(), and
                        // the three fields typed "partial void" with method-like names spell out
                        // hook declarations for another part of the partial class.
                        var dataContextType =
                            state.CreateTypeDeclaration(codeNamespace, mapping.context, mapping, true)
                                .Self(x => x.IsClass = true)
                                .Self(x => x.IsPartial = true)
                                .Self(x =>
                                    x.TypeAttributes = TypeAttributes.Public | TypeAttributes.Abstract)
                                .Self(x =>
                                {
                                    // The constraint names the class itself with T as its
                                    // argument, which gives the self-referencing bound.
                                    var parameter = new CodeTypeParameter("T");
                                    var constraint = new CodeTypeReference(mapping.context);
                                    constraint.TypeArguments.Add(new CodeTypeReference(parameter));
                                    parameter.Constraints.Add(constraint);
                                    x.TypeParameters.Add(parameter);
                                })
                                .Self(x => x.BaseTypes.Add(new CodeTypeReference("DbContext")))
                                .Self(x => x.BaseTypes.Add(new CodeTypeReference(contextInterface.Name)))
                                .Self(x => x.Members.Add(new CodeConstructor
                                {
                                    Attributes = MemberAttributes.Family,
                                    Parameters = {new CodeParameterDeclarationExpression("DbContextOptions<T>", "options")},
                                    BaseConstructorArgs =
                                    {
                                        new CodeVariableReferenceExpression("options")
                                    },
                                    Statements =
                                    {
                                        new CodeSnippetExpression("Initialize()")
                                    }
                                }))
                                .Self(x => x.Members.Add(new CodeMemberField()
                                {
                                    Attributes = MemberAttributes.ScopeMask,
                                    Type = new CodeTypeReference("partial void"),
                                    Name = "Initialize()"
                                }))
                                .Self(x =>
                                    x.Members.Add(new CodeMemberField()
                                    {
                                        Attributes = MemberAttributes.ScopeMask,
                                        Type = new CodeTypeReference("partial void"),
                                        Name = "DoModelCreating(ref ModelBuilder modelBuilder)"
                                    }))
                                .Self(x =>
                                    x.Members.Add(new CodeMemberField()
                                    {
                                        Attributes = MemberAttributes.ScopeMask,
                                        Type = new CodeTypeReference("partial void"),
                                        Name = "DoConfiguring(ref DbContextOptionsBuilder optionsBuilder)"
                                    }))
                                .Self(x => x.Members.Add(new CodeMemberMethod
                                {
                                    Attributes = MemberAttributes.Family | MemberAttributes.Override,
                                    Name = "OnModelCreating",
                                    Parameters =
                                    {
                                        new CodeParameterDeclarationExpression("ModelBuilder", "modelBuilder")
                                    },
                                    Statements =
                                    {
                                        new CodeSnippetExpression("var providerType = Database.GetProviderType()"),
                                        new CodeSnippetExpression(
                                            "modelBuilder.Model.SetAnnotation(Briraria.Platform.Metadata.Constants.ProviderType, providerType)")
                                    }
                                }))
                                .Self(x =>
                                {
                                    // Fetches the OnModelCreating just added, so the statements
                                    // below follow the provider-type lookup and can use
                                    // providerType.
                                    var method = x.Members.OfType<CodeMemberMethod>().First(m => m.Name == "OnModelCreating");
                                    // A blank schema leaves the provider's default schema;
                                    // otherwise the default schema is set at runtime only for
                                    // PostgreSQL and SQL Server.
                                    if (!string.IsNullOrWhiteSpace(mapping.schema))
                                    {
                                        method.Statements.Add(new CodeSnippetStatement($@"
            if (providerType == Briraria.Platform.Metadata.HbmProviderType.PostgreSQL || providerType == Briraria.Platform.Metadata.HbmProviderType.SQLServer)
            {{
                modelBuilder.HasDefaultSchema(""{mapping.schema}"");
            }}"));
                                    }
                                    // One ConfigureTvp call per key, with the key's parts joined
                                    // as generic arguments, e.g. parts A and B give
                                    // ConfigureTvp<A, B>().
                                    foreach (var tvp in state.Mappings.GetKeys())
                                    {
                                        method.Statements.Add(
                                            new CodeSnippetExpression(
                                                $"modelBuilder.ConfigureTvp<{string.Join(", ", tvp)}>()"));
                                    }
                                    // ApplyConfiguration finds this statement by its text and
                                    // inserts entity configuration before it, so the user hook
                                    // runs after all configurations. Changing this text breaks
                                    // that lookup.
                                    method.Statements.Add(new CodeSnippetStatement(
                                        @"
            DoModelCreating(ref modelBuilder);"));
                                    // The base call stays last, after the hook.
                                    method.Statements.Add(new CodeSnippetExpression("base.OnModelCreating(modelBuilder)"));
                                })
                                .Self(x => x.Members.Add(new CodeMemberMethod
                                {
                                    Attributes = MemberAttributes.Family | MemberAttributes.Override,
                                    Name = "OnConfiguring",
                                    Parameters =
                                    {
                                        new CodeParameterDeclarationExpression("DbContextOptionsBuilder", "optionsBuilder")
                                    },
                                    Statements =
                                    {
                                        new CodeSnippetExpression(
                                            "DoConfiguring(ref optionsBuilder)"),
                                        new CodeSnippetExpression("base.OnConfiguring(optionsBuilder)")
                                    }
                                }))
                                .Self(x => x.AddContextAttribute())
                                .Self(x=> state.CompileUnit.SetMainDataContextType(x));
                        
                        // A concrete class with the same name closes the generic, e.g. ShopContext
                        // : ShopContext<ShopContext>, and its public constructor takes
                        // DbContextOptions<ShopContext>, which is the DbContextOptions<T> the base
                        // constructor expects. Later members go on the abstract class, not on this
                        // one.
                        var concreteDataContextType =
                            state.CreateTypeDeclaration(codeNamespace, mapping.context, mapping, true)
                                .Self(x => x.IsClass = true)
                                .Self(x => x.IsPartial = true)
                                .Self(x =>
                                    x.TypeAttributes = TypeAttributes.Public)
                                .Self(x => x.BaseTypes.Add(new CodeTypeReference($"{mapping.context}<{mapping.context}>")))
                                .Self(x => x.Members.Add(new CodeConstructor
                                {
                                    Attributes = MemberAttributes.Public,
                                    Parameters =
                                    {
                                        new CodeParameterDeclarationExpression(
                                            $"DbContextOptions<{x.Name}>", "options")
                                    },
                                    BaseConstructorArgs =
                                    {
                                        new CodeVariableReferenceExpression("options")
                                    }
                                }))
                                .Self(x => x.AddContextAttribute());
                    }
                }

               
            }

            state.GetOrCreateDataContextInterfaceType(mainMapping);
               
            // Second pass: every mapping except the main one contributes its interface to the main
            // context class.
            foreach (var mapping in state.Mappings.Where(m=> !ReferenceEquals(m, mainMapping)))
            {
                // E.g. namespace Sales and context OrderContext give Sales.IOrderContext, or just
                // IOrderContext when Sales is also the main namespace.
                var otherInterface =
                    new CodeTypeReference($"{mapping.@namespace}.I{mapping.context}");
                if (mapping.@namespace == mainMapping.@namespace)
                {
                    otherInterface = new CodeTypeReference($"I{mapping.context}");
                    
                }
                if (state.GenerationType.HasFlag(GenerationType.Classes))
                {
                    // Reads the class registered in the first pass.
                    var dataContextType = state.CompileUnit.GetMainDataContextType();
                    // Skips interfaces already listed, comparing the type text, so Sales.IX and IX
                    // count as different.
                    if (dataContextType.BaseTypes.Cast<CodeTypeReference>()
                        .All(r => r.BaseType != otherInterface.BaseType))
                    {
                        dataContextType.BaseTypes.Add(otherInterface);
                    }
                }
            }
        }

        /// <summary>
        /// Declares on the mapping's own interface what AddContextPropertyDefinition implements on
        /// the main class: an IQueryable property when mapped, and in every case a
        /// Create{className} factory returning the interface type.
        /// </summary>
        internal static void AddContextPropertyDeclaration(string interfaceName, string className, CodeNamespace codeNamespace, HbmMapping mapping, string pluralName, bool mapped, CodeContext state)
        {
            var contextInterface = state.GetOrCreateDataContextInterfaceType(mapping);
            
            if (mapped)
            {
                var dbSetProperty = new CodeMemberProperty()
                {
                    Name = pluralName, 
                    Type = new CodeTypeReference($"IQueryable<{interfaceName}>"),
                    Attributes = MemberAttributes.Public
                };
                // The placeholder expression makes GetStatements non-empty, which marks the
                // property as having a getter.
                dbSetProperty.GetStatements.Add(new CodeExpression());
                contextInterface.Members.Add(dbSetProperty);
            }
            
            // Declared even for unmapped entities, which get a factory but no queryable property.
            var createMethod = new CodeMemberMethod()
            {
                Name = $"Create{className}",
                ReturnType = new CodeTypeReference(interfaceName)
            };
            
            contextInterface.Members.Add(createMethod);
        }

        /// <summary>
        /// Adds the implementation side to the main context class, whatever mapping the entity
        /// belongs to: a DbSet-backed property and an explicit interface implementation for mapped
        /// entities, and in every case the factory method.
        /// </summary>
        internal static void AddContextPropertyDefinition(string interfaceName, string className, CodeNamespace codeNamespace,
            HbmMapping mapping, CodeCompileUnit compileUnit, string pluralName, bool mapped)
        {
            var dataContextType = compileUnit.GetMainDataContextType();
            var mainNamespace = compileUnit.GetMainDataContextNamespace();
            var mainInterface = $"I{mapping.context}";
            // E.g. interface IOrder in namespace Sales with context Shop becomes Sales.IOrder and
            // Sales.IShop when Sales is not the main namespace.
            if (mainNamespace.Name != codeNamespace.Name)
            {
                interfaceName = $"{mapping.@namespace}.{interfaceName}";
                mainInterface = $"{mapping.@namespace}.{mainInterface}";
            }
            
            var entityTypeName = className;
            if (mainNamespace.Name != codeNamespace.Name)
            {
                entityTypeName = $"{mapping.@namespace}.{entityTypeName}";
            }
            
            if (mapped)
            {
                var dataSetTypeName = $"DbSet<{entityTypeName}>";
                // MakeUnique runs against the class's members, and the field is added before the
                // second call, so the field and property names are checked against different
                // member sets.
                var dataSetName = "_" + pluralName.MakeUnique(dataContextType);
                var field = new CodeMemberField()
                {
                    Name = dataSetName, 
                    Type = new CodeTypeReference(dataSetTypeName),
                    Attributes = MemberAttributes.Private
                };
                dataContextType.Members.Add(field);
                
                // With no clash, entity Order with plural Orders gives the private field _Orders
                // and the public DbSet<Order> Orders.
                var publicDbSetName = pluralName.MakeUnique(dataContextType);
                var dbSetProperty = new CodeMemberProperty()
                {
                    Name = publicDbSetName, 
                    Type = new CodeTypeReference(dataSetTypeName),
                    Attributes = MemberAttributes.Public | MemberAttributes.Final
                };
                dbSetProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name)));
                dbSetProperty.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), new CodePropertySetValueReferenceExpression()));
                dataContextType.Members.Add(dbSetProperty);
                
                // Implemented explicitly for the main interface, so an IQueryable<IOrder> property
                // named Orders can sit beside the DbSet property, whose uniqueness-adjusted name
                // it returns.
                var queryableProperty = new CodeMemberProperty()
                {
                    Name = pluralName, 
                    Type = new CodeTypeReference($"IQueryable<{interfaceName}>"),
                    Attributes = MemberAttributes.Public,
                    PrivateImplementationType = new CodeTypeReference(mainInterface)
                };
                queryableProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), publicDbSetName)));
                dataContextType.Members.Add(queryableProperty);
            }
            
            // The explicit implementation returns the interface type, but its body creates the
            // concrete entity class.
            var createMethod = new CodeMemberMethod()
            {
                Name = $"Create{className}",
                PrivateImplementationType = new CodeTypeReference(mainInterface),
                ReturnType = new CodeTypeReference(interfaceName),
                Attributes = MemberAttributes.Public | MemberAttributes.Final,
            };
            createMethod.Statements.Add(new CodeSnippetExpression($"return new {entityTypeName}()"));
            dataContextType.Members.Add(createMethod);
        }

        /// <summary>
        /// Registers one entity with the model: a mapped entity gets its generated Configuration
        /// class applied, and an unmapped one is ignored by the model builder.
        /// </summary>
        public static void ApplyConfiguration(string className, CodeNamespace codeNamespace,
            CodeCompileUnit compileUnit, bool mapped)
        {
            var dataContextType = compileUnit.GetMainDataContextType();
            var mainNamespace = compileUnit.GetMainDataContextNamespace();
            var modelCreatingMethod = dataContextType.Members.OfType<CodeMemberMethod>().First(m => m.Name == "OnModelCreating");
            // Locates the anchor statement that Write places in OnModelCreating; First throws if
            // it is missing.
            var statement = modelCreatingMethod.Statements.OfType<CodeSnippetStatement>().First(s => s.Value.Contains("DoModelCreating(ref modelBuilder);"));
            // Each insert goes at the anchor's current index, so configurations keep their call
            // order and all stay before the hook.
            var insertIndex = modelCreatingMethod.Statements.IndexOf(statement);
            // A null prefix interpolates as empty text, leaving the class name unqualified in the
            // main namespace.
            var codeNamespaceBase = codeNamespace.Name == mainNamespace.Name
                ? null
                : $"{codeNamespace.Name}.";
            if(mapped)
                modelCreatingMethod.Statements.Insert(insertIndex,
                    new CodeExpressionStatement(new CodeSnippetExpression($"modelBuilder.ApplyConfiguration(new {codeNamespaceBase}{className}Configuration(this.GetModelOptionsExtension()))")));
            else
                modelCreatingMethod.Statements.Insert(insertIndex,
                    new CodeExpressionStatement(new CodeSnippetExpression($"modelBuilder.Ignore<{codeNamespaceBase}{className}>()")));
        }

        /// <summary>
        /// Write runs only when the Context flag is set, but the next middleware is awaited in
        /// every case.
        /// </summary>
        public async Task InvokeAsync(CodeContext context, Delegate<CodeContext> next)
        {
            if (context.GenerationType.HasFlag(GenerationType.Context))
            {
                Write(context);
            }
            
            await next(context);
        }
    }
}
