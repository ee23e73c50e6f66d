/*
 * Builds the XML request strings sent to the clinical system's integration interface. Each request
 * method calls GenerateXmlWriter to get a new document whose ClientIntegrationRequest root already
 * holds the shared header. It then appends a FunctionParameters element shaped for its function
 * and returns the document's InnerXml. The API key, device values and request id are fixed when
 * the instance is built, so every request from one instance carries the same header values except
 * Function. Methods that work on one patient put that patient under an Identity element, as either
 * NhsNumber or PseudoNumber.
 */
namespace PmsAdapters.SystmOne
{
    using PmsAdapters.Contracts;
    using PmsAdapters.Models;
    using System;
    using System.Xml;

    internal class RequestXmlFormatter
    {
        private readonly string _apiKey;
        private readonly string _deviceId;
        private readonly string _deviceVersion;
        /// <summary>
        /// Written unchanged into the RequestUID of every request this instance builds, so two
        /// requests from the same formatter share one RequestUID.
        /// </summary>
        private readonly string _requestId;
        /// <summary>
        /// Sent as FunctionVersion in every header, whatever function is requested.
        /// </summary>
        private readonly string _functionVersion = "1.0";

        /// <summary>
        /// The values are stored as given, without checks, and are read only by GenerateXmlWriter.
        /// </summary>
        public RequestXmlFormatter(string apiKey, string deviceId, string deviceVersion, string requestId)
        {
            _apiKey = apiKey;
            _deviceId = deviceId;
            _deviceVersion = deviceVersion;
            _requestId = requestId;
        }

        /// <summary>
        /// Produces Identity plus a Filter holding an empty Demographics element. The healthcare
        /// number takes precedence, and the pseudo number is used only when the healthcare number
        /// is null or empty.
        /// </summary>
        internal string GetPatientRequestXml(string healthcareNumber, string pseudoNumber, string function = "GetPatientRecord")
        {
            GenerateXmlWriter(function, out IXmlWriter xmlWriter, out XmlNode root);

            var functionParameters = xmlWriter.CreateAndAppendElement("FunctionParameters", null, root);

            XmlElement identityNode = xmlWriter.CreateAndAppendElement("Identity", null, functionParameters);

            // For example, ("", "P1") gives PseudoNumber P1, while ("N1", "P1") gives NhsNumber N1
            // and leaves out P1.
            if (string.IsNullOrEmpty(healthcareNumber))
            {
                xmlWriter.CreateAndAppendElement("PseudoNumber", pseudoNumber, identityNode);
            }
            else
            {
                xmlWriter.CreateAndAppendElement("NhsNumber", healthcareNumber, identityNode);
            }

            var filterNode = xmlWriter.CreateAndAppendElement("Filter", null, functionParameters);

            xmlWriter.CreateAndAppendElement("Demographics", null, filterNode);

            return xmlWriter.Document.InnerXml;
        }

        /// <summary>
        /// Sends the header only, with no FunctionParameters, so the root returned by
        /// GenerateXmlWriter is discarded.
        /// </summary>
        internal string GetOrganisationRequestXml(string function = "GetOrganisationMetaData")
        {
            GenerateXmlWriter(function, out IXmlWriter xmlWriter, out XmlNode _);

            return xmlWriter.Document.InnerXml;
        }

        /// <summary>
        /// Puts both dates directly under FunctionParameters. Nothing checks that minimum comes
        /// before maximum.
        /// </summary>
        internal string GetBookedAppointmentsRequestXml(DateTime minimum, DateTime maximum, string function = "GetDiary")
        {
            GenerateXmlWriter(function, out IXmlWriter xmlWriter, out XmlNode root);

            var functionParameters = xmlWriter.CreateAndAppendElement("FunctionParameters", null, root);

            // Only the date part is sent, so any time of day on minimum or maximum is dropped.
            xmlWriter.CreateAndAppendElement("MinDateTime", minimum.ToString("yyyy-MM-dd"), functionParameters);
            xmlWriter.CreateAndAppendElement("MaxDateTime", maximum.ToString("yyyy-MM-dd"), functionParameters);

            return xmlWriter.Document.InnerXml;
        }

