namespace MelviRix.Monitor {
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MelviRix.Monitor.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースに対し、
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///    &quot;Alarm List&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_AlarmList {
            get {
                return ResourceManager.GetString("IDS_AlarmList", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Average Value&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_AverageValue {
            get {
                return ResourceManager.GetString("IDS_AverageValue", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Cursor Value&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_CursorValue {
            get {
                return ResourceManager.GetString("IDS_CursorValue", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Data List&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_DataList {
            get {
                return ResourceManager.GetString("IDS_DataList", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Display Setting&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_DisplaySetting {
            get {
                return ResourceManager.GetString("IDS_DisplaySetting", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Generating Statistics&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_GeneratingStatistics {
            get {
                return ResourceManager.GetString("IDS_GeneratingStatistics", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Instant Value&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_InstantValue {
            get {
                return ResourceManager.GetString("IDS_InstantValue", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Load Alarm List&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_LoadAlarmList {
            get {
                return ResourceManager.GetString("IDS_LoadAlarmList", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;データブロックファイル取り込み&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_LoadDataBlock {
            get {
                return ResourceManager.GetString("IDS_LoadDataBlock", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Loading...&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Loading {
            get {
                return ResourceManager.GetString("IDS_Loading", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Making Report&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_MakeReport {
            get {
                return ResourceManager.GetString("IDS_MakeReport", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Math Setting&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_MathSetting {
            get {
                return ResourceManager.GetString("IDS_MathSetting", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Max&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Max {
            get {
                return ResourceManager.GetString("IDS_Max", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Min&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Min {
            get {
                return ResourceManager.GetString("IDS_Min", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Rate（calc-V2-V1-1）&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_RateValue {
            get {
                return ResourceManager.GetString("IDS_RateValue", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;RMS&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_RMS {
            get {
                return ResourceManager.GetString("IDS_RMS", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;データブロックファイル書き出し&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_SaveDataBlock {
            get {
                return ResourceManager.GetString("IDS_SaveDataBlock", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Statistic&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Statistic {
            get {
                return ResourceManager.GetString("IDS_Statistic", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Waiting...&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_Waiting {
            get {
                return ResourceManager.GetString("IDS_Waiting", resourceCulture);
            }
        }

        /// <summary>
        ///    &quot;Word File|*.doc;*.docx&quot; に類似した音声ローカライズされた文字列を検索します。
        /// </summary>
        public static string IDS_WordFileFilter {
            get {
                return ResourceManager.GetString("IDS_WordFileFilter", resourceCulture);
            }
        }
    }
}
