/*
 * Compiles C# source text into an in-memory assembly at run time and runs the public types in it
 * that implement a scripting interface. Source comes from a file through LoadScript or directly as
 * a string. CompileCode references the running assembly and each loaded assembly that has a file
 * location, and it shows compiler errors in message boxes. RunScript then builds each matching
 * type through its public parameterless constructor and calls it: IScriptContext scripts get a
 * Context and IScriptType1 scripts get the value 1.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp;
using ZalteVan.Application;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.Properties;


namespace ZalteVan.DORVADEX.Script
{
	public class RunScript
	{
		/// <summary>
		/// Loads the named script file and runs it against context in one step, so creating the
		/// object is the whole action.
		/// </summary>
		public RunScript(string name, Context context)
		{
			string script = ScriptManager.LoadScript(name);
			ScriptManager.DoScript(script, context);
		}
	}

	public class ScriptManager
	{
		/// <summary>
		/// Compiles a fixed sample source that holds two IScriptType1 classes and shows each
		/// class's result in a message box.
		/// </summary>
		public void TestScript()
		{
			Assembly script = CompileCode(
				@"namespace ZalteVan.Script
			{
			   public class MyScriptMul5 : ScriptingInterface.IScriptType1
			   {
			      public string RunScript(int value)
		          {
		              ScriptTest.TestCall();
			          return this.ToString() + "" just ran! Result: "" + (value*5).ToString();
		          }
			   }
			   public class MyScriptNegate : ScriptingInterface.IScriptType1
			   {
			      public string RunScript(int value)
		          {
			          return this.ToString() + "" just ran! Result: "" + (-value).ToString();
		          }
			   }
			}
				");

			if (script != null)
			{
				RunScript(script);
			}
		}

		public void DoScript(string script)
		{
			Assembly scriptAssembly = CompileCode(script);

			if (scriptAssembly != null)
			{
				RunScript(scriptAssembly);
			}
		}

		public static void LoadScriptAndDo(string filename, Context context)
		{
			// An empty name returns at once without touching the file system.
			if (filename.Length <= 0)
				return;

			string script = LoadScript(filename);
			DoScript(script,context);
		}

		public static void DoScript(string script, Context context)
		{
			Assembly scriptAssembly = CompileCode(script);

			if (scriptAssembly != null)
			{
				RunScript(scriptAssembly,context);
			}
		}

		public static string LoadScript(string filename)
		{
			string text = "";
			// A name that is not an existing path is taken as relative to AppPath.MyDocuments,
			// joined by plain concatenation with no separator added.
			if (!File.Exists(filename))
			{
			    filename = AppPath.MyDocuments + filename;
			}

			try
			{
				using (StreamReader streamReader = new StreamReader(filename))
				{
					string str;
					// Reads line by line and appends a newline after each line, so every line in
					// the result ends with a newline whatever line endings the file used.
					while ((str = streamReader.ReadLine()) != null)
					{
						text += $"{str}\n";
					}
				}
			}
			catch (Exception ex)
			{
				// A read failure is shown to the user and returned as null instead of being
				// thrown.
				MessageBox.Show(string.Format(Resources.ScriptManager_LoadScript_The_script_file__0__could_not_be_read___1_,filename, ex.Message));
				return null;
			}

			return text;
		}

		//-----------
		// Test method that the script can call
		//-----------
		public static void TestCall()
		{
			MessageBox.Show(@"Test Call!!!");
		}

		#region Private Scripting Methods

		[Localizable(false)]
		static Assembly CompileCode(string code)
		{
			CSharpCodeProvider provider = new CSharpCodeProvider();
			CompilerParameters parameters = new CompilerParameters()
			{
				GenerateExecutable = false,
				GenerateInMemory = true,
			};

			// The game's own assembly is referenced so scripts can use its types, such as the
			// scripting interfaces.
			parameters.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);

			// "preload"/access, so the compiler can find it later.
		    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				try
				{
					// Location throws NotSupportedException for dynamic assemblies, so those are
					// skipped; assemblies with an empty location are left out as well.
					string location = assembly.Location;
					if (!string.IsNullOrEmpty(location))
					{
						parameters.ReferencedAssemblies.Add(location);
					}
				}
				catch (NotSupportedException)
				{
					// NOT a problem!  dynamic assembly
				}
			}

			CompilerResults results = provider.CompileAssemblyFromSource(parameters, code);

			// On any error each compiler message is shown in its own box and null is returned,
			// which the callers treat as nothing to run.
			if (results.Errors.HasErrors)
			{
				foreach (object error in results.Errors)
				{
					string message = "Error in script: " + error.ToString();
					MessageBox.Show(message);
				}
				return null;
			}

			return results.CompiledAssembly;
		}

        public static void RunScript(Assembly script, Context context)
        {
            // every public type implementing the context scripting interface is run
            foreach (Type type in script.GetExportedTypes())
            {
                foreach (Type iface in type.GetInterfaces())
                {
                    if (iface == typeof(IScriptContext))
                    {
                        // parameterless constructor
                        ConstructorInfo constructorOnType = type.GetConstructor(Type.EmptyTypes);
                        if (constructorOnType != null && constructorOnType.IsPublic)
                        {
                            IScriptContext instance =
                                constructorOnType.Invoke(null) as IScriptContext;
                            if (instance != null)
                            {
                                // finally, call the method of interest
                                instance.RunScript(context);
                            }
                        }
                    }
                }
            }
        }

        static void RunScript(Assembly script)
        {
            foreach (Type type in script.GetExportedTypes())
            {
                foreach (Type iface in type.GetInterfaces())
                {
                    if (iface == typeof(IScriptType1))
                    {
                        // parameterless constructor
                        ConstructorInfo constructorOnType = type.GetConstructor(Type.EmptyTypes);
                        if (constructorOnType != null && constructorOnType.IsPublic)
                        {
                            IScriptType1 instance =
                                constructorOnType.Invoke(null) as IScriptType1;
                            if (instance != null)
                            {
                                // Each IScriptType1 script is called with the fixed input 1, and
                                // the string it returns is shown.
                                MessageBox.Show(instance.RunScript(1));
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }

}
