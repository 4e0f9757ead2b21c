/*
 * Loads the current package's cover texture from its depth's image bundle into the mesh material,
 * but only when the package has cover data and a cover name.
 */
using UnityEngine;
using System.Collections;

public class CoverLoader : MonoBehaviour
{
	public MeshRenderer coverMeshRenderer;

	// Use this for initialization
	void Start ()
	{
		if (HierarchyNodeData.HasData(AppController.CurrentPackage.description, HierarchyNodeData.HierarchyNodeDataType.Cover) && !string.IsNullOrEmpty(AppController.CurrentPackage.data.cover))
		{
			BundleManager.instance.LoadAssetBundleForCoverImage(AppController.CurrentPackage.description.depth, (AssetBundle u) =>
			{
                this.StartCoroutine(LoadCover(u));
			});
		}
	}
	
	IEnumerator LoadCover(AssetBundle bundle)
	{
		AssetBundleRequest request = bundle.LoadAssetAsync<Texture>(AppController.CurrentPackage.data.cover);
		yield return request;

		// An asset that is not a Texture becomes null through the as cast.
		coverMeshRenderer.material.mainTexture = request.asset as Texture;
	}
}
