/*
 * Reads the process command-line arguments once, in the static constructor, into two tables
 * indexed by enum value: toggles that appear as a bare word, and parameters written as name=value.
 * Matching ignores case because both the argument and the enum name are lowered before comparing.
 * Callers read results through the two GetValue overloads. An absent toggle reads false and an
 * absent parameter reads null.
 */
using System;

public static class CommandLineHelper
{
    private static bool[] commandLineToggleValues;
    private static string[] commandLineParamValues;

    public enum CommandLineToggleValues
    {
        OPENVR,
        OCULUSVR,
        NOVR,
        NOSAFESTARTUP,
        SAFESTARTUP,
        /// <summary>
        /// COUNT is not a toggle: it sizes the array and bounds the matching loop, so new toggles
        /// must be added above it.
        /// </summary>
        COUNT
    }    

    public enum CommandLineParameters
    {
        LANG,
        /// <summary>
        /// COUNT sizes the parameter array and ends the loop; new parameters go above it.
        /// </summary>
        COUNT
    }

    static CommandLineHelper()
    {
        commandLineToggleValues = new bool[(int)CommandLineToggleValues.COUNT];
        commandLineParamValues = new string[(int)CommandLineParameters.COUNT];
        
        // The first element from GetCommandLineArgs is the program name, and it is tested like any
        // other argument.
        string[] commandLineArgs = Environment.GetCommandLineArgs();

        for(int cmdLineIndex = 0; cmdLineIndex < commandLineArgs.Length; ++cmdLineIndex)
        {
            // The whole argument is lowered, so a parameter value is lowered too: "Lang=EN" yields
            // "en".
            string cmdLineString = commandLineArgs[cmdLineIndex].ToLowerInvariant();
            for(CommandLineToggleValues cmdLineToggleIndex = 0; cmdLineToggleIndex < CommandLineToggleValues.COUNT; ++cmdLineToggleIndex)
            {
                if (cmdLineToggleIndex.ToString().ToLowerInvariant() == cmdLineString)
                {
                    commandLineToggleValues[(int)cmdLineToggleIndex] = true;
                }
            }

            for (CommandLineParameters cmdLineParamIndex = 0; cmdLineParamIndex < CommandLineParameters.COUNT; ++cmdLineParamIndex)
            {
                string cmdLineUniqueString = cmdLineParamIndex.ToString().ToLowerInvariant() + "=";
				// Example: argument "lang=fr" starts with "lang=", so the stored value is the
				// remainder "fr". If the argument repeats, the last one wins because each match
				// overwrites the slot.
				if (cmdLineString.StartsWith(cmdLineUniqueString))
				{
                    commandLineParamValues[(int)cmdLineParamIndex] = cmdLineString.Substring(cmdLineUniqueString.Length);
                }
			}
        }
    }

    public static bool GetValue(CommandLineToggleValues cmdLineParam)
    {
        // Passing COUNT indexes one past the end and throws.
        return commandLineToggleValues[(int)cmdLineParam];
    }

    public static string GetValue(CommandLineParameters cmdLineParam)
    {
        return commandLineParamValues[(int)cmdLineParam];
    }

}
