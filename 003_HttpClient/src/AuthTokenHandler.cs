using System;
using System.Text;
using System.Security.Cryptography;
using System.Text.Json;

namespace HttpClient
{
    public static class AuthTokenHandler
    {
        /// <summary>
        /// Header and payload are Base64url-encoded with "=" padding removed, and the HMAC is computed
        /// over that "header.payload" text using the UTF-8 bytes of secureToken as key.
        /// </summary>
        public static string GenerateJwtToken(string secureToken, string payload)
        {
            //Using Json Web Token(JWT), the Header {"alg": "HS256", "typ":"JWT"}
            string header = "{\"alg\": \"HS256\", \"typ\":\"JWT\"}";
            //Perform Base64url encoding for Header and Payload before signing them
            string encodedToken = (Convert.ToBase64String(Encoding.UTF8.GetBytes(header)).Replace("=", "")
                 + "." + Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).Replace("=", "")).Replace('/', '_').Replace('+', '-');

            //Encode the Token in bytes
            byte[] theBytes = Encoding.UTF8.GetBytes(encodedToken);
            //Generate the Signature via Hmac SHA256 Computation
            using HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secureToken));
            //Compute the Base64Encoded SHA256 token
            var signature = Convert.ToBase64String(hmac.ComputeHash(theBytes));

            //Perform Base64 encoding for Signature  
            //generate Secure JWT Token for Identity
            string secureJwt = encodedToken + "." + signature.Replace("=", "");
            //escape the signature's +,/ characters
            return secureJwt.Replace('/', '_').Replace('+', '-');
        }

        //parameter limit = 1800 is to set Time to Expire token in Seconds
        public static void CalculateExpiry(out long iat, out long exp, int limit = 1800)
        {
            // Both times are Unix seconds from this UTC epoch.
            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Convert.ToInt64 rounds the fractional seconds to the nearest whole second rather
            // than truncating.
            iat = Convert.ToInt64((DateTime.UtcNow - unixEpoch).TotalSeconds);
            // limit is not checked, so a negative limit gives exp earlier than iat; for example
            // iat 1000 with the default 1800 gives exp 2800.
            exp = iat + limit; // add extra limit Seconds
        }
    }
}
