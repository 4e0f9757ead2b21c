/*
 * Fits a TextMesh inside given bounds. Depending on the option, it first shifts the mesh right or
 * up when its rendered box starts below the bounds' minimum. It then rebuilds the text word by
 * word, breaking the line before any word that pushes the right edge past the maximum. Returns
 * true when the result still overflows the top.
 */
using UnityEngine;

public class TextWrapUtil {
    public enum TextWrapOptions
    {
        None,
        AdjustMinX,
        AdjustMinY,
        AdjustBoth
    };
	public static bool TextWrap(TextMesh mesh, Bounds bound, TextWrapOptions opt = TextWrapOptions.None) {
		Vector3 pos = mesh.transform.position;
		if (mesh.gameObject.GetComponent<Renderer>().bounds.min.x < bound.min.x) {
            if (opt == TextWrapOptions.AdjustMinX || opt == TextWrapOptions.AdjustBoth)
			    pos.x += bound.min.x - mesh.gameObject.GetComponent<Renderer>().bounds.min.x;
		}
		if (mesh.gameObject.GetComponent<Renderer>().bounds.min.y < bound.min.y) {
			if (opt == TextWrapOptions.AdjustMinY || opt == TextWrapOptions.AdjustBoth)
				    pos.y += bound.min.y - mesh.gameObject.GetComponent<Renderer>().bounds.min.y;
		}

		mesh.transform.position = pos;
		// A null separator splits on whitespace, so any existing line breaks are dropped before
		// rewrapping.
		var allWords = mesh.text.Split((char[])null);
		mesh.text = allWords[0];
		string prevString = allWords[0];

		for (int i = 1; i < allWords.Length; i++) {
			prevString = mesh.text;	
			mesh.text += (" " + allWords[i]);
			if (mesh.gameObject.GetComponent<Renderer>().bounds.max.x > bound.max.x) {
				prevString += "\n";
				mesh.text = prevString + allWords[i];
			}
		}

		return mesh.gameObject.GetComponent<Renderer>().bounds.max.y > bound.max.y;
	} 
   
}
