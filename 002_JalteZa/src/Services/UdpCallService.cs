/*
 * Builds an XML LED notification and broadcasts it as one UDP datagram. FormatMessage stores the
 * text in MessageToSend. SendMessage reads that text, returns false if it is still unset, and
 * otherwise sends it to the broadcast address on the given port. A failure while creating the
 * client or sending also gives false instead of an exception.
 */
#nullable enable
using JalteZa.Contracts;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace JalteZa.Services
{
    public sealed class UdpCallService : ICallService
    {
        public string MessageToSend { get; private set; } = default!;

        /// <summary>
        /// Each call rebuilds the whole document, so MessageToSend holds only the latest lines and
        /// machine name.
        /// </summary>
        public void FormatMessage(string lineOne, string lineTwo, string machineIdentifier)
        {
            var xmlmessage = new PmsAdapters.XmlWriter("1.0", "UTF-16", null);
            XmlElement EMISMsg = xmlmessage.CreateAndAppendElement("EMISMsg", string.Empty, xmlmessage.Document);
            xmlmessage.AttachAttribute("Info", "127.0.0.1", EMISMsg);
            xmlmessage.AttachAttribute("Compressed", "0", EMISMsg);
            xmlmessage.AttachAttribute("Secured", "0", EMISMsg);
            xmlmessage.AttachAttribute("TS", "0", EMISMsg);

            XmlElement Msg = xmlmessage.CreateAndAppendElement("Msg", string.Empty, EMISMsg);

            XmlElement LedNotifyMessage = xmlmessage.CreateAndAppendElement("LedNotifyMessage", string.Empty, Msg);
            xmlmessage.AttachAttribute("SentFromComputerName", machineIdentifier, LedNotifyMessage);

            XmlElement LedMessage = xmlmessage.CreateAndAppendElement("LedMessage", string.Empty, LedNotifyMessage);
            xmlmessage.AttachAttribute("LineOneMessage", lineOne, LedMessage);
            xmlmessage.AttachAttribute("LineTwoMessage", lineTwo, LedMessage);

            // The format, speed, mode and active attributes are the same on every message. Only
            // the two lines and the machine name vary.
            xmlmessage.AttachAttribute("LeadingFormat", "59", LedMessage);
            xmlmessage.AttachAttribute("LeadingSpeed", "3", LedMessage);
            xmlmessage.AttachAttribute("TrailingFormat", "24", LedMessage);
            xmlmessage.AttachAttribute("TrailingSpeed", "3", LedMessage);
            xmlmessage.AttachAttribute("TwoLineMode", "true", LedMessage);
            xmlmessage.AttachAttribute("Active", "true", LedMessage);

            // After serialization, text replacement wraps the whole LedNotifyMessage element in a
            // CDATA section, so the receiver gets it as character data inside Msg. For example,
            // <Msg><LedNotifyMessage ...><LedMessage .../></LedNotifyMessage></Msg> becomes
            // <Msg><![CDATA[<LedNotifyMessage ...><LedMessage .../></LedNotifyMessage>]]></Msg>.
            // Markup characters in the line text are already escaped inside attributes, so they
            // cannot match the replaced tags.
            string outerXml = xmlmessage.Document.InnerXml.Replace("<LedNotifyMessage", "<![CDATA[<LedNotifyMessage");
            outerXml = outerXml.Replace("</LedNotifyMessage>", "</LedNotifyMessage>]]>");
            MessageToSend = outerXml;
        }

        public bool SendMessage(int port)
        {
            if (string.IsNullOrEmpty(MessageToSend)) return false;

            try
            {
                using var udpclient = new UdpClient();

                // A failed send, like a UdpClient construction failure, returns false.
                try
                {
                    var EmisDestEP = new IPEndPoint(IPAddress.Broadcast, port);
                    // With ASCII encoding, non-ASCII characters in the lines or the machine name
                    // are sent as '?'.
                    var sendbytes = Encoding.ASCII.GetBytes(MessageToSend);
                    udpclient.Send(sendbytes, sendbytes.Length, EmisDestEP);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
