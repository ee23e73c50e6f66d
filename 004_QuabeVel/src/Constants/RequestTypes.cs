/*
 * Names the request type strings for incoming data and sorts a request into fetch or send. Each
 * check is an exact, case-sensitive match against a fixed set. SendSnomedFileBack is in neither
 * set, so both checks return false for it.
 */
using System;
using System.Linq;

namespace QuabeVel.Constants;

public static class RequestTypes
{
	#region IN - INCOMMING DATA to QuabeVel
	// Get
	public const string GetLocations = "locations";
	public const string GetPatients = "getpatients";
	public const string GetDoctors = "doctors";
	public const string GetAllAppointments = "allappointments";
	public const string GetAppointmentTypes = "appointmenttypes";

	//Send 
	public const string SendDemographics = "demographics";
	public const string SendCtQuestions = "ctquestions";
	public const string SendArrival = "arrival";

	public const string SendSnomedFileBack = "snomedupdate";
	#endregion

	public static bool IsFetchRequest(string request) => new[] { GetLocations, GetPatients, GetDoctors, GetAllAppointments, GetAppointmentTypes }.Contains(request);
	public static bool IsSendRequest(string request) => new[] { SendDemographics, SendCtQuestions, SendArrival }.Contains(request);
}
