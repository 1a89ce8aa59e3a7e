using System.Linq;
using Backend.Tests.Support;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;

namespace Backend.Tests.Entities
{
	/// <summary>
	/// The entities job (EntitiesGenerator) run as a compiler runs it, with .map.csv type maps.
	/// </summary>
	public class EntitiesGeneratorTests
	{
		private static readonly (string, string)[] ShopOptions = { ("GenerationType", "Interfaces|Classes|Context"), ("ContextName", "ShopContext") };

		[Fact]
		public void Shop_DeclaresEntitiesContextAndConfigurations()
		{
			var result = GeneratorHarness.Run(new EntitiesGenerator(), (GeneratorHarness.Data("Metadata/Data/Shop.hbm.xml"), ShopOptions));

			Assert.DoesNotContain(result.Diagnostics, d => d.Severity == DiagnosticSeverity.Error || d.Id == "CS8785");
			var source = Assert.Single(result.Results.Single().GeneratedSources);
			Assert.Equal("ShopContext.cs", source.HintName);
			var tree = CSharpSyntaxTree.ParseText(source.SourceText);
			Assert.Empty(tree.GetDiagnostics());
			var types = tree.GetRoot().DescendantNodes().OfType<TypeDeclarationSyntax>().ToList();
			var names = types.Select(t => t.Identifier.Text).ToList();
			Assert.Subset(names.ToHashSet(), new[] { "ICustomer", "IOrder", "Customer", "Order", "IShopContext", "ShopContext", "CustomerConfiguration", "OrderConfiguration" }.ToHashSet());
			var context = types.Single(t => t.Identifier.Text == "ShopContext" && t.TypeParameterList != null);
			Assert.Equal(new[] { "DbSet<Customer> Customers", "DbSet<Order> Orders" },
				context.Members.OfType<PropertyDeclarationSyntax>().Where(p => p.ExplicitInterfaceSpecifier == null).Select(p => p.Type + " " + p.Identifier));
			Assert.Equal("IEntityTypeConfiguration<Order>", types.Single(t => t.Identifier.Text == "OrderConfiguration").BaseList.Types.Single().ToString());
			// The relation is resolved from both sides: Order.Customer is the inverse of Customer.Orders.
			Assert.Contains("builder.HasOne(p => p.Customer).WithMany(c => c.Orders)", source.SourceText.ToString());
			// Key records take the key as the interface holds it (Int32 keys as Int64), as the resolvers do.
			Assert.Contains("new KeyRecord<Int64>(customer.Id.Value)", source.SourceText.ToString());
			// Extension methods compile only in static classes, which CodeDom cannot declare.
			Assert.All(types.Where(t => t.Members.OfType<MethodDeclarationSyntax>().Any(m => m.ParameterList.Parameters.FirstOrDefault()?.Modifiers.Any(SyntaxKind.ThisKeyword) == true)),
				t => Assert.Contains(t.Modifiers, m => m.IsKind(SyntaxKind.StaticKeyword)));
		}

		[Theory]
		[InlineData("Metadata/Data/Shop.hbm.xml", null, "Attribute ContextName is not set for file")]
		// A failure in the first pipeline step, before NamespaceWriter's catch, must not leave an empty source.
		[InlineData("Entities/Data/NoId.hbm.xml", "ShopContext", "ArgumentNullException")]
		public void Failure_SurfacesAsGeneratorException_WithNoSource(string file, string contextName, string message)
		{
			var options = contextName == null ? new[] { ("GenerationType", "Interfaces|Classes|Context") } : new[] { ("GenerationType", "Interfaces|Classes|Context"), ("ContextName", contextName) };

			var result = GeneratorHarness.Run(new EntitiesGenerator(), (GeneratorHarness.Data(file), options));

			Assert.Contains(message, Assert.Single(result.Diagnostics, d => d.Id == "CS8785").GetMessage());
			Assert.Empty(result.Results.Single().GeneratedSources);
		}

		[Fact]
		public void TypeMap_ChangesColumnType_AndReportsLineWithoutThreeParts()
		{
			var map = GeneratorHarness.Data("Entities/Data/types.map.csv");

			var result = GeneratorHarness.Run(new EntitiesGenerator(), (GeneratorHarness.Data("Metadata/Data/Shop.hbm.xml"), ShopOptions), (map, new (string, string)[0]));

			var text = Assert.Single(result.Results.Single().GeneratedSources).SourceText.ToString();
			Assert.Contains("builder.Property(x => x.Total).HasColumnName(\"total\").IsRequired(true).UseProviderNaming(false).Build(_modelOptionsExtension, providerType, Briraria.Platform.Metadata.DataType.Double,", text);
			Assert.Contains("public virtual Double? Total", text);
			var error = Assert.Single(result.Diagnostics, d => d.Severity == DiagnosticSeverity.Error);
			Assert.Equal($"External type mapping file \"{map}\" does not contain 3 semicolon separated columns.", error.GetMessage());
		}
	}
}
