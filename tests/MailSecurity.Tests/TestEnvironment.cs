using System;
using System.Reflection;

namespace MailSecurity.Tests
{
	/// <summary>
	/// Under Mono, in a test's AppDomain (not the default one), SwitchBoard's first use of
	/// System.Web switches the configuration system to ASP.NET's, and App.config's appSettings
	/// vanish. The classes that read appSettings put the first configuration systems back.
	/// </summary>
	public static class TestEnvironment
	{
		static FieldInfo manager = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
		static FieldInfo settings = typeof(System.Configuration.ConfigurationSettings).GetField("config", BindingFlags.NonPublic | BindingFlags.Static);
		static object managerSystem = Read(manager), settingsSystem = Read(settings);

		static object Read(FieldInfo field)
		{
			System.Configuration.ConfigurationManager.AppSettings.Get(0);
			return field.GetValue(null);
		}

		public static void KeepAppSettings()
		{
			manager.SetValue(null, managerSystem);
			settings.SetValue(null, settingsSystem);
		}
	}
}
