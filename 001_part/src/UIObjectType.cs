using UnityEngine;

public enum UIObjectType{
	TEXT,
	TEXTURE
}
