/*
 * Plain data shapes: PFEvent holds one tracked event with an integer kind, session, start and
 * finish times, five integer parameters and an error text; SAPIData groups events under a session
 * and a format version; Info reads the device's model, name, type and operating system from
 * Unity's SystemInfo when constructed.
 */
using UnityEngine;
using System.Collections.Generic;

class PFEvent
{
	public const int E_SESSION = 1;
	public const int E_BANK = 2;
	public const int E_MISSION = 3;
	public const int E_MISSION_FINISH = 30;
	public const int E_FACEBOOK = 4;
	public const int E_TWITTER = 5;
	public const int E_ERROR = 1000;
	public const int E_EXEPTION = 1001;
	public const int E_WARNING = 1002;

	public int eventID;
	public int sessionID;
	public double startTime;
	public double finishTime;
	public int p1;
	public int p2;
	public int p3;
	public int p4;
	public int p5;
	public string error = string.Empty;
}

class SAPIData
{
	public int sessionID;
	public int version = 1;
	public List<object> events = new List<object>();	
}

class Info
{
	public string deviceModel = SystemInfo.deviceModel;
	public string deviceName = SystemInfo.deviceName;
	public string deviceType = SystemInfo.deviceType.ToString();
	public string operatingSystem = SystemInfo.operatingSystem;
}
