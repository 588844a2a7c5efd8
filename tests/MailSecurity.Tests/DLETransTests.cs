using System;
using System.IO;
using System.Reflection;
using DLELib;
using SelraNix.ML.DLETrans;
using Xunit;

namespace MailSecurity.Tests
{
	/// <summary>
	/// DLETrans as the example host runs it; ProductPath (App.config) is the folder "dle".
	/// </summary>
	public class DLETransTests
	{
		static IDLEManage Engine(DLETrans plugin, string field)
		{
			return (IDLEManage)typeof(DLETrans).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);
		}

		[Fact]
		public void InitStartStopAndDispose()
		{
			TestEnvironment.KeepAppSettings();
			Directory.CreateDirectory("dle");
			File.Copy("registrykey.ini", "dle/registrykey.ini", true);
			DLETrans plugin = new DLETrans();
			Assert.True(plugin.Init(new ExampleHost()));
			Assert.True(plugin.Start());
			DateTime started = DateTime.Now;
			plugin.Stop();
			Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(3));

			IDLEManage qas = Engine(plugin, "_dleQAS");
			// no COM here: releasing the managed engine stand-in is refused, after the kill flag is set
			Assert.Throws<ArgumentException>(() => plugin.Dispose());
			Assert.Equal(1, qas.KillTransfer);
			Assert.Throws<ArgumentException>(() => plugin.Dispose());
		}

		[Fact]
		public void InitFailsAndLogsWithoutSettings()
		{
			TestEnvironment.KeepAppSettings();
			Directory.CreateDirectory("dle");
			File.Delete("dle/registrykey.ini");
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				Assert.False(new DLETrans().Init(new ExampleHost()));
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.StartsWith("DLETrans: DLEInitFailure (4305)", output.ToString());
		}
	}
}
