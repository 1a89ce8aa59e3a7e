/*
 * Reads HBM mapping elements while the schema is built. It takes the first column of keys, ids,
 * properties and discriminators, and derives column names that fall back to the mapped name. It
 * combines the database not-null flag with apinotnull to decide nullability. It also pulls typed
 * query arguments and set element classes, and type lookups go through StandardHbmTypeRegistry.
 */
using Briraria.Platform.GraphQL.Common;
using Briraria.Platform.GraphQL.Exceptions;
using Briraria.Platform.GraphQL.Properties;
using Briraria.Platform.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briraria.Platform.GraphQL.Extensions
{
	public static class HbmExtensions
	{
		public static HbmTypeInfo GetStandardTypeInfo(this HbmType hbmType, bool isApiNullable)
		{
			return StandardHbmTypeRegistry.GetHbmTypeInfo(hbmType, isApiNullable);
		}

		/// <summary>
		/// Each GetColumn overload returns the first mapped column, or null when there is none, and
		/// the GetColumnName overloads rely on that null.
		/// </summary>
		public static HbmColumn GetColumn(this HbmKeyProperty key)
		{
			return key.Columns.FirstOrDefault();
		}

		public static HbmColumn GetColumn(this HbmId key)
		{
			return key.Columns.FirstOrDefault();
		}

		public static HbmColumn GetColumn(this HbmProperty property)
		{
			return property.Columns.FirstOrDefault();
		}

		public static HbmColumn GetColumn(this HbmDiscriminator property)
		{
			return property.Columns.FirstOrDefault();
		}

		/// <summary>
		/// A non-empty column name wins; a null or empty one falls back to the element's own name,
		/// so a property Title with no column name gives Title.
		/// </summary>
		public static string GetColumnName(this HbmKeyProperty key)
		{
			string colName = key.GetColumn()?.name;
			return colName.HasValue() ? colName : key.Name;
		}

		public static string GetColumnName(this HbmId key)
		{
			string colName = key.GetColumn()?.name;
			return colName.HasValue() ? colName : key.name;
		}

		public static string GetColumnName(this HbmProperty property)
		{
			string colName = property.GetColumn()?.name;
			return colName.HasValue() ? colName : property.Name;
		}

		public static string GetColumnName(this HbmDiscriminator property)
		{
			string colName = property.GetColumn()?.name;
			return colName.HasValue() ? colName : property.Name;
		}

		public static bool IsUnique(this HbmProperty property)
		{
			return property.Columns.Any(c => c.unique);
		}

		public static IEnumerable<string> GetFKColumnNames(this HbmManyToOne mto)
		{
			return mto.Columns.Select(c => c.name);
		}

		/// <summary>
		/// Columns are read by position: the first is the discriminator column and the second the
		/// foreign key. With fewer than two columns this returns null.
		/// </summary>
		public static string GetFKColumnName(this HbmAny any)
		{
			return any.Columns.Select(c => c.name).Skip(1).FirstOrDefault();
		}

		public static string GetDiscriminatorColumnName(this HbmAny any)
		{
			return any.Columns.Select(c => c.name).FirstOrDefault();
		}

		/// <summary>
		/// A DB-nullable column always makes the API field nullable, and only a not-null column
		/// lets apinotnull decide. For example, notnull=true with apinotnull=false still gives
		/// true.
		/// </summary>
		public static bool IsApiNullable(this HbmProperty property)
		{
			// final API nullability depends not only on apinotnull, 
			// but also on db not-null flag.
			if (property.IsDbNullable()) return true;
			return !property.apinotnull;
		}

		public static bool IsApiNullable(this HbmDiscriminator property)
		{
			// final API nullability depends not only on apinotnull, 
			// but also on db not-null flag.
			if (property.IsDbNullable()) return true;
			return !property.apinotnull;
		}

		/// <summary>
		/// Looks only at the first column and needs at least one, because First throws on an empty
		/// sequence.
		/// </summary>
		public static bool IsDbNullable(this HbmProperty property)
		{
			return !property.Columns.First().notnull;
		}

		public static bool IsDbNullable(this HbmDiscriminator property)
		{
			return !property.Columns.First().notnull;
		}

		public static bool IsApiNullable(this HbmKeyProperty key)
		{
			// final API nullability depends not only on apinotnull, 
			// but also on db not-null flag.
			if (key.IsDbNullable()) return true;
			return !key.apinotnull;
		}

		public static bool IsDbNullable(this HbmKeyProperty key)
		{
			return !key.Columns.First().notnull;
		}

		public static bool IsApiNullable(this HbmId id)
		{
			// final API nullability depends not only on apinotnull, 
			// but also on db not-null flag.
			if (id.IsDbNullable()) return true;
			return !id.apinotnull;
		}

		public static bool IsDbNullable(this HbmId id)
		{
			return !id.Columns.First().notnull;
		}

		/// <summary>
		/// Keeps only HbmQueryParam items and pairs each name with the standard CLR type of its HBM
		/// type, looked up as non-nullable. Parameters whose type has no standard mapping are
		/// dropped.
		/// </summary>
		public static IEnumerable<(string, Type)> GetArgumentInfos(this HbmQuery hbmQuery)
		{
			return hbmQuery.Items
				.Where(x => x.GetType() == typeof(HbmQueryParam))
				.Cast<HbmQueryParam>()
				.Select(x => (x.name, StandardHbmTypeRegistry.GetHbmTypeInfo(x.type, false)?.CSType.TypeIfStandard))
				.Where(x => x.Item2 != null);
		}

		public static string GetHbmSetItemClass(this HbmSet hbmSet)
		{
			// Only one-to-many and many-to-many items yield a class here; any other item stops
			// schema building.
			switch (hbmSet.Item)
			{
				case HbmOneToMany otm:
					return otm.Class;
				case HbmManyToMany mtm:
					return mtm.Class;
				default:
					throw new BuildSchemaException(Resources.WrongSetRelationType.F(hbmSet.Name));
			}
		}
	}
}
