/*
 * Holds six read-only request parameters, set once through the constructor, and joins them into a
 * support-page URL query string.
 */
using System;

namespace Garmerel.Native.ThirdParty.Crossplatform
{
	public class Omnidesk
	{
		public string Locale{ get; private set;}
		public string PlatformID{ get; private set;}
		public string Platform{ get; private set;}
		public string Project{ get; private set;}
		public string Device{ get; private set;}
		public string Build{ get; private set;}
		
		public Omnidesk(string locale, string platformID, string platform, string project, string device, string build)
		{
			Locale = locale;
			PlatformID = platformID;
			Platform = platform;
			Project = project;
			Device = device;
			Build = build;
		}
		
		public string GetRequestURL()
		{
			// Values are inserted as given, with no escaping. A null parameter concatenates as
			// empty, e.g. a null Device gives "&device=&build=...", and mobile=1 is always
			// appended.
			string str = "http://support.example/site/support.index/?locale=" + Locale + "&platformId=" + PlatformID + "&platform=" + Platform + "&project=" + Project + "&device=" + Device + "&build=" + Build + "&mobile=1";
			return str;
		}
	}
}
