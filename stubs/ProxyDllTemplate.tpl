// Stand-in for Civil 3D's ProxyDllTemplate.tpl, the host's file: each call prints one line naming itself and the filled-in values.
using System;
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        static void Say(string call)
        {
            Console.WriteLine(call + ": %SubassemblyClassName_Proxy% (%XamlFileName_Proxy%.xaml, %Version_Proxy%)");
        }

        public void Draw() { Say("Draw"); }
        public void GetLogicalNames() { Say("GetLogicalNames"); }
        public void GetInputParameters() { Say("GetInputParameters"); }
        public void GetOutputParameters() { Say("GetOutputParameters"); }
    }
}
