/*
 * Extends the shared Demographics base with patient fields for JSON. Consent values are strings
 * rather than booleans, while the patient status is an int, so it serializes as 0 when unset. The
 * SystmOne worker fills only ids, identity, contact and address fields, and leaves consent,
 * insurance and question data unset.
 */
using System.Text.Json.Serialization;

namespace PmsAdapters.Models;

public class PatientDemographics : Demographics
{
    [JsonPropertyName("request_id")]
    public string RequestId { get; set; }
    [JsonPropertyName("integration_patient_id")]
    public string IntegrationPatientId { get; set; }
    [JsonPropertyName("preferred_name")]
    public string PreferredName { get; set; }
    [JsonPropertyName("middle_name")]
    public string MiddleName { get; set; }
    [JsonPropertyName("street2")]
    public string Street2 { get; set; }
    [JsonPropertyName("integration_doctor_id")]
    public string IntegrationDoctorId { get; set; }
    [JsonPropertyName("insurance_no")]
    public string InsuranceNo { get; set; }
    [JsonPropertyName("insurance_expiry")]
    public string InsuranceExpiry { get; set; }
    [JsonPropertyName("contact_method")]
    public string ContactMethod { get; set; }
    [JsonPropertyName("consent_sms")]
    public string ConsentSms { get; set; }
    [JsonPropertyName("consent_email")]
    public string ConsentEmail { get; set; }
    [JsonPropertyName("integration_patient_status")] 
    public int IntegrationPatientStatus { get; set; }
    [JsonPropertyName("ct_questions")]
    public CTQuestions CTQuestions { get; set; }
}

/// <summary>
/// These are four yes/no flags under 'ct_questions', matching four of the HealthUpdate sections.
/// </summary>
public class CTQuestions
{
    [JsonPropertyName("asthma")]
    public bool Asthma { get; set; }
    [JsonPropertyName("smoking")]
    public bool Smoking { get; set; }
    [JsonPropertyName("diabetes")]
    public bool Diabetes { get; set; }
    [JsonPropertyName("alcohol")]
    public bool Alcohol { get; set; }
}
