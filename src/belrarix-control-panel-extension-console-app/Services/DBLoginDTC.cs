/*
 * Fills a DBLoginDTO from the current reader row by column name. A NULL column becomes an empty
 * string through DBNull.ToString.
 */
using System.Data.SqlClient;

namespace quasazo.Services
{
  public class DBLoginDTC : DTCBase<DBLoginDTO, DBLoginDTC>
  {
    public override void MapToDTO(SqlDataReader reader, ref DBLoginDTO dto)
    {
      dto.ServerName = reader["ServerName"].ToString();
      dto.DatabaseName = reader["DatabaseName"].ToString();
      dto.UserName = reader["UserName"].ToString();
      dto.Password = reader["Password"].ToString();
    }
  }
}
