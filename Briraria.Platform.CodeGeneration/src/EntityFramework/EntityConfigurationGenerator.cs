/*
 * Writes Entity Framework Core fluent configuration source from Hibernate-style mapping metadata
 * by visiting the mapping tree. The visit, enter and leave overrides append C# text to the
 * StringBuilder that state holds for the class being generated, indented by the shared Indent
 * level. Statements are addressed to builder for an entity, or to the lower-camel lambda parameter
 * of the enclosing owned component. Property visits collect index membership into the IndexMap on
 * top of Indexes and UniqueIndexes, and EndVisitComponent turns those maps into HasIndex calls
 * once the component's children are done. Relationship visits look up inverse navigations and
 * reconcile delete behavior from both ends, logging warnings through the generator context for
 * conflicting or suspicious settings. The generated text expects providerType and
 * _modelOptionsExtension to be in scope where it is compiled.
 */
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Briraria.Platform.Metadata.TextFormatter;
using Microsoft.CodeAnalysis;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Briraria.Platform.CodeGeneration.EntityFramework
{
	public class EntityConfigurationGenerator : CodeGenerationVisitor
	{
		#region CodeGenerationVisitor implementation

		/// <summary>
		/// True only when both the Classes and Context generation flags are set and the class on
		/// top of the Classes stack is mapped.
		/// </summary>
		public override Boolean EnterProperty(IProperty leaf, CodeContext state)
		{
			GenerationType generationType = state.GenerationType;
			return generationType.HasFlag(GenerationType.Classes) && generationType.HasFlag(GenerationType.Context) && Classes.Peek().Mapped;
		}

		/// <summary>
		/// Same test as EnterProperty plus the property's own mapped flag, so an unmapped HBM
		/// property gives false even inside a mapped class.
		/// </summary>
		public override Boolean EnterHbmProperty(HbmProperty leaf, CodeContext state)
		{
			GenerationType generationType = state.GenerationType;
			return generationType.HasFlag(GenerationType.Classes) && generationType.HasFlag(GenerationType.Context) && Classes.Peek().Mapped && leaf.mapped;
		}

		/// <summary>
		/// Writes one fluent Property(...) chain for a scalar property: key generation, column
		/// name, conversion, the provider-aware Build call and any inline default, closed by a
		/// semicolon. Per-provider defaults or formulas follow as separate statements. It also
		/// records the property in the current index maps, which EndVisitComponent reads later.
		/// </summary>
		public override CodeContext VisitProperty(IProperty leaf, CodeContext state)
		{
			String parentName;
			// The receiver is builder at entity level; inside an owned component it is the lambda
			// parameter that EnterHbmComponent named after the component, e.g. component Address
			// gives address.Property(x => x.Street).
			IComposite parentComposite = Parents.Peek();
			if (parentComposite is IEntityMapping)
			{
				parentName = "builder";
			}
			else
			{
				parentName = parentComposite.Name.MakeInitialLowerCase();
			}
			// Starts a chain with no terminator; the appends below add further calls, and the
			// semicolon written after the defaults closes it.
			state[Classes.Peek()].Indent(Indent).AppendFormat("{0}.Property(x => x.{1})\n", parentName, leaf.Name);

			// Only the first column of the property is used; a property with no columns makes
			// First throw.
			HbmColumn column = leaf.Columns.First();
			IndexMap indexes = Indexes.Peek();
			// Index names are comma separated and may be wrapped in parentheses, e.g. "(IX_A,
			// IX_B)" puts this property into both IX_A and IX_B. A property is added to an index
			// only once, and the list keeps visit order.
			if (!String.IsNullOrWhiteSpace(column.index))
			{
				foreach (String indexName in column.index.Replace("(", "").Replace(")", "").Split(new String[] { "," }, StringSplitOptions.RemoveEmptyEntries))
				{
					String name = indexName.Trim();
					if (!indexes.ContainsKey(name))
					{
						indexes.Add(name, new List<String>());
					}
					if (!indexes[name].Contains(leaf.Name))
					{
						indexes[name].Add(leaf.Name);
					}
				}
			}
			// Unique keys are split the same way; a bare unique flag with no uniquekey name
			// creates a single-column unique index keyed by the property name.
			IndexMap uniqueIndexes = UniqueIndexes.Peek();
			if (!String.IsNullOrWhiteSpace(column.uniquekey))
			{
				foreach (String indexName in column.uniquekey.Replace("(", "").Replace(")", "").Split(new String[] { "," }, StringSplitOptions.RemoveEmptyEntries))
				{
					String name = indexName.Trim();
					if (!uniqueIndexes.ContainsKey(name))
					{
						uniqueIndexes.Add(name, new List<String>());
					}
					if (!uniqueIndexes[name].Contains(leaf.Name))
					{
						uniqueIndexes[name].Add(leaf.Name);
					}
				}
			}
			else if (column.unique)
			{
				String name = leaf.Name;
				if (!uniqueIndexes.ContainsKey(name))
				{
					uniqueIndexes.Add(name, new List<String>());
				}
				if (!uniqueIndexes[name].Contains(leaf.Name))
				{
					uniqueIndexes[name].Add(leaf.Name);
				}
			}

			// Id properties get the generator name, then UseIdentityColumn for an identity,
			// ValueGeneratedOnAdd when the column is generated on add or when the column is not
			// null but the API property is not marked not-null, and ValueGeneratedNever otherwise.
			if (leaf is HbmId hbmId)
			{
				state[Classes.Peek()].Indent(Indent + 1).AppendFormat(".UseGenerator(\"{0}\")\n", hbmId.Generator);

				if (leaf.IsIdentity() || column.IsValueGeneratedOnAdd())
				{
					if (leaf.IsIdentity())
					{
						state[Classes.Peek()].Indent(Indent + 1).Append(".UseIdentityColumn()\n");
					}
					else if (column.IsValueGeneratedOnAdd())
					{
						state[Classes.Peek()].Indent(Indent + 1).Append(".ValueGeneratedOnAdd()\n");
					}
				}
				else if (!leaf.ApiNotNull && column.notnull)
				{
					state[Classes.Peek()].Indent(Indent + 1).Append(".ValueGeneratedOnAdd()\n");
				}
				else
				{
					state[Classes.Peek()].Indent(Indent + 1).Append(".ValueGeneratedNever()\n");
				}
			}

			// Version properties become row versions; they also skip IsRequired below and pass
			// version: true to Build.
			if (leaf is HbmVersion)
			{
				state[Classes.Peek()].Indent(Indent + 1).Append(".IsRowVersion()\n");
			}

			// Falls back to the property name when the column has no name of its own.
			String columnName = String.IsNullOrWhiteSpace(column.name) ? leaf.Name : column.name;
			state[Classes.Peek()].Indent(Indent + 1).AppendFormat(".HasColumnName(\"{0}\")\n", columnName);

			if (column.notnull && !(leaf is HbmVersion))
			{
				state[Classes.Peek()].Indent(Indent + 1).Append(".IsRequired(true)\n");
			}

			if (column.casesensitive)
			{
				state[Classes.Peek()].Indent(Indent + 1).Append(".CaseSensitive()\n");
			}

			// The property-ref text is written into the generated call as given, inside quotes.
			if (!String.IsNullOrWhiteSpace(leaf.UpperPropertyRef))
			{
				state[Classes.Peek()].Indent(Indent + 1).AppendFormat(".UpperPropertyRef(\"{0}\")\n", leaf.UpperPropertyRef);
			}
			(_, _, DataType propertyType, _, String converterType) = leaf.Type.name.GetPropertyType(column.details, state);
			// GetPropertyType supplies the DataType used for the rest of this method and an
			// optional converter expression, which goes into HasConversion unchanged.
			if (converterType != null)
			{
				state[Classes.Peek()].Indent(Indent + 1).AppendFormat(".HasConversion({0})\n", converterType);
			}
			// Booleans are lower-cased throughout so that they form C# literals in the generated
			// code.
			state[Classes.Peek()].Indent(Indent + 1).AppendFormat(".UseProviderNaming({0})\n", leaf.UseProviderNaming.ToString().ToLowerInvariant());
			// Slot 0 holds the provider-independent sqltype and slot providerType + 1 the override
			// for that provider; a plain sqltype with no details fills all four slots alike.
			String[] types = new String[4];
			if (column.details == null)
			{
				if (!String.IsNullOrEmpty(column.sqltype))
				{
					for (int t = 0; t < types.Length; t++)
					{
						types[t] = column.sqltype;
					}
				}
			}
			else
			{
				String sqlType;
				// The detail without a provider fills every slot first, so the provider-specific
				// details written afterwards override only their own slot.
				sqlType = column.details.FirstOrDefault(d => d.Provider is null)?.sqltype;
				if (sqlType != null)
				{
					for (int t = 0; t < types.Length; t++)
					{
						types[t] = sqlType;
					}
				}
				// Walks provider values from 0 through Oracle and stores each provider detail that
				// has a sqltype.
				for (int providerType = 0; providerType <= (int)HbmProviderType.Oracle; ++providerType)
				{
					sqlType = column.details.FirstOrDefault(d => d.Provider == (HbmProviderType)providerType)?.sqltype;
					if (sqlType != null)
					{
						types[providerType + 1] = sqlType;
						String typeValue = sqlType.ToUpperInvariant();
						// Warns, without changing the output, when an Oracle byte, short or int
						// property uses NUMBER(1) to NUMBER(4); the check is on the upper-cased
						// type, so number(3) matches as well.
						bool oracle = (HbmProviderType)providerType == HbmProviderType.Oracle;
						if (oracle)
						{
							oracle = propertyType == DataType.BYTE || propertyType == DataType.SHORT || propertyType == DataType.INT;
						}
						if (oracle)
						{
							oracle = typeValue == "NUMBER(1)" || typeValue == "NUMBER(2)" || typeValue == "NUMBER(3)" || typeValue == "NUMBER(4)";
						}
						if (oracle)
						{
							String message = "EntityConfigurationGenerator: Property \"" + Mappings.Peek().Name + "." + parentComposite.Name + "." + leaf.Name + "\""
								+ $" of type \"{propertyType}\", has wrong sqltype \"{typeValue}\","
								+ " because Oracle.NET Provider treats \"NUMBER(1)\" as \"Boolean\" and \"NUMBER(2)\", \"NUMBER(3)\", \"NUMBER(4)\" as \"Byte\".";
							// A missing generator execution context suppresses the warning instead
							// of failing.
							state.GeneratorExecutionContext?.LogWarning(message, Warning.WrongType);
						}
					}
				}
			}
			// The generated Build call refers to _modelOptionsExtension and providerType, which
			// must be in scope where the configuration runs, and receives the DataType as an enum
			// member name.
			state[Classes.Peek()].Indent(Indent + 1).AppendFormat(".Build(_modelOptionsExtension, providerType, Briraria.Platform.Metadata.DataType.{0},\n", propertyType);
			state[Classes.Peek()].Indent(Indent + 2).AppendFormat("types: new string [] {{ {0}, {1}, {2}, {3} }},\n",
				types[0].QuoteOrNull(), types[1].QuoteOrNull(), types[2].QuoteOrNull(), types[3].QuoteOrNull());
			// length falls back to 2000 when unset; precision and scale go through Int32.Parse, so
			// they must hold integer text or generation throws.
			state[Classes.Peek()].Indent(Indent + 2).AppendFormat("version: {0}, length: {1}, precision: {2}, scale: {3}, fixedLength: {4}, columnNotNull: {5},\n",
				(leaf is HbmVersion).ToString().ToLowerInvariant(), column.length ?? 2000.ToString(), Int32.Parse(column.precision), Int32.Parse(column.scale), column.fixedlength.ToString().ToLowerInvariant(), column.notnull.ToString().ToLowerInvariant());
			state[Classes.Peek()].Indent(Indent + 2).AppendFormat("unicode: {0}, timezone: Briraria.Platform.Metadata.HbmTimezoneType.{1}, accuracy: Briraria.Platform.Metadata.HbmAccuracyType.{2})",
				column.unicode.ToString().ToLowerInvariant(), column.timezone, column.accuracy);
			// Defaults are written inline only when there are no provider details; with details
			// they are handled after the chain is closed. The column's SQL default wins over the
			// formula, which wins over the property's C# default.
			if (column.details == null)
			{
				if (column.@default != null || leaf.Formula != null || leaf.Default != null)
				{
					if (!String.IsNullOrEmpty(column.@default))
					{
						state[Classes.Peek()].Append("\n");
						state[Classes.Peek()].Indent(Indent + 1).AppendFormat(".HasDefaultValueSql({0})", column.@default.Quote());
					}
					else if (!String.IsNullOrEmpty(leaf.Formula))
					{
						state[Classes.Peek()].Append("\n");
						state[Classes.Peek()].Indent(Indent + 1).AppendFormat(".HasComputedColumnSql({0}, stored: true)", leaf.Formula.QuoteFormula());
					}
					else if (!String.IsNullOrEmpty(leaf.Default))
					{
						// A C# default is adapted to the property type: strings are quoted, date
						// and time values not already written as a DateTime or TimeSpan expression
						// are wrapped in an invariant-culture Parse and logged as string literals,
						// GUIDs become new Guid(...), and integral values get a cast.
						String defaultValue = leaf.Default;
						if (propertyType == DataType.STRING)
						{
							defaultValue = defaultValue.Quote();
						}
						else if (propertyType == DataType.DATETIME)
						{
							if (!defaultValue.Contains("DateTime"))
							{
								defaultValue = "DateTime.SpecifyKind(DateTime.Parse(\"" + defaultValue + "\", System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc)";
								LogStringLiteralDefaultValueWarning(leaf, state, parentComposite, defaultValue);
							}
						}
						else if (propertyType == DataType.DATE)
						{
							if (!defaultValue.Contains("DateTime"))
							{
								defaultValue = "DateTime.SpecifyKind(DateTime.Parse(\"" + defaultValue + "\", System.Globalization.CultureInfo.InvariantCulture).Date, DateTimeKind.Utc).Date";
								LogStringLiteralDefaultValueWarning(leaf, state, parentComposite, defaultValue);
							}
						}
						else if (propertyType == DataType.TIMESTAMP)
						{
							if (!defaultValue.Contains("DateTime"))
							{
								defaultValue = "DateTime.Parse(\"" + defaultValue + "\", System.Globalization.CultureInfo.InvariantCulture)";
								LogStringLiteralDefaultValueWarning(leaf, state, parentComposite, defaultValue);
							}
						}
						else if (propertyType == DataType.TIMESPAN)
						{
							if (!defaultValue.Contains("TimeSpan"))
							{
								defaultValue = "TimeSpan.Parse(\"" + defaultValue + "\", System.Globalization.CultureInfo.InvariantCulture)";
								LogStringLiteralDefaultValueWarning(leaf, state, parentComposite, defaultValue);
							}
						}
						else if (propertyType == DataType.GUID)
						{
							if (!defaultValue.Contains("Guid"))
							{
								// GUID text is quoted and wrapped unless it already mentions Guid;
								// this case logs no warning.
								defaultValue = "new Guid(" + defaultValue.Quote() + ")";
							}
						}
						else if (propertyType == DataType.CHAR || propertyType == DataType.BYTE || propertyType == DataType.SHORT || propertyType == DataType.INT || propertyType == DataType.LONG)
						{
							// The cast uses the C# type that GetPropertyType gives without column
							// details, e.g. a default of 5 becomes "(T)5" where T is that
							// PropertyCType.
							String mappingPropertyType = leaf.Type.name.GetPropertyType(null, state).PropertyCType;
							defaultValue = "(" + mappingPropertyType + ")" + defaultValue;
						}
						// A non-null boolean whose default is "true" gets a warning and no
						// HasDefaultValue at all; every other default is appended on a new line of
						// the chain.
						if (propertyType == DataType.BOOL && column.notnull && leaf.ApiNotNull && String.Equals(leaf.Default, "true", StringComparison.InvariantCultureIgnoreCase))
						{
							String message = $"EntityConfigurationGenerator: The non-null boolean Property \"" + Mappings.Peek().Name + "." + parentComposite.Name + "." + leaf.Name + "\"" +
								" has a default value of \"" + defaultValue + "\", which makes no sense and is most likely an error, make the property nullable or remove the default value.";
							state.GeneratorExecutionContext?.LogWarning(message, Warning.CodeGeneration);
						}
						else
						{
							state[Classes.Peek()].Append("\n");
							state[Classes.Peek()].Indent(Indent + 1).AppendFormat(".HasDefaultValue({0})", defaultValue);
						}
					}
				}
			}
			// Closes the chain started at the top; everything written after this is a separate
			// statement.
			state[Classes.Peek()].Append(";\n");
			// With provider details, each of the three provider slots resolves its default and
			// formula from its own detail, then from the provider-less detail, then from the
			// column default or the property formula.
			if (column.details != null)
			{
				String[] defaults = new String[3];
				String[] formulas = new String[3];
				String columnDefault = column.details.FirstOrDefault(d => d.Provider is null)?.@default ?? column.@default;
				String columnFormula = column.details.FirstOrDefault(d => d.Provider is null)?.formula ?? leaf.Formula;
				for (int i = 0; i <= (int)HbmProviderType.Oracle; ++i)
				{
					HbmDetails details = column.details.FirstOrDefault(d => d.Provider == (HbmProviderType)i);
					defaults[i] = details?.@default ?? columnDefault;
					formulas[i] = details?.formula ?? columnFormula;
				}
				// When all providers agree, one unconditional statement is written, e.g. a
				// provider-less default "0" with no overrides gives defaults {"0","0","0"} and a
				// single HasDefaultValueSql("0"). A default still takes precedence over a formula.
				if (defaults.Distinct().Count() == 1 && formulas.Distinct().Count() == 1)
				{
					columnDefault = defaults.FirstOrDefault();
					columnFormula = formulas.FirstOrDefault();
					if (!String.IsNullOrWhiteSpace(columnDefault))
					{
						state[Classes.Peek()].Indent(Indent).AppendFormat("{0}.Property(x => x.{1})\n", parentName, leaf.Name);
						state[Classes.Peek()].Indent(Indent + 1).AppendFormat(".HasDefaultValueSql({0});\n", columnDefault.Quote());
					}
					else if (!String.IsNullOrWhiteSpace(columnFormula))
					{
						state[Classes.Peek()].Indent(Indent).AppendFormat("{0}.Property(x => x.{1})\n", parentName, leaf.Name);
						state[Classes.Peek()].Indent(Indent + 1).AppendFormat(".HasComputedColumnSql({0}, stored: true);\n", columnFormula.QuoteFormula());
					}
				}
				else
				{
					// Otherwise each provider gets its own if (providerType == ...) statement in
					// the generated code, e.g. an Oracle-only default "1" beside a general "0"
					// writes "0" for the other providers and "1" for Oracle. A provider whose
					// resolved default is blank falls back to its formula.
					for (int i = 0; i <= (int)HbmProviderType.Oracle; ++i)
					{
						String columnProviderDefault = column.details.FirstOrDefault(d => d.Provider == (HbmProviderType)i)?.@default ?? columnDefault;
						if (!String.IsNullOrWhiteSpace(columnProviderDefault))
						{
							state[Classes.Peek()].Indent(Indent).AppendFormat("if (providerType == Briraria.Platform.Metadata.HbmProviderType.{0})\n", (HbmProviderType)i);
							state[Classes.Peek()].Indent(Indent + 1).AppendFormat("{0}.Property(x => x.{1})", parentName, leaf.Name);
							state[Classes.Peek()].AppendFormat(".HasDefaultValueSql({0});\n", columnProviderDefault.Quote());
						}
						else
						{
							String columnProviderFormula = column.details.FirstOrDefault(d => d.Provider == (HbmProviderType)i)?.formula ?? columnFormula;
							if (!String.IsNullOrWhiteSpace(columnProviderFormula))
							{
								state[Classes.Peek()].Indent(Indent).AppendFormat("if (providerType == Briraria.Platform.Metadata.HbmProviderType.{0})\n", (HbmProviderType)i);
								state[Classes.Peek()].Indent(Indent + 1).AppendFormat("{0}.Property(x => x.{1})", parentName, leaf.Name);
								state[Classes.Peek()].AppendFormat(".HasComputedColumnSql({0}, stored: true);\n", columnProviderFormula.QuoteFormula());
							}
						}
					}
				}
			}
			// The base visit runs only after all output for this property has been written.
			return base.VisitProperty(leaf, state);
		}

		/// <summary>
		/// The message names the property as mapping.parent.property so that the offending default
		/// can be located.
		/// </summary>
		private void LogStringLiteralDefaultValueWarning(IProperty leaf, CodeContext state, IComposite parent, String defaultValue)
		{
			String message = "EntityConfigurationGenerator: Property \"" + Mappings.Peek().Name + "." + parent.Name + "." + leaf.Name + "\"" +
								" has a string literal default value of \"" + defaultValue + "\", although an c# expression is expected.";
			state.GeneratorExecutionContext?.LogWarning(message, Warning.CodeGeneration);
		}

		/// <summary>
		/// Opens an owned-type block, e.g. parent Order and component Address write
		/// builder.OwnsOne(order =&gt; order.Address, address =&gt; followed by "{";
		/// LeaveHbmComponent writes the matching "});".
		/// </summary>
		public override Boolean EnterHbmComponent(HbmComponent composite, CodeContext state)
		{
			IComposite parentComposite = Parents.Peek();

			String parentName;
			if (parentComposite is IEntityMapping)
			{
				parentName = "builder";
			}
			else
			{
				parentName = parentComposite.Name.MakeInitialLowerCase();
			}
			state[Classes.Peek()].Indent(Indent).AppendFormat("{0}.OwnsOne({1} => {1}.{2}, {3} =>\n", parentName, parentComposite.Name.MakeInitialLowerCase(), composite.Name, composite.Name.MakeInitialLowerCase());
			state[Classes.Peek()].Indent(Indent).AppendLine("{");

			// The back-navigation on the owned type is the component's parent name, or _Owner when
			// none is set.
			String owner = composite.parent?.name ?? "_Owner";
			// Under an entity the owner link uses the entity's key columns, quoted and
			// comma-joined, as the foreign key; under a nested component only WithOwner is
			// written, cast to that component's class.
			if (parentComposite is IEntityMapping entityMapping)
			{
				IReadOnlyList<HbmColumn> columns = entityMapping.GetHbmClass(state.Mappings).GetKeyColumns();
				String foreignKeys = String.Join(", ", columns.Select(c => c.name.Quote()));
				state[Classes.Peek()].Indent(Indent + 1).AppendFormat("{0}.WithOwner({0} => ({1}) {0}.{2}).HasForeignKey({3});\n", composite.Name.MakeInitialLowerCase(), parentComposite.Name, owner, foreignKeys);
			}
			else if (parentComposite is HbmComponent hbmComponent)
			{
				state[Classes.Peek()].Indent(Indent + 1).AppendFormat("{0}.WithOwner({0} => ({1}) {0}.{2});\n", composite.Name.MakeInitialLowerCase(), hbmComponent.Class, owner);
			}
			return base.EnterHbmComponent(composite, state);
		}

		/// <summary>
		/// Pairs with EnterHbmComponent and uses the same Indent, so the braces of the generated
		/// lambda line up.
		/// </summary>
		public override void LeaveHbmComponent(HbmComponent composite, CodeContext state)
		{
			state[Classes.Peek()].Indent(Indent).AppendLine("});");
			base.LeaveHbmComponent(composite, state);
		}

		/// <summary>
		/// Writes a HasOne(...).WithMany(...) relationship for a many-to-one, or Ignore when the
		/// property is unmapped.
		/// </summary>
		public override CodeContext VisitHbmManyToOne(HbmManyToOne leaf, CodeContext state)
		{
			IComposite parent = Parents.Peek();
			String parentName = parent is IEntityMapping ? "builder" : parent.Name.MakeInitialLowerCase();
			if (!leaf.mapped)
			{
				// Unmapped many-to-ones are excluded from the model and nothing else is written
				// for them.
				state[Classes.Peek()].Indent(Indent).AppendLine(parentName + ".Ignore(p => p." + leaf.Name + ");");
				return base.VisitHbmManyToOne(leaf, state);
			}
			// A missing class defaults to the property name; this assigns to the metadata object
			// itself, so later readers of Class see the change too.
			if (String.IsNullOrWhiteSpace(leaf.Class) && !String.IsNullOrWhiteSpace(leaf.Name))
			{
				leaf.@class = leaf.Name;
			}

			HbmColumn[] columns = leaf.Columns.ToArray();
			IEntityMapping type = leaf.Class.GetEntityMapping(state.Mappings, Mappings.Peek().Name).entityMapping;
			// When the target class cannot be resolved, nothing is written for this property.
			if (type != null)
			{
				// Navigation Property
				String principalKey = null;
				if (!String.IsNullOrWhiteSpace(leaf.propertyref))
				{
					principalKey = ".HasPrincipalKey(p => p." + leaf.propertyref + ")";
				}

				// When a many-to-many is found through this many-to-one, no HasOne is written
				// here.
				bool manytomany = FindManyToManyFromJoinClassManyToOne(parent as IEntityMapping, leaf, type, state) != null;
				if (manytomany) return base.VisitHbmManyToOne(leaf, state);

				// With no inverse set on the target the relationship is one-way, WithMany() has no
				// navigation, and the delete behavior comes from this side alone.
				HbmSet inverseSet = FindInverseSet(leaf, type, state);
				IProperty[] properties = parent.GetChildren(state.Mappings, true, true).OfType<IProperty>().ToArray();
				// Foreign key properties are the parent's properties whose first column name
				// exactly equals one of the many-to-one columns, in column order; columns with no
				// matching property are dropped. E.g. column CUSTOMER_ID matched by property
				// CustomerId gives c => new { c.CustomerId }.
				IProperty[] foreignProperties = columns.Select(c => properties.FirstOrDefault(p => p.Columns.First().name == c.name)).Where(p => p != null).ToArray();
				String foreignKeys = String.Join(", ", foreignProperties.Select(p => "c." + p.Name));
				// A cascade of "delete" forces cascade whatever ondelete says; see GetOnDelete.
				HbmOndelete ondelete = GetOnDelete(leaf.cascade, leaf.ondelete);
				if (inverseSet is null)
				{
					String deleteBehavior = GetDeleteBehaviorExpression(ondelete);
					state[Classes.Peek()].Indent(Indent).AppendLine(parentName + ".HasOne(p => p." + leaf.Name + ").WithMany().HasForeignKey(c => new { " + foreignKeys + " })" + principalKey + deleteBehavior + ";");
				}
				else
				{
					// With an inverse set, both ends' delete actions go through Select, which
					// warns on a mismatch and keeps the one with the smaller enum value.
					HbmOndelete inverseOndelete = GetOnDelete(inverseSet.cascade, inverseSet.key.ondelete);
					String deleteBehavior = GetDeleteBehaviorExpression(Select((parent, leaf, ondelete), (type, inverseSet, inverseOndelete), state));
					state[Classes.Peek()].Indent(Indent).AppendLine(parentName + ".HasOne(p => p." + leaf.Name + ").WithMany(c => c." + inverseSet.Name + ").HasForeignKey(c => new { " + foreignKeys + " })" + principalKey + deleteBehavior + ";");
				}
			}
			return base.VisitHbmManyToOne(leaf, state);
		}

		/// <summary>
		/// Only a constrained one-to-one writes configuration; an unconstrained one returns at once
		/// without output.
		/// </summary>
		public override CodeContext VisitHbmOneToOne(HbmOneToOne leaf, CodeContext state)
		{
			// Dependent Principal
			if (!leaf.constrained)
			{
				return base.VisitHbmOneToOne(leaf, state);
			}

			IComposite parent = Parents.Peek();
			String parentName = parent is IEntityMapping ? "builder" : parent.Name.MakeInitialLowerCase();
			if (!leaf.mapped)
			{
				state[Classes.Peek()].Indent(Indent).AppendLine(parentName + ".Ignore(p => p." + leaf.Name + ");");
				return base.VisitHbmOneToOne(leaf, state);
			}

			// Principal
			IEntityMapping type = leaf.Class.GetEntityMapping(state.Mappings, TypeNamespaces.Peek().Name).entityMapping;

			// Dependent
			HbmOneToOne[] oneToOneInTypes = type.GetChildren(state.Mappings, true, true).OfType<HbmOneToOne>().ToArray();
			// The inverse is looked up among the one-to-ones of the principal type.
			HbmOneToOne inverseProperty = FindInverseOneToOne(leaf, oneToOneInTypes);

			ITypeMapping[] typeMappings = Owners.Peek().GetTypeMappings(state.Mappings, TypeNamespaces.Peek());
			// Foreign key members are the inverse's property-ref and this property's formula1 when
			// present; when neither is set, every id, key property and property among the owner's
			// type mappings is used.
			HashSet<String> primaryKeys = new HashSet<String>();
			if (!String.IsNullOrWhiteSpace(inverseProperty?.propertyref))
			{
				primaryKeys.Add(inverseProperty.propertyref);
			}
			if (!String.IsNullOrWhiteSpace(leaf.formula1))
			{
				primaryKeys.Add(leaf.formula1);
			}
			if (!primaryKeys.Any())
			{
				foreach (ITypeMapping mapping in typeMappings)
				{
					if (mapping is HbmId id)
					{
						primaryKeys.Add(id.name);
					}
					else if (mapping is HbmKeyProperty keyProperty)
					{
						primaryKeys.Add(keyProperty.Name);
					}
					else if (mapping is HbmProperty property)
					{
						primaryKeys.Add(property.Name);
					}
				}
			}
			String principalKey = null;
			if (!String.IsNullOrWhiteSpace(leaf.propertyref))
			{
				// The principal key is typed on the target class, e.g. HasPrincipalKey<Customer>(p
				// => p.Code).
				principalKey = ".HasPrincipalKey<" + leaf.Class + ">(p => p." + leaf.propertyref + ")";
			}
			String foreignKeys = String.Join(", ", primaryKeys.Select(p => "x." + p));
			HbmOndelete ondelete = GetOnDelete(leaf.cascade, leaf.ondelete);
			// With no inverse, or when principal and parent are the same entity by MetaId,
			// WithOne() gets no navigation and only this side's delete action counts.
			// HasForeignKey is typed on the current type from Types.
			if (inverseProperty is null || parent.MetaId == type.MetaId)
			{
				String deleteBehavior = GetDeleteBehaviorExpression(ondelete);
				state[Classes.Peek()].Indent(Indent).AppendLine(parentName + ".HasOne(p => p." + leaf.Name + ").WithOne().HasForeignKey<" + Types.Peek().Name + ">(x => new { " + foreignKeys + " })" + principalKey + deleteBehavior + ";");
			}
			else
			{
				HbmOndelete inverseOndelete = GetOnDelete(inverseProperty.cascade, inverseProperty.ondelete);
				String deleteBehavior = GetDeleteBehaviorExpression(Select((parent, leaf, ondelete), (type, inverseProperty, inverseOndelete), state));
				state[Classes.Peek()].Indent(Indent).AppendLine(parentName + ".HasOne(p => p." + leaf.Name + ").WithOne(c => c." + inverseProperty.Name + ").HasForeignKey<" + Types.Peek().Name + ">(x => new { " + foreignKeys + " })" + principalKey + deleteBehavior + ";");
			}
			return base.VisitHbmOneToOne(leaf, state);
		}

		/// <summary>
		/// Writes collection relationships: HasMany(...).WithOne for one-to-many, and
		/// HasMany(...).WithMany(...).UsingEntity for the non-inverse side of a many-to-many.
		/// </summary>
		public override CodeContext VisitHbmSet(HbmSet leaf, CodeContext state)
		{
			IComposite parent = Parents.Peek();
			String parentName = parent is IEntityMapping ? "builder" : parent.Name.MakeInitialLowerCase();
			if (!leaf.mapped)
			{
				state[Classes.Peek()].Indent(Indent).AppendLine(parentName + ".Ignore(p => p." + leaf.Name + ");");
				return base.VisitHbmSet(leaf, state);
			}
			// Sets inside an owned component write nothing.
			if (Components.Any())
			{
				return base.VisitHbmSet(leaf, state);
			}
			IRelationship elementRelationship = (IRelationship)leaf.ElementRelationship;

			// One to Many
			HbmOneToMany oneToMany = elementRelationship as HbmOneToMany;
			if (oneToMany != null)
			{
				String principalKey = null;
				HbmColumn[] columns = leaf.Key.Columns.ToArray();
				// The owner's type mappings serve only the key check below; with a property-ref
				// they are narrowed to that property.
				ITypeMapping[] typeMappings = Owners.Peek().GetTypeMappings(state.Mappings, TypeNamespaces.Peek());
				IEntityMapping type = oneToMany.Class.GetEntityMapping(state.Mappings, TypeNamespaces.Peek().Name).entityMapping;

				bool manytomany = FindManyToManyFromOneToMany(parent, leaf, oneToMany, type, state) != null;
				if (manytomany) return base.VisitHbmSet(leaf, state);

				if (!String.IsNullOrWhiteSpace(leaf.Key.propertyref))
				{
					typeMappings = Owners.Peek().GetTypeMappings(leaf.Key.propertyref, state.Mappings, TypeNamespaces.Peek());
					principalKey = ".HasPrincipalKey(p => p." + leaf.Key.propertyref + ")";
				}

				// Throws MappingException when the owner has no key, or when the property-ref
				// resolves to no mapping.
				if (!typeMappings.Any())
				{
					throw new MappingException("Type \"" + Types.Peek().Name + "\" has no primary key");
				}
				IComponent[] typeComponents = type.GetChildren(state.Mappings, true, true).ToArray();
				// The inverse many-to-one is looked up among the target type's children; the
				// foreign keys are the target properties whose first column matches a key column
				// of the set.
				HbmManyToOne inverseProperty = FindInverseManyToOne(leaf, typeComponents.OfType<HbmManyToOne>());
				IProperty[] properties = typeComponents.OfType<IProperty>().ToArray();
				IProperty[] foreignProperties = columns.Select(c => properties.FirstOrDefault(p => p.Columns.First().name == c.name)).Where(p => p != null).ToArray();
				String foreignKeys = String.Join(", ", foreignProperties.Select(p => "c." + p.Name));
				HbmOndelete ondelete = GetOnDelete(leaf.cascade, leaf.key.ondelete);
				if (inverseProperty is null)
				{
					String deleteBehavior = GetDeleteBehaviorExpression(ondelete);
					state[Classes.Peek()].Indent(Indent).AppendLine(parentName + ".HasMany(p => p." + leaf.Name + ").WithOne().HasForeignKey(c => new { " + foreignKeys + " })" + principalKey + deleteBehavior + ";");
				}
				else
				{
					HbmOndelete inverseOndelete = GetOnDelete(inverseProperty.cascade, inverseProperty.ondelete);
					String deleteBehavior = GetDeleteBehaviorExpression(Select((parent, leaf, ondelete), (type, inverseProperty, inverseOndelete), state));
					state[Classes.Peek()].Indent(Indent).AppendLine(parentName + ".HasMany(p => p." + leaf.Name + ").WithOne(c => c." + inverseProperty.Name + ").HasForeignKey(c => new { " + foreignKeys + " })" + principalKey + deleteBehavior + ";");
				}
			}
			else
			{
				// Many to Many
				HbmManyToMany manyToMany = elementRelationship as HbmManyToMany;
				// Only the non-inverse side writes the many-to-many; the inverse set supplies just
				// its navigation name to WithMany.
				if (manyToMany != null && !leaf.inverse)
				{
					// The join type is the table name unless a mapped join class exists for that
					// table; a join class from another mapping is qualified with that mapping's
					// name, e.g. Sales.OrderProduct.
					String joinType = leaf.table;
					HbmClass joinClass = FindJoinClass(leaf.table, state.Mappings);
					if (joinClass != null)
					{
						joinType = joinClass.Name;
						HbmMapping mapping = state.HbmMappings[joinClass];
						if (mapping.Name != TypeNamespaces.Peek().Name)
						{
							joinType = mapping.Name + "." + joinClass.Name;
						}
					}

					// The target type is qualified the same way when it belongs to another
					// mapping.
					var (targetType, targetMapping) = manyToMany.Class.GetEntityMapping(state.Mappings, TypeNamespaces.Peek().Name);
					String targetTypeFullName = targetType.Name;
					if (targetMapping.Name != TypeNamespaces.Peek().Name)
					{
						targetTypeFullName = targetMapping.Name + "." + targetType.Name;
					}

					HbmSet inverseSet = FindInverseManyToManySet(leaf, manyToMany, targetType, state);

					// principalColumn starts as the many-to-many column and foreignColumn as the
					// set's key column; with a join class both are replaced by the join class
					// properties mapped to those columns, compared case-insensitively.
					String principalColumn = manyToMany.Columns.First().name;
					String foreignColumn = leaf.Key.Columns.First().name;
					String[] columnNames = new String[]
					{
						leaf.Key.Columns.First().name,
						manyToMany.Columns.First().name
					};

					// Join key expressions are cached per table in state, so the first set that
					// reaches a table decides its key and later sets reuse it. Without a join
					// class the key is the two quoted column names, e.g. "ORDER_ID", "PRODUCT_ID".
					if (joinClass is null)
					{
						if (!state.JoinTableKeyExpressions.ContainsKey(leaf.table))
						{
							String joinKeys = String.Join(", ", columnNames.Select(p => $"\"{p}\""));
							state.JoinTableKeyExpressions.Add(leaf.table, joinKeys);
						}
					}
					else
					{
						foreach (IProperty property in joinClass.GetChildren(state.Mappings, true, true).OfType<IProperty>().ToArray())
						{
							HbmColumn column = property.Columns.First();
							if (String.Equals(columnNames[1], column.name, StringComparison.InvariantCultureIgnoreCase))
							{
								principalColumn = property.Name;
							}
							else if (String.Equals(columnNames[0], column.name, StringComparison.InvariantCultureIgnoreCase))
							{
								foreignColumn = property.Name;
							}
						}

						if (!state.JoinTableKeyExpressions.ContainsKey(leaf.table))
						{
							// With a join class the key is a lambda over its key names, e.g. e =>
							// new {e.OrderId, e.ProductId}.
							IReadOnlyList<String> keyNames = joinClass.GetKeyNames();
							String commaSeparatedKeys = String.Join(", ", keyNames.Select(p => "e." + p));
							String joinKeys = "e => new {" + commaSeparatedKeys + "}";
							state.JoinTableKeyExpressions.Add(leaf.table, joinKeys);
						}
					}
					// Read back from the cache so that every set sharing the table gets the same
					// key expression.
					String joinExpression = state.JoinTableKeyExpressions[leaf.table];

					// Navigations and many-to-one references on the join class are optional; a
					// null value leaves the generated argument list empty, as in WithMany() or
					// HasOne<T>().
					HbmSet targetSet = FindJoinClassSet(targetType, inverseSet, joinClass, state);
					String principalNavigation = null;
					if (targetSet != null)
					{
						principalNavigation = "e => e." + targetSet.Name;
					}

					HbmSet parentSet = FindJoinClassSet(parent, leaf, joinClass, state);
					String parentNavigation = null;
					if (parentSet != null)
					{
						parentNavigation = "e => e." + parentSet.Name;
					}

					HbmManyToOne principalManyToOne = FindJoinClassManyToOne(joinClass, leaf, state);
					String principalForeignKey = null;
					if (principalManyToOne != null)
					{
						principalForeignKey = "e => e." + principalManyToOne.Name;
					}

					HbmManyToOne parentManyToOne = FindJoinClassManyToOne(joinClass, inverseSet, state);
					String parentForeignKey = null;
					if (parentManyToOne != null)
					{
						parentForeignKey = "e => e." + parentManyToOne.Name;
					}

					// Four output shapes: without or with an inverse navigation, WithMany() versus
					// WithMany(e => e.Inverse), each written either as a shared-type entity named
					// by the table with string foreign keys or as UsingEntity<JoinType> with
					// lambda foreign keys. In every shape l configures the target side and r the
					// owning side.
					if (inverseSet is null)
					{
						if (joinClass is null)
						{
							state[Classes.Peek()].Indent(Indent).AppendLine(parentName);
							state[Classes.Peek()].Indent(Indent + 1).AppendLine(".HasMany(e => e." + leaf.Name + ")");
							state[Classes.Peek()].Indent(Indent + 1).AppendLine(".WithMany()");
							state[Classes.Peek()].Indent(Indent + 1).AppendLine(".UsingEntity(");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("\"" + leaf.table + "\",");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("l => l.HasOne(typeof(" + targetTypeFullName + ")).WithMany().HasForeignKey(\"" + principalColumn + "\"),");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("r => r.HasOne(typeof(" + parent.Name + ")).WithMany().HasForeignKey(\"" + foreignColumn + "\"),");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("j => j.HasKey(" + joinExpression + "));");
						}
						else
						{
							state[Classes.Peek()].Indent(Indent).AppendLine(parentName ?? "");
							state[Classes.Peek()].Indent(Indent + 1).AppendLine(".HasMany(e => e." + leaf.Name + ")");
							state[Classes.Peek()].Indent(Indent + 1).AppendLine(".WithMany()");
							state[Classes.Peek()].Indent(Indent + 1).AppendLine(".UsingEntity<" + joinType + ">(");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("l => l.HasOne<" + targetTypeFullName + ">(" + principalForeignKey + ").WithMany(" + principalNavigation + ").HasForeignKey(e => e." + principalColumn + "),");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("r => r.HasOne<" + parent.Name + ">(" + parentForeignKey + ").WithMany(" + parentNavigation + ").HasForeignKey(e => e." + foreignColumn + "),");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("j => j.HasKey(" + joinExpression + "));");
						}
					}
					else
					{
						if (joinClass is null)
						{
							state[Classes.Peek()].Indent(Indent).AppendLine(parentName ?? "");
							state[Classes.Peek()].Indent(Indent + 1).AppendLine(".HasMany(e => e." + leaf.Name + ")");
							state[Classes.Peek()].Indent(Indent + 1).AppendLine(".WithMany(e => e." + inverseSet.Name + ")");
							state[Classes.Peek()].Indent(Indent + 1).AppendLine(".UsingEntity(");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("\"" + leaf.table + "\",");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("l => l.HasOne(typeof(" + targetTypeFullName + ")).WithMany().HasForeignKey(\"" + principalColumn + "\"),");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("r => r.HasOne(typeof(" + parent.Name + ")).WithMany().HasForeignKey(\"" + foreignColumn + "\"),");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("j => j.HasKey(" + joinExpression + "));");
						}
						else
						{
							state[Classes.Peek()].Indent(Indent).AppendLine(parentName ?? "");
							state[Classes.Peek()].Indent(Indent + 1).AppendLine(".HasMany(e => e." + leaf.Name + ")");
							state[Classes.Peek()].Indent(Indent + 1).AppendLine(".WithMany(e => e." + inverseSet.Name + ")");
							state[Classes.Peek()].Indent(Indent + 1).AppendLine(".UsingEntity<" + joinType + ">(");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("l => l.HasOne<" + targetTypeFullName + ">(" + principalForeignKey + ").WithMany(" + principalNavigation + ").HasForeignKey(e => e." + principalColumn + "),");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("r => r.HasOne<" + parent.Name + ">(" + parentForeignKey + ").WithMany(" + parentNavigation + ").HasForeignKey(e => e." + foreignColumn + "),");
							state[Classes.Peek()].Indent(Indent + 2).AppendLine("j => j.HasKey(" + joinExpression + "));");
						}
					}
				}
			}
			return base.VisitHbmSet(leaf, state);
		}

		/// <summary>
		/// Runs when a component's children are done and writes one HasIndex per collected index
		/// name, adding IsUnique for the unique ones, with the same receiver naming as
		/// VisitProperty.
		/// </summary>
		protected override CodeContext EndVisitComponent(IComponent composite, CodeContext state)
		{
			IComposite parent = Parents.Peek();
			String parentName = parent is IEntityMapping ? "builder" : parent.Name.MakeInitialLowerCase();

			foreach (KeyValuePair<String, List<String>> item in Indexes.Peek())
			{
				// The comparer is built from the index name and reorders the columns only when its
				// Length equals the number of collected columns; otherwise they stay in visit
				// order.
				IndexColumnsComparer comparer = new IndexColumnsComparer(item.Key);
				if (comparer.Length == item.Value.Count)
				{
					item.Value.Sort(comparer);
				}
				String indexes = String.Join(", ", item.Value.Select(v => "x." + v));
				state[Classes.Peek()].Indent(Indent).AppendFormat("{0}.HasIndex(x => new {{ {1} }});\n", parentName, indexes);
			}

			foreach (KeyValuePair<String, List<String>> item in UniqueIndexes.Peek())
			{
				IndexColumnsComparer comparer = new IndexColumnsComparer(item.Key);
				if (comparer.Length == item.Value.Count)
				{
					item.Value.Sort(comparer);
				}
				String indexes = String.Join(", ", item.Value.Select(v => "x." + v));
				state[Classes.Peek()].Indent(Indent).AppendFormat("{0}.HasIndex(x => new {{ {1} }}).IsUnique();\n", parentName, indexes);
			}

			return base.EndVisitComponent(composite, state);
		}

		/// <summary>
		/// Pairs each named key column of a joined subclass by position with the base type's key
		/// mappings and writes a HasColumnName override where the column differs from the id name
		/// or from the key property's first column. Blank key column names are skipped.
		/// </summary>
		public override CodeContext VisitHbmJoinedSubclass(HbmJoinedSubclass composite, CodeContext state)
		{
			SetEntityStorage(composite, composite.subselect, state);
			var (codeNamespace, _, _) = state.CompileUnit.GetTypeDeclaration(composite.Name, TypeNamespaces.Peek());
			ITypeMapping[] typeMappings = composite.extends.GetTypeMappings(state.Mappings, codeNamespace.Name);
			var columns = composite.key.Columns.ToArray();
			for (int i = 0; i < columns.Length; ++i)
			{
				HbmColumn column = columns[i];
				if (String.IsNullOrWhiteSpace(column.name))
				{
					continue;
				}
				// Positional pairing expects typeMappings to have an entry at every index that has
				// a named column.
				ITypeMapping typeMapping = typeMappings[i];
				if (typeMapping is HbmId id && id.name != column.name)
				{
					state[composite].Indent(Indent + 1).AppendFormat("builder.Property(x => x.{0}).HasColumnName(\"{1}\");\n", id.name, column.name);
				}
				else if (typeMapping is HbmKeyProperty keyProperty && keyProperty.Columns.First().name != column.name)
				{
					state[composite].Indent(Indent + 1).AppendFormat("builder.Property(x => x.{0}).HasColumnName(\"{1}\");\n", keyProperty.name, column.name);
				}
			}
			return base.VisitHbmJoinedSubclass(composite, state);
		}

		/// <summary>
		/// A simple id becomes the entity key with a single-member lambda.
		/// </summary>
		public override CodeContext VisitHbmId(HbmId leaf, CodeContext state)
		{
			state[Classes.Peek()].Indent(Indent).AppendFormat("builder.HasKey(x => x.{0});\n", leaf.name);
			return base.VisitHbmId(leaf, state);
		}

		public override CodeContext VisitHbmCompositeId(HbmCompositeId composite, CodeContext state)
		{
			String foreignKeys = String.Join(", ", composite.Children.Select(p => "x." + p.Name));
			// A composite id becomes an anonymous-type key over all its children, e.g.
			// builder.HasKey(x => new { x.OrderId, x.LineNo }).
			state[Classes.Peek()].Indent(Indent).AppendFormat("builder.HasKey(x => new {{ {0} }});\n", foreignKeys);
			return base.VisitHbmCompositeId(composite, state);
		}

		/// <summary>
		/// Writes table or view storage first, then HasNoKey when the class has no id item, and
		/// excludes the table from migrations when the class is marked excluded.
		/// </summary>
		public override CodeContext VisitHbmClass(HbmClass composite, CodeContext state)
		{
			SetEntityStorage(composite, composite.subselect, state);
			if (composite.Item == null)
			{
				state[composite].Indent(Indent + 1).Append("builder.HasNoKey();\n");
			}
			if (composite.excluded)
			{
				state[composite].Indent(Indent + 1).AppendFormat("builder.Metadata.SetIsTableExcludedFromMigrations(true);\n");
			}
			return base.VisitHbmClass(composite, state);
		}

		public override CodeContext VisitHbmUnionSubclass(HbmUnionSubclass composite, CodeContext state)
		{
			SetEntityStorage(composite, composite.subselect, state);
			return base.VisitHbmUnionSubclass(composite, state);
		}

		/// <summary>
		/// Writes ToTable or ToView for an entity. With a subselect, four verbatim query strings
		/// are passed: slot 0 from the subselect text or its provider-less detail, and slot
		/// provider + 1 for each provider detail, with empty slots written as null.
		/// UseProviderNaming is written here for every entity except HbmSubclass, which
		/// VisitHbmSubclass handles.
		/// </summary>
		private void SetEntityStorage(IEntityMapping composite, HbmSubselect subselect, CodeContext state)
		{
			StringBuilder[] builders = new StringBuilder[]{ new StringBuilder(), new StringBuilder(), new StringBuilder(), new StringBuilder() };

			if (!String.IsNullOrWhiteSpace(composite.Table))
			{
				// The table gets the queries only when no view is set; with a view present, the
				// table is written plainly and the queries go to ToView below.
				if (subselect != null && String.IsNullOrWhiteSpace(composite.View))
				{
					int index;
					if (subselect.Text != null)
					{
						WriteQuery(subselect.Text, builders[0]);
					}
					else
					{
						HbmDetails details = subselect.details?.FirstOrDefault(d => d.Provider is null);
						if (details?.Text != null)
						{
							WriteQuery(details.Text, builders[0]);
						}
					}
					for (HbmProviderType providerType = HbmProviderType.Default; providerType <= HbmProviderType.Oracle; ++providerType)
					{
						index = (int)providerType + 1;
						String[] text = subselect.details?.FirstOrDefault(d => d.Provider == providerType)?.Text;
						if (text != null)
						{
							WriteQuery(text, builders[index]);
						}
					}
					// Output looks like builder.ToTable(providerType, "T", schema, new string[] {
					// null, @"select ...", null, null }); with each entry on its own line.
					state[composite].Indent(Indent + 1).AppendFormat("builder.ToTable(providerType, \"{0}\", {1}, new string[] {{\n", composite.Table, composite.Schema.QuoteOrNull());
					for (int i = 0; i < builders.Length; ++i)
					{
						String query = builders[i].ToString();
						if (String.IsNullOrWhiteSpace(query))
						{
							state[composite].Append("null");
						}
						else
						{
							state[composite].AppendFormat("@\"{0}\"", query);
						}
						if (i < builders.Length - 1)
						{
							state[composite].AppendLine(",");
						}
					}
					state[composite].AppendLine("});");
				}
				else
				{
					state[composite].Indent(Indent + 1).AppendFormat("builder.ToTable(providerType, \"{0}\", {1});\n", composite.Table, composite.Schema.QuoteOrNull());
				}
			}

			if (!String.IsNullOrWhiteSpace(composite.View))
			{
				// A view without a subselect is mapped by name and schema only.
				if (subselect is null)
				{
					state[composite].Indent(Indent + 1).AppendFormat("builder.ToView(providerType, \"{0}\", {1});\n", composite.View, composite.Schema.QuoteOrNull());
				}
				else
				{
					int index;
					if (subselect.Text != null)
					{
						WriteQuery(subselect.Text, builders[0]);
					}
					else
					{
						HbmDetails details = subselect.details?.FirstOrDefault(d => d.Provider is null);
						if (details?.Text != null)
						{
							WriteQuery(details.Text, builders[0]);
						}
					}
					for (HbmProviderType providerType = HbmProviderType.Default; providerType <= HbmProviderType.Oracle; ++providerType)
					{
						index = (int)providerType + 1;
						String[] text = subselect.details?.FirstOrDefault(d => d.Provider == providerType)?.Text;
						if (text != null)
						{
							WriteQuery(text, builders[index]);
						}
					}
					state[composite].Indent(Indent + 1).AppendFormat("builder.ToView(providerType, \"{0}\", {1}, new string[] {{\n", composite.View, composite.Schema.QuoteOrNull());
					for (int i = 0; i < builders.Length; ++i)
					{
						String query = builders[i].ToString();
						if (String.IsNullOrWhiteSpace(query))
						{
							state[composite].Append("null");
						}
						else
						{
							state[composite].AppendFormat("@\"{0}\"", query);
						}
						if (i < builders.Length - 1)
						{
							state[composite].AppendLine(",");
						}
					}
					state[composite].AppendLine("});");
				}
			}
			if (!(composite is HbmSubclass))
			{
				state[composite].Indent(Indent + 1).AppendFormat("builder.UseProviderNaming({0});\n", composite.UseProviderNaming.ToString().ToLowerInvariant());
			}
		}

		/// <summary>
		/// Prepares query fragments for a C# verbatim string: each fragment is split on newlines,
		/// each line is left-trimmed with double quotes doubled, blank lines are dropped and every
		/// kept line ends with a line break. E.g. the line  select "A" becomes select ""A""
		/// followed by a newline.
		/// </summary>
		private static void WriteQuery(String[] source, StringBuilder destination)
		{
			foreach (String query in source)
			{
				String[] parts = query.Split(new String[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < parts.Length; ++i)
				{
					String text = parts[i].TrimStart().Replace("\"", "\"\"");
					if (!String.IsNullOrWhiteSpace(text))
					{
						destination.Append(text);
						if (i < parts.Length)
						{
							destination.AppendLine();
						}
					}
				}
			}
		}

		/// <summary>
		/// Unmapped subclasses return false; mapped ones return true.
		/// </summary>
		public override Boolean EnterHbmSubclass(HbmSubclass composite, CodeContext state)
		{
			return composite.mapped;
		}

		/// <summary>
		/// Subclasses never get subselect queries here, and their UseProviderNaming follows the
		/// root class found in the mappings instead of their own setting.
		/// </summary>
		public override CodeContext VisitHbmSubclass(HbmSubclass composite, CodeContext state)
		{
			SetEntityStorage(composite, null, state);
			HbmClass rootClass = composite.GetHbmClass(state.Mappings);
			state[composite].Indent(Indent + 1).AppendFormat("builder.UseProviderNaming({0});\n", rootClass.UseProviderNaming.ToString().ToLowerInvariant());
			return base.VisitHbmSubclass(composite, state);
		}

		/// <summary>
		/// E.g. cascade "Delete" with ondelete noaction yields cascade, while cascade "all" keeps
		/// the given ondelete, because only an exact case-insensitive "delete" matches.
		/// </summary>
		private static HbmOndelete GetOnDelete(String cascade, HbmOndelete ondelete)
		{
			if (String.Equals(cascade, "delete", StringComparison.InvariantCultureIgnoreCase))
			{
				return HbmOndelete.cascade;
			}
			return ondelete;
		}

		/// <summary>
		/// Maps a delete action to an OnDelete call; the three client variants all become
		/// ClientNoAction, and any other value becomes NoAction.
		/// </summary>
		private static String GetDeleteBehaviorExpression(HbmOndelete ondelete)
		{
			switch (ondelete)
			{
				case HbmOndelete.cascade:
					return ".OnDelete(DeleteBehavior.Cascade)";

				case HbmOndelete.@restrict:
					return ".OnDelete(DeleteBehavior.Restrict)";

				case HbmOndelete.setnull:
					return ".OnDelete(DeleteBehavior.SetNull)";

				case HbmOndelete.noaction:
					return ".OnDelete(DeleteBehavior.NoAction)";

				case HbmOndelete.client:
				case HbmOndelete.clientcascade:
				case HbmOndelete.clientsetnull:
					return ".OnDelete(DeleteBehavior.ClientNoAction)";

				default:
					return ".OnDelete(DeleteBehavior.NoAction)";
			}
		}

		/// <summary>
		/// Reconciles the delete actions of both ends of a two-way relationship: a warning naming
		/// both ends is logged when they differ, and the result is the action with the smaller
		/// underlying enum value.
		/// </summary>
		private static HbmOndelete Select((IComposite, ILeaf, HbmOndelete) left, (IComposite, ILeaf, HbmOndelete) right, CodeContext state)
		{
			if (left.Item3 != right.Item3)
			{
				String message = "Different types of DeleteBehavior specified on bidirectional link:" +
					$" \"{left.Item1.Name}.{left.Item2.Name}\" has \"{left.Item3}\", but" +
					$" \"{right.Item1.Name}.{right.Item2.Name}\" has \"{right.Item3}\".";
				state.GeneratorExecutionContext?.LogWarning(message, Warning.DifferentDeleteBehavior);
			}
			return (HbmOndelete)Math.Min((int)left.Item3, (int)right.Item3);
		}

		#endregion CodeGenerationVisitor implementation
	}
}
