using System;
using System.Collections;
using System.Collections.Specialized;

namespace Pribeto.SR.iPlat4c.ClientUpdate
{
    /// <summary>
    /// Command line argument parser class
    /// </summary>
    public class CommandLine
    {
        /// <summary>
        /// Construct a new command line arguments instance
        /// </summary>
        /// <param name="args"></param>
        public CommandLine(string[] args)
        {
            ArrayList arguments = new ArrayList();
            for (int i = 0; i < args.Length; i++)
            {
                // Arguments not starting with '/' or '-' are positional and keep their original
                // order in Arguments.
                char first = args[i][0];
                if (first != '/' && first != '-')
                {
                    arguments.Add(args[i]);
                }
                else
                {
                    // Only the first ':' splits name from value, so "/out:C:\x" gives key "out"
                    // and value "C:\x". "/help:x" has a colon, so it lands in Options and does not
                    // set ShowHelp.
                    int index = args[i].IndexOf(':');
                    if (index == -1)
                    {
                        string option = args[i].Substring(1);
                        if (string.Compare(option, "help", StringComparison.OrdinalIgnoreCase) == 0 || option.Equals("?"))
                        {
                            // We want to show help.
                            _showHelp = true;
                        }
                        else
                        {
                            // Just a simple command line switch, no value.
                            this.Options[option] = string.Empty;
                        }
                    }
                    else
                    {
                        // Command line switch that contains a value.
                        this.Options[args[i].Substring(1, index - 1)] = args[i].Substring(index + 1);
                    }
                }
            }
            _arguments = (string[])arguments.ToArray(typeof(string));
        }

        /// <summary>
        /// 应用程序的参数列表。
        /// </summary>
        public string[] Arguments
        {
            get { return _arguments; }
        }
        private string[] _arguments;

        /// <summary>
        /// 应用程序的选项列表。
        /// </summary>
        public IDictionary Options
        {
            get
            {
                if (_options == null)
                {
                    // Created on first use with case-insensitive keys, so "/Out" and "-out"
                    // address the same entry.
                    _options = new HybridDictionary(true);
                }
                return _options;
            }
        }

        /// <summary>
        /// 应用程序选项词典。
        /// </summary>
        private IDictionary _options;

        /// <summary>
        /// 显示帮助资料。
        /// </summary>
        public bool ShowHelp
        {
            get { return _showHelp; }
        }
        private bool _showHelp;
    }
}
