/*
 * Opens SSMS against the RC control panel database itself, splitting its configured connection
 * string into server, database, user and password. The request is ignored; Program passes null.
 */
using quasazo.Common;
using System.Data.SqlClient;

namespace quasazo.Services
{
  /// <summary>
  ///  Access CP Service
  /// </summary>
  class AccessRCControlPanelService : ServiceBase<AccessRCControlPanelRq, AccessRCControlPanelRs>
  {
    protected override AccessRCControlPanelRs DoRun(AccessRCControlPanelRq rq)
    {
      SqlConnectionStringBuilder cnString = new SqlConnectionStringBuilder(ExtensionConfig.RCControlPanelConnectionString);

      // Under integrated security, UserID and Password are empty, so nothing launches.
      Utils.OpenSSMS(cnString.DataSource, cnString.InitialCatalog, cnString.UserID, cnString.Password);

      return new AccessRCControlPanelRs()
      {
        Status = "OK",
        Message = "OK!"
      };
    }
  }
}
