using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>The program as a player starts it: a process of its own on the test's save folder, fed typed commands.</summary>
public abstract class HostTest : EngineTest
{
	protected string Launch(string commands, string options = "")
	{
		var start = new ProcessStartInfo("dotnet", "Host.dll --save " + dataPath + " " + options)
		{
			WorkingDirectory = System.AppContext.BaseDirectory,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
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
	protected string FirstLaunch() { return Launch(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Source()), "../../host/ftue.txt"))); }

	static string Source([System.Runtime.CompilerServices.CallerFilePath] string path = null) { return path; }
}
