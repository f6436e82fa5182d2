/*
 * Runs the InstallSVC tool under Mono to register and then unregister the service, and checks that
 * a run as user nobody is refused.
 */
using System;
using Xunit;

public class InstallerTests
{
	/// <summary>
	/// Standard output and error are joined, so a message is found on either.
	/// </summary>
	static string Run(string command, string arguments)
	{
		var p = Stand.Run(command, arguments);
		var output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
		p.WaitForExit();
		return output;
	}

	[Fact]
	public void InstallerRegistersAsRootAndRefusesOthers()
	{
		var tool = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallSVC.exe");
		Assert.Contains("Registration completed", Run("mono", tool));
		Assert.Contains("Un-registration completed", Run("mono", tool + " /u"));
		Assert.Contains("You must be a member of Administrators", Run("runuser", "-u nobody -- mono " + tool));
	}
}
