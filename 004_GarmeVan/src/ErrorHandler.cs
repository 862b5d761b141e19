using System;

/// <summary>
/// Provides a handler in case of an error.
/// </summary>
/// <param name="exception">The error.</param>
internal
    delegate void ErrorHandler(Exception exception);
