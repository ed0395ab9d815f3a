/*
 * Fields every response is serialized with; Program fills in Action after the service returns.
 */
namespace quasazo.Services
{
  public abstract class ResponseBase
  {
    public string Action { get; set; }
    public string Status { get; set; }
    public string Message { get; set; }
  }
}
