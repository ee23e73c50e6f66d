using System.Runtime.InteropServices;

namespace EM_PACC;

/// <summary>
/// The EMIS API's COM class, created with new through its CoClass. Builds off Windows compile a
/// managed stand-in from stubs/ instead.
/// </summary>
[ComImport]
[Guid("B0480DEF-5E16-45EF-A752-6205078103D4")]
[CoClass(typeof(PatientAccessEMISWebV4_1Class))]
public interface PatientAccessEMISWebV4_1 : IPatientAccessEMISWebV4_1
{
}

[ComImport]
[Guid("B8AAC236-DD63-4F43-8058-0843B6F14E0B")]
[ClassInterface(ClassInterfaceType.None)]
public class PatientAccessEMISWebV4_1Class
{
}
