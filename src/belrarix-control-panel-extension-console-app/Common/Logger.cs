/*
 * Sends messages to one log4net logger through static methods and keeps a shared text buffer. The
 * static constructor loads log4net's XML configuration and fetches the named logger that every
 * method writes to. AppendLine prints timestamped lines to the console and collects them in
 * Message. The Info overload that takes only arguments logs that buffer. The level methods format
 * with invariant culture.
 */
using log4net;
using System;
using System.Globalization;
using System.Text;

namespace quasazo.Common
{
  class Logger
  {
    private static readonly ILog _logger;
    /// <summary>
    /// Nothing here clears this buffer, so each argument-only Info call logs every line collected
    /// so far.
    /// </summary>
    public static StringBuilder Message;

    static Logger()
    {
      Message = new StringBuilder();
      log4net.Config.XmlConfigurator.Configure();
      _logger = LogManager.GetLogger("MyLogger");
    }

    public static void AppendLine(string message)
    {
      // DateTime.Now.ToString() uses the current culture, so the timestamp layout depends on the
      // machine, unlike the invariant formatting below.
      string content = string.Format("{0}: {1}", DateTime.Now.ToString(), message);
      Console.WriteLine(content);
      Message.AppendLine(content);
    }

    #region Log Strategy

    /// <summary>
    /// With arguments, the buffer text becomes the format string, so every brace collected by
    /// AppendLine must form a valid placeholder or string.Format throws.
    /// </summary>
    public static void Info(params object[] args)
    {
      if (args == null || args.Length == 0)
      {
        _logger.Info(Message);
      }
      else
      {
        _logger.Info(string.Format(CultureInfo.InvariantCulture, Message.ToString(), args));
      }
    }

    public static void Debug(string message, params object[] args)
    {
      if (args == null || args.Length == 0)
      {
        _logger.Debug(message);
      }
      else
      {
        _logger.Debug(string.Format(CultureInfo.InvariantCulture, message, args));
      }
    }

    public static void Debug(string message, Exception exception, params object[] args)
    {
      // This overload, the other exception overload and both Fatal overloads always call
      // string.Format, even with no arguments, so literal braces must be doubled; for example
      // "{{x}}" logs "{x}".
      _logger.Debug(string.Format(CultureInfo.InvariantCulture, message, args), exception);
    }

    public static void Info(string message, params object[] args)
    {
      if (args == null || args.Length == 0)
      {
        _logger.Info(message);
      }
      else
      {
        _logger.Info(string.Format(CultureInfo.InvariantCulture, message, args));
      }
    }

    public static void Warn(string message, params object[] args)
    {
      if (args == null || args.Length == 0)
      {
        _logger.Warn(message);
      }
      else
      {
        _logger.Warn(string.Format(CultureInfo.InvariantCulture, message, args));
      }
    }

    public static void Error(string message, params object[] args)
    {
      if (args == null || args.Length == 0)
      {
        _logger.Error(message);
      }
      else
      {
        _logger.Error(string.Format(CultureInfo.InvariantCulture, message, args));
      }
    }

    public static void Error(string message, Exception exception, params object[] args)
    {
      _logger.Error(string.Format(CultureInfo.InvariantCulture, message, args), exception);
    }

    public static void Fatal(string message, params object[] args)
    {
      _logger.Fatal(string.Format(CultureInfo.InvariantCulture, message, args));
    }

    public static void Fatal(string message, Exception exception, params object[] args)
    {
      _logger.Fatal(string.Format(CultureInfo.InvariantCulture, message, args), exception);
    }

    #endregion
  }
}
