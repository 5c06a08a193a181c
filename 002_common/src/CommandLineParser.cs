/*
 * Maps command-line arguments onto properties of a settings object of type T. Callers register
 * options with the Add overloads, and each builds an option object holding a lambda that names the
 * target property. Parse walks the arguments, matches those starting with '-' or '/' against the
 * options in registration order, and writes values through reflection; bare arguments are handled
 * as AllowParameters or AllowParameter set up. After the scan it runs required checks, then
 * per-option value checks, then the required bare parameter, stopping after the first stage that
 * reported errors. Errors go to standard error and set HasErrors, which the caller must read after
 * Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace common
{
    /// <summary>
    /// Factory that lets the compiler infer T from the data argument, so callers need not spell out
    /// the settings type.
    /// </summary>
    static class CommandLineParser
    {
        public static CommandLineParser<T> Create<T>(T data, bool toLower)
        {
            return new CommandLineParser<T>(data, toLower);
        }
    }

    class CommandLineParser<T>
	{
		/// <summary>
		/// Controls how bare arguments (those not starting with a switch character) are treated.
		/// None is the default, so without AllowParameters or AllowParameter each bare argument is
		/// an error.
		/// </summary>
		private enum ParametersAllowed
		{
			None,
			One,
			Any
		}

        /// <summary>
        /// Holds the registered options in Add order. Parse stops at the first option whose
        /// OptionMatches accepts a switch, so if two options share a name only the earlier one is
        /// ever used.
        /// </summary>
        private List<CommandLineOption<T>> options = new List<CommandLineOption<T>>();
        /// <summary>
        /// Collects bare arguments in Any mode, in command-line order, lowercased when toLower is
        /// set.
        /// </summary>
        private List<String> parameters = new List<string>();
        /// <summary>
        /// When set, Parse lowercases each switch before matching and each bare argument before
        /// storing it. Values that follow a switch are passed on unchanged.
        /// </summary>
        private bool toLower;
        /// <summary>
        /// Characters that mark an argument as a switch; the first one is also the one shown in
        /// help output.
        /// </summary>
        char[] switches;
        private ParametersAllowed allowParameters;
        private bool allowedParametersRequired;
        /// <summary>
        /// Lambda naming the string property that receives the bare argument in One mode.
        /// </summary>
        private Expression<Func<T, String>> parameter;
        /// <summary>
        /// Set by WriteError and never cleared, so it stays true for the rest of the parser's life.
        /// </summary>
        private bool hasError;
        private T data;
        /// <summary>
        /// Last bare argument seen in One mode. Later ones overwrite earlier ones, and the required
        /// check after the scan looks only at this.
        /// </summary>
        private string parameterValue;

        public CommandLineParser(T data, bool toLower)
        {
            this.toLower = toLower;
            this.data = data;
            switches = "-/".ToCharArray();
        }




		/// <summary>
		/// Switches to Any mode and returns this, so the call can be chained after construction.
		/// </summary>
		public CommandLineParser<T> AllowParameters()
		{
			allowParameters = ParametersAllowed.Any;
            return this;
		}

        /// <summary>
        /// Selects One mode, in which each bare argument is written to the given property. With
        /// required set, Parse reports an error if no non-blank bare argument was given.
        /// </summary>
        public CommandLineParser<T> AllowParameter(Expression<Func<T, String>> parameter, bool required)
		{
			allowParameters = ParametersAllowed.One;
			allowedParametersRequired = required;
            this.parameter = parameter;
            return this;
		}

        public bool HasErrors
        {
            get
            {
                return hasError;
            }
        }

        /// <summary>
        /// The overloads differ by the lambda's property type, which picks the option class. String
        /// and uint? options take a value from the next argument, bool options set true, and action
        /// options call a delegate. Overloads without toLower pass false, and each returns the
        /// option so SetRequired, ValueToLower or AddCheck can be chained.
        /// </summary>
        public CommandLineStringOption<T> Add(String option, String name, String description, Expression<Func<T, String>> parameter)
        {
            var cmdOption = new CommandLineStringOption<T>(option, name, description, parameter, false);
            options.Add(cmdOption);
            return cmdOption;
        }

        public CommandLineStringOption<T> Add(String option, String name, String description, Expression<Func<T, String>> parameter, bool toLower)
        {
            var cmdOption = new CommandLineStringOption<T>(option, name, description, parameter, toLower);
            options.Add(cmdOption);
            return cmdOption;
        }

        public CommandLineUIntOption<T> Add(String option, String name, String description, Expression<Func<T, uint?>> parameter)
        {
            var cmdOption = new CommandLineUIntOption<T>(option, name, description, parameter, false);
            options.Add(cmdOption);
            return cmdOption;
        }

        public CommandLineUIntOption<T> Add(String option, String name, String description, Expression<Func<T, uint?>> parameter, bool toLower)
        {
            var cmdOption = new CommandLineUIntOption<T>(option, name, description, parameter, toLower);
            options.Add(cmdOption);
            return cmdOption;
        }

        public CommandLineBoolOption<T> Add(String option, String description, Expression<Func<T, bool>> parameter)
        {
            var cmdOption = new CommandLineBoolOption<T>(option, description, parameter, false);
            options.Add(cmdOption);
            return cmdOption;
        }

        public CommandLineBoolOption<T> Add(String option, String description, Expression<Func<T, bool>> parameter, bool toLower)
        {
            var cmdOption = new CommandLineBoolOption<T>(option, description, parameter, toLower);
            options.Add(cmdOption);
            return cmdOption;
        }

        public CommandLineActionOption<T> Add(String option, String description, CommandLineActionOption<T>.Action action)
        {
            var cmdOption = new CommandLineActionOption<T>(option, description, action, false);
            options.Add(cmdOption);
            return cmdOption;
        }

        public CommandLineActionOption<T> Add(String option, String description, CommandLineActionOption<T>.Action action, bool toLower)
        {
            var cmdOption = new CommandLineActionOption<T>(option, description, action, toLower);
            options.Add(cmdOption);
            return cmdOption;
        }

		/// <summary>
		/// Example with toLower set and options "f" (uint) and "c" (bool): for {"-C", "-F", "2"}
		/// the first argument becomes "c" and sets its property to true. Then "f" consumes "2" as
		/// its value and i skips past it. The argument after a value-taking switch is always taken
		/// as its value, even if it starts with '-' or '/'.
		/// </summary>
		public void Parse(string[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				// An empty argument is no switch, so it is reported like any other bare argument.
				if (args[i].Length > 0 && switches.Contains(args[i][0]))
				{
                    // Lowercasing happens before the switch character is stripped. args[i] keeps
                    // the original text for error messages.
                    var arg = (toLower ? args[i].ToLower() : args[i]).Substring(1);
                    bool knownOption = false;
                    foreach (var option in options)
                    {
                        if (option.OptionMatches(arg))
                        {
                            knownOption = true;
                            if (option.AcceptsValue)
                            {
                                // ++i consumes the value so the loop does not see it again. For
                                // "-f" as the last argument the message reads "Error at -f: ignore
                                // fields expected".
                                if (i < args.Length - 1) option.SetValue(data, args[++i]);
                                else WriteError("Error at " + args[i] + ": " + option.Name + " expected"); 
                            }
                            else option.SetValue(data, null);
                            break;
                        }
					}
                    // An unknown switch is reported but scanning continues, so several errors can
                    // be printed in one run.
                    if (!knownOption) WriteError("Error at " + args[i] + ": unrecognized option");
				}
                else if (allowParameters == ParametersAllowed.Any)
				{
					parameters.Add(toLower ? args[i].ToLower() : args[i]);
				}
                else if (allowParameters == ParametersAllowed.One)
                {
                    parameterValue = toLower ? args[i].ToLower() : args[i];
                    // Each bare argument in One mode is written straight to the property, so the
                    // last one wins.
                    var property = parameter.GetPropertyInfo();
                    property.SetValue(data, parameterValue, null);
                }
				else
				{
                    WriteError("Error: unknown option " + args[i]);
				}
			}

            // Stage order matters: required checks run only after a clean scan, and value checks
            // only when nothing required is missing.
            if (hasError) return;

            foreach (var option in options)
            {
                // Every missing required option is reported, not only the first.
                if (option.RequiredValueMissing()) WriteError("Error: " + option.Name + " missing");
            }

            if (hasError) return;

            foreach (var option in options)
            {
                // Unlike the required pass, this pass stops at the first failing option.
                var error = option.PerformChecks();
                if (error != null)
                {
                    WriteError("Error: " + error);
                    return;
                }
            }

            if (hasError) return;

			switch (allowParameters)
			{
				case ParametersAllowed.None:
					break;

				case ParametersAllowed.One:
					// Blank or whitespace-only text counts as missing here, while the options' own
					// required checks treat only null or empty as missing.
					if (allowedParametersRequired && Tools.IsNullOrWhiteSpace(parameterValue)) WriteError("Error: required parameter missing");
					break;

				case ParametersAllowed.Any:
					break;
			}

		}

        /// <summary>
        /// Only args[0] is examined, and the comparison is case-sensitive: "?", "-?", "/?", "-h"
        /// and "/h" are help requests. An empty argument list returns helpIfEmpty. s + "?" joins
        /// the char and the string into a two-character string.
        /// </summary>
        public bool IsHelp(String[] args, bool helpIfEmpty)
        {
            if (args.Length == 0) return helpIfEmpty;
            if (args[0] == "?") return true;
            foreach (var s in switches)
            {
                if (args[0] == s + "?" || args[0] == s + "h") return true;
            }
            return false;
        }

        /// <summary>
        /// All error output goes through here, and this is what sets HasErrors.
        /// </summary>
        private void WriteError(String s)
        {
            Console.Error.WriteLine(s);
            hasError = true;
        }

        /// <summary>
        /// Prints one line per option in registration order using the first switch character. Then
        /// it prints a blank line and the title, assembly version, product and file version read
        /// from the executing assembly's attributes.
        /// </summary>
        internal void DisplayHelp()
        {
            foreach (var option in options) Console.WriteLine(option.DisplayHelp(switches[0]));
            Console.WriteLine();
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var titleAttribute = assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
            Console.WriteLine((titleAttribute[0] as System.Reflection.AssemblyTitleAttribute).Title + " " + assembly.GetName().Version.ToString());
            var productAttribute = assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
            var versionAttribute = assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
            Console.WriteLine((productAttribute[0] as System.Reflection.AssemblyProductAttribute).Product + " " + (versionAttribute[0] as System.Reflection.AssemblyFileVersionAttribute).Version + " (c) by solreto.at 2011");
        }

        /// <summary>
        /// Sends an exception message to standard error and marks the parser as failed, so
        /// HasErrors becomes true even after a successful Parse.
        /// </summary>
        internal void DisplayException(Exception ex)
        {
            WriteError(ex.Message);
        }
    }

    /// <summary>
    /// Base for all option kinds. Parse uses AcceptsValue to decide whether to consume the next
    /// argument, then calls RequiredValueMissing and PerformChecks on every option. Options that
    /// take no value keep AcceptsValue false and receive null in SetValue.
    /// </summary>
    abstract class CommandLineOption<T>
    {
        internal virtual bool AcceptsValue { get { return false; } }
        abstract internal bool OptionMatches(String s);
        abstract internal void SetValue(T data, String s);
        /// <summary>
        /// Used in error messages; options without a value name report an empty name.
        /// </summary>
        virtual internal String Name { get { return ""; } }
        abstract internal bool RequiredValueMissing();
        virtual internal String PerformChecks() { return null; }
        abstract internal String DisplayHelp(Char switchChar);
    }

    /// <summary>
    /// Option whose value is a string copied to a string property. Value keeps what was stored, so
    /// the required check and the value checks can see it after the scan.
    /// </summary>
    class CommandLineStringOption<T> : CommandLineOption<T>
    {
        private String option;
        private String name;
        private String description;
        private Expression<Func<T, String>> parameter;
        private bool toLower;
        private bool valueToLower;
        private bool required;
        private String Value;
        internal CommandLineStringOption(String option, String name, String description, Expression<Func<T, String>> parameter, bool toLower)
        {
            this.option = option;
            this.name = name;
            this.description = description;
            this.parameter = parameter;
            this.toLower = toLower;
        }

        /// <summary>
        /// With toLower, the incoming switch is lowercased before an exact ordinal comparison with
        /// the registered name.
        /// </summary>
        internal override bool OptionMatches(string s)
        {
            if (toLower) return option == s.ToLower();
            return option == s;
        }

        internal override bool AcceptsValue
        {
            get
            {
                return true;
            }
        }

        internal override void SetValue(T data, string s)
        {
            // The lowercased copy is used for the required check, the validity checks and the
            // property alike.
            Value = valueToLower ? s.ToLower() : s;
            var property = parameter.GetPropertyInfo();
            property.SetValue(data, Value, null);
        }

        internal override bool RequiredValueMissing()
        {
            return required && String.IsNullOrEmpty(Value);
        }

        internal CommandLineStringOption<T> SetRequired()
        {
            required = true;
            return this;
        }

        internal CommandLineStringOption<T> ValueToLower()
        {
            valueToLower = true;
            return this;
        }

        private List<Check> checks = null;

        internal CommandLineStringOption<T> AddCheck(Func<String, bool> check, String error)
        {
            // Created on the first AddCheck call; a null list means there are no checks.
            if (checks == null) checks = new List<Check>();
            checks.Add(new Check() { check = check, error = error });
            return this;
        }

        /// <summary>
        /// Checks run only when a non-empty value was given, and in AddCheck order. The first
        /// failing check's message is formatted with the value as {0}, for example "'xyz' is not a
        /// valid encoding".
        /// </summary>
        internal override string PerformChecks()
        {
            if (String.IsNullOrEmpty(Value)) return null;
            if (checks == null) return null;
            foreach (var c in checks) if (c.check(Value) == false) return String.Format(c.error, Value);
            return null; 
        }

        internal override string Name
        {
            get
            {
                return name;
            }
        }

        internal override string DisplayHelp(char switchChar)
        {
            var o = switchChar + option;
            // Pads to the next multiple of 8 columns and always adds at least one space. "-in" is
            // 3 characters and gets 5 spaces, while an 8-character text gets 8. The same padding
            // then follows "[name] " before the description.
            o = o + new String(' ', 8 - (o.Length % 8)) + "[" + name + "] ";
            o = o + new String(' ', 8 - (o.Length % 8)) + description;
            return o;
        }

        private class Check
        {
            public Func<String, bool> check { get; set; }
            public String error { get; set; }
        }	
    }

    /// <summary>
    /// Option whose value is parsed as an unsigned 32-bit integer and stored in a uint? property.
    /// The raw text and the parsed number are kept apart, so a failed parse can be reported later
    /// by PerformChecks.
    /// </summary>
    class CommandLineUIntOption<T> : CommandLineOption<T>
    {
        private String option;
        private String name;
        private String description;
        private Expression<Func<T, uint?>> parameter;
        private bool toLower;
        private bool required;
        private String stringValue;
        private uint? Value;
        internal CommandLineUIntOption(String option, String name, String description, Expression<Func<T, uint?>> parameter, bool toLower)
        {
            this.option = option;
            this.name = name;
            this.description = description;
            this.parameter = parameter;
            this.toLower = toLower;
        }

        internal override bool OptionMatches(String s)
        {
            if (toLower) return option == s.ToLower();
            return option == s;
        }

        internal override bool AcceptsValue
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The raw text is kept even if parsing fails, in which case Value stays null and the
        /// property is left untouched. For "12" the property gets 12; for "-1" or "abc" it is not
        /// changed.
        /// </summary>
        internal override void SetValue(T data, string s)
        {
            stringValue = s;
            uint i;
            if (UInt32.TryParse(s, out i))
            {
                Value = i;
                var property = parameter.GetPropertyInfo();
                property.SetValue(data, i, null);
            }
        }

        internal override bool RequiredValueMissing()
        {
            // Looks only at the parsed number. A required option given unparseable text is
            // therefore reported as missing, and the scan stops before PerformChecks could call it
            // an invalid integer.
            return required && Value.HasValue == false;
        }

        internal CommandLineUIntOption<T> SetRequired()
        {
            required = true;
            return this;
        }

        private List<Check> checks = null;

        internal CommandLineUIntOption<T> AddCheck(Func<uint, bool> check, String error)
        {
            if (checks == null) checks = new List<Check>();
            checks.Add(new Check() { check = check, error = error });
            return this;
        }

        /// <summary>
        /// An option that was never given passes. One given text that failed to parse yields, for
        /// example, "'abc' is not a valid integer for option 'ignore fields'". Checks receive the
        /// number and format it as {0}.
        /// </summary>
        internal override string PerformChecks()
        {
            if (String.IsNullOrEmpty(stringValue)) return null;
            if (Value.HasValue == false) return String.Format("'{0}' is not a valid integer for option '{1}'", stringValue, name);
            if (checks == null) return null;
            foreach (var c in checks) if (c.check(Value.Value) == false) return String.Format(c.error,Value.Value);
            return null;
        }

        #region display
        internal override string Name
        {
            get
            {
                return name;
            }
        }

        internal override string DisplayHelp(char switchChar)
        {
            var o = switchChar + option;
            o = o + new String(' ', 8 - (o.Length % 8)) + "[" + name + "] ";
            o = o + new String(' ', 8 - (o.Length % 8)) + description;
            return o;
        }
        #endregion

        private class Check
        {
            public Func<uint, bool> check { get; set; }
            public String error { get; set; }
        }
    }

    /// <summary>
    /// Flag option. AcceptsValue stays false, so Parse consumes no value for it.
    /// </summary>
    class CommandLineBoolOption<T> : CommandLineOption<T>
    {
        private String option;
        private String description;
        private Expression<Func<T, bool>> parameter;
        private bool toLower;
        internal CommandLineBoolOption(String option, String description, Expression<Func<T, bool>> parameter, bool toLower)
        {
            this.option = option;
            this.description = description;
            this.parameter = parameter;
            this.toLower = toLower;
        }

        internal override bool OptionMatches(string s)
        {
            if (toLower) return option == s.ToLower();
            return option == s;
        }

        internal override bool RequiredValueMissing()
        {
            return false;
        }

        /// <summary>
        /// The string argument is ignored; the switch's presence alone sets the property to true.
        /// </summary>
        internal override void SetValue(T data, string s)
        {
            var property = parameter.GetPropertyInfo();
            property.SetValue(data, true, null);
        }

        internal override string DisplayHelp(char switchChar)
        {
            var o = switchChar + option;
            o = o + new String(' ', 8 - (o.Length % 8)) + description;
            return o;
        }
    }

    /// <summary>
    /// Option that runs a caller-supplied delegate on the settings object each time its switch
    /// appears.
    /// </summary>
    class CommandLineActionOption<T> : CommandLineOption<T>
    {
        private String option;
        private String description;
        private bool toLower;
        private Action action;
        internal CommandLineActionOption(String option, String description, Action action, bool toLower)
        {
            this.option = option;
            this.description = description;
            this.action = action;
            this.toLower = toLower;
        }

        internal override bool OptionMatches(string s)
        {
            if (toLower) return option == s.ToLower();
            return option == s;
        }

        /// <summary>
        /// Called by Parse during the scan, so the delegate runs before the required and value
        /// checks.
        /// </summary>
        internal override void SetValue(T data, string s)
        {
            this.action(data);
        }

        internal override bool RequiredValueMissing()
        {
            return false;
        }

        internal override string DisplayHelp(char switchChar)
        {
            var o = switchChar + option;
            o = o + new String(' ', 8 - (o.Length % 8)) + description;
            return o;
        }

        public delegate void Action(T data);
    }

    /// <summary>
    /// Extension method that turns a property-access lambda such as p =&gt; p.InEnc into the
    /// PropertyInfo through which values are written.
    /// </summary>
    static class Reflection
    {
        internal static PropertyInfo GetPropertyInfo<T, P>(this Expression<Func<T, P>> expression)
        {
            // The cast requires the lambda body to be a plain member access; any other body throws
            // InvalidCastException here.
            MemberExpression body = (MemberExpression)expression.Body;
            return body.Member as PropertyInfo;
        }
    }


}
