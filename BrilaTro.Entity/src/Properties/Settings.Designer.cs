namespace BrilaTro.Entity.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=dbserver01.example\\MSSQLSERVER2012;Initial Catalog=UFDATA_999_2014;Persist S" +
            "ecurity Info=True;User ID=sa")]
        public string UFDATA_999_2014ConnectionString {
            get {
                return ((string)(this["UFDATA_999_2014ConnectionString"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=192.168.1.76;Initial Catalog=ICSMES_SCSys;Persist Security Info=True" +
            ";User ID=sa")]
        public string ICSMES_SCSysConnectionString {
            get {
                return ((string)(this["ICSMES_SCSysConnectionString"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=dbserver01.example\\MSSQLSERVER2012;Initial Catalog=PDMtoMES;Persist Secur" +
            "ity Info=True;User ID=sa")]
        public string PDMtoMESConnectionString {
            get {
                return ((string)(this["PDMtoMESConnectionString"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=192.168.1.76;Initial Catalog=UFDATA_103_2017;Persist Security Info" +
            "=True;User ID=sa")]
        public string UFDATA_103_2017ConnectionString {
            get {
                return ((string)(this["UFDATA_103_2017ConnectionString"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=192.168.1.76;Initial Catalog=ICSMES_YTSys;User ID=sa")]
        public string ICSMES_YTSysConnectionString {
            get {
                return ((string)(this["ICSMES_YTSysConnectionString"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=192.168.1.76;Initial Catalog=ICSMES_YTSys;Persist Security Info=Tr" +
            "ue;User ID=sa")]
        public string ICSMES_YTSysConnectionString1 {
            get {
                return ((string)(this["ICSMES_YTSysConnectionString1"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=192.168.1.76;Initial Catalog=ICSMES_YTSys;Persist Security Info=Tr" +
            "ue;User ID=sa;Password=<password>")]
        public string ICSMES_YTSysConnectionString2 {
            get {
                return ((string)(this["ICSMES_YTSysConnectionString2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=192.168.1.76;Initial Catalog=ICSWMS_BFSys;Persist Security Info=T" +
            "rue;User ID=sa")]
        public string ICSWMS_BFSysConnectionString {
            get {
                return ((string)(this["ICSWMS_BFSysConnectionString"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=192.168.1.76;Initial Catalog=ICSWMS_BFSys;Persist Security Info=T" +
            "rue;User ID=sa;Password=<password>")]
        public string ICSWMS_BFSysConnectionString1 {
            get {
                return ((string)(this["ICSWMS_BFSysConnectionString1"]));
            }
        }
    }
}
