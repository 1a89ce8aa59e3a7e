using System.Xml.Serialization;
using Briraria.Platform.Metadata.ComponentModel;

namespace Briraria.Platform.Metadata
{
	/// <summary>
	/// A database function (sql-function-name) with its parameters and return.
	/// </summary>
	public partial class HbmSqlQuery : ILeaf, IChild
	{
		[XmlIgnore]
		public string Name => name;

		[XmlIgnore]
		public string MetaId => id;

		[XmlIgnore]
		public IComposite Parent { get; private set; }

		IComposite IChild.Parent { set => Parent = value; }
	}
}
