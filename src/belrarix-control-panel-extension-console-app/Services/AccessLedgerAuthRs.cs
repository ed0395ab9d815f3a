/*
 * Response for the auth lookup; it carries only the shared status fields.
 */
namespace quasazo.Services
{
  public class AccessLedgerAuthRs : ResponseBase
  {
  }
}
