/*
 * Ledger identity and, for support access, ready-made database login details.
 */
namespace quasazo.Services
{
  public class LedgerDetailsDTO
  {
    public string Id { get; set; }
    public string Name { get; set; }
    public DBLoginDTO DBLogin { get; set; }
  }
}
