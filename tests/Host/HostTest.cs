using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>The program as a player starts it: a process of its own on the test's save folder, fed typed commands.</summary>
public abstract class HostTest : EngineTest
{
	protected string Launch(string commands, string options = "", string remoteSettings = null)
	{
		var start = new ProcessStartInfo("dotnet", "Host.dll --save " + dataPath + " " + options)
		{
			WorkingDirectory = System.AppContext.BaseDirectory,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		if (remoteSettings != null) start.Environment["GAME_REMOTE_SETTINGS"] = remoteSettings;
		using (var host = Process.Start(start))
		{
			var errors = host.StandardError.ReadToEndAsync();
			host.StandardInput.Write(commands);
			host.StandardInput.Close();
			var shown = host.StandardOutput.ReadToEnd() + errors.Result;
			host.WaitForExit();
			Assert.True(host.ExitCode == 0, shown);
			return shown;
		}
	}

	/// <summary>README's whole first launch (host/ftue.txt): ends in a game started from the main menu.</summary>
	protected string FirstLaunch(string remoteSettings = null) { return Launch(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Source()), "../../host/ftue.txt")), "", remoteSettings); }

	static string Source([System.Runtime.CompilerServices.CallerFilePath] string path = null) { return path; }
}
