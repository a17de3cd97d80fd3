# Stand-in package for the Python layer RobInstallManager that 006 RIM (PythonRuntime) imports;
# the class it needs is in host/RobInstallManagerInterface.py.
