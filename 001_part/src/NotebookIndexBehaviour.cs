/*
 * Component that carries a Notebook reference on a GameObject.
 */
using UnityEngine;

public class NotebookIndexBehaviour : MonoBehaviour
{
	public Notebook notebook;
}