        /// <summary>
        /// Expects patientId as "value:scheme". For "123:NHS", the split gives ["123", "NHS"] and
        /// NhsNumber 123 is written. The scheme match is case-sensitive, so "nhs" matches neither
        /// branch and Identity is left empty. Text after a second colon is ignored.
        /// </summary>
        internal string GetArriveAppointmentRequestXml(string patientId, string appointmentId, string function = "UpdatePatientRecord")
        {
            GenerateXmlWriter(function, out IXmlWriter xmlWriter, out XmlNode root);

            var functionParameters = xmlWriter.CreateAndAppendElement("FunctionParameters", null, root);

            XmlElement identityNode = xmlWriter.CreateAndAppendElement("Identity", null, functionParameters);
            // With no colon, the split has one element and split[1] throws
            // IndexOutOfRangeException. The same parsing is repeated in each method below that
            // takes a patientId.
            var split = patientId.Split(':');

            if (split[1].Equals("NHS"))
            {
                xmlWriter.CreateAndAppendElement("NhsNumber", split[0], identityNode);
            }
            else if (split[1].Equals("PN"))
            {
                xmlWriter.CreateAndAppendElement("PseudoNumber", split[0], identityNode);
            }

            // The Appointment is nested under NonClinical. Apart from the default function, only
            // the Status text separates this request from the cancel request.
            var nonClinicalNode = xmlWriter.CreateAndAppendElement("NonClinical", null, functionParameters);

            var appointmentNode = xmlWriter.CreateAndAppendElement("Appointment", null, nonClinicalNode);

            xmlWriter.CreateAndAppendElement("AppointmentUID", appointmentId, appointmentNode);
            xmlWriter.CreateAndAppendElement("Status", "Arrived", appointmentNode);

            return xmlWriter.Document.InnerXml;
        }

        /// <summary>
        /// Builds the same Identity/NonClinical/Appointment shape as
        /// GetArriveAppointmentRequestXml, with Status set to "Cancelled by Patient".
        /// </summary>
        internal string CancelAppointmentRequestXml(string patientId, string appointmentId, string function = "UpdatePatientRecord")
        {
            GenerateXmlWriter(function, out IXmlWriter xmlWriter, out XmlNode root);

            var functionParameters = xmlWriter.CreateAndAppendElement("FunctionParameters", null, root);

            XmlElement identityNode = xmlWriter.CreateAndAppendElement("Identity", null, functionParameters);
            var split = patientId.Split(':');

            if (split[1].Equals("NHS"))
            {
                xmlWriter.CreateAndAppendElement("NhsNumber", split[0], identityNode);
            }
            else if (split[1].Equals("PN"))
            {
                xmlWriter.CreateAndAppendElement("PseudoNumber", split[0], identityNode);
            }

            var nonClinicalNode = xmlWriter.CreateAndAppendElement("NonClinical", null, functionParameters);

            var appointmentNode = xmlWriter.CreateAndAppendElement("Appointment", null, nonClinicalNode);

            xmlWriter.CreateAndAppendElement("AppointmentUID", appointmentId, appointmentNode);
            xmlWriter.CreateAndAppendElement("Status", "Cancelled by Patient", appointmentNode);

            return xmlWriter.Document.InnerXml;
        }

