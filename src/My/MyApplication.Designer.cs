namespace STL2BIN.My
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    internal class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase
    {
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public MyApplication() : base()
        {
        }
    }
}
