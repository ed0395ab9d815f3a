/*
 * Response for support ledger access; it carries only the shared status fields.
 */
namespace quasazo.Services
{
  public class AccessLedgerWithSupportAccRs : ResponseBase
  {
  }
}
