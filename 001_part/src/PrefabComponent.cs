/*
 * Registers a component shown as "Prefab" that answers BaseComponent's hooks with no-ops, a null
 * collider and a zero size. All other behaviour is left to the base class.
 */
using UnityEngine;

public class PrefabComponent : BaseComponent 
{
	#region componentHooks

	public override void Reset ()
	{
		base.Reset ();
	}

	public override string name
	{
		get { return "Prefab"; }
	}

	public override BoxCollider GetMainCollider ()
	{
		return null;
	}

	public override void UpdateCollider ()
	{
	}

	public override Vector2 GetMainSize ()
	{
		return Vector2.zero;
	}

	public override void OnRevert ()
	{
	}

	public override void OnCluster ()
	{
	}

	protected override void HideColliders_Child ()
	{
	}

	protected override void HideMeshes ()
	{
	}

	#endregion
}
