namespace STL2BIN.My
{
    [global::Microsoft.VisualBasic.HideModuleName()]
    [global::Microsoft.VisualBasic.CompilerServices.StandardModule()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed class MySettingsProperty
    {
        [global::System.ComponentModel.Design.HelpKeyword("My.Settings")]
        internal static MySettings Settings
        {
            get
            {
                return MySettings.Default;
            }
        }
    }
}
