using System.Text;

namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Writes the strongly typed class of a .resx file.
	/// </summary>
	internal interface IResourceCodeFactory
	{
		void CreateResourceCode(string path, string namespaceName, string className, StringBuilder builder);
	}
}
