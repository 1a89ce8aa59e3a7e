/*
 * Reads Shop.hbm.xml through MappingDocumentAggregator and checks the parsed model. The checks
 * cover names, the plural name, the id generator, properties in file order, the set's key column
 * and element class, and the many-to-one with its parent and the entity it resolves to.
 * RecordingVisitor then walks the mapping and records each visit, so the test also fixes the
 * visiting order. A second test checks that schema validation rejects an unknown attribute and
 * reports its line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using Briraria.Platform.Metadata;
using Briraria.Platform.Metadata.ComponentModel;
using Xunit;

namespace Backend.Tests.Metadata
{
	/// <summary>
	/// The mapping model: reading *.hbm.xml files and walking them with a visitor.
	/// </summary>
	public class MappingModelTests
	{
		private static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Metadata", "Data", name);

		[Fact]
		public void Aggregator_ListsEntitiesAndRelation_AndVisitorWalksThem()
		{
			var aggregator = new MappingDocumentAggregator();
			aggregator.Add(DataFile("Shop.hbm.xml"));

			var mapping = Assert.Single(aggregator.List());
			Assert.Equal("Shop.Model", mapping.Name);
			Assert.Equal("ShopContext", mapping.context);
			Assert.Equal(new[] { "Customer", "Order" }, mapping.RootClasses.Select(c => c.Name));
			var customer = mapping.RootClasses.First();
			var order = mapping.RootClasses.Last();
			Assert.Equal("Customers", customer.PluralName);
			Assert.Equal("identity", customer.Id.Generator);
			// Id is held apart in customer.Id, so Properties lists only Name and Orders, yet the
			// visitor below still reports Id as a property.
			Assert.Equal(new[] { "Name", "Orders" }, customer.Properties.Select(p => p.Name));
			var set = customer.Properties.OfType<HbmSet>().Single();
			Assert.Equal("Order", ((IRelationship)set.ElementRelationship).Class);
			Assert.Equal("customer_id", set.Key.Columns.Single().name);
			Assert.Equal(new[] { "CustomerId", "Total", "Customer" }, order.Properties.Select(p => p.Name));
			var manyToOne = order.Properties.OfType<HbmManyToOne>().Single();
			Assert.Equal("Customer", manyToOne.Class);
			Assert.Same(order, manyToOne.Parent);
			// GetEntityMapping resolves the class name against all parsed mappings, given the name
			// of the mapping that holds the reference, and returns the very Customer object rather
			// than a copy.
			Assert.Same(customer, manyToOne.Class.GetEntityMapping(aggregator.List(), mapping.Name).entityMapping);

			var visitor = new RecordingVisitor();
			mapping.Accept(visitor, 0);

			// The set and the many-to-one are reported only by their own visit methods, never as
			// plain properties.
			Assert.Equal(new[]
			{
				"entity Customer", "property Customer.Id", "property Customer.Name", "set Customer.Orders",
				"entity Order", "property Order.Id", "property Order.CustomerId", "property Order.Total", "many-to-one Order.Customer",
			}, visitor.Seen);
		}

		[Fact]
		public void Parse_FailsOnUnknownAttribute_WithItsLine()
		{
			var aggregator = new MappingDocumentAggregator();

			var exception = Assert.Throws<XmlSchemaValidationException>(() => aggregator.Add(DataFile("UnknownAttribute.hbm.xml")));

			Assert.Contains("tabel", exception.Message);
			Assert.Equal(4, exception.LineNumber);
		}

		/// <summary>
		/// Each override records one line and then returns the base result, so the default walk
		/// goes on.
		/// </summary>
		private class RecordingVisitor : Visitor<int>
		{
			public List<string> Seen { get; } = new List<string>();

			public override int VisitEntityMapping(IEntityMapping composite, int state)
			{
				Seen.Add("entity " + composite.Name);
				return base.VisitEntityMapping(composite, state);
			}

			public override int VisitProperty(IProperty composite, int state)
			{
				Seen.Add("property " + composite.Parent.Name + "." + composite.Name);
				return base.VisitProperty(composite, state);
			}

			public override int VisitHbmSet(HbmSet composite, int state)
			{
				Seen.Add("set " + composite.Parent.Name + "." + composite.Name);
				return base.VisitHbmSet(composite, state);
			}

			public override int VisitHbmManyToOne(HbmManyToOne composite, int state)
			{
				Seen.Add("many-to-one " + composite.Parent.Name + "." + composite.Name);
				return base.VisitHbmManyToOne(composite, state);
			}
		}
	}
}
