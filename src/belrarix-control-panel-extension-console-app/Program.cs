using quasazo.Common;
using quasazo.Services;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace quasazo
{
  /*
        INSTRUCTIONS ON HOW TO RUN GOOGLE CHROME NATIVE MESSAGING

 *      NOTE: make sure the manifest file points to this console app exe file *

        1. Inside Google Chrome, navigate to chrome://extensions/.
        2. Enable “Developer Mode” in top-right of extensions page
        3. Load your extension by hitting “Load unpacked...” and selecting your extension folder.
        4. Boom, your extensions id now shows up, record it.
        5. In Registry Editor make a new key and name it “com.my_company.my_application”
        6. Right click and edit the default key value to the path of your json manifest
        7. Insert your extension id into the json manifest file under “allowed_origins” as it was previously not present
        8. Restart chrome
        9. On extension click call background
        10. Chrome.runtime.sendNativeMessage('com.my_company.my_application',{ data: "Hello from extension" }, function (response) { console.log(response) });
        11. A console should pop up and then shortly afterwards the app should exit.
 */
  class Program
  {
    /// <summary>
    /// Log buffer for the whole run. It is passed to log4net once, either on success or in the
    /// catch.
    /// </summary>
    private static StringBuilder sb = new StringBuilder();

    /// <summary>
    /// Handles exactly one native-messaging request per process: read one framed message, dispatch
    /// it, write one framed reply, then exit.
    /// </summary>
    static void Main(string[] args)
    {
      try
      {
        sb.AppendLine($"Starting Chrome Native Messaging...");
        // Step 1: Open a stream and read the message
        string inMsg = OpenStandardStreamIn();

        sb.AppendLine("Standard Stream In message:");
        sb.AppendLine("==============================");
        // Only the length is logged, because the payload can carry database passwords in
        // LedgerDetails.DBLogin.
        sb.AppendLine($"({inMsg.Length} characters, content not logged)");
        sb.AppendLine("==============================");
        sb.AppendLine($"MESSAGE {(string.IsNullOrEmpty(inMsg) ? "EMPTY!" : "NOT EMPTY!")}");

        // Empty input ends up in the catch below, so it is logged and no reply is written.
        if (string.IsNullOrEmpty(inMsg))
        {
          throw new Exception("Empty input message");
        }

        // Step 2: Deserialize the message
        ExtensionRequest request = JsonConvert.DeserializeObject<ExtensionRequest>(inMsg);

        // Step 3: Processing the message
        Process(request);

        sb.AppendLine($"Ending Chrome Native Messaging at: {DateTime.Now}");
        Logger.Info(sb.ToString());

        Environment.Exit(0);
      }
      catch (Exception ex)
      {
        sb.AppendLine("Exception:");
        sb.AppendLine("Message");
        sb.AppendLine(ex.Message);
        sb.AppendLine("StackTrace");
        sb.AppendLine(ex.StackTrace);

        Logger.Info(sb.ToString());
      }
    }

    /// <summary>
    /// Every switch branch must assign response. Action is copied onto it so the extension can tell
    /// which request the reply answers.
    /// </summary>
    private static void Process(ExtensionRequest request)
    {
      sb.AppendLine("Processing request...");
      sb.AppendLine($"Action: {request.Action}");

      ResponseBase response;

      switch (request.Action)
      {
        case ExtensionConfig.Action_AccessLedgerSupport:

          response = new AccessLedgerWithSupportAccService().Run(Deserializer.Deserialize<AccessLedgerWithSupportAccRq>(request.Data));

          break;
        case ExtensionConfig.Action_AccessLedgerAdmin:

          response = new AccessLedgerWithAdminAccService().Run(Deserializer.Deserialize<AccessLedgerWithAdminAccRq>(request.Data));

          break;
        case ExtensionConfig.Action_RetrieveLedgerAdmin:

          response = new RetrieveLedgerWithAdminAccService().Run(Deserializer.Deserialize<RetrieveLedgerWithAdminAccRq>(request.Data));

          break;
        case ExtensionConfig.Action_AccessLedgerAuth:

          response = new AccessLedgerAuthService().Run(Deserializer.Deserialize<AccessLedgerAuthRq>(request.Data));

          break;
        case ExtensionConfig.Action_AccessRCControlPanel:

          // These two actions read only local config, so no request data is passed in.
          response = new AccessRCControlPanelService().Run(null);

          break;
        case ExtensionConfig.Action_AccessSandpitControlPanel:

          response = new AccessSandpitControlPanelService().Run(null);

          break;
        default:

          // An unknown action still gets a normal reply, with Status "Error", instead of an
          // exception.
          response = new ErrorRs()
          {
            Status = "Error",
            Message = $"Action '{request.Action}' not found or not yet implemented!"
          };

          break;
      }

      response.Action = request.Action;

      WriteResponse(JsonConvert.SerializeObject(response));
      sb.AppendLine("Done processing request!");
    }

    /// <summary>
    /// Native-messaging framing is a 4-byte little-endian length followed by UTF-8 JSON. Example: a
    /// 300-byte body is preceded by 2C 01 00 00.
    /// </summary>
    private static void WriteResponse(string data)
    {
      sb.AppendLine("================================");
      sb.AppendLine("Data to write response:");
      sb.AppendLine($"({data.Length} characters, content not logged)");
      sb.AppendLine("================================");
      byte[] bytes = Encoding.UTF8.GetBytes(data);
      // Only framed bytes may go to stdout, because any other output there would be read as part
      // of a message.
      Stream stdout = Console.OpenStandardOutput();
      stdout.WriteByte((byte)((bytes.Length >> 0) & 0xFF));
      stdout.WriteByte((byte)((bytes.Length >> 8) & 0xFF));
      stdout.WriteByte((byte)((bytes.Length >> 16) & 0xFF));
      stdout.WriteByte((byte)((bytes.Length >> 24) & 0xFF));
      stdout.Write(bytes, 0, bytes.Length);
      // Flushes so the reply is out before Main calls Environment.Exit.
      stdout.Flush();
    }

    /// <summary>
    /// Reads a 4-byte length prefix in machine byte order, which is little-endian on x86/x64, then
    /// exactly that many bytes of UTF-8.
    /// </summary>
    private static string OpenStandardStreamIn()
    {
      sb.AppendLine("OpenStandardStreamIn BEGIN");
      Stream stdin = Console.OpenStandardInput();
      int length = 0;
      byte[] bytes = new byte[4];
      stdin.Read(bytes, 0, 4);
      length = System.BitConverter.ToInt32(bytes, 0);
      sb.AppendLine($"OpenStandardStreamIn length = {length}");
      byte[] message = new byte[length];
      // ReadExactly throws if the stream ends before length bytes have arrived.
      stdin.ReadExactly(message, 0, length);

      string input = Encoding.UTF8.GetString(message);
      sb.AppendLine("OpenStandardStreamIn END");

      return input;
    }
  }
}
