/*
 * Builds two SQLite databases in a temporary folder from the app's own schema script, each with
 * its own rows, and starts the stubs/SqlServer process to serve them over TDS on port 1433. xUnit
 * creates that fixture once and shares it across the test class. Each test sends one framed
 * request through ChromeHost, then checks the reply and the arguments the launched SSMS process
 * recorded. Both databases hold ledger Id 7, but under different accounts, infrastructures and
 * passwords, so each expected value shows which control panel was queried.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace quasazo.Tests
{
  /// <summary>
  /// The SQL Server stand-in on the RC and Sandpit databases, made from the shipped schema with rows of their own
  /// </summary>
  public class ControlPanelDatabases : IDisposable
  {
    /// <summary>
    /// Lives for the whole test class, and Dispose kills it.
    /// </summary>
    private readonly Process server;

    public ControlPanelDatabases()
    {
      string folder = Directory.CreateTempSubdirectory().FullName;
      // Reading the schema from the app's source folder keeps these tables the same as the ones
      // the app queries.
      string schema = File.ReadAllText(Path.Combine(ChromeHost.Root, "src", "belrarix-control-panel-extension-console-app", "ControlPanelSchema.sql"));

      // No extension is added, because the server opens exactly the file named by the login's
      // database.
      Create(Path.Combine(folder, "belrarix-rc-control-panel"), schema + @"
        INSERT INTO Infrastructures VALUES (3, 'au1');
        INSERT INTO InfrastructureConfigs VALUES (3, 'DbServerAdminPassword', 'rc admin pw');
        INSERT INTO Accounts VALUES (42, 3);
        INSERT INTO Ledgers VALUES (7, 42, 'acme', 'Acme Ltd');
        INSERT INTO LedgerConfigs VALUES (7, 'LedgerDbPassword', 'rc ledger pw');");
      Create(Path.Combine(folder, "belrarix-sandpit-control-panel"), schema + @"
        INSERT INTO Infrastructures VALUES (9, 'nz2');
        INSERT INTO InfrastructureConfigs VALUES (9, 'DbServerAdminPassword', 'sandpit admin pw');
        INSERT INTO Accounts VALUES (51, 9);
        INSERT INTO Ledgers VALUES (7, 51, 'globex', 'Globex Corp');
        INSERT INTO LedgerConfigs VALUES (7, 'LedgerDbPassword', 'sandpit ledger pw');");

      // At the port that App.config's connection strings name; it says when it listens
      server = Process.Start(new ProcessStartInfo(Path.Combine(ChromeHost.Root, "stubs", "SqlServer", ChromeHost.Output, "SqlServer"), $"\"{folder}\" 1433")
      {
        RedirectStandardOutput = true
      });
      // ReadLine blocks until the server prints that it is listening, so no test connects too
      // early. If the process ends first, ReadLine returns null and the assertion fails.
      Assert.StartsWith("Listening", server.StandardOutput.ReadLine());
    }

    private static void Create(string file, string sql)
    {
      // With Pooling=False, no pooled connection keeps the file open after creation.
      using (SqliteConnection cn = new SqliteConnection($"Data Source={file};Pooling=False"))
      {
        cn.Open();
        SqliteCommand cmd = cn.CreateCommand();
        // One ExecuteNonQuery runs the whole script, schema and inserts together.
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
      }
    }

    public void Dispose()
    {
      // The server accepts connections in an endless loop, so it has to be killed.
      server.Kill();
      server.Dispose();
    }
  }

  public class ControlPanelDatabaseTests : IClassFixture<ControlPanelDatabases>
  {
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets a fresh SsmsLog folder.
    /// </summary>
    private readonly ChromeHost host = new ChromeHost();

    [Fact]
    public void AccessLedgerAdminOpensSsmsWithTheLedgerLoginFromTheRCDatabase()
    {
      JsonElement reply = host.Send(@"{""Action"": ""access-ledger-admin"", ""Data"": {""ControlPanel"": ""RC"", ""LedgerDetails"": {""Id"": ""7""}}}").Value;

      Assert.Equal("OK", reply.GetProperty("Status").GetString());
      // Traced from the RC rows: ledger 7 belongs to account 42, which gives belrarix42dbacme.
      // Account 42 is on infrastructure 3, whose region au1 forms the server name.
      Assert.Equal(new[] { "-S", "belrarixRCau1db01.database.windows.net", "-d", "belrarix42dbacme", "-U", "belrarix_acme", "-P", "rc ledger pw" }, host.SsmsArguments());
    }

    [Fact]
    public void RetrieveLedgerAdminRepliesWithTheLoginFromTheSandpitDatabase()
    {
      JsonElement reply = host.Send(@"{""Action"": ""retrieve-ledger-admin"", ""Data"": {""ControlPanel"": ""Sandpit"", ""LedgerDetails"": {""Id"": ""7""}}}").Value;

      Assert.Equal("OK", reply.GetProperty("Status").GetString());
      Assert.Equal("belrarix_globex", reply.GetProperty("Username").GetString());
      Assert.Equal("sandpit ledger pw", reply.GetProperty("Password").GetString());
    }

    [Fact]
    public void AccessLedgerAuthOpensSsmsOnTheAccountAuthDatabaseWithTheAdminLogin()
    {
      JsonElement reply = host.Send(@"{""Action"": ""access-ledger-auth"", ""Data"": {""ControlPanel"": ""Sandpit"", ""LedgerDetails"": {""Id"": ""7""}}}").Value;

      Assert.Equal("OK", reply.GetProperty("Status").GetString());
      // This action uses the account's auth database and the infrastructure admin password, not
      // the ledger login.
      Assert.Equal(new[] { "-S", "belrarixSandpitnz2db01.database.windows.net", "-d", "belrarix51dbauth", "-U", "belrarixSandpitnz2db01admin", "-P", "sandpit admin pw" }, host.SsmsArguments());
    }

    [Theory]
    [InlineData("access-ledger-admin")]
    [InlineData("retrieve-ledger-admin")]
    [InlineData("access-ledger-auth")]
    public void EmptyLedgerIdRepliesOkWithoutLookUpOrSsms(string action)
    {
      // A look-up would fail to turn the empty Id into the Int parameter, and end with no reply
      JsonElement reply = host.Send($@"{{""Action"": ""{action}"", ""Data"": {{""ControlPanel"": ""RC"", ""LedgerDetails"": {{""Id"": """"}}}}}}").Value;

      Assert.Equal("OK", reply.GetProperty("Status").GetString());
      // Gives a wrongly launched process time to write its log before the assertion that no log
      // exists.
      Thread.Sleep(500);
      Assert.False(File.Exists(host.SsmsLog));
    }
  }
}
