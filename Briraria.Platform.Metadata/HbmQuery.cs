using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A query whose text is C# over the context interface, with one return or return-scalar.
	/// </summary>
	public partial class HbmQuery : ILeaf, IChild
	{
		[XmlIgnore]
		public string Name => name;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent { get; private set; }

		IComposite IChild.Parent { set => Parent = value; }

		/// <summary>
		/// The query text without surrounding white space.
		/// </summary>
		public string GetText()
		{
			return Text.JoinString()?.Trim();
		}
	}
}
