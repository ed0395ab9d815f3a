/*
 * Runs the same ledger-database login lookup as the admin access service but returns the username
 * and password to the caller instead of launching SSMS. Only RC selects the RC connection; every
 * other ControlPanel value uses Sandpit. When Id is blank or no row matches, dbLogin keeps its
 * null fields. The response then carries a null Username and Password while still reporting OK.
 */
using quasazo.Common;
using System.Data;
using System.Data.SqlClient;

namespace quasazo.Services
{
  class RetrieveLedgerWithAdminAccService : ServiceBase<RetrieveLedgerWithAdminAccRq, RetrieveLedgerWithAdminAccRs>
  {
    protected override RetrieveLedgerWithAdminAccRs DoRun(RetrieveLedgerWithAdminAccRq rq)
    {
      DBLoginDTO dbLogin = new DBLoginDTO();

      if (!string.IsNullOrWhiteSpace(rq.LedgerDetails.Id))
      {

        // For account 12 and ledger main, this yields user belrarix_main. The password is that
        // ledger's LedgerDbPassword value.
        string query = @"
                  SELECT TOP 1
                    L.Name,
                    L.DisplayName, 
                    ServerName = 'belrarix' + @ControlPanel + I.Name + 'db01.database.windows.net',
                    DatabaseName = 'belrarix' + CAST(A.Id AS NVARCHAR) + 'db' + L.Name,
                    UserName = 'belrarix_' + L.Name,
                    Password = LC.Value,
                    SQL_SSMS = CONCAT('ssms -s belrarix' + @ControlPanel, I.Name, 'db01.database.windows.net -d belrarix', A.Id, 'db', L.Name, ' -U belrarix_', L.Name, ' -P ', LC.Value)
                  FROM 
                    Ledgers L
                    INNER JOIN Accounts A
                      ON L.AccountId = A.Id
                    INNER JOIN Infrastructures I
                      ON A.InfrastructureId = I.Id
                    INNER JOIN LedgerConfigs LC
                      ON L.Id = LC.LedgerId 
                     AND LC.Name = 'LedgerDbPassword'
                  WHERE L.Id = @LedgerId";

        using (SqlConnection cn = new SqlConnection(rq.ControlPanel == ControlPanelEnum.RC ? ExtensionConfig.RCControlPanelConnectionString : ExtensionConfig.SandpitControlPanelConnectionString))
        {
          using (SqlCommand cmd = new SqlCommand(query, cn))
          {
            cn.Open();

            cmd.CommandTimeout = ExtensionConfig.DbTimeoutSeconds;
            cmd.Parameters.Add("@ControlPanel", SqlDbType.NVarChar).Value = rq.ControlPanel.ToString();
            // Id must hold a number, because the parameter is typed Int.
            cmd.Parameters.Add("@LedgerId", SqlDbType.Int).Value = rq.LedgerDetails.Id;

            SqlDataReader reader = cmd.ExecuteReader();

            // TOP 1 limits this to one row at most.
            while (reader.Read())
            {
              dbLogin = DBLoginDTC.Instance.MapToDTO(reader);
            }

            reader.Close();
          }
        }
      }

      return new RetrieveLedgerWithAdminAccRs()
      {
        Username = dbLogin.UserName,
        Password = dbLogin.Password,

        Status = "OK",
        Message = "Retrieved login data successfully!"
      };
    }
  }
}
