/*
 * Builds a hex-text frame for a two-line display board and writes it as raw bytes to a numbered
 * COM port. FormatMessage must run first, and SendMessage returns false when no frame is stored or
 * any step fails.
 */
using JalteZa.Contracts;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace JalteZa.Services;

public sealed class ComPortCallService : ICallService
{
    public string MessageToSend { get; private set; }

    public void FormatMessage(string lineOne, string lineTwo, string machineIdentifier)
    {
        string DefaultDisplayBoardPreamble = "FF 80 7F 1 0 1";
        string InitialisationVinStringStart = "FF 1 FE 1E 1 2 3B 0 0";
        string PostVinPreamble = "2 18 0 0 DF";
        string DefaultDisplayBoardDelimeter = "FF F4 B";

        if (lineOne.Length > 30)
        {
            lineOne = lineOne[..30];      
        }
        if (lineTwo.Length > 30)
        {
            lineTwo = lineTwo[..30];
        }

        List<string> formattedMessage = [];
        int greaterLength = lineOne.Length > lineTwo.Length ? lineOne.Length : lineTwo.Length;
        // Characters from both lines are interleaved, each preceded by the token 41, and a space
        // (20) pads the shorter line; for example, lines "AB" and "C" give 41 41 41 43 41 42 41
        // 20.
        for (int i = 0; i < greaterLength; i++)
        {
            formattedMessage.Add("41");
            formattedMessage.Add(lineOne.Length > i ? Uri.HexEscape(lineOne[i]).Replace("%", "") : "20");
            formattedMessage.Add("41");
            formattedMessage.Add(lineTwo.Length > i ? Uri.HexEscape(lineTwo[i]).Replace("%", "") : "20");
        }

        MessageToSend = string.Join(" ", DefaultDisplayBoardPreamble, InitialisationVinStringStart, string.Join(" ", formattedMessage), PostVinPreamble, DefaultDisplayBoardDelimeter);
    }

    public bool SendMessage(int port)
    {
        if(string.IsNullOrEmpty(MessageToSend)) return false;

        try
        {
            int portBaudRate = 9600;
            Parity portParity = Parity.None;
            int portBits = 8;
            StopBits portStopBits = StopBits.One;
            // Split with no arguments breaks on whitespace, and each token is parsed as base-16,
            // so "1E" becomes byte 30.
            byte[] formattedMessage = MessageToSend.Split().Select(item => Convert.ToByte(item, 16)).ToArray();
            using SerialPort com = new("COM" + port, portBaudRate, portParity, portBits, portStopBits);
            com.WriteTimeout = 500;
            com.ReadTimeout = 500;

            com.Open();
            com.Write(formattedMessage, 0, formattedMessage.Length);
            // True only means the bytes were written within the 500 ms timeout; nothing is read
            // back from the device.
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
