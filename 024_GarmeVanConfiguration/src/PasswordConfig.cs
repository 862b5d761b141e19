/*
 * Groups password settings: whether local admin login is allowed, an escape key combination,
 * gestures, a secondary password and the password value itself.
 */
using GarmeVan.Common.Module;

namespace GarmeVan.Configuration
{
    
    public class PasswordConfig
    {
        public bool AllowLocalAdminLogin
        {
            get;
            set;
        }
        public AdminDialogKeyCombinationConfig EscapeKey
        {
            get;
            set;
        }
        public AdminDialogGestureConfig Gestures
        {
            get;
            set;
        }
        public SecondaryPasswordConfig SecondaryPassword
        {
            get;
            set;
        }
        /// <summary>
        /// Typed as object, so any kind of value can be stored here.
        /// </summary>
        public object Value
        {
            get;
            set;
        }
    }
}
