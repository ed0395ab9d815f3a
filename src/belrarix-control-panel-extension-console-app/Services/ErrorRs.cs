/*
 * Response returned when the dispatcher does not recognise the action.
 */
namespace quasazo.Services
{
  public class ErrorRs : ResponseBase
  {
  }
}
