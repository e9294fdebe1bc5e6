using System;

/// <summary>
/// Game-wide settings. apiBasePath is the server address that every REST path (and the WebSocket
/// URL) is appended to, so it has no trailing slash. The environment variable API_BASE_PATH, when
/// set, replaces the default; tests may also set the field directly.
/// </summary>
public static class Globals
{
    public static string apiBasePath = Environment.GetEnvironmentVariable("API_BASE_PATH") ?? "http://localhost:5080";
}
