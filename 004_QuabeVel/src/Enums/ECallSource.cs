/*
 * Where a call came from; PlayerNotifier stamps Pms by default.
 */
namespace QuabeVel.Enums
{
    public enum ECallSource
    {
        Pms,
        MivabexConnect
    }
}
