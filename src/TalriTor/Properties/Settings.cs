namespace TalriTor.Properties
{
    /// <summary>
    /// User settings of the TalriTor tools (window sill dimensions, catalogue import).
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so reads and writes through it are thread-safe. Every
        /// caller shares this one instance.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Values changed through Default outlast the session only after Save is called.
        /// User-scoped values are stored per Windows user.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Window and door heights are written below the plan dimensions.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WindowSill
        {
            get
            {
                // Unboxed from the stored value. The default text "False" is converted to bool
                // when the setting is first read.
                return ((bool)(this["WindowSill"]));
            }
            set
            {
                this["WindowSill"] = value;
            }
        }

        /// <summary>
        /// Name of the window parameter holding the height; empty = the built-in height.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WinHeightParam
        {
            get
            {
                // The default is an empty string rather than null, so callers can test for empty
                // without a null check.
                return ((string)(this["WinHeightParam"]));
            }
            set
            {
                this["WinHeightParam"] = value;
            }
        }

        /// <summary>
        /// Name of the door parameter holding the height; empty = the built-in height.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DoorHeightParam
        {
            get
            {
                return ((string)(this["DoorHeightParam"]));
            }
            set
            {
                this["DoorHeightParam"] = value;
            }
        }

        /// <summary>
        /// Cut pattern colour of an imported material that brings none.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Black")]
        public global::System.Drawing.Color FillCutColor
        {
            get
            {
                // The default "Black" is a colour name that the settings serializer converts to a
                // Color.
                return ((global::System.Drawing.Color)(this["FillCutColor"]));
            }
            set
            {
                this["FillCutColor"] = value;
            }
        }

        /// <summary>
        /// Surface pattern colour of an imported material that brings none.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Black")]
        public global::System.Drawing.Color FillSurfaceColor
        {
            get
            {
                return ((global::System.Drawing.Color)(this["FillSurfaceColor"]));
            }
            set
            {
                this["FillSurfaceColor"] = value;
            }
        }

        /// <summary>
        /// An imported object is offered for placement at once.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ObjectInsert
        {
            get
            {
                return ((bool)(this["ObjectInsert"]));
            }
            set
            {
                this["ObjectInsert"] = value;
            }
        }
    }
}
