/*
 * Response that returns the ledger admin login instead of opening SSMS.
 */
namespace quasazo.Services
{
  public class RetrieveLedgerWithAdminAccRs : ResponseBase
  {
    public string Username { get; set; }
    public string Password { get; set; }
  }
}
