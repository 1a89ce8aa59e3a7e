using System.Linq;

namespace Briraria.Platform.Metadata.ComponentModel
{
	/// <summary>
	/// Walks a mapping tree (<see cref="HbmMapping.Accept{TState}"/>) depth first, in the order of
	/// <see cref="IComposite.Children"/>. For each node an EnterX method, where there is one, decides
	/// whether the node is visited; VisitX then handles the node and returns the state. The base VisitX
	/// walks the node's children: an override that calls it visits them at that point.
	/// </summary>
	/// <remarks>
	/// Entity nodes run EnterX (subclass only), then <see cref="EnterEntityMapping"/>, then VisitX, whose
	/// base calls <see cref="VisitEntityMapping"/>, whose base walks the children; an entity that is not
	/// entered is skipped with all its children. An extension subclass goes to
	/// <see cref="VisitHbmExtensionSubclass"/> only, whose base walks its children. Scalar properties run
	/// <see cref="EnterProperty"/> (after <see cref="EnterHbmProperty"/> for a property) and end in
	/// <see cref="VisitProperty"/>; an id goes through <see cref="VisitHbmId"/> first. A component runs
	/// <see cref="EnterHbmComponent"/>, <see cref="VisitHbmComponent"/> and then
	/// <see cref="LeaveHbmComponent"/>.
	/// </remarks>
	public abstract class Visitor<TState>
	{
		public virtual TState VisitHbmMapping(HbmMapping composite, TState state)
		{
			return VisitChildren(composite, state);
		}

		public virtual bool EnterEntityMapping(IEntityMapping composite, TState state)
		{
			return true;
		}

		public virtual TState VisitEntityMapping(IEntityMapping composite, TState state)
		{
			return VisitChildren(composite, state);
		}

		public virtual TState VisitHbmClass(HbmClass composite, TState state)
		{
			return VisitEntityMapping(composite, state);
		}

		public virtual bool EnterHbmSubclass(HbmSubclass composite, TState state)
		{
			return true;
		}

		public virtual TState VisitHbmSubclass(HbmSubclass composite, TState state)
		{
			return VisitEntityMapping(composite, state);
		}

		public virtual TState VisitHbmJoinedSubclass(HbmJoinedSubclass composite, TState state)
		{
			return VisitEntityMapping(composite, state);
		}

		public virtual TState VisitHbmUnionSubclass(HbmUnionSubclass composite, TState state)
		{
			return VisitEntityMapping(composite, state);
		}

		public virtual TState VisitHbmExtensionSubclass(HbmExtensionSubclass composite, TState state)
		{
			return VisitChildren(composite, state);
		}

		public virtual bool EnterHbmComponent(HbmComponent composite, TState state)
		{
			return true;
		}

		public virtual TState VisitHbmComponent(HbmComponent composite, TState state)
		{
			return VisitChildren(composite, state);
		}

		public virtual void LeaveHbmComponent(HbmComponent composite, TState state)
		{
		}

		public virtual TState VisitHbmCompositeId(HbmCompositeId composite, TState state)
		{
			return VisitChildren(composite, state);
		}

		public virtual TState VisitHbmId(HbmId composite, TState state)
		{
			return VisitProperty(composite, state);
		}

		public virtual bool EnterHbmProperty(HbmProperty composite, TState state)
		{
			return true;
		}

		public virtual bool EnterProperty(IProperty composite, TState state)
		{
			return true;
		}

		public virtual TState VisitProperty(IProperty composite, TState state)
		{
			return state;
		}

		public virtual bool EnterHbmSet(HbmSet composite, TState state)
		{
			return true;
		}

		public virtual TState VisitHbmSet(HbmSet composite, TState state)
		{
			return state;
		}

		public virtual bool EnterHbmManyToOne(HbmManyToOne composite, TState state)
		{
			return true;
		}

		public virtual TState VisitHbmManyToOne(HbmManyToOne composite, TState state)
		{
			return state;
		}

		public virtual bool EnterHbmOneToOne(HbmOneToOne composite, TState state)
		{
			return true;
		}

