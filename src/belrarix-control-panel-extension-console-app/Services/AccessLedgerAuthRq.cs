/*
 * Request for the auth database lookup; it adds nothing to RequestBase.
 */
namespace quasazo.Services
{
  public class AccessLedgerAuthRq : RequestBase
  {
  }
}
