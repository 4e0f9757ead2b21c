using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class PaintSizeProperties {
	public Sprite upSprite;
	public Sprite downSprite;
	public Dictionary <GL_TOOLS, float> toolSize = new Dictionary<GL_TOOLS, float> ();

	public PaintSizeProperties () {
	}

	public PaintSizeProperties (Sprite _upSprite, Sprite _downSprite) {
		upSprite = _upSprite;
		downSprite = _downSprite;
		// GL_TOOLS values are treated as bit flags starting at 1; NONE is excluded from the count.
		int _nGlTools = System.Enum.GetNames (typeof(GL_TOOLS)).Length - 1;
		int _currentTool = 1; // Excluding  GL_TOOL.NONE
		for (int glToolIndex = 0 ; glToolIndex < _nGlTools ; glToolIndex++) {
			// _currentTool starts at 1 and only doubles, so it never equals NONE and every tool,
			// BRUSH to BUCKET, gets an entry.
			if(_currentTool != (int)GL_TOOLS.NONE) {
				// Every tool starts at the same default size of 13.
				toolSize.Add ((GL_TOOLS)_currentTool, 13);
				_currentTool <<= (1);
			}			
		}
	}
}
