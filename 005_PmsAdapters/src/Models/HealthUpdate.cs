/*
 * Holds a patient health update that is read from JSON and passed to the SystmOne request
 * formatter. Each condition is its own object with a boolean state flag and optional extra values.
 * A missing object stays null, and missing int fields such as units or amount read as 0.
 */
using System.Text.Json.Serialization;

namespace PmsAdapters.Models;

public class HealthUpdate
{
    [JsonPropertyName("alcohol")]
    public CtAlcohol Alcohol { get; set; }

    [JsonPropertyName("smoking")]
    public CtSmoking Smoking { get; set; }

    [JsonPropertyName("asthma")]
    public CtAsthma Asthma { get; set; }

    [JsonPropertyName("carer")]
    public CtCarer Carer { get; set; }

    [JsonPropertyName("diabetes")]
    public CtDiabetes Diabetes { get; set; }
}

public class CtAlcohol
{
    [JsonPropertyName("alcohol_state")]
    public bool AlcoholState { get; set; }
    
    [JsonPropertyName("units")]
    public int AlcoholValue { get; set; }
}

public class CtSmoking
{
    [JsonPropertyName("smoking_state")]
    public bool SmokingState { get; set; }
    
    [JsonPropertyName("amount")]
    public int SmokingValue { get; set; }
    
    [JsonPropertyName("advice")]
    public bool SmokingAdvice { get; set; }
    
    [JsonPropertyName("exercise")]
    public string SmokingExercise { get; set; }
}

public class CtAsthma
{
    [JsonPropertyName("asthma_state")]
    public bool AsthmaState { get; set; }

    /// <summary>
    /// These are three separate yes/no answers kept alongside the overall asthma state.
    /// </summary>
    [JsonPropertyName("activities")]
    public bool AsthmaActivities { get; set; }

    [JsonPropertyName("sleep")]
    public bool AsthmaSleep { get; set; }

    [JsonPropertyName("day")]
    public bool AsthmaDay { get; set; }
}

public class CtCarer
{
    [JsonPropertyName("carer_state")]
    public bool CarerState { get; set; }
}

public class CtDiabetes
{
    [JsonPropertyName("diabetes_state")]
    public bool DiabetesState { get; set; }
    
    /// <summary>
    /// Weight is kept as text, unlike the integer alcohol units and smoking amount.
    /// </summary>
    [JsonPropertyName("weight")]
    public string DiabetesWeight { get; set; }
}
