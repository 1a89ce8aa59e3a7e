/*
 * Runs the resolver and filter generators through GeneratorHarness on mapping files, each with
 * GenerationType and ContextName options. It then parses the single generated tree and checks the
 * diagnostics, the declared classes and methods, and chosen snippets of the text. Methods flattens
 * the methods into "Class.Method" names for these checks. EmitModel compiles a storage assembly of
 * a given version and a model assembly that depends on it, and writes the model to disk so it can
 * be passed in as a reference. The last two tests build the metadata model directly, without a
 * generator, and check the entities, keys, relation and loader names it produces.
 */
using System.IO;
using System.Linq;
using Backend.Tests.Support;
using Briraria.Platform.CodeGeneration.Filters;
using Briraria.Platform.CodeGeneration.GraphQL;
using Briraria.Platform.GraphQL.TypeAdapters;
using Briraria.Platform.GraphQL.TypeAdapters.PropertyInfos;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;
using CodeGenerationResources = Briraria.Platform.CodeGeneration.Properties.Resources;
using GraphQLResources = Briraria.Platform.GraphQL.Properties.Resources;

namespace Backend.Tests.GraphQL
{
	/// <summary>
	/// Jobs: the GraphQL resolvers and filters written from the mappings, and the metadata model they are built from.
	/// </summary>
	public class ResolversTests
	{
		private static readonly string Shop = GeneratorHarness.Data("Metadata/Data/Shop.hbm.xml");

		[Fact]
		public void Resolvers_DeclareTheQueryAndTheResolversOfEachEntity()
		{
			var result = Run(new ResolversGenerator(), Shop, "Resolvers");

			// Severity >= Warning rejects warnings as well as errors, since the severities are
			// ordered Hidden, Info, Warning, Error.
			Assert.DoesNotContain(result.Diagnostics, d => d.Severity >= DiagnosticSeverity.Warning);
			var tree = Assert.Single(result.GeneratedTrees);
			// EndsWith is used because the driver puts a generator-specific folder in front of the
			// hint name.
			Assert.EndsWith("ShopContext.Resolvers.cs", tree.FilePath);
			Assert.Empty(tree.GetDiagnostics());
			var methods = Methods(tree);
			Assert.Contains("_Query.GetCustomersAsync", methods);
			Assert.Contains("_Query.GetOrdersByPKsAsync", methods);
			Assert.Contains("_EntityListResolvers.ResolveCustomers", methods);
			Assert.Contains("_EntityListResolvers.ResolveOrders", methods);
			Assert.Contains("_EntityByPKResolvers.ResolveCustomer", methods);
			Assert.Contains("_EntityByPKResolvers.ResolveOrder", methods);
			// The relation yields a linked-entity resolver on both sides: the Orders set of
			// Customer and the Customer reference of Order.
			Assert.Contains("_CustomerLinkedEntitiesResolvers.ResolveOrders", methods);
			Assert.Contains("_OrderLinkedEntitiesResolvers.ResolveCustomer", methods);
			// Key conditions go inside lambdas the callers write, so none may come back as a lambda itself.
			Assert.DoesNotContain(tree.GetRoot().DescendantNodes().OfType<LambdaExpressionSyntax>(), l => l.Body is LambdaExpressionSyntax);
		}

		[Fact]
		public void Resolvers_OfAClassWithoutPluralName_StopTheBuild()
		{
			var result = Run(new ResolversGenerator(), GeneratorHarness.Data("GraphQL/Data/NoPluralName.hbm.xml"), "Resolvers");

			// No tree is written at all, and the one error names the class through the
			// PluralNameNotSet format.
			Assert.Empty(result.GeneratedTrees);
			var error = Assert.Single(result.Diagnostics, d => d.Severity == DiagnosticSeverity.Error);
			Assert.Contains(string.Format(GraphQLResources.PluralNameNotSet, "Customer"), error.GetMessage());
		}

		[Fact]
		public void Resolvers_CoverEnumComponentSubclassAndQuery()
		{
			var result = Run(new ResolversGenerator(), GeneratorHarness.Data("GraphQL/Data/Shop.tour.hbm.xml"), "Resolvers", "CatalogContext");

			var tree = Assert.Single(result.GeneratedTrees);
			Assert.Empty(tree.GetDiagnostics());
			var root = tree.GetRoot();
			Assert.Contains("_EntityListResolvers.ResolveActiveProducts", Methods(tree));
			// The nullable enum property is filtered through a NullableEnumOperationSet of the
			// enum's full type name.
			Assert.Contains("NullableEnumOperationSet<Shop.Catalog.ProductState> State", root.ToString());
			// The component gets a query filter class of its own.
			Assert.Contains(root.DescendantNodes().OfType<ClassDeclarationSyntax>(), c => c.Identifier.Text == "_DimensionsQueryFilter");
			var digital = root.DescendantNodes().OfType<ClassDeclarationSyntax>().Single(c => c.Identifier.Text == "_MutationDigitalProductData");
			// The subclass's mutation data class has exactly one base type, the mutation data
			// class of its base entity.
			Assert.Equal("_MutationProductData", digital.BaseList.Types.Single().ToString());
		}

