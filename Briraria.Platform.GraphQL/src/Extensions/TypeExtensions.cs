/*
 * Reflection helpers for binding values to CLR types. A static table records the scalar types and
 * whether each may act as a unique key in a resolver. The file also covers nullability checks,
 * display names and property lookup through base interfaces. It finds element types of arrays,
 * lists and IEnumerable, and converts List values into arrays, lists or sequences through
 * Enumerable methods invoked by reflection.
 */
using Briraria.Platform.GraphQL.Exceptions;
using Briraria.Platform.GraphQL.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Briraria.Platform.GraphQL.Extensions
{
	public static class TypeExtensions
	{
		private class ScalarTypeInfo
		{
			public bool CanBeUsedForUniqueKeyInResolver { get; set; }

			public ScalarTypeInfo(bool canBeUsedForUniqueKeyInResolver)
			{
				CanBeUsedForUniqueKeyInResolver = canBeUsedForUniqueKeyInResolver;
			}
		}

		/// <summary>
		/// Keyed by exact Type; filled once in the static constructor and only read afterwards.
		/// </summary>
		private static readonly Dictionary<Type, ScalarTypeInfo> _scalarTypes;

		/// <summary>
		/// Every value type is registered together with its Nullable form and counts as a
		/// unique-key type, while string and Uri are registered as not usable for that.
		/// </summary>
		static TypeExtensions()
		{
			_scalarTypes = new Dictionary<Type, ScalarTypeInfo>();

			// value types, can not be null, non-nullable.
			AddScalarValueType<bool>();

			AddScalarValueType<float>();

			AddScalarValueType<double>();

			AddScalarValueType<Byte>();
			AddScalarValueType<SByte>();
			AddScalarValueType<Int16>();
			AddScalarValueType<UInt16>();
			AddScalarValueType<Int32>();
			AddScalarValueType<UInt32>();
			AddScalarValueType<Int64>();
			AddScalarValueType<UInt64>();

			AddScalarValueType<Decimal>();

			AddScalarValueType<Guid>();

			AddScalarValueType<DateTime>();
			AddScalarValueType<DateTimeOffset>();
			AddScalarValueType<TimeSpan>();

			AddScalarClassType<string>(false);
			AddScalarClassType<Uri>(false);
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated key, so each type may be registered only once across
		/// both helpers.
		/// </summary>
		private static void AddScalarValueType<T>(bool canBeUsedForUniqueKeyInResolver = true) where T : struct
		{
			_scalarTypes.Add(typeof(T), new ScalarTypeInfo(canBeUsedForUniqueKeyInResolver));
			_scalarTypes.Add(typeof(T?), new ScalarTypeInfo(canBeUsedForUniqueKeyInResolver));
		}

		private static void AddScalarClassType<T>(bool canBeUsedForUniqueKeyInResolver = true) where T : class
		{
			_scalarTypes.Add(typeof(T), new ScalarTypeInfo(canBeUsedForUniqueKeyInResolver));
		}

		/// <summary>
		/// A table entry decides first. Any enum returns true, but a nullable enum returns false
		/// because Nullable&lt;E&gt; is not IsEnum, and every other type returns false.
		/// </summary>
		public static bool CanBeUsedForUniqueKeyInResolver(this Type type)
		{
			if (_scalarTypes.ContainsKey(type))
			{
				return _scalarTypes[type].CanBeUsedForUniqueKeyInResolver;
			}
			if (type.IsEnum)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reference types and Nullable&lt;T&gt; accept null; other value types do not.
		/// </summary>
		public static bool AllowsNull(this Type type)
		{
			return !type.IsValueType || type.IsNullable();
		}

		public static bool IsNullable(this Type type)
		{
			return type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
		}

		/// <summary>
		/// Nullable and array types get readable names, so int? gives Int32? and int[][] gives
		/// Int32[][]. Other generic types keep the reflection name, such as List`1.
		/// </summary>
		public static string GetName(this Type type)
		{
			if (type == null) return null;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
			{
				type = type.GetGenericArguments()[0];
				return type.Name + "?";
			}
			if (type.IsArray)
			{
				return type.GetElementType().GetName() + "[]";
			}
			return type.Name;
		}

		/// <summary>
		/// Class types use GetProperty directly. GetProperty on an interface does not see members
		/// inherited from other interfaces, so those are searched depth-first and the first match
		/// wins.
		/// </summary>
		public static PropertyInfo GetPropertyIncludingBaseInterfaces(this Type type, string propertyName)
		{
			if (!type.IsInterface)
				return type.GetProperty(propertyName);

			var pi = type.GetProperty(propertyName);

			if (pi != null)
				return pi;

			foreach (Type baseInterface in type.GetInterfaces())
			{
				pi = baseInterface.GetPropertyIncludingBaseInterfaces( propertyName);
				if (pi != null)
					return pi;
			}

			return null;
		}

		/// <summary>
		/// Matches only the closed List&lt;T&gt; itself, not subclasses or other collection
		/// interfaces.
		/// </summary>
		public static bool IsList(this Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
		}

		public static Type GetArrayOrListElementType(this Type type)
		{
			bool isArray = type.IsArray;
			bool isList = type.IsList();
			if (isArray || isList)
			{
				return isArray ? type.GetElementType() : type.GetGenericArguments()[0];
			}
			return null;
		}

		/// <summary>
		/// Matches the IEnumerable&lt;T&gt; interface type itself, not classes that implement it
		/// such as List&lt;T&gt;.
		/// </summary>
		public static Type GetArrayOrEnumerableElementType(this Type type)
		{
			bool isArray = type.IsArray;
			bool isEnumerable = type.IsEnumerable();
			if (isArray || isEnumerable)
			{
				return !isArray ? type.GetGenericArguments()[0] : type.GetElementType();
			}
			return null;
		}

		public static bool IsEnumerable(this Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>);
		}

		/// <summary>
		/// Enumerable.Cast is lazy, so a bad element cast fails only when the result is enumerated.
		/// </summary>
		public static object CallCast(this object value, Type targetItemType)
		{
			return typeof(Enumerable)
					.GetMethod("Cast", BindingFlags.Static | BindingFlags.Public)
					.MakeGenericMethod(targetItemType)
					.Invoke(null, new[] { value });
		}

		public static object CallToList(this object value, Type targetItemType)
		{
			return typeof(Enumerable)
					.GetMethod("ToList", BindingFlags.Static | BindingFlags.Public)
					.MakeGenericMethod(targetItemType)
					.Invoke(null, new[] { value });
		}

		public static object CallToArray(this object value, Type targetItemType)
		{
			return typeof(Enumerable)
					.GetMethod("ToArray", BindingFlags.Static | BindingFlags.Public)
					.MakeGenericMethod(targetItemType)
					.Invoke(null, new[] { value });
		}

		/// <summary>
		/// Calls the parameterless ToArray found by name on the value's runtime type.
		/// </summary>
		public static object CallListToArray(this object value, Type targetItemType)
		{
			return value.GetType().GetMethod("ToArray").Invoke(value, null);
		}

		/// <summary>
		/// Null passes through, as does any value already assignable to the target. A List can be
		/// turned into an array, another List or an IEnumerable of the target element type, and
		/// every other case throws NotSupportedException. For example, a List&lt;object&gt; of ints
		/// becomes int[] through Cast&lt;int&gt; and then ToArray&lt;int&gt;.
		/// </summary>
		public static object ConvertTo(this object value, Type targetVariableType)
		{
			if (value != null)
			{
				Type valueType = value.GetType();
				if (targetVariableType.IsAssignableFrom(valueType)) return value;

				if (valueType.IsList())
				{
					if (targetVariableType.IsArray)
					{
						var targetItemType = targetVariableType.GetElementType();
						return value.CallCast(targetItemType).CallToArray(targetItemType);
					}
					else if (targetVariableType.IsList())
					{
						var targetItemType = targetVariableType.GetGenericArguments()[0];
						return value.CallCast(targetItemType).CallToList(targetItemType);
					}
					else if (targetVariableType.IsEnumerable())
					{
						var targetItemType = targetVariableType.GetGenericArguments()[0];
						// Returns the lazy Cast sequence without copying it into a collection.
						return value.CallCast(targetItemType);
					}
					else throw new NotSupportedException(Resources.ConversionToTypeNotSupported.F(value, valueType, targetVariableType));
				}
				else throw new NotSupportedException(Resources.ConversionToTypeNotSupported.F(value, valueType, targetVariableType));
			}
			return value;
		}
	}
}
