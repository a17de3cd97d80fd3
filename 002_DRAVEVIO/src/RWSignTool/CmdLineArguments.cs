namespace RWSignTool
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text.RegularExpressions;
    using System.Collections;

    /// <summary>
    ///  CmdLineArguments allow easy management for command line arguments.
    /// </summary>
    /// <example>
    /// The following example demonstrates how to use Arguments class
    /// <code>
    /// CmdLineArguments Arguments = new CmdLineArguments();
    /// Arguments.AddSwitch("-settfile:");
    /// Arguments.AddSwitch("-settdir:");
    /// Arguments.AddSwitch("-debug");
    /// Arguments.Parse(args);
    ///
    /// if(Arguments["settfile"] != null)
    ///     // settfile was specified
    ///
    /// if(Arguments["debug"] != null)
    ///     // debug was specified
    /// </code>
    /// </example>
    internal class CmdLineArguments
    {
        /// <summary>
        /// StringDictionary to hold recognized command line options.
        /// </summary>
        private StringDictionary _Parameters;

        /// <summary>
        ///  Hashtable to hold command line switches.
        /// </summary>
        private Hashtable _Switches;

        /// <summary>
        ///  List class to hold remaining command line arguments.
        /// </summary>
        private ArrayList _RemainingArgs;

        /// <summary>
        ///  Constructor for CmdLineArguments
        /// </summary>
        public CmdLineArguments()
        {
            // Parameter names are matched case-insensitively by StringDictionary, but switch names
            // in the Hashtable are matched exactly, so "-Debug" and "-debug" are different
            // switches.
            _Parameters   = new StringDictionary();
            _Switches     = new Hashtable();
            _RemainingArgs = new ArrayList();
        }

        /// <summary>
        ///  AddSwitches method.  Walks through an array of command
        ///  line arguments and checks to see if they are recognized
        ///  or not.
        /// </summary>
        /// <example>
        /// Arguments.AddSwitches(array);
        /// </example>
        /// <param name="Switches">
        ///  Array of command line arguments.
        /// </param>
        public void AddSwitches(string[] Switches)
        {
            foreach (string Switch in Switches)
            {
                AddSwitch(Switch);
            }
        }

        /// <summary>
        ///  AddSwitch method.  Checks to see whether this switch expects
        ///  extra parameters.  It will also strip the ":" from the end
        ///  of the switch so we can access it easier in the Arguments
        ///  class.
        /// </summary>
        /// <example>
        /// AddSwitch("-modules:");
        /// </example>
        /// <param name="Switch">
        /// Command line switch to add to Hashtable.
        /// </param>
        public void AddSwitch(string Switch)
        {
            // If it ends with a ":" it's expecting a value.
            // otherwise it's just there to indicate a virtual
            // switch.
            if (Switch.EndsWith(":"))
            {
                // Every colon is removed, not just the trailing one, so "a:b:" is stored as "ab".
                // Adding the same switch twice throws ArgumentException from Hashtable.Add.
                _Switches.Add(Switch.Replace(":",""),true);
            }
            else
            {
                // A switch without a trailing colon takes no value; Parse records it as the string
                // "true".
                _Switches.Add(Switch, false);
            }
        }

        /// <summary>
        ///  Parse method.  Processes command line arguments specified
        ///  on the command line and stores recognized arguments in
        ///  a StringDictionary.  This function assumes Switches have
        ///  been previously added using AddSwitch();
        /// </summary>
        /// <example>
        /// CmdLineArguments.Parse(args);
        /// </example>
        /// <param name="args"> Command line arguments to be parsed.</param>
        public void Parse(string[] args)
        {
            // Create a regular expression for finding command 
            // line arguments.
            Regex r = new Regex("^(?:-{1,2}|/)(.*)");

            // Strips at most one leading and one trailing quote, either kind, and they need not
            // match: "'abc\"" becomes abc.
            Regex trim = new Regex("^['\"]?(.*?)['\"]?$");

            // Boolean variable to keep track of whether we are
            // processing a "switch with an expected following
            // parameter" that is a value.
            bool Processing = false;
            // The pattern drops a leading "-", "--" or "/": "--x" yields the name "x" and
            // "/settfile" yields "settfile".
            string CurrentCommand = null;
            // Parse through the arguments, checking against
            // Switches...
            for(int i=0; i < args.Length; i++)
            {
                // The argument after a value-taking switch is always consumed as its value, even
                // if it looks like another switch. A value switch given as the last argument
                // records nothing.
                if (Processing && CurrentCommand != null)
                {
                    // A repeated switch overwrites its earlier value; the last one wins.
                    _Parameters[CurrentCommand] = trim.Replace(args[i], "$1");

                    CurrentCommand = null;
                    Processing = false;
                    continue;
                }

                // Attempt to match the whole argument to our
                // regular expression.  If it hits, we know
                // it's a command line switch.
                Match m = r.Match(args[i]);
                if (m.Success)
                {
                    CurrentCommand = m.Groups[1].Value;

                    // First, lets check switches to see if it's
                    // there and expects a following parameter.
                    if (_Switches.Contains(CurrentCommand))
                    {
                        // The stored flag decides whether the next argument is read as this
                        // switch's value.
                        Processing = (bool)_Switches[CurrentCommand];
                        if (!Processing)
                        {
                            // It was a virtual switch to indicate the
                            // lack of a following value set a specific
                            // value.
                            _Parameters[CurrentCommand] = "true";
                        }
                    }
                    else
                    {
                        // Unknown switches are kept whole, prefix included, among the remaining
                        // arguments.
                        Processing = false;
                        _RemainingArgs.Add(trim.Replace(args[i], "$1"));
                    }
                }
                // Otherwise, it was a remaining command line argument
                // list argument.
                else
                {
                    _RemainingArgs.Add(trim.Replace(args[i], "$1"));
                }
            }
        }

        /// <summary>
        ///  Accessor for Parameter Hash table, which stores the individual
        ///  parameter values specified on the command line.  This string
        ///  dictionary will only contain the options included in the
        ///  switches Hashtable.
        /// </summary>
        /// <example>
        /// args["settfile"]
        /// </example>
        public string this[string Param]
        {
            get
            {
                // A missing parameter reads as an empty string, never null, so callers cannot tell
                // "absent" from "given empty".
                if (_Parameters.ContainsKey(Param))
                {
                    return (_Parameters[Param]);
                }
                return (string.Empty);
            }
        }

        /// <summary>
        /// This property returns the number of expected command 
        /// line options that were specified on the command line.
        /// </summary>
        public int Length
        {
            get
            {
                return _Parameters.Count;
            }
        }


        /// <summary>
        ///  This property returns an array containing the arguments
        ///  parsed from the command line that do not correspond to 
        ///  switches or parameters.
        /// </summary>
        public string[] RemainingArgs
        {
            get
            {
                return (string[])_RemainingArgs.ToArray(typeof(string));
            }
        }

        /// <summary>
        /// This property indicated whether a command line switch was stored.
        /// </summary>
        /// <param name="name">
        ///     name of the command line switch
        /// </param>
        /// <returns>
        ///     TRUE if the switch was found, FALSE otherwise
        /// </returns>
        public bool ParameterIsSet(string name)
        {
            // A value switch given with an empty value counts as not set.
            return !string.IsNullOrEmpty(this[name]);
        }


        /// <summary>
        /// Checks for list commandline arguments format and parses the same to get the list items.
        /// </summary>
        /// <param name="param">
        ///     command line Parameters
        /// </param>
        /// <returns>
        ///     List of provided parameters as array
        /// </returns>
        public string[] ParseListParameter(string param)
        {
            List<string> LstParam = new List<string>();
            // Items are separated by ';' and empty items are dropped, so "a;;b;" gives a and b.
            string[] paramArray = param.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string paramItem in paramArray)
            {
                // "@path" is replaced by every line of that file, empty lines included. A missing
                // file throws from File.ReadAllLines.
                if (paramItem.StartsWith("@"))
                {
                    LstParam.AddRange(System.IO.File.ReadAllLines(paramItem.Substring(1)));
                }
                else
                {
                    LstParam.Add(paramItem);
                }
            }

            return LstParam.ToArray();
        }
    }
}
