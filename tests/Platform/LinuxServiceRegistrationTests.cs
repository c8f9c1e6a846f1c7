/*
 * Checks LinuxServiceRegistration with fakes for its two side effects. RecordingWriter keeps the
 * systemd unit file it would write, and ScriptedCmdService records each shell command and returns
 * a chosen exit code. One test follows a full registration; the other shows that bad arguments
 * throw before anything is written or run.
 */
using Quabevia.Licensing.Platform;
using Quabevia.Licensing.Platform.Linux;
using Xunit;

namespace Quabevia.Licensing.Tests.Platform;

public class LinuxServiceRegistrationTests
{
    sealed class RecordingWriter : IWriter
    {
        public string Path;
        public string[] Contents;
        public void Write(string path, string[] contents) { Path = path; Contents = contents; }
    }

    sealed class ScriptedCmdService : ICmdService
    {
        public readonly List<string> Commands = new();
        public Func<string, int> ExitCode = _ => 0;
        /// <summary>
        /// The output echoes the command, so the report can be checked for the output of a failed
        /// step.
        /// </summary>
        public int RunInBash(string command, out string output)
        {
            Commands.Add(command);
            output = "out:" + command;
            return ExitCode(command);
        }
    }

    [Fact]
    public void WritesTheUnitFileThenEnablesStartsAndChecksTheService()
    {
        // The folder exists, so the executable path passes the directory check.
        var exe = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Quabevia.Licensing.Client");
        var writer = new RecordingWriter();
        // Only the start command fails, to show that registration goes on to the status check and
        // reports both.
        var cmd = new ScriptedCmdService { ExitCode = c => c.StartsWith("systemctl start") ? 1 : 0 };

        var report = new LinuxServiceRegistration("alice", writer, cmd).Register("Quabevia'Server", "Licensing server", exe);

        // The service name is lowercased for the unit file name.
        Assert.Equal("/etc/systemd/system/quabevia'server.service", writer.Path);
        Assert.Contains("ExecStart=/usr/bin/env \"" + exe + "\"", writer.Contents);
        Assert.Contains("User=alice", writer.Contents);
        Assert.Contains("Description=Licensing server", writer.Contents);
        // In the shell commands the name is single-quoted, and its own quote becomes '\'' so that
        // the shell reads it literally.
        Assert.Equal(new[]
        {
            "systemctl enable 'quabevia'\\''server'",
            "systemctl start 'quabevia'\\''server'",
            "sleep 1; systemctl status 'quabevia'\\''server' | grep -A3 \"active (running)\"",
        }, cmd.Commands);
        Assert.Contains("ERROR: Starting service failed: out:systemctl start", report);
        Assert.Contains("quabevia'server.service has been successfully created and running.", report);
    }

    [Theory]
    [InlineData("", "d", "/tmp/x", typeof(ArgumentNullException))]
    [InlineData("n", "", "/tmp/x", typeof(ArgumentNullException))]
    [InlineData("n", "d", "", typeof(ArgumentNullException))]
    [InlineData("n", "d", "/no/such/dir/x", typeof(DirectoryNotFoundException))]
    public void RefusesMissingArguments(string name, string description, string exe, Type expected)
    {
        var writer = new RecordingWriter();
        var cmd = new ScriptedCmdService();

        // Empty strings count as missing, and an executable in a folder that does not exist fails
        // with DirectoryNotFoundException.
        Assert.Throws(expected, () => new LinuxServiceRegistration("alice", writer, cmd).Register(name, description, exe));
        // Nothing is written and no commands run, because all checks come before any side effect.
        Assert.Null(writer.Path);
        Assert.Empty(cmd.Commands);
    }
}
