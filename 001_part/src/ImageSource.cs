/// <summary>
/// Image sources.
/// </summary>
public enum ImageSource
{
	/// <summary>
	/// CAMERA is pinned to 0, so an unset value means the camera.
	/// </summary>
	CAMERA		= 0,		/*! Image picker source as camera */
	TEXTURE2D				/*! Image picker source as texture */
}
