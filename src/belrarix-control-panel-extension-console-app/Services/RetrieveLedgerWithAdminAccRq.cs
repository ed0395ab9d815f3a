/*
 * Request naming the ledger whose admin login should be returned.
 */
namespace quasazo.Services
{
  public class RetrieveLedgerWithAdminAccRq : RequestBase
  {
  }
}
