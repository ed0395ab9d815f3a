using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace quasazo.Tests
{
  /// <summary>
  /// Runs the built host as Chrome does, with stubs/ on PATH and the SSMS stand-in's record in a folder of its own
  /// </summary>
  class ChromeHost
  {
    /// <summary>
    /// From tests/bin/&lt;configuration&gt;/&lt;framework&gt;/, four levels up is the repository
    /// root.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
    // bin/<configuration>/<framework>, as the tests were built
    public static readonly string Output = Path.GetRelativePath(Path.Combine(Root, "tests"), AppContext.BaseDirectory);
    /// <summary>
    /// The host must already be built with the same configuration and framework as the tests.
    /// </summary>
    public static readonly string ProgramDir = Path.Combine(Root, "src", "belrarix-control-panel-extension-console-app", Output);

    /// <summary>
    /// Each instance has its own temporary folder, so a record left by one test is never read by
    /// another.
    /// </summary>
    public readonly string SsmsLog = Path.Combine(Directory.CreateTempSubdirectory().FullName, "ssms.log");

    /// <summary>
    /// Sends one framed message and keeps standard input open until the framed reply is read; null when there is none
    /// </summary>
    public JsonElement? Send(string message)
    {
      ProcessStartInfo start = new ProcessStartInfo(Path.Combine(ProgramDir, "belrarix-control-panel-extension-console-app"))
      {
        RedirectStandardInput = true,
        RedirectStandardOutput = true
      };
      start.Environment["PATH"] = Path.Combine(Root, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
      start.Environment["SSMS_LOG"] = SsmsLog;

      using (Process host = Process.Start(start))
      {
        byte[] body = Encoding.UTF8.GetBytes(message);
        Stream stdin = host.StandardInput.BaseStream;
        // The length prefix is 4 bytes in this machine's byte order, which is the order
        // BitConverter uses.
        stdin.Write(BitConverter.GetBytes(body.Length));
        stdin.Write(body);
        stdin.Flush();

        Task<string> reply = Task.Run(() => ReadReply(host.StandardOutput.BaseStream));
        bool answered = reply.Wait(TimeSpan.FromSeconds(30));
        // Standard input is closed before WaitForExit, so a host still reading its input sees it
        // end.
        stdin.Close();
        if (!answered)
        {
          host.Kill();
          throw new TimeoutException("The host neither replied nor ended");
        }
        host.WaitForExit();

        return reply.Result == null ? null : JsonDocument.Parse(reply.Result).RootElement;
      }
    }

    /// <summary>
    /// What the SSMS stand-in was started with; it may finish after the host has ended
    /// </summary>
    public string[] SsmsArguments()
    {
      // Waits up to 100 × 100 ms = 10 s for all eight lines, which are the flags -S, -d, -U and
      // -P, each followed by its value.
      for (int i = 0; i < 100 && (!File.Exists(SsmsLog) || File.ReadAllLines(SsmsLog).Length < 8); i++)
      {
        Thread.Sleep(100);
      }
      return File.Exists(SsmsLog) ? File.ReadAllLines(SsmsLog) : new string[0];
    }

    private static string ReadReply(Stream stdout)
    {
      byte[] header = new byte[4];
      // The host ended or closed its output without writing a whole header.
      if (stdout.ReadAtLeast(header, 4, false) < 4)
      {
        return null;
      }
      byte[] body = new byte[BitConverter.ToInt32(header, 0)];
      stdout.ReadExactly(body);
      return Encoding.UTF8.GetString(body);
    }
  }
}
