/*
 * Request for opening a ledger database as admin; it adds nothing to RequestBase.
 */
namespace quasazo.Services
{
  public class AccessLedgerWithAdminAccRq : RequestBase
  {
  }
}
