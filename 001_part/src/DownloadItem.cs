using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An instance serves as the comparer, for example for a Dictionary or HashSet of DownloadItem.
/// Equals and GetHashCode must use the same field per type.
/// </summary>
public class DownloadItem : EqualityComparer<DownloadItem>
{
	/// <summary>
	/// Type of download item.
	/// </summary>
	public enum ItemType
	{
		App = 0,
		Package = 1,
		Chapter = 2,
		Content = 3,
		Video = 4,
	};
	
	/// <summary>
	/// Type of the item being downloaded.
	/// </summary>
	public ItemType type;
	
	/// <summary>
	/// The content identifier used to download it from server
	/// This is equivalent to pkg, chapterId or videoId depending upon the type.
	/// </summary>
	public string contentId;
	
	/// <summary>
	/// The size of the downloaded item in MB.
	/// Will be used to calculate downloaded percentage.
	/// </summary>
	public int contentSize;
	
	// Retry related section
	
	/// <summary>
	/// Number of times this item has been tried to download.
	/// </summary>
	public int numTries;


	/// <summary>
	/// Indicates if the download failed the last time.
	/// </summary>
	public bool failed;
	
	/// <summary>
	/// The name of the hash itself. Used to download stuff.
	/// Only used when downloading video container
	/// </summary>
	public string videoHash;
	
	public DownloadItem()
	{
		// The default size is 1, not 0, which would lead to division by zero when a percentage is
		// computed.
		contentSize = 1;
		
		numTries = 0;
		failed = false;
		videoHash = string.Empty;
	}
	
	public DownloadItem(ItemType type, string contentId) : this()
	{
		this.type = type;
		this.contentId = contentId;
	}
	
	/// <summary>
	/// Equals between specific download item.
	/// Compares the type, then the video hash for videos or the content identifier otherwise.
	/// if there's no exact match there, then return false
	/// </summary>
	/// <returns><c>true</c>, if equals was compared, <c>false</c> otherwise.</returns>
	/// <param name="a">The first downloadItem.</param>
	/// <param name="b">The second downloadItem.</param>
	public override bool Equals(DownloadItem a, DownloadItem b)
	{
		// Both items are dereferenced without checks, so a null argument throws.
		if (a.type != b.type)
		{
			return false;
		}
		
		if (a.type == ItemType.Video)
		{
			// Videos are matched only by videoHash, so two videos with different contentIds but
			// the same hash count as equal.
			return a.videoHash == b.videoHash;
		}
		else
		{
			return a.contentId == b.contentId;
		}
	}
	
	/// <summary>
	/// Gets the hash code.
	/// </summary>
	/// <returns>The hash code.</returns>
	/// <param name="obj">Object.</param>
	public override int GetHashCode(DownloadItem obj)
	{
		int hash;
		
		if (obj.type == ItemType.Video)
		{
			hash = HashUtil.CalculateCRC32(obj.videoHash);
		}
		else
		{
			hash = HashUtil.CalculateCRC32(obj.contentId);
		}
		
		return hash;
	}
}
