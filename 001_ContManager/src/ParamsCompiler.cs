/*
 * Builds the device's parameter script into a live ParamsBuilder. It reads the template cmp.ctm,
 * inserts model.ParamsScript at %%CODE%% and compiles the result in memory against the assembly
 * that defines ParamsBuilder. It then instantiates the type named by KTypeName and hands it the
 * model as its Device. On any compiler diagnostic, or when the type cannot be found or created, it
 * returns null, and diagnostics are written to logStram if one was given.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ContManager
{
    class ParamsCompiler
    {
        protected string KTypeName = "ContManager.CompileTemplate";
        public ParamsBuilder Compile(DdoModel model, StreamWriter logStram)
        {
            var aComp = CodeDomProvider.CreateProvider("C#");
            var aParams = new CompilerParameters();
            aParams.GenerateExecutable = false;
            aParams.GenerateInMemory = true;
            string kTemplateFile = string.Empty;
            using(StreamReader aTextReader = new StreamReader(new FileStream(PathTools.FormFullTemplateFileName("cmp.ctm"), FileMode.Open, FileAccess.Read)))
            {
                kTemplateFile = aTextReader.ReadToEnd();
            }
            // The script text is pasted into the template as-is, so the template must wrap it in a
            // class deriving from ParamsBuilder named by KTypeName.
            var aFinalFile = kTemplateFile.Replace("%%CODE%%", model.ParamsScript);
            aParams.ReferencedAssemblies.Add(typeof(ParamsBuilder).Assembly.Location);
            // The combined source is written to script.txt in the current directory, and the
            // compiler's line numbers refer to this file, not to the script alone.
            var aF = new StreamWriter("script.txt");
            aF.Write(aFinalFile);
            aF.Close();
            var aRes = aComp.CompileAssemblyFromSource(aParams, aFinalFile);
            // CompilerResults.Errors also holds warnings, so any entry, a warning included, makes
            // this method return null.
            if(aRes.Errors.Count > 0)
            {
                if(logStram != null)
                {
                    logStram.WriteLine("Произошли след. ошибки компиляции: " + aRes.Errors.Count);
                    foreach(CompilerError err in aRes.Errors)
                    {
                        logStram.WriteLine(string.Format("\t{0} {1}", err.Line, err.ErrorText));
                    }
                    logStram.WriteLine();
                }
                return null;
            }
            if(aRes.CompiledAssembly != null)
            {
                // The lookup ignores case and returns null instead of throwing when the type is
                // missing.
                var aType = aRes.CompiledAssembly.GetType(KTypeName, false, true);
                if(aType != null)
                {
                    // CreateInstance with an empty argument array calls the parameterless
                    // constructor.
                    var aObj = aType.InvokeMember(string.Empty,
                                              BindingFlags.CreateInstance,
                                              null,
                                              null,
                                              new object[0]);
                    // Если создался объект правильного типа
                    if(aObj != null)
                    {
                        // If the created type does not derive from ParamsBuilder, this cast throws
                        // InvalidCastException.
                        var aCb = (ParamsBuilder)aObj;
                        aCb.Device = model;
                        return aCb;
                    }
                }
            }
            return null;
        }
    }
}
