/*
 * Logging contract with debug, information, warning and error levels, each taking a message plus
 * params arguments.
 */
using System;

namespace SoMoveFlexNetWrapper.Common;

/// <summary>
/// Minimal logging abstraction for wrapper workflows.
/// </summary>
public interface ILogger
{
    void LogDebug(string message, params object[] args);
    void LogInformation(string message, params object[] args);
    void LogWarning(string message, params object[] args);
    /// <summary>
    /// Warnings can also carry the exception that caused them.
    /// </summary>
    void LogWarning(Exception ex, string message, params object[] args);
    void LogError(Exception ex, string message, params object[] args);
}