        /// <summary>
        /// Always appends a Demographics element, even when no field is set. Each part is added
        /// only when it has a value, so empty fields are left out rather than sent blank. A null
        /// demographics throws NullReferenceException at the address check.
        /// </summary>
        internal string UpdatePatientDemographicsRequestXml(string patientId, DemographicsUpdate demographics, string function = "UpdatePatientRecord")
        {
            GenerateXmlWriter(function, out IXmlWriter xmlWriter, out XmlNode root);

            var functionParameters = xmlWriter.CreateAndAppendElement("FunctionParameters", null, root);

            XmlElement identityNode = xmlWriter.CreateAndAppendElement("Identity", null, functionParameters);
            var split = patientId.Split(':');

            if (split[1].Equals("NHS"))
            {
                xmlWriter.CreateAndAppendElement("NhsNumber", split[0], identityNode);
            }
            else if (split[1].Equals("PN"))
            {
                xmlWriter.CreateAndAppendElement("PseudoNumber", split[0], identityNode);
            }

            var demographicsNode = xmlWriter.CreateAndAppendElement("Demographics", null, functionParameters);

            // The Address block is written when any one of the four parts is non-empty. All four
            // parts are then written, and missing ones are filled with "Unspecified". For example,
            // a postcode alone gives HouseNumber, Road and Town as "Unspecified".
            if (!string.IsNullOrEmpty(demographics.HouseNumber) ||
                !string.IsNullOrEmpty(demographics.Road) ||
                !string.IsNullOrEmpty(demographics.Postcode) ||
                !string.IsNullOrEmpty(demographics.Town))
            {
                var addressNode = xmlWriter.CreateAndAppendElement("Address", null, demographicsNode);

                xmlWriter.CreateAndAppendElement("HouseNumber", string.IsNullOrEmpty(demographics.HouseNumber) ? "Unspecified" : demographics.HouseNumber, addressNode);
                xmlWriter.CreateAndAppendElement("Road", string.IsNullOrEmpty(demographics.Road) ? "Unspecified" : demographics.Road, addressNode);
                xmlWriter.CreateAndAppendElement("Postcode", string.IsNullOrEmpty(demographics.Postcode) ? "Unspecified" : demographics.Postcode, addressNode);
                xmlWriter.CreateAndAppendElement("Town", string.IsNullOrEmpty(demographics.Town) ? "Unspecified" : demographics.Town, addressNode);
            }
            // The telephone and email elements are independent of one another and of the Address
            // block.
            if (!string.IsNullOrEmpty(demographics.HomeTelephone))
            {
                xmlWriter.CreateAndAppendElement("HomeTelephone", demographics.HomeTelephone, demographicsNode);
            }

            if (!string.IsNullOrEmpty(demographics.WorkTelephone))
            {
                xmlWriter.CreateAndAppendElement("WorkTelephone", demographics.WorkTelephone, demographicsNode);
            }

            if (!string.IsNullOrEmpty(demographics.MobileTelephone))
            {
                xmlWriter.CreateAndAppendElement("MobileTelephone", demographics.MobileTelephone, demographicsNode);
            }

            if (!string.IsNullOrEmpty(demographics.Email))
            {
                // Email is written under the element name EmailAddress, not Email.
                xmlWriter.CreateAndAppendElement("EmailAddress", demographics.Email, demographicsNode);
            }
            

            return xmlWriter.Document.InnerXml;
        }

