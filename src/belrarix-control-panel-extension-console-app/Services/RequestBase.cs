/*
 * Shared request fields. ControlPanel travels as its enum name, such as "Sandpit", and is RC when
 * absent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace quasazo.Services
{
  public enum ControlPanelEnum
  {
    RC,

    Sandpit,

    ProdAU,

    ProdNZ,
  }

  public abstract class RequestBase
  {
    [JsonConverter(typeof(StringEnumConverter))]
    public ControlPanelEnum ControlPanel { get; set; }

    public LedgerDetailsDTO LedgerDetails { get; set; }
  }
}