		/// <summary>
		/// A string key gets a comparer that implements IEqualityComparer; the folder loaded by name and by key from a
		/// document gets two loaders; a query's cast form of "this" keeps its parentheses; a handle held by two
		/// entities gets one check each.
		/// </summary>
		[Fact]
		public void Resolvers_CoverKeyComparerLoadersQueryAndHandles()
		{
			var result = Run(new ResolversGenerator(), GeneratorHarness.Data("GraphQL/Data/Library.hbm.xml"), "Resolvers", "LibraryContext");

			Assert.DoesNotContain(result.Diagnostics, d => d.Severity >= DiagnosticSeverity.Warning);
			var tree = Assert.Single(result.GeneratedTrees);
			Assert.Empty(tree.GetDiagnostics());
			var classes = tree.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>().ToList();
			var comparer = classes.Single(c => c.Identifier.Text == "_TagPrimaryKeyComparer").Members.OfType<MethodDeclarationSyntax>().ToList();
			Assert.Equal(new[] { "Equals", "GetHashCode" }, comparer.Select(m => m.Identifier.Text));
			// Neither method carries override, so they implement the comparer interface's members
			// rather than overriding those of object.
			Assert.All(comparer, m => Assert.DoesNotContain(m.Modifiers, t => t.IsKind(SyntaxKind.OverrideKeyword)));
			var text = tree.ToString();
			Assert.Contains("\"GetFolderByPKForDocument\", (query, pks, baseContextData) => query.GetFoldersByPKsAsync(", text);
			// The combined key joins both loader names with '|' and passes the by-key loader's
			// name as the second argument.
			Assert.Contains("ProcessDataLoaderKey(\"GetFolderByPKForDocument|GetFolderEntitiesByName\", \"GetFolderByPKForDocument\")", text);
			// The parentheses around the cast keep it applied to source.Right; without them the
			// cast would apply to source.Right.Id.
			Assert.Contains("_libraryContext.Documents.Where(d => d.FolderId == ((IFolder)source.Right).Id)", text);
			var blobApi = classes.Single(c => c.Identifier.Text == "DefaultBusinessBlobApi").Members.OfType<MethodDeclarationSyntax>().Select(m => m.Identifier.Text).ToList();
			Assert.Equal(2, blobApi.Count(m => m.StartsWith("IsNullContentInDocument")));
			// No method name is repeated, so the two checks of the shared handle get distinct
			// names.
			Assert.Equal(blobApi.Count, blobApi.Distinct().Count());
		}

		/// <summary>
		/// A model assembly found among the references whose storage module is older than 1.2 is warned
		/// about, and its key converters are written inline instead of calling its extension class.
		/// </summary>
		[Theory]
		[InlineData("1.1.0.0", true)]
		[InlineData("1.2.0.0", false)]
		public void Resolvers_FallBackForAModelOfAnOldStorageModule(string storageVersion, bool old)
		{
			var model = EmitModel(storageVersion);

			// The model goes in as a file reference, so the generator finds Shop.Model among the
			// compilation's references.
			var result = GeneratorHarness.Run(new ResolversGenerator(), new[] { MetadataReference.CreateFromFile(model) },
				(Shop, new[] { ("GenerationType", "Resolvers"), ("ContextName", "ShopContext") }));

			Assert.DoesNotContain(result.Diagnostics, d => d.Severity == DiagnosticSeverity.Error);
			var warning = string.Format(CodeGenerationResources.ExternalAssemblyHasObsoletePlatformModule, "Shop.Model", model, "< 1.2");
			Assert.Equal(old, result.Diagnostics.Any(d => d.Severity == DiagnosticSeverity.Warning && d.GetMessage() == warning));
			var text = Assert.Single(result.GeneratedTrees).ToString();
			// Exactly one key-converter form is expected: the inline lambda for the old module,
			// and the extension class call otherwise.
			Assert.Equal(old, text.Contains("pkOwner => new KeyRecord<Int64>(pkOwner.Id.Value)"));
			Assert.Equal(!old, text.Contains("ShopContextEntityToKeyRecordExtensions.GetPrimaryKeyRecord"));
		}

