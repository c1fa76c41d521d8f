using DalviDex.AssistedLiving.Model;
using SharedCore.Storage.BaseSQLite.Model;
#if XAMARIN
using SQLite;
#endif

namespace DalviDex.AssistedLiving.Storage.SQLite.Model
{
    class SQLiteResource : SQLiteIdentifiableObject
    {
#region Constants
        internal const string TABLE_NAME = "Resources";
        internal const string COLUMN_FIRST_NAME = "FirstName";
        internal const string COLUMN_LAST_NAME = "LastName";
        internal const string COLUMN_NATIONAL_ID_NUMBER = "NationalIdNumber";
        internal const string COLUMN_LOGIN_NAME = "LoginName";
        internal const string COLUMN_PASSWORD_MODE = "PasswordMode";
        internal const string COLUMN_PASSWORD_SALT = "PasswordSalt";
        internal const string COLUMN_PASSWORD_VALUE = "PasswordValue";
        internal const string COLUMN_ASSISTANCE_SIGNING_METHOD = "AssistanceSigningMethod";
#endregion

#region Properties
        [Column(COLUMN_FIRST_NAME)][MaxLength(32)]
        public string Firstname { get; set; } = string.Empty;
        [Column(COLUMN_LAST_NAME)][MaxLength(32)]
        public string Lastname  { get; set; } = string.Empty;
        [Column(COLUMN_NATIONAL_ID_NUMBER)][MaxLength(32)]
        public string NationalIdNumber  { get; set; } = string.Empty;
        [Column(COLUMN_LOGIN_NAME)][MaxLength(32)]
        public string LoginName { get; set; } = string.Empty;
        [Column(COLUMN_PASSWORD_MODE)]
        public int PasswordMode { get; set; } = default;
        [Column(COLUMN_PASSWORD_SALT)][MaxLength(32)]
        public string PasswordSalt { get; set; } = string.Empty;
        [Column(COLUMN_PASSWORD_VALUE)][MaxLength(32)]
        public string PasswordValue { get; set; } = string.Empty;
        [Column(COLUMN_ASSISTANCE_SIGNING_METHOD)][MaxLength(32)]
        public SigningMethod AssistanceSigningMethod { get; set; } = default;
#endregion

#region Mapping
        public override bool MapFromModel(object modelObject)
        {
            if(!base.MapFromModel(modelObject)) return false;

            if(modelObject is Resource r)
            {
                this.Firstname              = r.Firstname;
                this.Lastname               = r.Lastname;
                this.NationalIdNumber       = r.NationalIdNumber;    
                this.LoginName              = r.LoginName;      
                this.PasswordMode           = r.PasswordMode;     
                this.PasswordSalt           = r.PasswordSalt;                 
                this.PasswordValue          = r.PasswordValue;
                this.AssistanceSigningMethod = r.AssistanceSigningMethod;

                return true;
            }
            return false;
        }
        public override bool MapToModel(object modelObject)
        {
            if(!base.MapToModel(modelObject)) return false;

            if(modelObject is Resource r)
            {
                r.Firstname                 = this.Firstname;
                r.Lastname                  = this.Lastname;
                r.NationalIdNumber          = this.NationalIdNumber;
                r.LoginName                 = this.LoginName;
                r.PasswordMode              = this.PasswordMode;         
                r.PasswordSalt              = this.PasswordSalt;        
                r.PasswordValue             = this.PasswordValue;     
                r.AssistanceSigningMethod   = this.AssistanceSigningMethod;
                return true;
            }
            return false;
        }
#endregion
    }
}
