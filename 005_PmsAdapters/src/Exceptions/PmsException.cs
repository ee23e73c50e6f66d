/*
 * Exceptions for practice-system failures; authentication failures form their own subtype.
 */
namespace PmsAdapters.Exceptions;

public class PmsException(string message) : Exception(message);

public class PmsAuthenticationException(string message) : PmsException(message);
