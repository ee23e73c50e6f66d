/*
 * An exception built from a single message, with nothing else added.
 */
namespace Shared.Core.Exceptions;

public class SettingsException(string message) : Exception(message);
