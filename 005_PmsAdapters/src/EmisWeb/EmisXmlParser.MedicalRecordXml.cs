/*
 * Turns a list of SNOMED-coded entries for one patient into a MedicalRecord XML string.
 * GetDateTimeStrings reads the local clock and returns a (date, time) pair, and ParseToXml takes
 * that pair as dateTime. The record holds one consultation whose events all point, through RefIDs,
 * to the single Person in PeopleList and the single LocationType in LocationTypeList. Fresh GUIDs
 * are made on every call, so the same input never gives the same output twice.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using PmsAdapters;
using PmsAdapters.Models;

namespace PmsAdapters.EmisWeb
{
    partial class EmisXmlParser
    {
        /// <summary>
        /// Builds one MedicalRecord with a single Consultation holding one ConsultationElement per
        /// entry in snomedCodes. mivabexUser must have at least two items: [0] is the user RefID,
        /// [1] the person GUID; a shorter array throws. snomedCodes must not be null; an empty
        /// array gives an empty ElementList.
        /// </summary>
        private string ParseToXml(string patientId, Tuple<string, string> dateTime, SnomedData[] snomedCodes, string[] mivabexUser)
        {
            // The writer owns the document that every element below is appended to. Nothing is
            // read back out until InnerXml at the end.
            XmlWriter writer = new XmlWriter("1.0", "UTF-16", null);
            XmlElement content = writer.CreateAndAppendElement("MedicalRecord", null, writer.Document);
            // A null patientId still writes the attribute, as an empty value.
            writer.AttachAttribute("PatientID", patientId ?? "", content);
            XmlElement consultationList = writer.CreateAndAppendElement("ConsultationList", null, content);
            // AttachmentList is created here and nothing is ever added to it.
            writer.CreateAndAppendElement("AttachmentList", null, content);

            //Consultation (maps to Life line entry)
            //should only contain 1 element, however I have created the possibility to append more installed.
            XmlElement consultation = writer.CreateAndAppendElement("Consultation", null, consultationList);

            //first section
            writer.CreateAndAppendElement("RefID", dateTime.Item1+dateTime.Item2, consultation);
            // This GUID is generated per call, so it identifies only this generated consultation.
            writer.CreateAndAppendElement("GUID", Guid.NewGuid().ToString(), consultation);
            writer.CreateAndAppendElement("AssignedDate", dateTime.Item1, consultation);
            // The same fixed DatePart "4" is repeated on every event inside the loop.
            writer.CreateAndAppendElement("DatePart", "4", consultation);

            // The consultation's UserID, the OriginalAuthor and every event AuthorID all use
            // mivabexUser[0], which must match the Person RefID written to PeopleList.
            XmlElement userID = writer.CreateAndAppendElement("UserID", null, consultation);
            writer.CreateAndAppendElement("RefID", mivabexUser[0] ?? "", userID);

            XmlElement locationID = writer.CreateAndAppendElement("LocationTypeID", null, consultation);
            // This RefID "1" must match the LocationType RefID written into LocationTypeList near
            // the end, so change the two together.
            writer.CreateAndAppendElement("RefID", "1", locationID);

            XmlElement originAuthor = writer.CreateAndAppendElement("OriginalAuthor", null, consultation);
            XmlElement person = writer.CreateAndAppendElement("UserID", null, originAuthor);
            writer.CreateAndAppendElement("RefID", mivabexUser[0] ?? "", person);

            XmlElement elementList = writer.CreateAndAppendElement("ElementList", null, consultation);
            // Events are numbered 1, 2, 3 and so on, in snomedCodes order. For three codes the
            // events get RefIDs 1, 2 and 3.
            int refID = 1;
            foreach (SnomedData snomed in snomedCodes)
            {
                // The same scheme label is written under both Code and TermID.
                string scheme = "SNOMED";
                //Element (maps to narrative field (excluding problems.))
                XmlElement element = writer.CreateAndAppendElement("ConsultationElement", null, elementList);

                // Every ConsultationElement gets the same RefID, DisplayOrder and ProblemSection,
                // whatever its position. Only the Event RefID tells entries apart.
                writer.CreateAndAppendElement("RefID", "1", element);
                writer.CreateAndAppendElement("DisplayOrder", "0", element);
                writer.CreateAndAppendElement("ProblemSection", "0", element);

                //containers
                XmlElement header = writer.CreateAndAppendElement("Header", null, element);
                // Header is created before Event, so in the output each element lists Header
                // first.
                XmlElement eventContainer = writer.CreateAndAppendElement("Event", null, element);


                writer.CreateAndAppendElement("Term", snomed.Header ?? "", header);
                writer.CreateAndAppendElement("RefID", refID.ToString(), eventContainer);
                writer.CreateAndAppendElement("GUID", Guid.NewGuid().ToString(), eventContainer);

                writer.CreateAndAppendElement("AssignedDate", dateTime.Item1, eventContainer);
                writer.CreateAndAppendElement("DatePart", "4", eventContainer);
                // AssignedTime appears only on events. The consultation carries a date but no
                // time.
                writer.CreateAndAppendElement("AssignedTime", dateTime.Item2, eventContainer);

                XmlElement author = writer.CreateAndAppendElement("AuthorID", null, eventContainer);
                writer.CreateAndAppendElement("RefID", mivabexUser[0] ?? "", author);


                XmlElement originAuthor2 = writer.CreateAndAppendElement("OriginalAuthor", null, eventContainer);
                XmlElement user = writer.CreateAndAppendElement("UserID", null, originAuthor2);
                writer.CreateAndAppendElement("RefID", mivabexUser[0] ?? "", user);

                // Label and Description are passed without the ?? "" fallback that is used for
                // Header and Code.
                writer.CreateAndAppendElement("DisplayTerm", snomed.Label, eventContainer);
                writer.CreateAndAppendElement("DescriptiveText", snomed.Description, eventContainer);
                writer.CreateAndAppendElement("PolicyID", "-1", eventContainer);


                XmlElement code = writer.CreateAndAppendElement("Code", null, eventContainer);
                writer.CreateAndAppendElement("Value", snomed.Code ?? "", code);
                writer.CreateAndAppendElement("Scheme", scheme, code);
                // Both Term children carry the code string itself, not the Label.
                writer.CreateAndAppendElement("Term", snomed.Code ?? "", code);

                XmlElement termID = writer.CreateAndAppendElement("TermID", null, eventContainer);
                writer.CreateAndAppendElement("Value", snomed.Code ?? "", termID);
                writer.CreateAndAppendElement("Scheme", scheme, termID);
                writer.CreateAndAppendElement("Term", snomed.Code ?? "", termID);




                // NumericValue is added only when Value is non-null. Units is written alongside it
                // even if Units is null.
                if (snomed.Value != null)
                {
                    //Value numeric
                    XmlElement numeric = writer.CreateAndAppendElement("NumericValue", null, eventContainer);
                    writer.CreateAndAppendElement("Value", snomed.Value, numeric);
                    writer.CreateAndAppendElement("Units", snomed.Units, numeric);
                }


                // The comparison is exact and case-sensitive, so "problem" or a null Header gets
                // no Problem block.
                if (snomed.Header == "Problem")
                {
                    //problem section
                    XmlElement problem = writer.CreateAndAppendElement("Problem", null, eventContainer);
                    writer.CreateAndAppendElement("ProblemStatus", "1", problem);
                    writer.CreateAndAppendElement("GroupingStatus", "0", problem);
                    writer.CreateAndAppendElement("ProblemType", "1", problem);
                    writer.CreateAndAppendElement("Significance", "1", problem);
                    writer.CreateAndAppendElement("ExpectedDuration", "0", problem);
                }

                // Abnormal and EventType are written with the same values for every event.
                writer.CreateAndAppendElement("Abnormal", "0", eventContainer);
                writer.CreateAndAppendElement("EventType", "1", eventContainer);
                // The counter moves on only after the whole event has been written, so the next
                // element gets the next number.
                refID++;

            }

            // PeopleList comes after ConsultationList and AttachmentList inside MedicalRecord. Its
            // Person RefID is mivabexUser[0], which links back to every UserID and AuthorID above.
            XmlElement people = writer.CreateAndAppendElement("PeopleList", null, content);
            XmlElement person0 = writer.CreateAndAppendElement("Person", null, people);
            writer.CreateAndAppendElement("RefID", mivabexUser[0] ?? "", person0);
            // This is the only place mivabexUser[1] is read.
            writer.CreateAndAppendElement("GUID", mivabexUser[1] ?? "", person0);

            XmlElement locationTypes = writer.CreateAndAppendElement("LocationTypeList", null, content);
            XmlElement locationType = writer.CreateAndAppendElement("LocationType", null, locationTypes);
            writer.CreateAndAppendElement("RefID", "1", locationType);
            // A fixed GUID paired with RefID "1", matching the LocationTypeID used in the
            // consultation.
            writer.CreateAndAppendElement("GUID", "4a0d2118-2d5c-4817-9582-cb9131949932", locationType);
            writer.CreateAndAppendElement("Description", "Mivabex Arrive", locationType);

            // Returns the markup of the whole built document as a string.
            return writer.Document.InnerXml;


        }

        /// <summary>
        /// Uses local time, not UTC, with a 24-hour hour. Item1 feeds the AssignedDate fields,
        /// Item2 the AssignedTime fields, and the two are concatenated for the consultation RefID.
        /// </summary>
        private Tuple<string, string> GetDateTimeStrings()
        {
            var dateTimeNow = DateTime.Now;
            // The parts are joined with hyphens and have no leading zeros, so single-digit months
            // and days make a shorter string.
            var dateNow = dateTimeNow.Year.ToString() + "-" + dateTimeNow.Month.ToString() + "-" + dateTimeNow.Day.ToString();
            // No zero padding here either: at 9:07:05 the string is "9:7:5".
            var timeNow = dateTimeNow.Hour.ToString() + ":" + dateTimeNow.Minute.ToString() + ":" + dateTimeNow.Second.ToString();
            return new Tuple<string, string>(dateNow, timeNow);
        }

    }
}
