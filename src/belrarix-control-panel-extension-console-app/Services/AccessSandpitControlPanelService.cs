/*
 * Opens SSMS against the Sandpit control panel database, using the parts of its configured
 * connection string. The request is ignored; Program passes null.
 */
using quasazo.Common;
using System.Data.SqlClient;

namespace quasazo.Services
{
  class AccessSandpitControlPanelService : ServiceBase<AccessSandpitControlPanelRq, AccessSandpitControlPanelRs>
  {
    protected override AccessSandpitControlPanelRs DoRun(AccessSandpitControlPanelRq rq)
    {
      SqlConnectionStringBuilder cnString = new SqlConnectionStringBuilder(ExtensionConfig.SandpitControlPanelConnectionString);

      // Empty UserID or Password, as under integrated security, means nothing launches.
      Utils.OpenSSMS(cnString.DataSource, cnString.InitialCatalog, cnString.UserID, cnString.Password);

      return new AccessSandpitControlPanelRs()
      {
        Status = "OK",
        Message = "OK!"
      };
    }
  }
}
