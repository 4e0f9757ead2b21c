/*
 * Static relay for saving images to the gallery. Callers pass a texture or raw bytes to
 * SaveImageToGallery, and the handler subscribed to the matching event does the save and reports
 * through the SaveCallBack.
 */
using UnityEngine;
using UnityEngine.Events;
 
public class VoxelBustersEvents : MonoBehaviour{

	public delegate void SaveCallBack(bool success);

	public delegate void TextureEvents(Texture2D texture, SaveCallBack saveCallBack);
	public static event TextureEvents saveTextureToGalleryEvent;

	public delegate void ImageBytesEvents(byte[] image, SaveCallBack saveCallBack);
	public static event ImageBytesEvents saveImageBytesToGalleryEvent;

	public static void SaveImageToGallery(Texture2D texture, SaveCallBack saveCallBack){
		// With no subscriber the call does nothing and the callback is never invoked, so a caller
		// waiting on it gets no result.
		if (saveTextureToGalleryEvent != null)
			saveTextureToGalleryEvent(texture, saveCallBack);
		}
		public static void SaveImageToGallery(byte[] image, SaveCallBack saveCallBack){
		if(saveImageBytesToGalleryEvent != null)
			saveImageBytesToGalleryEvent(image, saveCallBack);
	}
}
