/*
 * Registers a color console logger provider whose ServiceLoggerConfiguration options are bound
 * from logging configuration, plus an overload that also applies a code delegate.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging.Configuration;

namespace QuabeVel.Logging;

public static class ColorConsoleLoggerExtensions
{
    public static ILoggingBuilder AddColorConsoleLogger(
          this ILoggingBuilder builder)
    {
        builder.AddConfiguration();

        // TryAddEnumerable skips a duplicate descriptor, so calling AddColorConsoleLogger twice
        // still registers one provider.
        builder.Services.TryAddEnumerable(
            ServiceDescriptor.Singleton<ILoggerProvider, ColorConsoleLoggerProvider>());

        LoggerProviderOptions.RegisterProviderOptions
            <ServiceLoggerConfiguration, ColorConsoleLoggerProvider>(builder.Services);

        return builder;
    }

    public static ILoggingBuilder AddColorConsoleLogger(
        this ILoggingBuilder builder,
        Action<ServiceLoggerConfiguration> configure)
    {
        builder.AddColorConsoleLogger();
        // Registered after the configuration binding, so values set by the delegate override
        // configured ones.
        builder.Services.Configure(configure);

        return builder;
    }
}
