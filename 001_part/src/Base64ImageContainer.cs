using UnityEngine;

/// <summary>
/// The "powered by" logos of the splash screen. The art is missing: both are blank placeholders.
/// </summary>
public static class Base64ImageContainer
{
	public static Sprite PoweredByUnifySprite
	{
		get { return Blank(); }
	}

	public static Sprite PoweredByUnifyWhiteSprite
	{
		get { return Blank(); }
	}

	private static Sprite Blank()
	{
		Texture2D texture = new Texture2D(1, 1);
		texture.SetPixel(0, 0, Color.clear);
		texture.Apply();
		return Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
	}
}
