/*
 * Binds to an existing COM component's patient access interface so that managed code can call it
 * directly. Each method takes its strings as BSTRs and returns an object. Results come back
 * through out parameters, and every method has an error and an outcome out parameter beside any
 * data it returns. The gap members hold vtable positions for methods not declared here, so each
 * declared method reaches its proper slot. Logon and InitializeWithID hand back a sessionID
 * through an out parameter, and every other declared method takes a sessionID as input.
 */
using System.Runtime.InteropServices;

namespace EM_PACC;

/// <summary>
/// The Guid must match the component's interface ID, and ComImport makes the runtime obtain the
/// object from COM instead of any managed implementation.
/// </summary>
[ComImport]
[Guid("B0480DEF-5E16-45EF-A752-6205078103D4")]
public interface IPatientAccessEMISWebV4_1
{
    [DispId(2)]
    object Logon([In, MarshalAs(UnmanagedType.BStr)] string loginID, [In, MarshalAs(UnmanagedType.BStr)] string userName, [In, MarshalAs(UnmanagedType.BStr)] string password, [MarshalAs(UnmanagedType.Struct)] out object sessionID, [MarshalAs(UnmanagedType.Struct)] out object error, [MarshalAs(UnmanagedType.Struct)] out object outcome);
    /// <summary>
    /// Reserves seven vtable slots, because the runtime treats members named this way as gaps.
    /// Removing, renaming or reordering any gap or method moves every call below it onto the wrong
    /// slot.
    /// </summary>
    void _VtblGap1_7();
    [DispId(9)]
    object GetMedicalRecord([In, MarshalAs(UnmanagedType.BStr)] string sessionID, [In] int number, [MarshalAs(UnmanagedType.Struct)] out object MedicalRecord, [MarshalAs(UnmanagedType.Struct)] out object error, [MarshalAs(UnmanagedType.Struct)] out object outcome);
    [DispId(10)]
    object GetOrganisation([In, MarshalAs(UnmanagedType.BStr)] string sessionID, [MarshalAs(UnmanagedType.Struct)] out object organisation, [MarshalAs(UnmanagedType.Struct)] out object error, [MarshalAs(UnmanagedType.Struct)] out object outcome);
    /// <summary>
    /// Files XML for a patient, with an attachment path. Unlike the getters it has no data out
    /// parameter, only error and outcome.
    /// </summary>
    [DispId(11)]
    object FileRecord([In, MarshalAs(UnmanagedType.BStr)] string sessionID, [In, MarshalAs(UnmanagedType.BStr)] string accessPassword, [In, MarshalAs(UnmanagedType.BStr)] string patientID, [In, MarshalAs(UnmanagedType.BStr)] string xml, [In, MarshalAs(UnmanagedType.BStr)] string attachmentPath, [MarshalAs(UnmanagedType.Struct)] out object error, [MarshalAs(UnmanagedType.Struct)] out object outcome);
    void _VtblGap2_3();
    /// <summary>
    /// The status argument is a plain int, and EmisWebSetAppointmentStatus lists values for it.
    /// </summary>
    [DispId(15)]
    object SetAppointmentStatus([In, MarshalAs(UnmanagedType.BStr)] string sessionID, [In] int appointmentID, [In] int status, [MarshalAs(UnmanagedType.Struct)] out object error, [MarshalAs(UnmanagedType.Struct)] out object outcome);
    void _VtblGap3_1();
    [DispId(17)]
    object GetBookedPatients([In, MarshalAs(UnmanagedType.BStr)] string sessionID, [In] int within, [In] int before, [MarshalAs(UnmanagedType.Struct)] out object booked, [MarshalAs(UnmanagedType.Struct)] out object error, [MarshalAs(UnmanagedType.Struct)] out object outcome);
    void _VtblGap4_4();
    /// <summary>
    /// Returns the sessionID as its last out parameter, after the database, product, version and
    /// login details.
    /// </summary>
    [DispId(21)]
    object InitializeWithID([In] int applicationType, [In, MarshalAs(UnmanagedType.BStr)] string address, [In, MarshalAs(UnmanagedType.BStr)] string uci, [In, MarshalAs(UnmanagedType.BStr)] string volumeGroup, [In, MarshalAs(UnmanagedType.BStr)] string databaseName, [In, MarshalAs(UnmanagedType.BStr)] string SupplierID, [MarshalAs(UnmanagedType.Struct)] out object CDB, [MarshalAs(UnmanagedType.Struct)] out object productName, [MarshalAs(UnmanagedType.Struct)] out object version, [MarshalAs(UnmanagedType.Struct)] out object loginID, [MarshalAs(UnmanagedType.Struct)] out object error, [MarshalAs(UnmanagedType.Struct)] out object outcome, [MarshalAs(UnmanagedType.Struct)] out object sessionID);
    void _VtblGap5_2();
    [DispId(24)]
    object GetArrived([In, MarshalAs(UnmanagedType.BStr)] string sessionID, [In] int within, [In] int before, [In] int appsite, [MarshalAs(UnmanagedType.Struct)] out object arrived, [MarshalAs(UnmanagedType.Struct)] out object error, [MarshalAs(UnmanagedType.Struct)] out object outcome);
    void _VtblGap6_5();
    [DispId(30)]
    object GetAppointmentSessions([In, MarshalAs(UnmanagedType.BStr)] string sessionID, [In] int appsite, [In, MarshalAs(UnmanagedType.BStr)] string slotType, [In, MarshalAs(UnmanagedType.BStr)] string startDate, [In, MarshalAs(UnmanagedType.BStr)] string endDate, [MarshalAs(UnmanagedType.Struct)] out object vAppointmentSessions, [MarshalAs(UnmanagedType.Struct)] out object vError, [MarshalAs(UnmanagedType.Struct)] out object outcome);
    void _VtblGap7_8();
    [DispId(39)]
    object GetSlotsForSessionV2([In, MarshalAs(UnmanagedType.BStr)] string sessionID, [In] int appointmentSessionID, [MarshalAs(UnmanagedType.Struct)] out object vSlotsForSession, [MarshalAs(UnmanagedType.Struct)] out object vError, [MarshalAs(UnmanagedType.Struct)] out object outcome);
}
