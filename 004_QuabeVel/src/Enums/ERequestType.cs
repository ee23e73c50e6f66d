/*
 * Request kinds whose DisplayName text differs from the member name; Skip is zero.
 */
using Shared.Core.Extensions;

namespace QuabeVel.Enums
{
    public enum ERequestType
    {
        [DisplayName("notNow")]
        Skip = 0,
        [DisplayName("VCRisOnFire")]
        Error = 1,
        [DisplayName("whatsaVCRfineIllHelp")]
        Data = 2
    }
}
