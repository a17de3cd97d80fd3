/*
 * Creates one IronPython engine and scope on first use and reuses them afterwards. It adds folders
 * near the executable to the engine's module search paths, then imports a Python interface class
 * into the scope so callers can reach it through Scope and Engine.
 */
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using System.Collections.Generic;
using System.IO;
using System;
using System.Reflection;

namespace DRAVEVIO.Robotics.RIM
{
    class PythonRuntime
    {
        private static PythonRuntime _instance;
        private ScriptEngine _pyEngine;
        private ScriptScope _pyScope;

        public static PythonRuntime Instance()
        {
            if (_instance == null)
            {
                return _instance = new PythonRuntime();
            }

            return _instance;
        }

        private PythonRuntime()
        {
            _pyEngine = Python.CreateEngine();
            this.Scope = _pyEngine.CreateScope();
            // Search paths must be set before the import below, or the module cannot be found;
            // GetRIMSearchPaths also reads the engine's default paths, so the engine has to exist
            // first.
            _pyEngine.SetSearchPaths(GetRIMSearchPaths());

            _pyEngine.Execute("from RobInstallManager.host.RobInstallManagerInterface import RobInstallManagerInterface", Scope);
        }

        public dynamic Scope
        {
            get { return _pyScope; }
            private set { _pyScope = value; }
        }

        public dynamic Engine
        {
            get { return _pyEngine; }
            private set { _pyEngine = value; }
        }

        /// <summary>
        /// Adds only the immediate subdirectories of dirPath, not dirPath itself and not deeper
        /// levels.
        /// </summary>
        private static void DirSearch(string dirPath, ref ICollection<string> searchPaths)
        {
            try
            {
                foreach (string subDir in Directory.GetDirectories(dirPath))
                {
                    searchPaths.Add(subDir);
                }
            }

            catch (Exception e)
            {
                throw e;
            }
        }

        private ICollection<string> GetRIMSearchPaths()
        {
            ICollection<string> dirList = _pyEngine.GetSearchPaths();

            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                assembly = Assembly.GetExecutingAssembly();
            }
            string exeLocation = Path.GetDirectoryName(assembly.Location);
            DirectoryInfo di = new DirectoryInfo(exeLocation);
            // The Python folder sits beside the executable's folder: for an executable in
            // C:\App\bin this is C:\App\Python.
            string dirPath = Path.Combine(di.Parent.FullName, "Python");

            if (Directory.Exists(dirPath))
            {
                DirSearch(dirPath, ref dirList);
            }

            // Plain string equality, so the folder is added once when the process runs from the
            // executable's own folder.
            if (Environment.CurrentDirectory == exeLocation)
            {
                dirList.Add(Environment.CurrentDirectory);
            }
            else
            {
                dirList.Add(exeLocation);
                dirList.Add(Environment.CurrentDirectory);
            }

            return dirList;
        }
    }
}
