/*
 * String names of the admin actions (configure, restart, update, rollback and status reporting),
 * shared as constants.
 */
namespace QuabeVel.Constants
{
    public static class AdminActions
    {
        public const string CONFIGURE = "configure";
        public const string RESTART = "restart";
        public const string UPDATE = "update";
        public const string ROLLBACK = "rollback";
        public const string REPORT_STATUSES = "report_statuses";
    }
}
