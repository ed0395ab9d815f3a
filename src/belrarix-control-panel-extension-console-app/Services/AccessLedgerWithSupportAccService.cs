/*
 * Opens SSMS with login details the request already carries, with no database lookup. A request
 * without LedgerDetails or DBLogin throws NullReferenceException.
 */
using quasazo.Common;

namespace quasazo.Services
{
  class AccessLedgerWithSupportAccService : ServiceBase<AccessLedgerWithSupportAccRq, AccessLedgerWithSupportAccRs>
  {
    protected override AccessLedgerWithSupportAccRs DoRun(AccessLedgerWithSupportAccRq rq)
    {
      Utils.OpenSSMS(rq.LedgerDetails.DBLogin.ServerName, rq.LedgerDetails.DBLogin.DatabaseName, rq.LedgerDetails.DBLogin.UserName, rq.LedgerDetails.DBLogin.Password);

      return new AccessLedgerWithSupportAccRs()
      {
        Status = "OK",
        Message = "OK!"
      };
    }
  }
}
