/*
 * Gives each mapper subclass one shared instance. The convenience MapToDTO creates a fresh DTO and
 * hands it to the overridable ref overload. By default that overload leaves the DTO unset, so
 * subclasses must override it.
 */
using FluentValidation;
using System.Data.SqlClient;

namespace quasazo.Services
{
  /// <summary>
  /// Base class for Data Transform Class
  /// </summary>
  public class DTCBase<TDTO, T> : AbstractValidator<TDTO> where TDTO : class, new() where T : DTCBase<TDTO, T>, new()
  {
    private static T _instance = new T();
    public static T Instance
    {
      get
      {
        if (_instance == null) _instance = new T();
        return _instance;
      }
    }

    public virtual void MapToDTO(SqlDataReader reader, ref TDTO dto)
    {
    }

    public TDTO MapToDTO(SqlDataReader reader)
    {
      TDTO dto = new TDTO();

      MapToDTO(reader, ref dto);

      return dto;
    }
  }
}
