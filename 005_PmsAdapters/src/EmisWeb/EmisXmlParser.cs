/*
 * Converts a patient's clinical answers or demographics into SnomedData and then into an XML
 * string for filing back, sending both through ParseSnomedDataToXml with current date-time strings
 * and the user array held since construction. Both public entry points return an empty string on
 * null input or on any exception, so callers cannot tell failure from empty input.
 */
using PmsAdapters.Models;
using System;

namespace PmsAdapters.EmisWeb
{
    internal partial class EmisXmlParser
    {
        /// <summary>
        /// Set once in the constructor and passed unchanged into every XML build.
        /// </summary>
        private readonly string[] _mivabexUser;

        public EmisXmlParser(string[] mivabexUser)
        {
            _mivabexUser = mivabexUser;
        }

        public string ParseCtQuestionsToXml(string patientId, dynamic ctAnswersDump, bool fileBackAsComment)
        {
            string xmlResult = string.Empty;
            if (ctAnswersDump == null)
            {
                return xmlResult;
            }
            try
            {
                var snomedResults = PrepareCtCodesForFileBack(ctAnswersDump, fileBackAsComment);
                xmlResult = ParseSnomedDataToXml(patientId, snomedResults);
            }
            catch (Exception)
            {
                // Any exception, including runtime binding errors from the dynamic argument, is
                // swallowed here.
                return string.Empty;
            }
            return xmlResult;
        }

        public string ParseDemographicsToXml(string patientId, dynamic demographics, bool fileBackAsComment)
        {
            string xmlResult = string.Empty;
            if (demographics == null)
            {
                return xmlResult;
            }
            try
            {
                // A one-element array lets the single demographic code share the same XML path as
                // the answer codes.
                var snomedResults = new SnomedData[1];
                snomedResults[0] = PrepareDemographicCodeForFileBack(demographics, fileBackAsComment);
                xmlResult = ParseSnomedDataToXml(patientId, snomedResults);
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return xmlResult;
        }

        /// <summary>
        /// Builds the answer dump xml file for EMIS file back
        /// </summary>
        public string ParseSnomedDataToXml(string patientId, SnomedData[] snomedCodes)
        {
            return ParseToXml(patientId, GetDateTimeStrings(), snomedCodes, _mivabexUser);
        }
    }
}
