/*
 * Immutable holder for a connection's address, database, credentials and supplier details, all set
 * once in the constructor; uci and volumeGroup default to empty.
 */
namespace JalteZa.Models
{
    public class EmisAuth
    {
        public string Ip { get; }

        public string Db { get; }

        public string Username { get; }

        public string Password { get; }

        public string SupplierId { get; }

        public string Uci { get; }

        public string VolumeGroup { get; }

        public EmisAuth(string ip, string db, string username, string password, string supplierId, string uci = "", string volumeGroup = "")
        {
            Ip = ip;
            Db = db;
            Username = username;
            Password = password;
            SupplierId = supplierId;
            Uci = uci;
            VolumeGroup = volumeGroup;
        }

        /// <summary>
        /// The password is masked, and Uci and VolumeGroup are left out of the text.
        /// </summary>
        public override string ToString()
        {
            return $"IP: {Ip} - DB: {Db} - Username: {Username} - Password: *** - Supplier ID: {SupplierId}";
        }
    }
}
