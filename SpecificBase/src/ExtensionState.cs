/*
 * The installed states that the extension bookkeeping reports for this product.
 */
namespace ZalriLio.Neptune.SpecificBase
{
	public enum ExtensionState
	{
		NotInstalled,
		Enabled,
		Disabled,
		RestartRequired
	}
}
