/*
 * Server, database and SQL login values that OpenSSMS receives.
 */
namespace quasazo.Services
{
  public class DBLoginDTO
  {
    public string ServerName { get; set; }
    public string DatabaseName { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
  }
}
