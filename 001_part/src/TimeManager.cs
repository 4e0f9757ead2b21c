#define UCTP
using UnityEngine;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System;

/// <summary>
/// Class responsible to set and get the local time of the user 
/// </summary>
public class TimeManager{
	#region statics
	private static TimeSpan diff;
	private static DateTime lastTimeChecked;
	//try to renew the time difference from the server per 24 hrs
	private static readonly TimeSpan renewTime = new TimeSpan (1, 0, 0, 0);  
	static TimeManager()
	{
		//this is a static constructor, this means this code will run only once when this class is used first time
		long ticks;
		if(long.TryParse(PlayerPrefs.GetString("diffTicks"), out ticks)) {
			diff = new TimeSpan(ticks); 
		} else {
			diff = new TimeSpan(0);
		}
	}
	#endregion

	#region public functions
	/// <summary>
	/// function to get the current local time 
	/// </summary>
	/// <param name="withDiff">whether you you need the time with differential time , the differential time is the difference between server time and clock time </param>
	public static DateTime GetTime(bool withDiff)
	{
		if(withDiff) {			
			if(DateTime.Now - lastTimeChecked > renewTime) {
				SetDiff();
			}
			return DateTime.Now + diff;
		}
		return DateTime.Now;
	}


	public static DateTime GetUtcTime(bool withDiff) {
		if(withDiff) {			
			if(DateTime.Now - lastTimeChecked > renewTime) {
				SetDiff();
			}
			return DateTime.UtcNow + diff;
		}
		return DateTime.UtcNow;
	}
	#endregion


	#region private functions
	/// <summary>
	/// setting the time diff by compairing the clock time with the time of the server
	/// </summary>
	private static void SetDiff(long date)
	{ 
		if(date > 0) {
			DateTime serverTime = new DateTime(date, DateTimeKind.Utc);
			serverTime = serverTime.ToLocalTime();
			lastTimeChecked = DateTime.Now;
			diff = serverTime - DateTime.Now;
			PlayerPrefs.SetString("diffTicks", diff.Ticks.ToString());
		} else {
			UnifyDebugger.Log("Could not conect to the server");
		}
	}
	#endregion

	
	public static void SetDiff() {
		/// Hack - to avoid multiple coroutines, we will only need a static companent has a coroutine.
		if (AppController.instance != null) {
			AppController.instance.StartCoroutine (GetServerTime ());
		}
	}

	/// time.windows.com is easily accessible SNTP server
	static IEnumerator GetServerTime () {	
		GetNetworkTime("time.windows.com");
		yield break;
	}

	/// <summary>
	/// Checks for DNS entry, if found connect; otherwise just logs an error.
	/// </summary>
	/// <param name="ntpServer">Ntp server.</param>
	static private void GetNetworkTime(String ntpServer) {
		IPAddress[] addresses = null;
		try {
			addresses = Dns.GetHostEntry(ntpServer).AddressList;
		}
		catch (Exception ex) {
			UnifyDebugger.LogWarning("GetNetworkTime: " + ex);
			return;
		}
		if ( addresses == null || addresses.Length==0) {
			UnifyDebugger.LogError("Could not resolve ip address from " + ntpServer + "." );
		}
		else {
			// the port [UDP port 123 is to be used for Network Time Protocol.] is needed too.

			IPEndPoint ep = new IPEndPoint(addresses[0] , 123);
			GetNetworkTime(ep);
		}
	}
	/// <summary> 
	/// Does the acutal connecting to the NTP server. 
	/// Gets the packet and pulls out the data. 
	/// </summary> 
	/// <param name="ep"></param>
	static private void GetNetworkTime(IPEndPoint ep) {
		/// Just a standard sNTP request packet (key of hex 1B and 47 zeros).
		Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		try{
			s.Connect(ep);
			byte[] ntpData = new byte [48]; 
			ntpData[0] = 0x1B;     
			for (int i = 1; i < 48; i++) { 
				ntpData[i] = 0; 
			}
			s.ReceiveTimeout = 1000;     
			s.Send(ntpData);     
			s.Receive(ntpData);
			
			byte offsetTransmitTime = 40;     
			ulong intpart = 0;     
			ulong fractpart = 0;                                          
			for (int i = 0; i <= 3; i++)         
				intpart = 256 * intpart + ntpData[offsetTransmitTime + i];     
			for (int i = 4; i <= 7; i++)         
				fractpart = 256 * fractpart + ntpData[offsetTransmitTime + i];     
			
			// This value is needed to get the actual local time
			ulong milliseconds = (intpart * 1000 + (fractpart * 1000) / 0x100000000L);
			s.Close(); 
			
			TimeSpan timeSpan = TimeSpan.FromTicks((long)milliseconds * TimeSpan.TicksPerMillisecond);
			DateTime dateTime = new DateTime(1900, 1, 1);
			dateTime += timeSpan;
			#if UCTP
			TimeManager.SetDiff(dateTime.Ticks);
			#endif
		}
		catch (Exception ex){
			UnifyDebugger.LogWarning("GetNetworkTime: " + ex); }
	}

}
