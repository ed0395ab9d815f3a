/*
 * Request type for opening the Sandpit control panel database; it adds no fields.
 */
namespace quasazo.Services
{
  public class AccessSandpitControlPanelRq : RequestBase
  {
  }
}
