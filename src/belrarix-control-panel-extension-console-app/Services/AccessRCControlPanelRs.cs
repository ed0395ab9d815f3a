/*
 * Response for RC control panel access; it carries only the shared status fields.
 */
namespace quasazo.Services
{
  public class AccessRCControlPanelRs : ResponseBase
  {
  }
}