        /// <summary>
        /// Appends one ClinicalCode under a single Clinical/Event for each condition that matches.
        /// Each has a Code child with Scheme="Snomed" and Code attributes, plus a FreeText sibling.
        /// The order is fixed: asthma sleep, day and activities, smoker state, smoking band,
        /// advice, exercise, diabetes, weight, alcohol state, then alcohol band. A null sub-object
        /// counts as not matched, because ?. and ?? turn it into false or null. A null healthUpdate
        /// throws NullReferenceException.
        /// </summary>
        internal string UpdatePatientHealthDataRequestXml(string patientId, HealthUpdate healthUpdate, string function = "UpdatePatientRecord")
        {
            GenerateXmlWriter(function, out IXmlWriter xmlWriter, out XmlNode root);

            var functionParameters = xmlWriter.CreateAndAppendElement("FunctionParameters", null, root);

            XmlElement identityNode = xmlWriter.CreateAndAppendElement("Identity", null, functionParameters);
            var split = patientId.Split(':');

            if (split[1].Equals("NHS"))
            {
                xmlWriter.CreateAndAppendElement("NhsNumber", split[0], identityNode);
            }
            else if (split[1].Equals("PN"))
            {
                xmlWriter.CreateAndAppendElement("PseudoNumber", split[0], identityNode);
            }

            var clinicalNode = xmlWriter.CreateAndAppendElement("Clinical", null, functionParameters);

            var eventNode = xmlWriter.CreateAndAppendElement("Event", null, clinicalNode);

            // Each of the three asthma entries needs AsthmaState true as well as its own flag.
            // When AsthmaState is false or null, the sub-flags add nothing.
            if (healthUpdate.Asthma?.AsthmaState ?? false)
            {
                if (healthUpdate.Asthma?.AsthmaSleep ?? false)
                {
                    var snomedClinicalCode = xmlWriter.CreateAndAppendElement("ClinicalCode", null, eventNode);
                    var codeElement = xmlWriter.CreateAndAppendElement("Code", null, snomedClinicalCode);
                    xmlWriter.AttachAttribute("Scheme", "Snomed", codeElement);
                    xmlWriter.AttachAttribute("Code", "170631002", codeElement);
                    xmlWriter.CreateAndAppendElement("FreeText", "Asthmatic patient - The patient has issues sleeping because of asthma. (Arrive SNOMED)", snomedClinicalCode);
                }
            }

            if (healthUpdate.Asthma?.AsthmaState ?? false)
            {
                if (healthUpdate.Asthma?.AsthmaDay ?? false)
                {
                    var snomedClinicalCode1 = xmlWriter.CreateAndAppendElement("ClinicalCode", null, eventNode);
                    var codeElement = xmlWriter.CreateAndAppendElement("Code", null, snomedClinicalCode1);
                    xmlWriter.AttachAttribute("Scheme", "Snomed", codeElement);
                    xmlWriter.AttachAttribute("Code", "370204008", codeElement);
                    xmlWriter.CreateAndAppendElement("FreeText", "Asthmatic patient - The patient has issues during the day because of asthma. (Arrive SNOMED)", snomedClinicalCode1);
                }

            }

            if (healthUpdate.Asthma?.AsthmaState ?? false)
            {
                if (healthUpdate.Asthma?.AsthmaActivities ?? false)
                {
                    var snomedClinicalCode2 = xmlWriter.CreateAndAppendElement("ClinicalCode", null, eventNode);
                    var codeElement = xmlWriter.CreateAndAppendElement("Code", null, snomedClinicalCode2);
                    xmlWriter.AttachAttribute("Scheme", "Snomed", codeElement);
                    xmlWriter.AttachAttribute("Code", "170637003", codeElement);
                    xmlWriter.CreateAndAppendElement("FreeText", "Asthmatic patient - The patient has issues performing day-to-day activities because of asthma. (Arrive SNOMED)", snomedClinicalCode2);
                }
               
            }


            // This entry depends only on SmokingState, so it can appear together with the band
            // entry chosen from SmokingValue.
            if (healthUpdate.Smoking?.SmokingState ?? false)
            {
                var snomedClinicalCode = xmlWriter.CreateAndAppendElement("ClinicalCode", null, eventNode);
                var codeElement = xmlWriter.CreateAndAppendElement("Code", null, snomedClinicalCode);
                xmlWriter.AttachAttribute("Scheme", "Snomed", codeElement);
                xmlWriter.AttachAttribute("Code", "77176002", codeElement);
                xmlWriter.CreateAndAppendElement("FreeText", "Current Smoker - The patient is currently a smoker. (Arrive SNOMED)", snomedClinicalCode);
            }

            // Empty strings mean that no band matched, and the first branch that matches wins. For
            // example, a SmokingValue of 15 fails the first two tests and passes ">= 10 && < 20",
            // so code 160604004 is chosen. A null Smoking, or a value of 0 or less, makes every
            // comparison false, so no band entry is added.
            var clinicalCode = "";
            var freeText = "";

            if (healthUpdate.Smoking?.SmokingValue == 1)
            {
                clinicalCode = "266920004";
                freeText = "Trivial Smoker - The patient smokes 1 cigarette a day (Arrive SNOMED)";
            }
            else if (healthUpdate.Smoking?.SmokingValue > 1 && healthUpdate.Smoking?.SmokingValue < 10)
            {
                clinicalCode = "160603005";
                freeText = "Light Smoker - The patient smokes 1 to 9 cigarettes a day (Arrive SNOMED)";
            }
            else if (healthUpdate.Smoking?.SmokingValue >= 10 && healthUpdate.Smoking?.SmokingValue < 20)
            {
                clinicalCode = "160604004";
                freeText = "Moderate Smoker - The patient smokes 10 to 19 cigarettes a day (Arrive SNOMED)";
            }
            else if (healthUpdate.Smoking?.SmokingValue >= 20 && healthUpdate.Smoking?.SmokingValue < 40)
            {
                clinicalCode = "160605003";
                freeText = "Heavy Smoker - The patient smokes 20 to 39 cigarettes a day (Arrive SNOMED)";
            }
            else if (healthUpdate.Smoking?.SmokingValue >= 40)
            {
                clinicalCode = "160606002";
                freeText = "Very Heavy Smoker - The patient smokes 40+ cigarettes a day (Arrive SNOMED)";
            }

            // Written only when one of the branches above set a code.
            if (!string.IsNullOrEmpty(clinicalCode))
            {
                var snomedClinicalCode = xmlWriter.CreateAndAppendElement("ClinicalCode", null, eventNode);
                var codeElement = xmlWriter.CreateAndAppendElement("Code", null, snomedClinicalCode);
                xmlWriter.AttachAttribute("Scheme", "Snomed", codeElement);
                xmlWriter.AttachAttribute("Code", clinicalCode, codeElement);
                xmlWriter.CreateAndAppendElement("FreeText", freeText, snomedClinicalCode);
            }

            if (healthUpdate.Smoking?.SmokingAdvice ?? false)
            {
                var snomedClinicalCode = xmlWriter.CreateAndAppendElement("ClinicalCode", null, eventNode);
                var codeElement = xmlWriter.CreateAndAppendElement("Code", null, snomedClinicalCode);
                xmlWriter.AttachAttribute("Scheme", "Snomed", codeElement);
                xmlWriter.AttachAttribute("Code", "225323000", codeElement);
                xmlWriter.CreateAndAppendElement("FreeText", "Smoking cessation advice - The patient needs advice stoping smoking. (Arrive SNOMED)", snomedClinicalCode);
            }

            // SmokingExercise is read below without ?. because this check fails whenever Smoking
            // is null. The text is placed verbatim inside the FreeText.
            if (!string.IsNullOrEmpty(healthUpdate.Smoking?.SmokingExercise))
            {
                var snomedClinicalCode = xmlWriter.CreateAndAppendElement("ClinicalCode", null, eventNode);
                var codeElement = xmlWriter.CreateAndAppendElement("Code", null, snomedClinicalCode);
                xmlWriter.AttachAttribute("Scheme", "Snomed", codeElement);
                xmlWriter.AttachAttribute("Code", "183302000", codeElement);
                xmlWriter.CreateAndAppendElement("FreeText", "Patient Exercises - Patient Exercise comment: " + healthUpdate.Smoking.SmokingExercise + " (Arrive SNOMED)", snomedClinicalCode);
            }

            if (healthUpdate.Diabetes?.DiabetesState ?? false)
            {
                var snomedClinicalCode2 = xmlWriter.CreateAndAppendElement("ClinicalCode", null, eventNode);
                var codeElement = xmlWriter.CreateAndAppendElement("Code", null, snomedClinicalCode2);
                xmlWriter.AttachAttribute("Scheme", "Snomed", codeElement);
                xmlWriter.AttachAttribute("Code", "73211009", codeElement);
                xmlWriter.CreateAndAppendElement("FreeText", "Diabetes State - Patient is diabetic. (Arrive SNOMED)", snomedClinicalCode2);
            }

            // The DiabetesWeight string goes into the FreeText as given. It is not parsed or
            // checked as a number.
            if (!string.IsNullOrEmpty(healthUpdate.Diabetes?.DiabetesWeight))
            {
                var snomedClinicalCode = xmlWriter.CreateAndAppendElement("ClinicalCode", null, eventNode);
                var codeElement = xmlWriter.CreateAndAppendElement("Code", null, snomedClinicalCode);
                xmlWriter.AttachAttribute("Scheme", "Snomed", codeElement);
                xmlWriter.AttachAttribute("Code", "107647005", codeElement);
                xmlWriter.CreateAndAppendElement("FreeText", "Patient Weight - Patient is: " + healthUpdate.Diabetes.DiabetesWeight + " (Arrive SNOMED)", snomedClinicalCode);
            }

            if (healthUpdate.Alcohol?.AlcoholState ?? false)
            {
                var snomedClinicalCode2 = xmlWriter.CreateAndAppendElement("ClinicalCode", null, eventNode);
                var codeElement = xmlWriter.CreateAndAppendElement("Code", null, snomedClinicalCode2);
                xmlWriter.AttachAttribute("Scheme", "Snomed", codeElement);
                xmlWriter.AttachAttribute("Code", "219006", codeElement);
                xmlWriter.CreateAndAppendElement("FreeText", "Alcohol State - Patient drinks alcohol. (Arrive SNOMED)", snomedClinicalCode2);
            }

            // Alcohol bands are chosen the same way as smoking bands. A value of 5 passes ">= 3 &&
            // < 7" and gives 160576006, a value of 10 reaches the last branch, and a null Alcohol
            // or a value of 0 or less adds nothing.
            var clinicalCodeAlcohol = "";
            var freeTextAlcohol = "";

            if (healthUpdate.Alcohol?.AlcoholValue == 1)
            {
                clinicalCodeAlcohol = "266917007";
                freeTextAlcohol = "Trivial Drinker - The patient drinks 1 unit a day (Arrive SNOMED)";
            }
            else if (healthUpdate.Alcohol?.AlcoholValue > 1 && healthUpdate.Alcohol?.AlcoholValue < 3)
            {
                clinicalCodeAlcohol = "160575005";
                freeTextAlcohol = "Light Drinker - The patient drinks 1 to 2 units a day (Arrive SNOMED)";
            }
            else if (healthUpdate.Alcohol?.AlcoholValue >= 3 && healthUpdate.Alcohol?.AlcoholValue < 7)
            {
                clinicalCodeAlcohol = "160576006";
                freeTextAlcohol = "Moderate Drinker - The patient drinks 2 to 6 units a day (Arrive SNOMED)";
            }
            else if (healthUpdate.Alcohol?.AlcoholValue >= 7 && healthUpdate.Alcohol?.AlcoholValue < 10)
            {
                clinicalCodeAlcohol = "160577002";
                freeTextAlcohol = "Heavy Drinker - The patient drinks 7 to 9 units a day (Arrive SNOMED)";
            }
            else if (healthUpdate.Alcohol?.AlcoholValue >=10)
            {
                clinicalCodeAlcohol = "160578007";
                freeTextAlcohol = "Very Heavy Drinker - The patient drinks more than 10 units a day (Arrive SNOMED)";
            }

            if (!string.IsNullOrEmpty(clinicalCodeAlcohol))
            {
                var snomedClinicalCode = xmlWriter.CreateAndAppendElement("ClinicalCode", null, eventNode);
                var codeElement = xmlWriter.CreateAndAppendElement("Code", null, snomedClinicalCode);
                xmlWriter.AttachAttribute("Scheme", "Snomed", codeElement);
                xmlWriter.AttachAttribute("Code", clinicalCodeAlcohol, codeElement);
                xmlWriter.CreateAndAppendElement("FreeText", freeTextAlcohol, snomedClinicalCode);
            }

            return xmlWriter.Document.InnerXml;
        }

