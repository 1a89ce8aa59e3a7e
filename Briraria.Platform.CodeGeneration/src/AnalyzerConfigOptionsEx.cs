using System.Collections.Immutable;
using Microsoft.CodeAnalysis.Diagnostics;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Эмуляция реализации класса Microsoft.CodeAnalysis.Diagnostics.AnalyzerConfigOptions
	/// с использованием другого источника данных для конфигурации генератора.
	/// </summary>
	public sealed class AnalyzerConfigOptionsEx : AnalyzerConfigOptions
	{
		private readonly ImmutableDictionary<string, string> _backing;

		public AnalyzerConfigOptionsEx(ImmutableDictionary<string, string> properties)
		{
			// Lookups use the comparer of the given dictionary.
			_backing = properties;
		}

		public override bool TryGetValue(string key, out string value)
		{
			return _backing.TryGetValue(key, out value);
		}

		/// <summary>
		/// This must stay above Empty. Static initializers run in textual order, so otherwise Empty
		/// would wrap a null dictionary.
		/// </summary>
		private static readonly ImmutableDictionary<string, string>
			EmptyDictionary = ImmutableDictionary.Create<string, string>(KeyComparer);

		/// <summary>
		/// Пустой экземпляр конфигурации.
		/// </summary>
		public static AnalyzerConfigOptionsEx Empty { get; } = new AnalyzerConfigOptionsEx(EmptyDictionary);
	}
}
