/*
 * Builds message server names. Fixed constants name the main components. Methods build
 * per-instance names by appending a Guid, a numeric script id or a caller-given id to a prefix.
 */
using System;

namespace GarmeVan.Common.Module {
  public static class MessageServerNames {
    public const string Shell          = @"GarmeVan.Shell";
    public const string Runtime        = @"GarmeVan.Runtime";
    public const string Service        = @"GarmeVan.Service";
    public const string ContentService = @"GarmeVan.ContentService";
    public const string Magnifier      = @"GarmeVan.Magnifier";
    public const string ScreenReader   = @"GarmeVan.ScreenReader";

    public static string Hook(Guid guid) {
      return String.Format(@"GarmeVan.Hook.{0}", guid);
    }

    public static string ScriptHost(int id) {
      return String.Format(@"GarmeVan.Executer.Script.{0}", id);
    }

    public static string Executer(string id) {
      return @"GarmeVan.Executer." + id;
    }

    public static string EntraIdTokenRequestor(string? id = null) {
      // Without an id, a fresh Guid makes every call return a distinct name.
      return @"GarmeVan.EntraIdTokenRequestor." + (id ?? Guid.NewGuid().ToString());
    }
  }
}