        /// <summary>
        /// Appends one ClinicalCode for each array entry, in array order, taking Code and
        /// Description as given. An empty array leaves Event empty, and a null array throws
        /// NullReferenceException when the foreach starts.
        /// </summary>
        internal string SendSnomedDataRequestXml(string patientId, SnomedData[] snomedData, string function = "UpdatePatientRecord")
        {
            GenerateXmlWriter(function, out IXmlWriter xmlWriter, out XmlNode root);

            var functionParameters = xmlWriter.CreateAndAppendElement("FunctionParameters", null, root);

            XmlElement identityNode = xmlWriter.CreateAndAppendElement("Identity", null, functionParameters);
            var split = patientId.Split(':');

            if (split[1].Equals("NHS"))
            {
                xmlWriter.CreateAndAppendElement("NhsNumber", split[0], identityNode);
            }
            else if (split[1].Equals("PN"))
            {
                xmlWriter.CreateAndAppendElement("PseudoNumber", split[0], identityNode);
            }

            var clinicalNode = xmlWriter.CreateAndAppendElement("Clinical", null, functionParameters);

            var eventNode = xmlWriter.CreateAndAppendElement("Event", null, clinicalNode);

            foreach (var data in snomedData)
            {
                var snomedClinicalCode = xmlWriter.CreateAndAppendElement("ClinicalCode", null, eventNode);
                var codeElement = xmlWriter.CreateAndAppendElement("Code", null, snomedClinicalCode);
                xmlWriter.AttachAttribute("Scheme", "Snomed", codeElement);
                xmlWriter.AttachAttribute("Code", data.Code, codeElement);
                xmlWriter.CreateAndAppendElement("FreeText", data.Description, snomedClinicalCode);
            }


            return xmlWriter.Document.InnerXml;
        }

