/*
 * Looks up the admin login for a ledger's auth database, then opens SSMS with it. The request's
 * ControlPanel picks the connection string. Its enum name also becomes part of the server and user
 * names the query builds. DBLoginDTC maps the row, and OpenSSMS launches only when all four values
 * are present. A blank Id skips everything, but the response still reports OK.
 */
using quasazo.Common;
using System.Data;
using System.Data.SqlClient;

namespace quasazo.Services
{
  class AccessLedgerAuthService : ServiceBase<AccessLedgerAuthRq, AccessLedgerAuthRs>
  {
    protected override AccessLedgerAuthRs DoRun(AccessLedgerAuthRq rq)
    {
      if (!string.IsNullOrWhiteSpace(rq.LedgerDetails.Id))
      {
        DBLoginDTO dbLogin = new DBLoginDTO();

        // With ControlPanel RC and account 12, the database name comes out as belrarix12dbauth.
        // The password is the infrastructure's DbServerAdminPassword config value.
        string query = @"
                  SELECT TOP 1
                    L.Name,
                    L.DisplayName, 
                    ServerName = 'belrarix' + @ControlPanel + I.Name + 'db01.database.windows.net',
                    DatabaseName = 'belrarix' + CAST(A.Id AS NVARCHAR) + 'dbauth',
                    UserName = 'belrarix' + @ControlPanel + I.Name + 'db01admin',
                    Password = IC.Value,
                    SQL_SSMS = CONCAT('ssms -s belrarix', @ControlPanel, I.Name, 'db01.database.windows.net -d belrarix', A.Id, 'dbauth -U boarc', I.Name, 'db01admin -P ', IC.Value)
                  FROM 
                    Ledgers L
                    INNER JOIN Accounts A
                      ON L.AccountId = A.Id
                    INNER JOIN Infrastructures I
                      ON A.InfrastructureId = I.Id
                    INNER JOIN InfrastructureConfigs IC
                      ON I.Id = IC.InfrastructureId
                     AND IC.Name = 'DbServerAdminPassword'
                  WHERE L.Id = @LedgerId";

        // Only RC uses the RC connection; Sandpit, ProdAU and ProdNZ all use the Sandpit
        // connection.
        using (SqlConnection cn = new SqlConnection(rq.ControlPanel == ControlPanelEnum.RC ? ExtensionConfig.RCControlPanelConnectionString : ExtensionConfig.SandpitControlPanelConnectionString))
        {
          using (SqlCommand cmd = new SqlCommand(query, cn))
          {
            cn.Open();

            cmd.CommandTimeout = ExtensionConfig.DbTimeoutSeconds;
            cmd.Parameters.Add("@ControlPanel", SqlDbType.NVarChar).Value = rq.ControlPanel.ToString();
            // The string Id goes in as an Int parameter, so it must hold a number: "42" works,
            // while "abc" fails when the command runs.
            cmd.Parameters.Add("@LedgerId", SqlDbType.Int).Value = rq.LedgerDetails.Id;

            SqlDataReader reader = cmd.ExecuteReader();

            // TOP 1 returns at most one row. With no row, dbLogin keeps its null fields and
            // OpenSSMS starts nothing.
            while (reader.Read())
            {
              dbLogin = DBLoginDTC.Instance.MapToDTO(reader);
            }

            reader.Close();
          }
        }

        Utils.OpenSSMS(dbLogin.ServerName, dbLogin.DatabaseName, dbLogin.UserName, dbLogin.Password);
      }

      return new AccessLedgerAuthRs()
      {
        Status = "OK",
        Message = "Retrieved login data successully!"
      };
    }
  }
}
