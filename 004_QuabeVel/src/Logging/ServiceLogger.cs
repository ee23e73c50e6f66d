/*
 * Writes each log entry to the console in its level's colour, to a named pipe, and optionally to a
 * daily file. File logging and debug mode are read once from a settings JSON file when the logger
 * is built; if that read fails, both stay off. Debug and Information entries are dropped unless
 * debug mode is on. Levels missing from the colour map are never logged.
 */
using System;
using System.IO;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Shared.Core;
using Shared.Core.Models;

namespace QuabeVel.Logging;

public sealed class ServiceLogger : ILogger
{
	private readonly string _logFileDirectory =
		"C:\\ProgramData\\Mivabex\\QuabeVel\\Logs\\";

	private readonly string _name;

	private readonly Func<ServiceLoggerConfiguration> _getCurrentConfig;
	private readonly bool _writeLogsToFile;
	private bool _isDebug;

	public ServiceLogger(string name, Func<ServiceLoggerConfiguration> getCurrentConfig)
	{
		_name = name;
		_getCurrentConfig = getCurrentConfig;

		try
		{
			var settingsJson = File.ReadAllText("C:\\ProgramData\\Mivabex\\QuabeVel\\Settings.json");
			var settingsObj = JsonSerializer.Deserialize<QuabeVelSettings?>(settingsJson);
			_writeLogsToFile = settingsObj?.WriteLogs ?? false;
			_isDebug = settingsObj?.Debug ?? false;
		}
		catch (Exception) { }
	}

	public IDisposable? BeginScope<TState>(TState state) => null;

	/// <summary>
	/// A level is enabled only if the colour map has an entry for it. Trace and None have no entry
	/// in the default map.
	/// </summary>
	public bool IsEnabled(LogLevel logLevel) => _getCurrentConfig().LogLevelToColorMap.ContainsKey(logLevel);

	public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
		Func<TState, Exception?, string?> formatter)
	{
		if (!IsEnabled(logLevel))
		{
			return;
		}

		if (!_isDebug)
		{
			if (logLevel == LogLevel.Debug || logLevel == LogLevel.Information)
			{
				return;
			}
		}


		var config = _getCurrentConfig();
		// An EventId of 0 in the configuration logs every event; any other value logs only that
		// event ID.
		if (config.EventId == 0 || config.EventId == eventId.Id)
		{
			// The console colour is saved and restored between writes, so the heading and message
			// are coloured and the logger name is not.
			var color = Console.ForegroundColor;
			var logHeading = $"[{eventId.Id,2}: {logLevel,-12}][{DateTime.UtcNow}]";
			var logName = $"     {_name} - ";
			var logMessage = $"{formatter(state, exception)}";
			Console.ForegroundColor = config.LogLevelToColorMap[logLevel];
			Console.WriteLine(logHeading);

			Console.ForegroundColor = color;
			Console.Write(logName);

			Console.ForegroundColor = config.LogLevelToColorMap[logLevel];
			Console.Write(logMessage);

			Console.ForegroundColor = color;
			Console.WriteLine();

			var logContent = $"{logHeading}\n{logName} - {logMessage}\n";

			// Log to persistent file
			if (_writeLogsToFile)
			{
				WriteToPersistentFile(logContent);
			}

			// Log to debug application
			NamedPipe.SendMessage("jcspipe", logContent, 500);
		}
	}

	private void WriteToPersistentFile(string logContent)
	{
		// One file per local date. Any "/" in the short date becomes "-", so the culture's date
		// format shapes the file name.
		var logFile = Path.Combine(_logFileDirectory, "LOG_" + DateTime.Now.ToShortDateString().Replace("/", "-") + ".txt");
		try
		{
			// Write failures are swallowed, so a file problem does not stop the console and pipe
			// output.
			File.AppendAllText(logFile, logContent);
		}
		catch (Exception)
		{ }
	}
}
