/*
 * Component whose only data is an array of ToolboxItem references.
 */
using UnityEngine;

public class ToolboxBar : MonoBehaviour {
  public ToolboxItem[] items;
}
