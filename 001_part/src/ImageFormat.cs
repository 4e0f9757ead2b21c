/// <summary>
/// Image format types.
/// </summary>
internal enum ImageFormat
{
	/// <summary>
	/// JPG is pinned to 0, so an unset value means JPEG.
	/// </summary>
	JPG	= 0,		/*! JPEG image format. */
	PNG				/*! PNG image format. */
}
