/*
 * Collects the six support parameters through chainable setters that each return the same builder,
 * and converts implicitly to an Omnidesk when assigned to that type. Unset fields stay null, and
 * the conversion reads the current values. Setter calls made afterwards change only the builder,
 * not an Omnidesk it already produced.
 */
namespace Garmerel.Native.ThirdParty.Crossplatform
{
	public class OmnideskBuilder
	{
		private string _locale;
		private string _platformID;
		private string _platform;
		private string _project;
		private string _device;
		private string _build;
		
		public OmnideskBuilder(){}
		
		public OmnideskBuilder SetLocale(string locale)
		{
			_locale = locale;
			return this;
		}

		public OmnideskBuilder SetPlatformID(string id)
		{
			_platformID = id;
			return this;
		}

		public OmnideskBuilder SetPlatform(string platform)
		{
			_platform = platform;
			return this;
		}

		public OmnideskBuilder SetProjectName(string name)
		{
			_project = name;
			return this;
		}

		public OmnideskBuilder SetDevice(string deviceModel)
		{
			_device = deviceModel;
			return this;
		}

		public OmnideskBuilder SetBuild(string buildVersion)
		{
			_build = buildVersion;
			return this;
		}
		
		/// <summary>
		/// The builder's fields are read directly, so a null builder throws here.
		/// </summary>
		public static implicit operator Omnidesk(OmnideskBuilder builder)
		{
			return new Omnidesk (builder._locale, builder._platformID, builder._platform, builder._project, builder._device, builder._build);
		}
	}
}
