namespace Briraria.Platform.CodeGeneration
{
	/// <summary>
	/// Kinds of generator warnings; the member name is the diagnostic id, so each kind can be
	/// suppressed on its own.
	/// </summary>
	public enum Warning
	{
		CodeGeneration,
		NoLocalization,
		Validation,
		WrongType,
		ResourceNamespace,
		DifferentDeleteBehavior,
	}
}
