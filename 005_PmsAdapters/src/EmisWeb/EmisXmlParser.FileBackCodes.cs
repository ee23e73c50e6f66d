using PmsAdapters.Models;
using PmsAdapters.Exceptions;
using System.Collections.Concurrent;
using System.Xml;
using PmsAdapters.SystmOne;

namespace PmsAdapters.EmisWeb;

internal partial class EmisXmlParser
{
    /// <summary>
    /// Prepares demographic information into a snomed code that can be filed back to PMS
    /// </summary>
    private SnomedData PrepareDemographicCodeForFileBack(dynamic demographics, bool fileBackAsComment)
    {
        // Members are bound at run time, so a demographics object lacking any of these properties
        // throws when its line is reached, not at compile time.
        string text = "Patient has updated their personal data at the kiosk.\n";
        // Only null skips a detail; an empty string still adds its label with no value. Each
        // detail goes on its own line, indented by one space.
        text += demographics.GpAddress != null ? $" GP address: {demographics.GpAddress}\n" : string.Empty;
        text += demographics.ResidentialAddress != null ? $" Residential address: {demographics.ResidentialAddress}\n" : string.Empty;
        text += demographics.Postcode != null ? $" Postcode: {demographics.Postcode}\n" : string.Empty;
        text += demographics.HomeTelephone != null ? $" Home telephone number: {demographics.HomeTelephone}\n" : string.Empty;
        text += demographics.MobileTelephone != null ? $" Mobile telephone number: {demographics.MobileTelephone}\n" : string.Empty;
        text += demographics.WorkTelephone != null ? $" Work telephone number: {demographics.WorkTelephone}\n" : string.Empty;
        text += demographics.Email != null ? $" Email Address: {demographics.Email}\n" : string.Empty;
        text += demographics.NextOfKin != null ? $" Next of Kin: {demographics.NextOfKin}\n" : string.Empty;
        // The built text goes in as a comment when the settings ask for one.
        return new SnomedData("37331000000100", "Arrive Demographic Update Notification:", text, fileBackAsComment ? "Comment" : null, null, null);
    }

    /// <summary>
    /// Turns health answers into one entry per answer that applies, with the codes and texts that
    /// the SystmOne request files for the same answers. The title before " - " is the label.
    /// </summary>
    private SnomedData[] PrepareCtCodesForFileBack(HealthUpdate healthUpdate, bool fileBackAsComment)
    {
        var request = new XmlDocument();
        request.LoadXml(new RequestXmlFormatter(null, null, null, null).UpdatePatientHealthDataRequestXml("0:NHS", healthUpdate));
        return request.GetElementsByTagName("ClinicalCode").Cast<XmlElement>()
            .Select(clinicalCode =>
            {
                var text = clinicalCode["FreeText"]!.InnerText;
                return new SnomedData(clinicalCode["Code"]!.GetAttribute("Code"), text.Split(" - ")[0], text,
                    fileBackAsComment ? "Comment" : null, null, null);
            })
            .ToArray();
    }
}
