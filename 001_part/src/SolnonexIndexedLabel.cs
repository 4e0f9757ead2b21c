/*
 * Shows an index and a label on two TextMesh components, filled from serialized strings in Awake.
 * With WrapTextinMask set, Start finds the nearest MaskWindow on this object or an ancestor and
 * wraps the label to its clip rectangle, and each later label change wraps it again.
 */
using UnityEngine;

public class SolnonexIndexedLabel : MonoBehaviour
{
	
	[SerializeField] string index;
	[SerializeField] string label;
	
	public TextMesh indexMesh;
	public TextMesh labelMesh;

	public bool WrapTextinMask = false;
	private MaskWindow m_MaskWindow;

	public string indexText
	{
		get
		{
			if (indexMesh) return indexMesh.text;
			return string.Empty;
		}
		set 
		{
			if (indexMesh) indexMesh.text = value;
		}
		
	}

	public string labelText
	{
		get
		{
			if (labelMesh) return labelMesh.text;
			return string.Empty;
		}
		set 
		{
			if (labelMesh) labelMesh.text = value;
			if (WrapTextinMask) WrapText();
		}		
	}

	void Awake ()
	{
		// In Awake m_MaskWindow is still unset, so the setter's wrap does nothing until Start.
		labelText = label;
		indexText = index;
	}

	private void Start()
	{   
		if(WrapTextinMask)
		{
			for(Transform parent = transform; parent != null; parent = parent.parent)
			{
				m_MaskWindow = parent.GetComponent<MaskWindow>();
				if(m_MaskWindow != null) break;
			}
			
			if (m_MaskWindow)
			{
			    WrapText();			
			}
		}		
	}

	private void WrapText()
	{
		if(this.WrapTextinMask && m_MaskWindow)
		{
            Vector3 offset = new Vector2(m_MaskWindow.clipRange.x, m_MaskWindow.clipRange.y);
            Vector2 size = new Vector2(m_MaskWindow.clipRange.width, m_MaskWindow.clipRange.height);


            // clipRange x and y act as the box centre's offset from the mask's world position, and
            // its width and height as the box size.
            Bounds maskBox = new Bounds(m_MaskWindow.transform.position + offset, size);
            TextWrapUtil.TextWrap(labelMesh, maskBox, TextWrapUtil.TextWrapOptions.AdjustMinX);
		}
	}
}
