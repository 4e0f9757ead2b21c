/*
 * Button data for one tool setup; OnClick applies it to the MarkerTool given through Master.
 */
using UnityEngine;

public class ToolDescriptor : MonoBehaviour
{
    private MarkerTool master;
    public GL_TOOLS tool;
    public Color color;
    public int size;
    public float maxAlpha;
    public string desc;

    public void OnClick()
    {
        master.SetTool(tool, color, size, maxAlpha);
    }

    /// <summary>
    /// Must be called before OnClick.
    /// </summary>
    public void Master(MarkerTool m)
    {
        master = m;
    }
}
