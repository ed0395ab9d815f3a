/*
 * Response for admin ledger access; it carries only the shared status fields.
 */
namespace quasazo.Services
{
  public class AccessLedgerWithAdminAccRs : ResponseBase
  {
  }
}
