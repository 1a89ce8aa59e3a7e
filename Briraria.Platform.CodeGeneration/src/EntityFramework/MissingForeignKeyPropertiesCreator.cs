/*
 * Adds scalar foreign key properties that a mapping references by column but does not declare. For
 * a one-to-many set, the missing properties are created on the entity named by the one-to-many
 * class. They are matched to the owner's key properties, or to the property named by the key's
 * property-ref. For a many-to-one, they are created on the parent holding the reference and
 * matched to the referenced class's key. Columns pair with key properties by position, new
 * properties copy the key column's type facets, and the mapping objects are changed in place
 * before the next middleware runs.
 */
using System.Linq;
using System.Threading.Tasks;
using Briraria.Platform.Middleware;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
    public class MissingForeignKeyPropertiesCreator : IMiddleware<CodeContext>
    {
        public async Task InvokeAsync(CodeContext context, Middleware.Delegate<CodeContext> next)
        {
            foreach (var mapping in context.Mappings)
                mapping.Accept(new Visitor(), context);

            await next(context);
        }

        class Visitor : CodeGenerationVisitor
        {
            public override CodeContext VisitHbmSet(HbmSet leaf, CodeContext state)
            {
                var parent = Parents.Peek();

                if (leaf.ElementRelationship is HbmOneToMany oneToMany)
                {
                    var foreignKeyColumns = leaf.Key.Columns.ToArray();
                    // Starts from the owner's key. A property-ref replaces it with the named
                    // property, and if the helper finds none, a plain property of that name on the
                    // parent is used instead.
                    var primaryKeyProperties = Owners.Peek().Name.GetTypeMappings(state.Mappings, TypeNamespaces.Peek().Name);
                    if (!string.IsNullOrWhiteSpace(leaf.Key.propertyref))
                    {
                        primaryKeyProperties = Owners.Peek().Name.GetTypeMappings(leaf.Key.propertyref, state.Mappings, TypeNamespaces.Peek().Name);
                        if (!primaryKeyProperties.Any())
                        {
                            foreach (var property in parent.Children.OfType<HbmProperty>())
                            {
                                if (property.name != leaf.Key.propertyref) continue;
                                primaryKeyProperties = new ITypeMapping[] { property };
                                break;
                            }
                        }
                    }

                    // With neither a key nor a matching property-ref property there is nothing to
                    // pair the columns with, so generation stops.
                    if (!primaryKeyProperties.Any())
                    {
                        throw new MappingException($"Type \"{Classes.Peek().Name}\" has no primary key");
                    }
                    // The target is the entity on the many side, looked up by the one-to-many
                    // class name within the current mapping.
                    AddForeignKeyProperties(oneToMany.Class.GetEntityMapping(state.Mappings, Mappings.Peek().Name).entityMapping, primaryKeyProperties, foreignKeyColumns, state);
                }

                return base.VisitHbmSet(leaf, state);
            }

            public override CodeContext VisitHbmManyToOne(HbmManyToOne leaf, CodeContext state)
            {
                var parent = Parents.Peek();

                var foreignKeyColumns = leaf.Columns.ToArray();
                // A reference with a name but no class is assumed to point to a class of the same
                // name. This writes back into the mapping, so later steps see the filled-in class.
                if (string.IsNullOrWhiteSpace(leaf.Class) && !string.IsNullOrWhiteSpace(leaf.Name))
                {
                    var warning = $"ManyToOneWriter: attribute \"class\" is not specified for reference {InterfaceNamespaces.Peek().Name}.{Types.Peek().Name}.{leaf.Name}.";
                    state.GeneratorExecutionContext?.LogWarning(warning, Warning.CodeGeneration);

                    leaf.@class = leaf.Name;
                }

                var primaryKeyProperties = leaf.Class.GetTypeMappings(state.Mappings, TypeNamespaces.Peek().Name);
                if (!string.IsNullOrWhiteSpace(leaf.propertyref))
                {
                    primaryKeyProperties = leaf.Class.GetTypeMappings(leaf.propertyref, state.Mappings, TypeNamespaces.Peek().Name);
                }

                // Unlike the set case, an empty key list is not rejected here; it only fails
                // later, and only if a column needs a new property.
                AddForeignKeyProperties(parent, primaryKeyProperties, foreignKeyColumns, state);

                return base.VisitHbmManyToOne(leaf, state);
            }

            static void AddForeignKeyProperties(IComposite target, ITypeMapping[] primaryKeyProperties, HbmColumn[] foreignKeyColumns, CodeContext state)
            {
                // The existing properties, gathered by the helper with both flags set, decide
                // which columns already have a property.
                var sourceProperties = target.GetChildren(state.Mappings, true, true).OfType<IProperty>().ToArray();
                for (var columnNumber = 0; columnNumber < foreignKeyColumns.Length; columnNumber++)
                {
                    var foreignKeyColumn = foreignKeyColumns[columnNumber];
                    // Only each property's first column is compared, by name.
                    var sourceProperty = sourceProperties.FirstOrDefault(p => p.Columns.First().name == foreignKeyColumn.name);
                    if (sourceProperty == null)
                    {
                        // Example: columns CustomerId and RegionId with key properties Id and
                        // Region. If CustomerId already exists it is skipped, and RegionId gets a
                        // property built from Region. A third missing column with only two key
                        // properties throws.
                        if (columnNumber >= primaryKeyProperties.Length)
                        {
                            throw new MappingException($"Foreign key column \"{foreignKeyColumn.name}\" has no key property to match");
                        }
                        sourceProperty = CreateForeignKeyProperty((IProperty)primaryKeyProperties[columnNumber], foreignKeyColumn);
                        target.Add(sourceProperty);
                    }
                }
            }

            /// <summary>
            /// Only the key property's first column is read. The foreign key column is changed in
            /// place so its unicode, length, precision, scale, SQL type and similar facets match
            /// that key column, and it then becomes the new property's only item.
            /// </summary>
            static IProperty CreateForeignKeyProperty(IProperty primaryKeyProperty, HbmColumn foreignKeyColumn)
            {
                var primaryKeyColumn = primaryKeyProperty.Columns.First();

                foreignKeyColumn.unicode = primaryKeyColumn.unicode;
                foreignKeyColumn.fixedlength = primaryKeyColumn.fixedlength;
                foreignKeyColumn.timezone = primaryKeyColumn.timezone;
                foreignKeyColumn.accuracy = primaryKeyColumn.accuracy;
                foreignKeyColumn.casesensitive = primaryKeyColumn.casesensitive;
                foreignKeyColumn.length = primaryKeyColumn.length;
                foreignKeyColumn.precision = primaryKeyColumn.precision;
                foreignKeyColumn.scale = primaryKeyColumn.scale;
                foreignKeyColumn.sqltype = primaryKeyColumn.sqltype;

                // The property is named after the column and takes the key's type name. It is
                // non-null in the API only when the column is not null.
                return new HbmProperty { type1 = primaryKeyProperty.Type.name, name = foreignKeyColumn.name, apinotnull = foreignKeyColumn.notnull, Items = new object[] { foreignKeyColumn } };
            }
        }
    }
}
