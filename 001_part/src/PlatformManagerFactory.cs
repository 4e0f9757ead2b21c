/*
 * Creates platform implementations by type name. iPhone and Android get the _Mobile class and
 * every other platform gets the _Desktop one, built through its parameterless constructor. The
 * media player is instead added as a component to the given GameObject. The Cardboard object is
 * created once and cached in cbInstance, so every caller shares it. Network connectivity ignores
 * the platform.
 */
using System;
using UnityEngine;

public class PlatformManagerFactory
{
	private static PICardboard cbInstance;

	public static PIKeyboard GetKeyboard()
	{
		Type type;
		switch (Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.Android:
				type = Type.GetType("PIKeyboard_Mobile");
				break;
			default:
				type = Type.GetType("PIKeyboard_Desktop");
				break;
		}
		// Type.GetType with a bare name searches only the calling assembly and mscorlib. If the
		// class is not found, the null type makes CreateInstance throw.
		return Activator.CreateInstance(type) as PIKeyboard;
	}

	public static PIDialogBox GetDialogBox()
	{
		Type type;
		switch (Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.Android:
				type = Type.GetType("PIDialogBox_Mobile");
				break;
			default:
				type = Type.GetType("PIDialogBox_Desktop");
				break;
		}
		return Activator.CreateInstance(type) as PIDialogBox;
	}

	public static PIWebPanel GetWebPanel()
	{
		Type type;
		switch (Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.Android:
				type = Type.GetType("PIWebPanel_Mobile");
				break;
			default:
				type = Type.GetType("PIWebPanel_Desktop");
				break;
		}
		return Activator.CreateInstance(type) as PIWebPanel;
	}

	public static PIInApp GetInApp()
	{
		Type type;
		switch (Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.Android:
				type = Type.GetType("PIInApp_Mobile");
				break;
			default:
				type = Type.GetType("PIInApp_Desktop");
				break;
		}
		return Activator.CreateInstance(type) as PIInApp;
	}

	public static PIMediaPlayer AddMediaPlayer(GameObject target)
	{
		Type type;
		switch (Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.Android:
				type = Type.GetType("PIMediaPlayer_Mobile");
				break;
			default:
				type = Type.GetType("PIMediaPlayer_Desktop");
				break;
		}
		// AddComponent makes the player live on the target object, so its Update and coroutines
		// run with that object.
		return target.AddComponent(type) as PIMediaPlayer;
	}

	public static PINetworkConnectivity GetNetworkConnectivity()
	{
		// Only one class name is used, so every platform gets the same type.
		Type type = Type.GetType("PINetworkConnectivity");
		return Activator.CreateInstance(type) as PINetworkConnectivity;
	}

	public static PIURLScheme GetURLScheme()
	{
		Type type;
		switch (Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.Android:
				type = Type.GetType("PIURLScheme_Mobile");
				break;
			default:
				type = Type.GetType("PIURLScheme_Desktop");
				break;
		}
		return Activator.CreateInstance(type) as PIURLScheme;
	}

	public static PICardboard GetCardboard()
	{
		// The first call picks the type, and later calls return that same object.
		if (cbInstance == null)
		{
			Type type;
			switch (Application.platform)
			{
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.Android:
					type = Type.GetType("PICardboard_Mobile");
					break;
				default:
					type = Type.GetType("PICardboard_Desktop");
					break;
			}
			cbInstance = Activator.CreateInstance(type) as PICardboard;
		}
		return cbInstance;
	}
}
