using UnityEngine;

public enum SpriteFormat{
	Stretch,
	PreserveAspect,
	Sliced
}
