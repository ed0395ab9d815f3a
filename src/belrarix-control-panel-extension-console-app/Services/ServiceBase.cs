/*
 * Run times DoRun with a Stopwatch, stopping it on success or failure. It rethrows exceptions
 * unchanged, so Program's catch receives the original exception.
 */
using quasazo.Common;
using System;
using System.Diagnostics;

namespace quasazo.Services
{
  /// <summary>
  /// Base class for service
  /// </summary>
  abstract class ServiceBase<Request, Response>
  {
    private readonly string LogMessagePrefix = "ServiceLog: ";
    public Response Run(Request rq)
    {
      var sw = Stopwatch.StartNew();
      try
      {
        var rs = DoRun(rq);
        sw.Stop();
        return rs;
      }
      catch (Exception)
      {
        sw.Stop();
        throw;
      }
    }
    protected abstract Response DoRun(Request request);
  }
}
