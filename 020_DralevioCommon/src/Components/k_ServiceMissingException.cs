/*
 * Exception that carries the Type of a required service that was not found. The one-argument
 * constructor builds its message from that type's string form.
 */
using System;

namespace Dralevio.Common.Components {

  public class k_ServiceMissingException : Exception {

    public readonly Type                               ServiceType;

    public k_ServiceMissingException(Type ak_ServiceType, string as_Message)
      : base(as_Message) {
      ServiceType = ak_ServiceType;
    }

    public k_ServiceMissingException(Type ak_ServiceType)
      : base(string.Format("Required service '{0}' missing", ak_ServiceType)) {
      ServiceType = ak_ServiceType;
    }
  }
}
