namespace STL2BIN.My
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    internal class MyComputer : global::Microsoft.VisualBasic.Devices.Computer
    {
        [global::System.Diagnostics.DebuggerHidden()]
        public MyComputer() : base()
        {
        }
    }
}
