/// <summary>
/// Value type for one favorite entry. The array constructor reads indexes 0 to 2 in the order
/// ToArray writes them, so the two round-trip. IsNullOrEmpty is true only when all three fields are
/// null or empty.
/// </summary>
public struct SingleFavorite
{
	public string location;
	public string title;
	public string description;
	
	
	public SingleFavorite(string location, string title, string description)
	{
		this.location = location;
		this.title = title;
		this.description = description;
	}
	
	
	public SingleFavorite(string[] favoriteArray) : this(favoriteArray[0], favoriteArray[1], favoriteArray[2]) {}
	
	
	public string[] ToArray()
	{
		return new string[] { location, title, description };
	}
	
	
	public override string ToString()
	{
		return string.Format("{0}: location = {1}, title = {2}, description = {3}.", GetType(), location, title, description);
	}
	
	
	public bool IsNullOrEmpty()
	{
		return string.IsNullOrEmpty(location) && string.IsNullOrEmpty(title) && string.IsNullOrEmpty(description);
	}
}
