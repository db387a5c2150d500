namespace myPMgui.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string dotExePath {
            get {
                return ((string)(this["dotExePath"]));
            }
            set {
                this["dotExePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Language {
            get {
                return ((string)(this["Language"]));
            }
            set {
                this["Language"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string sourceLogPath {
            get {
                return ((string)(this["sourceLogPath"]));
            }
            set {
                this["sourceLogPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool cbEdgeShowCnt {
            get {
                return ((bool)(this["cbEdgeShowCnt"]));
            }
            set {
                this["cbEdgeShowCnt"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cbEdgeShowMinTime {
            get {
                return ((bool)(this["cbEdgeShowMinTime"]));
            }
            set {
                this["cbEdgeShowMinTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cbEdgeShowMedTime {
            get {
                return ((bool)(this["cbEdgeShowMedTime"]));
            }
            set {
                this["cbEdgeShowMedTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cbEdgeShowMaxTime {
            get {
                return ((bool)(this["cbEdgeShowMaxTime"]));
            }
            set {
                this["cbEdgeShowMaxTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool cbTracesShowCnt {
            get {
                return ((bool)(this["cbTracesShowCnt"]));
            }
            set {
                this["cbTracesShowCnt"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cbTracesShowMinTime {
            get {
                return ((bool)(this["cbTracesShowMinTime"]));
            }
            set {
                this["cbTracesShowMinTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cbTracesShowMedTime {
            get {
                return ((bool)(this["cbTracesShowMedTime"]));
            }
            set {
                this["cbTracesShowMedTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cbTracesShowMaxTime {
            get {
                return ((bool)(this["cbTracesShowMaxTime"]));
            }
            set {
                this["cbTracesShowMaxTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cbSaveGraphToFile {
            get {
                return ((bool)(this["cbSaveGraphToFile"]));
            }
            set {
                this["cbSaveGraphToFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool showWorkTime {
            get {
                return ((bool)(this["showWorkTime"]));
            }
            set {
                this["showWorkTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool openGraphImageAfterRender {
            get {
                return ((bool)(this["openGraphImageAfterRender"]));
            }
            set {
                this["openGraphImageAfterRender"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public string EdgesTopRows {
            get {
                return ((string)(this["EdgesTopRows"]));
            }
            set {
                this["EdgesTopRows"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public string TracesTbTopRows {
            get {
                return ((string)(this["TracesTbTopRows"]));
            }
            set {
                this["TracesTbTopRows"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TracesCbShowOneEdge {
            get {
                return ((bool)(this["TracesCbShowOneEdge"]));
            }
            set {
                this["TracesCbShowOneEdge"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cbRemoveSortedFile {
            get {
                return ((bool)(this["cbRemoveSortedFile"]));
            }
            set {
                this["cbRemoveSortedFile"] = value;
            }
        }
    }
}
