/*
 * Log lines of the shared SwarmKit code, which has no logger instance of its own: debug lines go
 * through MelonDebug, warnings through MelonLogger.
 */
using MelonLoader;

namespace SwarmKit.Services;

public static class SwarmKitLog
{
    public static void Debug(string message) => MelonDebug.Msg(message);

    public static void Warn(string message) => MelonLogger.Warning(message);
}