		public virtual TState VisitHbmOneToOne(HbmOneToOne composite, TState state)
		{
			return state;
		}

		public virtual TState VisitHbmAny(HbmAny composite, TState state)
		{
			return state;
		}

		public virtual TState VisitHbmQuery(HbmQuery composite, TState state)
		{
			return state;
		}

		public virtual bool EnterHbmSqlQuery(HbmSqlQuery composite, TState state)
		{
			return true;
		}

		public virtual TState VisitHbmSqlQuery(HbmSqlQuery composite, TState state)
		{
			return state;
		}

		public virtual bool EnterHbmEnum(HbmEnum composite, TState state)
		{
			return true;
		}

		public virtual TState VisitHbmEnum(HbmEnum composite, TState state)
		{
			return VisitChildren(composite, state);
		}

		public virtual TState VisitHbmValue(HbmValue composite, TState state)
		{
			return state;
		}

		/// <summary>
		/// Visits the children of a node. They are taken before the first one is visited, so a visit
		/// may change the node's child arrays (a property replaced by a query) without disturbing the
		/// walk; each child gets the node as its parent.
		/// </summary>
		private TState VisitChildren(IComposite composite, TState state)
		{
			foreach (var child in composite.Children.ToArray())
			{
				ComponentLinks.SetParent(child, composite);
				state = Visit(child, state);
			}
			return state;
		}

		/// <summary>
		/// Visits one node as the class remarks describe.
		/// </summary>
		internal TState Visit(IComponent component, TState state)
		{
			switch (component)
			{
				case HbmClass hbmClass:
					return EnterEntityMapping(hbmClass, state) ? VisitHbmClass(hbmClass, state) : state;
				case HbmSubclass subclass:
					return EnterHbmSubclass(subclass, state) && EnterEntityMapping(subclass, state) ? VisitHbmSubclass(subclass, state) : state;
				case HbmJoinedSubclass joinedSubclass:
					return EnterEntityMapping(joinedSubclass, state) ? VisitHbmJoinedSubclass(joinedSubclass, state) : state;
				case HbmUnionSubclass unionSubclass:
					return EnterEntityMapping(unionSubclass, state) ? VisitHbmUnionSubclass(unionSubclass, state) : state;
				case HbmExtensionSubclass extensionSubclass:
					return VisitHbmExtensionSubclass(extensionSubclass, state);
				case HbmComponent hbmComponent:
					if (EnterHbmComponent(hbmComponent, state))
					{
						state = VisitHbmComponent(hbmComponent, state);
						LeaveHbmComponent(hbmComponent, state);
					}
					return state;
				case HbmCompositeId compositeId:
					return VisitHbmCompositeId(compositeId, state);
				case HbmId id:
					return EnterProperty(id, state) ? VisitHbmId(id, state) : state;
				case HbmProperty property:
					return EnterHbmProperty(property, state) && EnterProperty(property, state) ? VisitProperty(property, state) : state;
				case IProperty property:
					return EnterProperty(property, state) ? VisitProperty(property, state) : state;
				case HbmSet set:
					return EnterHbmSet(set, state) ? VisitHbmSet(set, state) : state;
				case HbmManyToOne manyToOne:
					return EnterHbmManyToOne(manyToOne, state) ? VisitHbmManyToOne(manyToOne, state) : state;
				case HbmOneToOne oneToOne:
					return EnterHbmOneToOne(oneToOne, state) ? VisitHbmOneToOne(oneToOne, state) : state;
				case HbmAny any:
					return VisitHbmAny(any, state);
				case HbmQuery query:
					return VisitHbmQuery(query, state);
				case HbmSqlQuery sqlQuery:
					return EnterHbmSqlQuery(sqlQuery, state) ? VisitHbmSqlQuery(sqlQuery, state) : state;
				case HbmEnum hbmEnum:
					return EnterHbmEnum(hbmEnum, state) ? VisitHbmEnum(hbmEnum, state) : state;
				case HbmValue value:
					return VisitHbmValue(value, state);
				default:
					return state;
			}
		}
	}
}
