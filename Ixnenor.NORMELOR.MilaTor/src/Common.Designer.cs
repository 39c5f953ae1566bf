namespace Ixnenor.NORMELOR.MilaTor {
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Common {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Common() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MilaTor.Common", typeof(Common).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   使用此强类型资源类，为所有资源查找
        ///   重写当前线程的 CurrentUICulture 属性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查找类似 LIST IS NULL.THE RESULT LIST DOES NOT CONTAIN ANY ELEMENT. 的本地化字符串。
        /// </summary>
        internal static string LIST_IS_NULL {
            get {
                return ResourceManager.GetString("LIST_IS_NULL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 The list is unavailable! 的本地化字符串。
        /// </summary>
        internal static string LIST_NOT_AVAILABLE {
            get {
                return ResourceManager.GetString("LIST_NOT_AVAILABLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查找类似 The String id is empty! 的本地化字符串。
        /// </summary>
        internal static string STR_IS_EMPTY {
            get {
                return ResourceManager.GetString("STR_IS_EMPTY", resourceCulture);
            }
        }
    }
}
