// Stands in for Civil 3D: loads the subassembly class by its name and makes the host's four calls.
using System;

class Program
{
    static void Main()
    {
        Type type = Type.GetType("Subassembly.CH_DE_Stellplatte_V2020, Subassembly", true);
        object subassembly = Activator.CreateInstance(type);
        // The tests compare output in this order, so keep the host's call sequence.
        foreach (string call in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            type.GetMethod(call).Invoke(subassembly, null);
    }
}
