/*
 * A user's stored profile; NovoService copies its fields into the registration and upload tables.
 */
using CyneZo.Framework.Mobile.Services;
using System;

namespace EvneTra.User
{
    public class User : IDataObject
    {
        public AuthenticationMode AuthenticationMode;

        public DateTime DateOfBirth;
        public string Email;
        public string FirstName;
        public Guid Id { get; set; }
        public bool IsVIP;
        public string KVNr;
        public string LastName;
        public string MobileNr;
        public string MobileNrVW;

        /// <summary>
        /// Only the optional fields are normalized, from null to an empty string; MobileNr and KVNr
        /// are left as they are.
        /// </summary>
        public void CheckOptionFields()
        {
            FirstName = string.IsNullOrEmpty(FirstName) ? string.Empty : FirstName;
            LastName = string.IsNullOrEmpty(LastName) ? string.Empty : LastName;
            Email = string.IsNullOrEmpty(Email) ? string.Empty : Email;
        }
    }
}
