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

		/// <summary>
		/// An any-mapping and a polymorphic set whose type and key columns live on an extension, with targets that
		/// are unmapped or keyless: each member is reached through the extension's interface, and the targets without
		/// a lookup method get no method.
		/// </summary>
		[Fact]
		public void Features_AnyAndPolymorphicSetOverAnExtension()
		{
			var text = Features();

			Assert.Contains("var keyRecords = parents.Where(p => ((Shop.Features.IOwnership)p).OwnerType == 1)", text);
			Assert.Contains("if (((Shop.Features.IOwnership)@this).OwnerType == 1)", text);
			Assert.Contains("return context.Documents.Where(c => ((Shop.Features.IOwnership)c).OwnerId == @this.Id && (((Shop.Features.IOwnership)c).OwnerType == 1));", text);
			Assert.Contains("((Shop.Features.IOwnership)c).OwnerId == k.Item1) && (((Shop.Features.IOwnership)c).OwnerType == 1)", text);
			Assert.Contains("Owner_Folder_Queryable_Of", text);
			Assert.DoesNotContain("Owner_Archive_Queryable_Of", text);
			Assert.DoesNotContain("Report_Queryable_Of", text);
		}

		/// <summary>
		/// A property that the project's own partial interface declares is implemented explicitly; the indexer of a
		/// class whose first property (a handle) has no setter still sets the others; a subclass's override indexer
		/// carries no IndexerName; the cast form of "this" in a class's query becomes the joined owner.
		/// </summary>
		[Fact]
		public void Features_ClassMembersAndQuery()
		{
			var text = Features();
			var root = CSharpSyntaxTree.ParseText(text).GetRoot();

			var members = root.DescendantNodes().OfType<TypeDeclarationSyntax>().ToLookup(t => t.Identifier.Text, t => t.Members);
			Assert.DoesNotContain(members["IFolder"].SelectMany(m => m.OfType<PropertyDeclarationSyntax>()), p => p.Identifier.Text == "Weight");
			Assert.Contains(members["Folder"].SelectMany(m => m.OfType<PropertyDeclarationSyntax>()), p => p.ExplicitInterfaceSpecifier?.Name.ToString() == "Shop.Features.IWeighted");
			var reportSetter = members["Report"].SelectMany(m => m.OfType<IndexerDeclarationSyntax>()).Single().AccessorList.Accessors.Single(a => a.IsKind(SyntaxKind.SetAccessorDeclaration));
			Assert.Contains("name == \"Title\"", reportSetter.ToString());
			Assert.IsType<ThrowStatementSyntax>(reportSetter.Body.Statements.Last());
			var sharedIndexer = members["SharedFolder"].SelectMany(m => m.OfType<IndexerDeclarationSyntax>()).Single();
			Assert.Contains(sharedIndexer.Modifiers, m => m.IsKind(SyntaxKind.OverrideKeyword));
			Assert.Empty(sharedIndexer.AttributeLists);
			Assert.Contains(".SelectMany(joinResult => db.Documents.Where(d => ((Shop.Features.IOwnership)d).OwnerId == ((IFolder)joinResult.Right).Id));", text);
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

		/// <summary>
		/// The source written from Entities/Data/Features.hbm.xml, with the project's IWeighted in the compilation.
		/// </summary>
		private static string Features()
		{
			var weighted = CSharpSyntaxTree.ParseText("namespace Shop.Features { public partial interface IWeighted { double? Weight { get; set; } } }");

			var result = GeneratorHarness.Run(new EntitiesGenerator(), new[] { weighted },
				(GeneratorHarness.Data("Entities/Data/Features.hbm.xml"), new[] { ("GenerationType", "Interfaces|Classes|Context"), ("ContextName", "FeaturesContext") }));

			Assert.DoesNotContain(result.Diagnostics, d => d.Severity == DiagnosticSeverity.Error || d.Id == "CS8785");
			var source = Assert.Single(result.Results.Single().GeneratedSources).SourceText;
			Assert.Empty(CSharpSyntaxTree.ParseText(source).GetDiagnostics());
			return source.ToString();
		}
	}
}
