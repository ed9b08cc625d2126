/*
 * Runs the built ChangePassword1 program as a child process against one shared loopback stub
 * server, then checks what it printed and which password the stub ends up with.
 */
using System.Diagnostics;
using Stubs;
using Xunit;

namespace ChangePassword1.Tests
{
	public class ProgramTests
	{
		static SqlServer Server = new SqlServer();

		static ProgramTests() => Server.Start();

		/// <summary>
		/// Resets the user, password and expiry of the shared stub before each run, since an
		/// earlier run may have changed its password.
		/// </summary>
		static string Run(string password, bool expired)
		{
			Server.User = "sampleuser";
			Server.Password = password;
			Server.Expired = expired;
			var program = Process.Start(new ProcessStartInfo("dotnet", "ChangePassword1.dll") { RedirectStandardOutput = true });
			var output = program.StandardOutput.ReadToEnd();
			program.WaitForExit();
			return output;
		}

		[Fact]
		public void LogsInWithTheRightPassword() => Assert.Equal("", Run("<password>", false));

		[Fact]
		public void ChangesAnExpiredPasswordAndLogsInAgain()
		{
			Assert.Equal("", Run("<password>", true));
			Assert.Equal("<new-password>", Server.Password);
		}

		[Fact]
		public void ReportsAWrongPasswordOnBothTries()
		{
			var line = "Login failed for user 'sampleuser'.\n";
			Assert.Equal(line + line, Run("other", false));
		}
	}
}
