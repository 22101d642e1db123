namespace ZalriLio.Neptune.SpecificBase
{
	/// <summary>
	/// Bookkeeping of this product's own extension: installed state, gallery entry and refresh.
	/// </summary>
	public interface IExtensionManager
	{
		ILocalExtension GetLocalExtension();

		/// <summary>
		/// Null when the gallery has no entry for this product.
		/// </summary>
		IGalleryExtension MaybeGetVsGalleryEntry();

		void RefreshExtensionManager();
	}
}
