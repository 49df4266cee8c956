/*
 * Makes sure a proxy DLL exists beside this assembly, loads it, and forwards calls to it through
 * reflection. The static constructor compiles the DLL from a template beside the host executable
 * when the DLL is missing or older than the template. It then caches the proxy's method handles
 * and one proxy instance in static fields. Every instance method invokes those handles, so all
 * instances share that single proxy object.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using System.Reflection;
using Microsoft.CSharp;
namespace Subassembly
{
    class CH_DE_Stellplatte_V2020
    {
        /// <summary>
        /// Set only by InitializeMethods, which runs once from the type initializer, so it is
        /// shared by every instance.
        /// </summary>
        private static object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;

        /// <summary>
        /// The DLL must be built before InitializeMethods loads it. Any exception here surfaces as
        /// a TypeInitializationException on first use of the class.
        /// </summary>
        static CH_DE_Stellplatte_V2020()
        {
            string proxyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string proxyFile = Path.Combine(proxyFolder, "cb2193e4cf764de7be739cf4630b9c37_" + "Proxy.dll");
            string tplFile = Path.GetDirectoryName(Application.ExecutablePath);
            tplFile = Path.Combine(tplFile, "ProxyDllTemplate.tpl");

            // The DLL is rebuilt only when it is missing, or when the template exists and was
            // written after it. If the DLL exists but the template does not, the DLL is reused as
            // it is.
            bool bCreateFile = false;
            if (!File.Exists(proxyFile))
                bCreateFile = true;
            else
            {
                if (File.Exists(tplFile)) // if the static codes were changed
                {
                    DateTime dt1 = File.GetLastWriteTime(proxyFile);
                    DateTime dt2 = File.GetLastWriteTime(tplFile);
                    if (dt1 < dt2)
                        bCreateFile = true;
                }
            }

            if (bCreateFile)
            {
                // If neither file exists, this read throws and the type cannot be initialised.
                string codes = File.ReadAllText(tplFile);
                // The placeholders tie the generated proxy to this class name, so the type lookup
                // in InitializeMethods can find it.
                codes = codes.Replace("%SubassemblyClassName_Proxy%", "CH_DE_Stellplatte_V2020");
                codes = codes.Replace("%XamlFileName_Proxy%", "cb2193e4cf764de7be739cf4630b9c37");
                codes = codes.Replace("%Version_Proxy%", "13.0.613.0");

                string[] assemblies = new string[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
                if (File.Exists(proxyFile))
                    File.Delete(proxyFile);
                CompileCodes(codes, assemblies, proxyFile);
            }
            InitializeMethods(proxyFile);
        }

        /// <summary>
        /// GetType with true throws if the proxy type is absent. Any load or lookup failure is
        /// rethrown wrapped in an ApplicationException.
        /// </summary>
        private static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly DLLAssembly = Assembly.LoadFrom(dllFile);
                Type proxyType = DLLAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Stellplatte_V2020", true);
                // GetMethod returns null when no public method has that name, which only shows up
                // later when the proxy method is called.
                _DrawMethod = proxyType.GetMethod("Draw");
                _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(proxyType);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to load the proxy assembly!", ex);
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            CompilerParameters cp = new CompilerParameters(assembliesReferenced, outputDLLPath, true); //dll
            cp.GenerateExecutable = false;
            using (CSharpCodeProvider csharp = new CSharpCodeProvider())
            {
                CompilerResults cr = csharp.CompileAssemblyFromSource(cp, sourceCodes);
                // Warnings alone do not stop the build. Only errors throw.
                if (cr.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + cr.Errors.ToString());
                }
            }
        }

        #region Proxy Methods
        /// <summary>
        /// The cached handle is invoked on the shared instance with no arguments, and any return
        /// value is discarded. A null handle makes this throw.
        /// </summary>
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        #endregion
    }
}
