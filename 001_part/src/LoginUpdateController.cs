/*
 * Downloads validation files from the key server in coroutines and reports progress through the
 * public state field. GetServerVersion reads the server's version into currentServerVersion, and
 * sets UPDATED when ValidationHashCheck.CheckValidationVersion returns false. StartUpdate writes
 * each listed file under a folder and stores the UTC ticks of that success in PlayerPrefs. Awake
 * publishes the instance, and OnDestroy clears it only while it is still this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

//////////////////////////////////////////////////////////////////////
// Login Update Controller: fetches the validation files from the key
// server named in Master.xml (KeyServer URL and Auth)
//////////////////////////////////////////////////////////////////////

public class LoginUpdateController : MonoBehaviour
{
	public enum DownloadState
	{
		STANDBY,
		DOWNLOADING,
		UPDATED,
		FAILED
	}

	private const string lastUpdatePreference = "LastValidationUpdate";
	private const float countPeriod = 1.0f;

	public static LoginUpdateController instance;

	public DownloadState state = DownloadState.STANDBY;
	public int currentServerVersion = -1;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	// Asks the key server for its version; a newer version starts the update of the files.
	public void GetServerVersion()
	{
		// Either running routine makes this a no-op; STANDBY, UPDATED and FAILED all allow a new
		// request.
		if (state == DownloadState.DOWNLOADING)
		{
			return;
		}
		StartCoroutine(GetServerVersionRoutine());
	}

	public void StartUpdate(string folder)
	{
		StartCoroutine(UpdateRoutine(folder));
	}

	public long GetLastValidationUpdate()
	{
		long ticks;
		// A missing or unparsable preference gives 0.
		return long.TryParse(PlayerPrefs.GetString(lastUpdatePreference, "0"), out ticks) ? ticks : 0L;
	}

	// Counts the trial's running time on the real-time clock, which a change of the date does not move.
	public void CountTime()
	{
		// Stopping by name first restarts the count from zero, rather than running two counters.
		StopCoroutine("CountTimeRoutine");
		StartCoroutine("CountTimeRoutine");
	}

	IEnumerator CountTimeRoutine()
	{
		float start = Time.realtimeSinceStartup;
		while (true)
		{
			yield return new WaitForSecondsRealtime(countPeriod);
			// Each second this passes the total elapsed ticks since the routine started; after 3
			// seconds that is 30,000,000.
			ValidationHashCheck.RegisterTimeCounter(TimeSpan.FromSeconds(Time.realtimeSinceStartup - start).Ticks);
		}
	}

	IEnumerator GetServerVersionRoutine()
	{
		state = DownloadState.DOWNLOADING;
		WWW www = Request("version");
		yield return www;

		int version;
		// A network error, or a body that is not a whole number, leaves currentServerVersion
		// unchanged.
		if (!string.IsNullOrEmpty(www.error) || !int.TryParse(www.text.Trim(), out version))
		{
			UnifyDebugger.LogWarning("Key server refused the version request: " + www.error);
			state = DownloadState.FAILED;
			yield break;
		}

		currentServerVersion = version;
		state = DownloadState.STANDBY;
		if (!ValidationHashCheck.CheckValidationVersion())
		{
			state = DownloadState.UPDATED;
		}
	}

	// The server lists the files of its version, one relative path a line.
	IEnumerator UpdateRoutine(string folder)
	{
		state = DownloadState.DOWNLOADING;
		WWW list = Request("files");
		yield return list;
		if (!string.IsNullOrEmpty(list.error))
		{
			UnifyDebugger.LogWarning("Key server refused the file list: " + list.error);
			state = DownloadState.FAILED;
			yield break;
		}

		// A failed file ends the update with FAILED; files already written stay, and the timestamp
		// is not saved.
		foreach (string line in list.text.Split('\n'))
		{
			string file = line.Trim();
			if (file.Length == 0)
			{
				continue;
			}
			WWW www = Request(file);
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				UnifyDebugger.LogWarning("Key server refused " + file + ": " + www.error);
				state = DownloadState.FAILED;
				yield break;
			}
			string path = Path.Combine(folder, file);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, www.bytes);
		}

		PlayerPrefs.SetString(lastUpdatePreference, TimeManager.GetUtcTime(true).Ticks.ToString());
		PlayerPrefs.Save();
		state = DownloadState.UPDATED;
	}

	WWW Request(string file)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		if (!string.IsNullOrEmpty(MasterData.m_sKeyServerAuth))
		{
			headers["Authorization"] = MasterData.m_sKeyServerAuth;
		}
		// Every request carries the Authorization header from MasterData when one is set.
		return new WWW(MasterData.m_sRemoteKeyUrl + file, null, headers);
	}
}
