/*
 * Incoming message envelope; Data stays untyped until Deserializer converts it for the chosen
 * Action.
 */
using quasazo.Services;
using Newtonsoft.Json;
using System;

namespace quasazo
{
  class ExtensionRequest
  {
    public object Data { get; set; }
    public string Action { get; set; }
  }
}