		[Fact]
		public void Filters_DeclareAFilterClassPerEntity()
		{
			var result = Run(new FiltersGenerator(), Shop, "Filters");

			Assert.DoesNotContain(result.Diagnostics, d => d.Severity >= DiagnosticSeverity.Warning);
			var tree = Assert.Single(result.GeneratedTrees);
			Assert.EndsWith("ShopContext.Filters.cs", tree.FilePath);
			Assert.Empty(tree.GetDiagnostics());
			var classes = tree.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>().Select(c => c.Identifier.Text).ToList();
			Assert.Contains("_CustomerQueryFilter", classes);
			Assert.Contains("_OrderQueryFilter", classes);
		}

		/// <summary>
		/// A connection is loaded in the legacy or the cursor-based style that the caller asks for, so the loader
		/// configuration of both is registered for each entity.
		/// </summary>
		[Fact]
		public void GenerateConsumerCode_RegistersTheConnectionLoaderOfBothPagingStyles()
		{
			// The model is built before consumer code is generated, and the loader names are read
			// from its entities afterwards.
			var adapter = new CodeGenerationMetadataAdapter(new MetadataAdapter(new[] { Shop }));
			adapter.Build();

			adapter.GenerateConsumerCode(GenerationContentType.All);

			// Index 0 is Customer, since the entities keep the order of the mapping file, as the
			// next test checks.
			var customer = adapter.Metadata.AllEntities[0];
			Assert.Contains("GetCustomersLegacyConnection", customer.DataLoaderConfigNames);
			Assert.Contains("GetCustomersCursorBasedConnection", customer.DataLoaderConfigNames);
		}

		[Fact]
		public void MetadataAdapter_BuildsTheEntitiesWithKeysAndBothSidesOfTheRelation()
		{
			var metadata = new MetadataAdapter(new[] { Shop });

			metadata.Build();

			Assert.Equal(new[] { "Customers", "Orders" }, metadata.AllEntities.Select(e => e.PluralName));
			var customer = metadata.AllEntities[0];
			var order = metadata.AllEntities[1];
			Assert.Equal("Id", Assert.Single(customer.PK.Properties).Name);
			Assert.Equal("Id", Assert.Single(order.PK.Properties).Name);
			// Assert.Same checks that the set links to the very Order instance in AllEntities, not
			// to an equal copy.
			var orders = Assert.Single(customer.ApiProperties.OfType<EntitySetInfo>());
			Assert.Equal("Orders", orders.Name);
			Assert.Same(order, orders.LinkedEntity);
			var owner = Assert.Single(order.ApiProperties.OfType<EntityManyToOneInfo>());
			Assert.Equal("Customer", owner.Name);
			Assert.Same(customer, owner.LinkedEntity);
			// The many-to-one reaches Customer through that entity's primary key object and holds
			// CustomerId as its one foreign key property.
			Assert.Same(customer.PK, owner.LinkedEntityUsedKey);
			Assert.Equal("CustomerId", Assert.Single(owner.FKProperties).Name);
		}

		private static GeneratorDriverRunResult Run(ISourceGenerator generator, string path, string generationType, string contextName = "ShopContext")
			=> GeneratorHarness.Run(generator, (path, new[] { ("GenerationType", generationType), ("ContextName", contextName) }));

		/// <summary>
		/// Each method is named by its directly enclosing node, which the cast expects to be a
		/// class.
		/// </summary>
		private static string[] Methods(SyntaxTree tree)
			=> tree.GetRoot().DescendantNodes().OfType<MethodDeclarationSyntax>()
				.Select(m => ((ClassDeclarationSyntax)m.Parent).Identifier.Text + "." + m.Identifier.Text).ToArray();

		/// <summary>
		/// A model assembly on disk holding Shop.Model.IShopContext, built against a storage module of the given version.
		/// </summary>
		private static string EmitModel(string storageVersion)
		{
			var folder = Directory.CreateTempSubdirectory("graphql-").FullName;
			var corlib = MetadataReference.CreateFromFile(typeof(object).Assembly.Location);
			var options = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary);
			// The storage assembly carries the requested AssemblyVersion, which is the version
			// compared against 1.2.
			var storage = CSharpCompilation.Create("Briraria.Platform.Storage",
				new[] { CSharpSyntaxTree.ParseText($"[assembly: System.Reflection.AssemblyVersion(\"{storageVersion}\")] namespace Storage {{ public interface IDbContext {{ }} }}") },
				new[] { corlib }, options);
			// IShopContext derives from the storage interface, so the model assembly references
			// that storage build.
			var model = CSharpCompilation.Create("Shop.Model",
				new[] { CSharpSyntaxTree.ParseText("namespace Shop.Model { public interface IShopContext : Storage.IDbContext { } }") },
				new MetadataReference[] { corlib, storage.ToMetadataReference() }, options);
			var path = Path.Combine(folder, "Shop.Model.dll");
			// Emit must succeed, or no file would exist at the returned path.
			Assert.True(model.Emit(path).Success);
			return path;
		}
	}
}
