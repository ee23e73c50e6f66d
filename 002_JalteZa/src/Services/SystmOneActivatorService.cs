/*
 * Obtains a device id by sending an XML integration request built around the given API key to a
 * local TCP port and parsing the XML reply. Authorise returns the id on success, an empty string
 * when no reply arrived, and null if any step throws. The socket lives in one field: Connect opens
 * it for each exchange, and it is closed at the end.
 */
using JalteZa.Contracts;
using PmsAdapters.SystmOne;
using PmsAdapters;
using System;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace JalteZa.Services;

public sealed class SystmOneActivatorService : IActivatorService
{
    private Socket? _socket;

    public string? Authorise(dynamic credentials)
    {
        try
        {
            // The credentials must be a string key. Anything else throws and yields null.
            string apiKey = (string)credentials;
            string request = PrepareRequest(apiKey);

            SystmOneSendReceive(request, out string response);

            if (string.IsNullOrEmpty(response))
                return string.Empty;

            SystmOneDeviceIdResponse functionResponse = XmlParser<SystmOneDeviceIdResponse>.ParseFromString(response);
            return functionResponse.DeviceId;
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    private string PrepareRequest(string apiKey)
    {
        PmsAdapters.XmlWriter writer = new PmsAdapters.XmlWriter("1.0", "UTF-8", null);
        XmlElement parentElement = writer.CreateAndAppendElement("ClientIntegrationRequest", null, writer.Document);
        writer.CreateAndAppendElement("APIKey", apiKey, parentElement);
        writer.CreateAndAppendElement("DeviceID", string.Empty, parentElement);
        writer.CreateAndAppendElement("DeviceVersion", "v1.0", parentElement);
        // A new GUID is generated for every request, so no two requests share a RequestUID.
        writer.CreateAndAppendElement("RequestUID", Guid.NewGuid().ToString(), parentElement);
        writer.CreateAndAppendElement("Function", "GetFunctions", parentElement);
        writer.CreateAndAppendElement("FunctionVersion", "1.0", parentElement);
        writer.CreateAndAppendElement("FunctionParameters", string.Empty, parentElement);
        return writer.Document.InnerXml;
    }

    private void SystmOneSendReceive(string requestXml, out string responseXml)
    {
        // This stays empty on every failure path, which Authorise reads as no response.
        responseXml = "";
        string? response;
        byte[] request = Encoding.ASCII.GetBytes(requestXml);

        if (!Connect())
            return;

        // The timeout set here governs the receive that follows. The first wait is 60 seconds, and
        // if nothing arrives the request is resent once with a 120-second wait.
        SendMessage(request, 60000);
        response = ListenForResponse();

        if (string.IsNullOrEmpty(response))
        {
            SendMessage(request, 120000);
            response = ListenForResponse();
        }
        if (string.IsNullOrEmpty(response))
        {
            this._socket?.Close();
            return;
        }

        responseXml += response;
        // A reply may come in pieces, so chunks are appended until the text parses as XML, with at
        // most 50 more reads. If the text never parses, the partial text is still returned.
        int bufferReads = 50;
        while (!ValidateXmlOutput(responseXml) && bufferReads > 0)
        {
            responseXml += ListenForResponse();
            --bufferReads;
        }
        Close();
    }

    private bool Connect()
    {
        try
        {
            _socket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            this._socket.Connect("localhost", 40700);
            return true;
        }
        catch (Exception ex)
        {
            this._socket?.Dispose();
            return false;
        }
    }

    private bool SendMessage(byte[] message, int timeout)
    {
        try
        {
            if (this._socket == null)
                return false;

            this._socket.ReceiveTimeout = timeout;
            this._socket.Send(message);
            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    private string ListenForResponse()
    {
        try
        {
            if (this._socket == null)
                return string.Empty;

            // One receive reads at most ReceiveBufferSize bytes. A timeout throws and gives an
            // empty string.
            byte[] data = new byte[this._socket.ReceiveBufferSize];
            this._socket.Receive(data);
            var response = Encoding.ASCII.GetString(data);
            // ASCII decoding covers the whole buffer, so the zero bytes past the received data are
            // stripped here.
            response = response.Replace("\0", string.Empty);
            return response;
        }
        catch (Exception ex)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Well-formedness is the only test. The method returns true once the text loads as an XML
    /// document.
    /// </summary>
    private bool ValidateXmlOutput(string xml)
    {
        try
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            return true;
        }
        catch (XmlException ex)
        {
            return false;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    private void Close()
    {
        this._socket?.Shutdown(SocketShutdown.Both);
        this._socket?.Close();
    }
}
