/*
 * Request type for opening the RC control panel database; it adds no fields.
 */
namespace quasazo.Services
{
  public class AccessRCControlPanelRq : RequestBase
  {
  }
}
