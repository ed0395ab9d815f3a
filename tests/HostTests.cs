/*
 * Runs the built host on requests that need no database. A support login is carried in the request
 * itself, the control panel actions use their configured connection strings, an unknown action is
 * rejected, and an empty message gets no reply. Each test checks the framed reply, the recorded
 * SSMS arguments or the host's log file.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using Xunit;

namespace quasazo.Tests
{
  public class HostTests
  {
    private readonly ChromeHost host = new ChromeHost();

    [Fact]
    public void AccessLedgerSupportOpensSsmsWithTheLoginTheRequestCarries()
    {
      // The space, accented letter, quotes and backslash check that each value reaches the
      // launched process as a single, unchanged argument.
      JsonElement reply = host.Send(@"{""Action"": ""access-ledger-support"", ""Data"": {""LedgerDetails"": {""DBLogin"": {
        ""ServerName"": ""support01.database.windows.net"", ""DatabaseName"": ""grand livre é"", ""UserName"": ""support"", ""Password"": ""p@ss \""word\"" \\""}}}}").Value;

      Assert.Equal("access-ledger-support", reply.GetProperty("Action").GetString());
      Assert.Equal("OK", reply.GetProperty("Status").GetString());
      Assert.Equal("OK!", reply.GetProperty("Message").GetString());
      Assert.Equal(new[] { "-S", "support01.database.windows.net", "-d", "grand livre é", "-U", "support", "-P", "p@ss \"word\" \\" }, host.SsmsArguments());
    }

    [Theory]
    [InlineData("access-rc-cp", "belrarix-rc-control-panel", "rc-cp-password")]
    [InlineData("access-sandpit-cp", "belrarix-sandpit-control-panel", "sandpit-cp-password")]
    public void ControlPanelActionsOpenSsmsOnTheirConnectionString(string action, string database, string password)
    {
      JsonElement reply = host.Send($@"{{""Action"": ""{action}""}}").Value;

      Assert.Equal("OK", reply.GetProperty("Status").GetString());
      // Server, port and user come from the app's connection strings, since the request carries
      // only the action.
      Assert.Equal(new[] { "-S", "localhost,1433", "-d", database, "-U", "cpadmin", "-P", password }, host.SsmsArguments());
    }

    [Fact]
    public void UnknownActionRepliesWithAnErrorNamingIt()
    {
      JsonElement reply = host.Send(@"{""Action"": ""open-the-pod-bay-doors"", ""Data"": {}}").Value;

      Assert.Equal("open-the-pod-bay-doors", reply.GetProperty("Action").GetString());
      Assert.Equal("Error", reply.GetProperty("Status").GetString());
      Assert.Contains("'open-the-pod-bay-doors'", reply.GetProperty("Message").GetString());
    }

    [Fact]
    public void EmptyMessageGetsNoReplyAndLogsTheException()
    {
      string log = Path.Combine(ChromeHost.ProgramDir, "logs", "belrarix-control-panel-extension.log");
      // Records the log's current length, so only text appended during this run is searched.
      int before = File.Exists(log) ? (int)new FileInfo(log).Length : 0;

      // An empty body is sent with a zero length prefix. Null means the host closed its output
      // without writing a framed reply.
      Assert.Null(host.Send(""));
      Assert.Contains("Empty input message", Encoding.UTF8.GetString(File.ReadAllBytes(log)[before..]));
    }
  }
}
