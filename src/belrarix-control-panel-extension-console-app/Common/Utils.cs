/*
 * Launches SQL Server Management Studio with a server, database and SQL login on its command line.
 * Each value is quoted so that spaces, quotes and backslashes reach the program intact.
 */
using System.Diagnostics;
using System.Text;

namespace quasazo.Common
{
  public class Utils
  {
    public static void OpenSSMS(string server, string database, string username, string password)
    {
      // If any of the four values is blank, nothing starts and no error is raised.
      if (!string.IsNullOrWhiteSpace(server)
        && !string.IsNullOrWhiteSpace(database)
        && !string.IsNullOrWhiteSpace(username)
        && !string.IsNullOrWhiteSpace(password))
      {
        string arguments = string.Format("-S {0} -d {1} -U {2} -P {3}", QuoteArgument(server), QuoteArgument(database), QuoteArgument(username), QuoteArgument(password));

        ProcessStartInfo processStartInfo = new ProcessStartInfo();
        processStartInfo.FileName = "ssms";
        processStartInfo.Arguments = arguments;

        Process process = new Process();
        process.StartInfo = processStartInfo;
        process.Start();
        // Close releases only this handle; the launched program keeps running.
        process.Close();
      }
    }

    private static string QuoteArgument(string value)
    {
      StringBuilder quoted = new StringBuilder("\"");
      int backslashes = 0;

      // Backslashes are counted and held back until the next character shows whether they come
      // before a quote. For example, a\"b becomes "a\\\"b" and C:\dir\ becomes "C:\dir\\".
      foreach (char c in value)
      {
        if (c == '\\')
        {
          backslashes++;
          continue;
        }

        if (c == '"')
        {
          quoted.Append('\\', backslashes * 2 + 1);
        }
        else
        {
          quoted.Append('\\', backslashes);
        }

        quoted.Append(c);
        backslashes = 0;
      }

      quoted.Append('\\', backslashes * 2);
      quoted.Append('"');

      return quoted.ToString();
    }
  }
}
