// A small stand-in for ResXResourceReader of the System.Resources.NetStandard package, which is not
// served here. It reads only what the generators use: the string entries of a .resx file
// (<data name="..."><value>...</value></data>), in file order. Entries whose type attribute names
// another type than System.String, or that carry a mimetype (files, images, other objects), are
// skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace System.Resources.NetStandard
{
	public class ResXResourceReader : IDisposable
	{
		private readonly string _fileName;

		public ResXResourceReader(string fileName)
		{
			_fileName = fileName;
		}

		/// <summary>
		/// Enumerates the string entries as DictionaryEntry (key: the name, value: the text). The
		/// file is read on each call.
		/// </summary>
		public IDictionaryEnumerator GetEnumerator()
		{
			var entries = new List<DictionaryEntry>();
			var document = XDocument.Load(_fileName, LoadOptions.PreserveWhitespace);
			foreach (var data in document.Root.Elements("data"))
			{
				var type = (string)data.Attribute("type");
				if (type != null && !type.StartsWith("System.String", StringComparison.Ordinal) || data.Attribute("mimetype") != null)
				{
					continue;
				}

				entries.Add(new DictionaryEntry((string)data.Attribute("name"), (string)data.Element("value")));
			}

			return new Enumerator(entries);
		}

		public void Dispose()
		{
		}

		private sealed class Enumerator : IDictionaryEnumerator
		{
			private readonly List<DictionaryEntry> _entries;
			private int _index = -1;

			public Enumerator(List<DictionaryEntry> entries)
			{
				_entries = entries;
			}

			public DictionaryEntry Entry => _entries[_index];

			public object Key => Entry.Key;

			public object Value => Entry.Value;

			public object Current => Entry;

			public bool MoveNext() => ++_index < _entries.Count;

			public void Reset() => _index = -1;
		}
	}
}
