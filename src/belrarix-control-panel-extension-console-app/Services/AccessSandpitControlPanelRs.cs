/*
 * Response for Sandpit control panel access; it carries only the shared status fields.
 */
namespace quasazo.Services
{
  public class AccessSandpitControlPanelRs : ResponseBase
  {
  }
}
