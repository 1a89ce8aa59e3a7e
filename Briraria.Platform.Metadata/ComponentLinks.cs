using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A node whose parent link is set by its parent (after parsing, on <see cref="IComposite.Add"/> and
	/// while a <see cref="Visitor{TState}"/> walks the tree).
	/// </summary>
	internal interface IChild
	{
		IComposite Parent { set; }
	}

	/// <summary>
	/// Helpers shared by the partial classes of the mapping model.
	/// </summary>
	internal static class ComponentLinks
	{
		internal static void SetParent(IComponent child, IComposite parent)
		{
			if (child is IChild node)
			{
				node.Parent = parent;
			}
		}

		/// <summary>
		/// Sets the parent link of every node below the given one.
		/// </summary>
		internal static void LinkTree(IComposite composite)
		{
			foreach (var child in composite.Children)
			{
				SetParent(child, composite);
				if (child is IComposite childComposite)
				{
					LinkTree(childComposite);
				}
			}
		}

		internal static T[] Append<T>(T[] items, T item, IComposite parent)
		{
			SetParent(item as IComponent, parent);
			return (items ?? new T[0]).Concat(new[] { item }).ToArray();
		}

		internal static IEnumerable<T> Of<T>(params object[][] items)
		{
			return items.Where(i => i != null).SelectMany(i => i).OfType<T>();
		}

		/// <summary>
		/// The columns given as child elements or, without them, the column named by the column
		/// attribute. With neither, a scalar property has one column without a name (so its name is
		/// taken for the column), a relation has none. A column made from the attribute is kept, so
		/// changes to it last.
		/// </summary>
		internal static HbmColumn[] Columns(HbmColumn[] elements, string attribute, ref HbmColumn[] made, bool property)
		{
			if (elements != null && elements.Length > 0)
			{
				return elements;
			}
			if (attribute == null && !property)
			{
				return new HbmColumn[0];
			}
			return made ??= new[] { new HbmColumn { name = attribute } };
		}

		/// <summary>
		/// The meta elements grouped by their attribute name.
		/// </summary>
		internal static IDictionary<string, MetaAttribute> MetaData(HbmMeta[] meta)
		{
			var result = new Dictionary<string, MetaAttribute>();
			foreach (var item in meta ?? new HbmMeta[0])
			{
				if (!result.TryGetValue(item.attribute, out var attribute))
				{
					attribute = new MetaAttribute(item.attribute);
					result.Add(item.attribute, attribute);
				}
				attribute.AddValue(item.Text.JoinString()?.Trim());
			}
			return result;
		}
	}
}
