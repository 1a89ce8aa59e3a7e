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
			Assert.Contains("[OracleCustomTypeMapping(\"int_t\")]", text);
			Assert.Contains("public class int_guid_t_factory : OracleTypeFactory<KeyRecord<int, byte[]>>", text);
			Assert.Contains("public class guid_int_at_factory : OracleArrayFactory<KeyRecord<byte[], int>>", text);
			// 2 key types give 2 + 4 + 8 + 16 + 32 ordered tuples of one to five keys, each with a type and an array factory.
			Assert.Equal(124, text.Split('\n').Count(l => l.Contains(" class ")));
		}
	}
}
