/*
 * Defines parameterless callbacks for opened and lost connections, and one that carries the
 * failure exception.
 */
using System;

namespace GarmeVan.Modules.RemoteControl.Connection
{
    public delegate void ConnectionOpenEventHandler();

    public delegate void ConnectionLostEventHandler();

    public delegate void ConnectionFailedEventHandler(Exception ex);
}