        /// <summary>
        /// Creates a new writer and document on every call, so no two requests share nodes. The
        /// header elements are appended in a fixed order, and root is returned so callers can add
        /// FunctionParameters as the last child, after the header.
        /// </summary>
        private void GenerateXmlWriter(string function, out IXmlWriter xmlWriter, out XmlNode root)
        {
            xmlWriter = new PmsAdapters.XmlWriter("1.0", "UTF-8", null);
            root = xmlWriter.CreateAndAppendElement("ClientIntegrationRequest", null, xmlWriter.Document);

            xmlWriter.CreateAndAppendElement("APIKey", _apiKey, root);
            xmlWriter.CreateAndAppendElement("DeviceID", _deviceId, root);
            xmlWriter.CreateAndAppendElement("DeviceVersion", _deviceVersion, root);
            xmlWriter.CreateAndAppendElement("RequestUID", _requestId, root);
            xmlWriter.CreateAndAppendElement("Function", function, root);
            xmlWriter.CreateAndAppendElement("FunctionVersion", _functionVersion, root);
            // Appended with null content, unlike the Codes element after it, which always carries
            // "Snomed".
            xmlWriter.CreateAndAppendElement("OutputScheme", null, root);
            xmlWriter.CreateAndAppendElement("Codes", "Snomed", root);
        }
    }
}
