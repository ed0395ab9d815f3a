/*
 * Request carrying ready-made support login details in LedgerDetails.DBLogin.
 */
namespace quasazo.Services
{
  public class AccessLedgerWithSupportAccRq : RequestBase
  {

  }
}
