/*
 * Listens on a serial port for call messages and turns each one into notifications. Start opens
 * the port named in CallingSettings; on a failure it logs, emits an error code, closes the port
 * and retries after five seconds until the token is cancelled. Each DataReceived event collects
 * bytes as hex strings until the FF F4 B terminator. HandleReceivedData then cuts out the first
 * block after an FF 1 FE marker, and DecodeMessage turns that block into two text lines. The lines
 * go to the cloud when CallNotifyCloud is set, and to the configured devices after optional
 * replacement of the second line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuabeVel.Enums;
using QuabeVel.Errors;
using QuabeVel.Http;
using Microsoft.Extensions.Logging;
using Shared.Core.Models;

namespace QuabeVel.Calling;

public class ComPortListener : ICallNotifier
{
	private ILogger _logger;
	private QuabeVelSettings _settings;
	private CallReplacementService _callReplacementService;
	private IErrorEmitter _errorEmitter;

	/// <summary>
	/// Checked before opening and before each retry; it also cancels the five-second retry delay.
	/// </summary>
	private CancellationToken _cancellationToken;

	/// <summary>
	/// Null until Start builds it; kept in a field so the catch blocks can close a partly set up
	/// port.
	/// </summary>
	private SerialPort? _serialPort;

	private PlayerNotifier _playerNotifier;
	private CloudNotifier _cloudNotifier;

	public ComPortListener(
		ILogger logger,
		QuabeVelSettings settings,
		CallReplacementService callReplacementService,
		IErrorEmitter errorEmitter,
		PlayerNotifier playerNotifier,
		CloudNotifier cloudNotifier,
		CancellationToken cancellationToken)
	{
		_logger = logger;
		_settings = settings;
		_callReplacementService = callReplacementService;
		_errorEmitter = errorEmitter;
		_playerNotifier = playerNotifier;
		_cloudNotifier = cloudNotifier;
		_cancellationToken = cancellationToken;
	}

	public async Task Start()
	{
		try
		{
			if (_cancellationToken.IsCancellationRequested)
			{
				return;
			}

			// The port name is "COM" plus the configured number, so Port 3 gives COM3. Framing is
			// fixed at 8 data bits, no parity and one stop bit; only the baud rate comes from
			// settings.
			_serialPort = new SerialPort("COM" + _settings.CallingSettings.Port);
			_serialPort.BaudRate = _settings.CallingSettings.BaudRate;
			_serialPort.StopBits = StopBits.One;
			_serialPort.DataBits = 8;
			_serialPort.Parity = Parity.None;
			_serialPort.DataReceived += new
					SerialDataReceivedEventHandler(async (sender, e) =>
					{
						// Each event starts a fresh buffer, so a whole message is gathered only
						// because the loop below keeps reading inside this one handler call.
						var buffer = new List<string>();

						// Keeps reading until the buffer ends with the terminator FF F4 B.
						while (
								(buffer.Count < 3 ||
								(buffer[buffer.Count - 1] != "B" || buffer[buffer.Count - 2] != "F4" || buffer[buffer.Count - 3] != "FF"))
						)
						{
							// BytesToRead can be 0, in which case the loop goes round again with
							// an empty read until more bytes arrive.
							var size = _serialPort.BytesToRead;
							var data = new byte[size];
							_serialPort.Read(data, 0, size);
							// ToString("X") gives uppercase hex with no padding, so 0x01 becomes
							// "1" and 0x0B becomes "B". Every comparison in this class uses that
							// form, for example "1" and "B" rather than "01" and "0B".
							buffer.AddRange(data.Select(b => b.ToString("X")));
						}

						HandleReceivedData(buffer.ToArray());
					});
			// The handler is attached before Open, so it is in place for the first bytes the port
			// delivers.
			_serialPort.Open();

		}
		catch (FileNotFoundException exFNF)
		{
			_logger.LogError($"ComPort not found. Exception: {exFNF}");
			_errorEmitter.Emit(exFNF, EErrorCodes.ComPortNotFound);
			// All three handlers take the same steps with a different error code: log, emit,
			// close, then wait five seconds and call Start again.
			_serialPort?.Close();

			if (!_cancellationToken.IsCancellationRequested)
			{
				await Task.Delay(5000, _cancellationToken);
				// The retry is not awaited, so this call ends once the next attempt has started.
				// If the token is cancelled during the delay, Task.Delay throws
				// TaskCanceledException out of this catch.
				Start();
			}
		}
		catch (UnauthorizedAccessException exUAE)
		{
			_logger.LogError($"ComPort not found. Exception: {exUAE}");
			_errorEmitter.Emit(exUAE, EErrorCodes.ComPortAccessDenied);
			_serialPort?.Close();

			if (!_cancellationToken.IsCancellationRequested)
			{
				await Task.Delay(5000, _cancellationToken);
				Start();
			}
		}
		catch (Exception ex)
		{
			_logger.LogError($"Unknown exception: {ex}");
			_errorEmitter.Emit(ex, EErrorCodes.Unknown);
			_serialPort?.Close();

			if (!_cancellationToken.IsCancellationRequested)
			{
				await Task.Delay(5000, _cancellationToken);
				Start();
			}
		}
	}

	private void HandleReceivedData(string[] encoded)
	{
		// With the reader's terminator, a buffer ending FF F4 B has FF at size-3 and F4 at size-2,
		// so the check below lets it through. Buffers of three or fewer entries are dropped.
		var size = encoded.Length;

		// invalid or incomplete data
		if (encoded.Length <= 3 || (encoded[size - 3] != "FF" && encoded[size - 2] != "FF") ||
				(encoded[size - 2] != "F4" && encoded[size - 1] != "F4"))
		{
			return;
		}

		var blocks = new List<List<string>>();

		// Scanning starts at index 1, so a marker at index 0 is not found. A block that never
		// reaches an F4 is not added.
		for (int i = 1; i < encoded.Length; i++)
		{
			if (encoded[i] == "FF" && (i + 2) <= encoded.Length && encoded[i + 1] == "1" && encoded[i + 2] == "FE")
			{

				// Skips the three marker entries; the block holds the bytes after FE and ends with
				// the F4 itself.
				int startIndex = i + 3;

				var block = new List<string>();

				for (int j = startIndex; j < encoded.Length; j++)
				{
					block.Add(encoded[j]);

					// A block ends at the first F4 after its start marker.
					if (encoded[j] == "F4")
					{
						blocks.Add(block);
						break;
					}

				}

			}
		}

		if (blocks.Count == 0) return;

		// Only the first block is decoded; any later blocks in the same buffer are ignored.
		var block_codes = blocks[0];

		DecodeMessage(block_codes, out string lineOne, out string lineTwo);

		// A call needs both lines; a block that decodes to an empty line in either one is dropped
		// without logging.
		if (string.IsNullOrEmpty(lineOne) || string.IsNullOrEmpty(lineTwo))
		{
			return;
		}

		_logger.LogInformation("Received call to ComPort listener.");
		_logger.LogDebug("Call lines: " + lineOne + " :: " + lineTwo);

		if (_settings.CallingSettings.CallNotifyCloud)
		{
			_logger.LogInformation("Notifying Mivabex customer instance of call.");
			// Not awaited, so a failed cloud post does not stop the display notification; its
			// failure is logged and raised when it comes.
			_cloudNotifier.Start(lineOne, lineTwo).ContinueWith(failed =>
			{
				_logger.LogError($"Failed to notify the cloud of the call. Exception: {failed.Exception}");
				// failed.Exception is an AggregateException; its InnerException is the exception
				// CloudNotifier threw.
				_errorEmitter.Emit(failed.Exception!.InnerException!, EErrorCodes.ConnectCloudUnavailable);
			}, TaskContinuationOptions.OnlyOnFaulted);
		}

		// The null-conditional chain treats missing settings or a null device list as having no
		// devices.
		if (_settings?.CallingSettings?.Devices?.Length > 0)
		{
			_logger.LogInformation("Notifying Mivabex display devices on the network.");
			// Replacement applies only to the second line and only on the device path; the cloud
			// has already received the raw line.
			if (_settings.CallingSettings.CallReplacement)
			{
				lineTwo = _callReplacementService.GetClinicianReplacementCallLine(lineTwo);
			}

			// Passes the configured beep flag and device list, and tags the source as
			// ECallSource.Pms.
			_playerNotifier.Start(lineOne, lineTwo, _settings.CallingSettings.Beep, _settings.CallingSettings.Devices, ECallSource.Pms);
		}
	}

	/// <summary>
	/// Decodes only when the seventh entry is "41". It drops the first six entries and removes
	/// every 0, DF, FF, F4 and 2 entry. It then reads the rest in groups of four: the second entry
	/// of a group is a hex character code for line one and the fourth is one for line two. For
	/// example, remaining ["41","48","41","49"] gives "H" on line one and "I" on line two.
	/// </summary>
	private void DecodeMessage(List<string> codes, out string lineOne, out string lineTwo)
	{
		var text1_conv = new StringBuilder();
		var text2_conv = new StringBuilder();

		// Decodes only when the byte at index 6 is "41"; otherwise, or in a shorter block, both
		// lines come out empty.
		if (codes.Count > 6 && codes[6].Equals("41"))
		{
			codes.RemoveRange(0, 6);
			codes.RemoveAll(s => (s == "0" || s == "DF" || s == "FF" || s == "F4" || s == "2"));

			for (int i = 0; i < codes.Count; i++)
			{
				// Only whole groups of four are read; a trailing partial group is skipped.
				if (i % 4 == 0 && codes.Count > (i + 3))
				{
					// HexNumber parses the unpadded form, so "48" gives 72, which is 'H'.
					text1_conv.Append(Convert.ToString(Convert.ToChar(int.Parse(codes[i + 1], System.Globalization.NumberStyles.HexNumber))));
					text2_conv.Append(Convert.ToString(Convert.ToChar(int.Parse(codes[i + 3], System.Globalization.NumberStyles.HexNumber))));
				}
			}
		}

		// Keeps only letters, digits, whitespace and hyphens, then removes the vertical tab and
		// trims. The vertical tab matches \s, so the regex alone would keep it.
		lineOne = System.Text.RegularExpressions.Regex.Replace(text1_conv.ToString(), @"[^a-zA-Z0-9\s\-]", string.Empty).Replace("\u000B", string.Empty).Trim();
		lineTwo = System.Text.RegularExpressions.Regex.Replace(text2_conv.ToString(), @"[^a-zA-Z0-9\s\-]", string.Empty).Replace("\u000B", string.Empty).Trim();
	}
}
