/*
 * A person entity holding name parts, a national id, a signing method, and login data with stored
 * password value, salt and mode. Most setters are internal, so outside the assembly only
 * AssistanceSigningMethod can be changed.
 */
using System;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
    public class Resource : IdentifiableObject
    {
        public String Fullname
        {
            get
            {
                // Computed on every read as first and last name joined by one space; with an empty
                // last name "Ada" becomes "Ada ", and with both empty it is a single space.
                return $"{this.Firstname} {this.Lastname}";
            }
        }

        public String Firstname { get; internal set; } = String.Empty;
        public String Lastname { get; internal set; } = String.Empty;
        public String NationalIdNumber { get; internal set; } = String.Empty;

        // Signing method for assistance report (for caregiver)
        public SigningMethod AssistanceSigningMethod { get; set; }

        public String LoginName { get; internal set; } = String.Empty;

        /*
         * Store the password 
         */
        public String PasswordValue { get; internal set; } = String.Empty;
        public String PasswordSalt { get; internal set; } = String.Empty;
        internal int PasswordMode { get; set; }
        public Boolean MustChangePassword { get; internal set; }
    }

    public class ResourceCollection : IdentifiableObjectCollection<Resource>
    {
    }
}
