/*
 * Hands out one ServiceLogger per category name, matched case-insensitively, and keeps the current
 * ServiceLoggerConfiguration live for them. Loggers get a delegate rather than a copy of the
 * configuration. A change seen by the options monitor therefore reaches existing loggers on their
 * next call. Dispose clears the cache and stops listening for changes.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace QuabeVel.Logging;


	/// <summary>
	/// A provider of color console loggers.
	/// </summary>
	[ProviderAlias("ServiceLogger")]
	public sealed class ColorConsoleLoggerProvider : ILoggerProvider, IDisposable
	{
		#region fields

		private readonly ConcurrentDictionary<string, ServiceLogger> _loggers = new ConcurrentDictionary<string, ServiceLogger>(StringComparer.OrdinalIgnoreCase);


		private readonly IDisposable? _onChangeToken;
		private ServiceLoggerConfiguration _currentConfig;

		#endregion

		#region ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="ColorConsoleLoggerProvider"/> class.
		/// </summary>
		/// <param name="config">The configuration.</param>
		public ColorConsoleLoggerProvider(
			IOptionsMonitor<ServiceLoggerConfiguration> config)
		{
			_currentConfig = config.CurrentValue;
			_onChangeToken = config.OnChange(updatedConfig => _currentConfig = updatedConfig);
		}

		#endregion

		public ILogger CreateLogger(string categoryName)
		{
			// GetOrAdd may run the factory more than once under contention, but only one logger is
			// stored per name.
			return _loggers.GetOrAdd(categoryName, name => new ServiceLogger(name, GetCurrentConfig));
		}

		private ServiceLoggerConfiguration GetCurrentConfig() => _currentConfig;

		public void Dispose()
		{
			_loggers.Clear();
			_onChangeToken?.Dispose();
		}
	}
