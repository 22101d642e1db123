namespace ZalriLio.Neptune
{
	using Microsoft.VisualStudio.Shell;

	/// <summary>The options page of the package. Nothing reads a setting yet, so it has no members.</summary>
	public class Settings : DialogPage
	{
	}
}
