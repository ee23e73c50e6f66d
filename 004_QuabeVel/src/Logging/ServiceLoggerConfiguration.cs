using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace QuabeVel.Logging;

/// <summary>
	/// Configuration for console color logger.
	/// </summary>
	public sealed class ServiceLoggerConfiguration
	{
		/// <summary>
		/// Gets or sets the EventId.
		/// </summary>
		public int EventId { get; set; }

		/// <summary>
		/// Gets or sets mapping of the log level to console color map.
		/// </summary>
		public Dictionary<LogLevel, ConsoleColor> LogLevelToColorMap { get; set; } = new()
		{
			[LogLevel.Critical] = ConsoleColor.Green,
			[LogLevel.Information] = ConsoleColor.Blue,
			[LogLevel.Debug] = ConsoleColor.Cyan,
			[LogLevel.Warning] = ConsoleColor.Magenta,
			[LogLevel.Error] = ConsoleColor.Red
		};
	}
