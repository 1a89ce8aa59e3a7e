using System.Linq;
using Backend.Tests.Support;
using Briraria.Platform.CodeGeneration;
using Xunit;

namespace Backend.Tests.Oracle
{
	/// <summary>
	/// Job: Oracle type and array factories for the key tuples of the mappings.
	/// </summary>
	public class OracleTypesTests
	{
		[Fact]
		public void Generate_WritesTheFactoriesOfTheKeyTuples()
		{
			var result = GeneratorHarness.Run(new OracleCustomTypesGenerator(),
				(GeneratorHarness.Data("Oracle/Data/Keys.hbm.xml"), new[] { ("GenerationType", "Classes|Context") }));

			var source = Assert.Single(result.GeneratedTrees);
			var text = source.ToString();
			Assert.Empty(source.GetDiagnostics());
			Assert.Contains("[OracleCustomTypeMapping(\"long_t\")]", text);
			Assert.Contains("public class long_guid_t_factory : OracleTypeFactory<KeyRecord<long, byte[]>>", text);
			Assert.Contains("public class guid_long_at_factory : OracleArrayFactory<KeyRecord<byte[], long>>", text);
			// 2 key types give 2 + 4 + 8 + 16 + 32 ordered tuples of one to five keys, each with a type and an array factory.
			Assert.Equal(124, text.Split('\n').Count(l => l.Contains(" class ")));
		}
	}
}
