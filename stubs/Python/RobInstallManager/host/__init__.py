# Stand-in package RobInstallManager.host of the Python layer that 006 RIM (PythonRuntime) imports.
