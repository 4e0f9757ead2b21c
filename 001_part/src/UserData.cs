//////////////////////////////////////////////////////////////////////
// User Data: size and alpha of an image handed to a component
//////////////////////////////////////////////////////////////////////

public class UserData
{
	public int width;
	public int height;
	public bool hasAlpha;

	public UserData()
	{
	}

	public UserData(int width, int height, bool hasAlpha)
	{
		this.width = width;
		this.height = height;
		this.hasAlpha = hasAlpha;
	}
}
