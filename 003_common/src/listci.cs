/*
 * Prints the .NET cultures as a table of LCID, name, type flags and display name, optionally
 * filtered by culture type and sorted by a chosen key. It includes a small generic command-line
 * parser and a few culture and encoding lookup helpers. Main registers options on a
 * CommandLineParser over a ListCIParameters object; each option's lambda names the property it
 * fills. Parse writes matched values through the PropertyInfo taken from that lambda. Each option
 * keeps its own last value so the later required and check passes can inspect it. Every error goes
 * through WriteError, which sets the flag Main reads through HasErrors before it prints anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace common
{
	/// <summary>
	/// Lookup helpers: culture and encoding matches accept either the name, compared
	/// case-insensitively, or the numeric id written in decimal.
	/// </summary>
	internal static class Tools
	{
		/// <summary>
		/// Returns true when any culture's Name equals ci ignoring case (so "en-us" matches
		/// "en-US") or its LCID printed in decimal equals ci exactly.
		/// </summary>
		internal static bool CultureInfoCheck( string ci )
		{
			var culture = CultureInfo.GetCultures( CultureTypes.AllCultures ).Where( i => String.Compare( i.Name, ci, true ) == 0 || i.LCID.ToString() == ci );
			return culture.Count() > 0;
		}

		/// <summary>
		/// Same test as CultureInfoCheck, but against the encodings the runtime lists: the name
		/// ignoring case, or the code page as a decimal string.
		/// </summary>
		internal static bool EncodingCheck( string enc )
		{
			var encoding = Encoding.GetEncodings().Where( e => String.Compare( e.Name, enc, true ) == 0 || e.CodePage.ToString() == enc );
			return encoding.Count() > 0;
		}

		/// <summary>
		/// Returns null for null or blank input; otherwise the first culture that passes the same
		/// test as CultureInfoCheck.
		/// </summary>
		internal static CultureInfo CultureInfoFrom( string ci )
		{
			if( IsNullOrWhiteSpace( ci ) ) return null;
			var culture = CultureInfo.GetCultures( CultureTypes.AllCultures ).Where( i => String.Compare( i.Name, ci, true ) == 0 || i.LCID.ToString() == ci );
			// First() throws when nothing matches; CultureInfoCheck runs the same filter and
			// returns false instead.
			return culture.First();
		}

		/// <summary>
		/// Returns null for null or blank input; otherwise the first matching EncodingInfo is
		/// turned into a live Encoding through GetEncoding().
		/// </summary>
		internal static Encoding EncodingFrom( string enc )
		{
			if( IsNullOrWhiteSpace( enc ) ) return null;
			var encoding = Encoding.GetEncodings().Where( e => String.Compare( e.Name, enc, true ) == 0 || e.CodePage.ToString() == enc );
			return encoding.First().GetEncoding();
		}

		internal static bool IsNullOrWhiteSpace( string s )
		{
			return String.IsNullOrWhiteSpace( s );
		}

		/// <summary>
		/// Null and empty strings come back unchanged, and a start past the end gives "". A start
		/// equal to Length reaches Substring and also yields "", and a negative start is passed on
		/// as given.
		/// </summary>
		internal static string SaveSubstring( this string s, int startIndex )
		{
			if( String.IsNullOrEmpty( s ) ) return s;
			if( startIndex > s.Length ) return "";
			return s.Substring( startIndex );
		}

		/// <summary>
		/// Only the start index is clamped. The length is passed through to Substring as given, so
		/// start plus length must still fit inside the string.
		/// </summary>
		internal static string SaveSubstring( this string s, int startIndex, int length )
		{
			if( String.IsNullOrEmpty( s ) ) return s;
			if( startIndex > s.Length ) return "";
			return s.Substring( startIndex, length );
		}
	}

	/// <summary>
	/// Factory so callers can write CommandLineParser.Create(data, lower) and let T be inferred
	/// from data.
	/// </summary>
	internal static class CommandLineParser
	{
		public static CommandLineParser<T> Create<T>( T data, bool toLower )
		{
			return new CommandLineParser<T>( data, toLower );
		}
	}

	/// <summary>
	/// Matches args starting with '-' or '/' against the registered options in order of
	/// registration, and treats other tokens as bare parameters. Results are written straight into
	/// the shared data object of type T.
	/// </summary>
	internal class CommandLineParser<T>
	{
		public CommandLineParser( T data, bool toLower )
		{
			this.toLower = toLower;
			this.data = data;
			// Both characters start a switch. switches[0] ('-') is the one shown in help output.
			switches = "-/".ToCharArray();
		}

		/// <summary>
		/// allowParameters starts as None (the first member, value 0), so bare tokens are errors
		/// unless AllowParameters or AllowParameter is called before Parse.
		/// </summary>
		enum ParametersAllowed
		{
			None, One, Any
		}

		private bool toLower;
		private char[] switches;

		/// <summary>
		/// Set by the fluent calls below; the last call wins.
		/// </summary>
		private ParametersAllowed allowParameters;
		bool allowedParametersRequired;
		/// <summary>
		/// Property of T that receives the bare token in One mode.
		/// </summary>
		private System.Linq.Expressions.Expression<Func<T, string>> parameter;

		private List<CommandLineOption<T>> options = new List<CommandLineOption<T>>();
		private List<string> parameters = new List<string>();

		private bool hasError;

		/// <summary>
		/// The caller's object; options and the single-parameter mode write into it during Parse.
		/// </summary>
		private T data;
		/// <summary>
		/// Last bare token seen in One mode, tested after parsing when the parameter is required.
		/// </summary>
		private string parameterValue;

		#region Fluent interface methods

		/// <summary>
		/// Any mode: every bare token is added to the parameters list.
		/// </summary>
		public CommandLineParser<T> AllowParameters()
		{
			allowParameters = ParametersAllowed.Any;
			return this;
		}

		/// <summary>
		/// One mode: each bare token is written to the property named by the lambda, so with
		/// several tokens the last one stays.
		/// </summary>
		public CommandLineParser<T> AllowParameter( System.Linq.Expressions.Expression<Func<T, string>> parameter, bool required )
		{
			allowParameters = ParametersAllowed.One;
			allowedParametersRequired = required;
			this.parameter = parameter;
			return this;
		}

		#endregion

		public bool HasErrors { get { return hasError; } }

		/// <summary>
		/// add a new switch
		/// </summary>
		/// <param name="option">string option. if toLower is true option will be matched case insensetive</param>
		/// <param name="name">name of expected parameter displayed in help</param>
		/// <param name="description">description displayed in help</param>
		/// <param name="parameter">parameter of T to be set if option switch is found</param>
		/// <returns>new CommandLineOption</returns>
		public CommandLineStringOption<T> Add( string option, string name, string description, System.Linq.Expressions.Expression<Func<T, string>> parameter )
		{
			var opt = new CommandLineStringOption<T>( option, name, description, parameter, false );
			options.Add( opt );
			return opt;
		}

		/// <summary>
		/// add a new switch
		/// </summary>
		/// <param name="option">string option. if toLower is true option will be matched case insensetive</param>
		/// <param name="name">name of expected parameter displayed in help</param>
		/// <param name="description">description displayed in help</param>
		/// <param name="parameter">parameter of T to be set if option switch is found</param>
		/// <returns>new CommandLineOption</returns>
		public CommandLineStringOption<T> Add( string option, string name, string description, System.Linq.Expressions.Expression<Func<T, string>> parameter, bool toLower )
		{
			var opt = new CommandLineStringOption<T>( option, name, description, parameter, toLower );
			options.Add( opt );
			return opt;
		}

		/// <summary>
		/// add a new switch
		/// </summary>
		/// <param name="option">string option. if toLower is true option will be matched case insensetive</param>
		/// <param name="name">name of expected parameter displayed in help</param>
		/// <param name="description">description displayed in help</param>
		/// <param name="parameter">parameter of T to be set if option switch is found</param>
		/// <returns>new CommandLineOption</returns>
		public CommandLineUIntOption<T> Add( string option, string name, string description, System.Linq.Expressions.Expression<Func<T, uint?>> parameter )
		{
			var opt = new CommandLineUIntOption<T>( option, name, description, parameter, false );
			options.Add( opt );
			return opt;
		}

		/// <summary>
		/// add a new switch
		/// </summary>
		/// <param name="option">string option. if toLower is true option will be matched case insensetive</param>
		/// <param name="name">name of expected parameter displayed in help</param>
		/// <param name="description">description displayed in help</param>
		/// <param name="parameter">parameter of T to be set if option switch is found</param>
		/// <returns>new CommandLineOption</returns>
		public CommandLineUIntOption<T> Add( string option, string name, string description, System.Linq.Expressions.Expression<Func<T, uint?>> parameter, bool toLower )
		{
			var opt = new CommandLineUIntOption<T>( option, name, description, parameter, toLower );
			options.Add( opt );
			return opt;
		}

		/// <summary>
		/// add a new switch
		/// </summary>
		/// <param name="option">string option. if toLower is true option will be matched case insensetive</param>
		/// <param name="description">description displayed in help</param>
		/// <param name="parameter">parameter of T to be set if option switch is found</param>
		/// <returns>new CommandLineOption</returns>
		public CommandLineBoolOption<T> Add( string option, string description, System.Linq.Expressions.Expression<Func<T, bool>> parameter )
		{
			var opt = new CommandLineBoolOption<T>( option, description, parameter, false );
			options.Add( opt );
			return opt;
		}

		/// <summary>
		/// add a new switch
		/// </summary>
		/// <param name="option">string option. if toLower is true option will be matched case insensetive</param>
		/// <param name="description">description displayed in help</param>
		/// <param name="parameter">parameter of T to be set if option switch is found</param>
		/// <returns>new CommandLineOption</returns>
		public CommandLineBoolOption<T> Add( string option, string description, System.Linq.Expressions.Expression<Func<T, bool>> parameter, bool toLower )
		{
			var opt = new CommandLineBoolOption<T>( option, description, parameter, toLower );
			options.Add( opt );
			return opt;
		}

		/// <summary>
		/// add a new switch
		/// </summary>
		/// <param name="option">string option. if toLower is true option will be matched case insensetive</param>
		/// <param name="description">description displayed in help</param>
		/// <returns>new CommandLineOption</returns>
		public CommandLineActionOption<T> Add( string option, string description, CommandLineActionOption<T>.Action action )
		{
			var opt = new CommandLineActionOption<T>( option, description, action, false );
			options.Add( opt );
			return opt;
		}

		/// <summary>
		/// add a new switch
		/// </summary>
		/// <param name="option">string option. if toLower is true option will be matched case insensetive</param>
		/// <param name="description">description displayed in help</param>
		/// <returns>new CommandLineOption</returns>
		public CommandLineActionOption<T> Add( string option, string description, CommandLineActionOption<T>.Action action, bool toLower )
		{
			var opt = new CommandLineActionOption<T>( option, description, action, toLower );
			options.Add( opt );
			return opt;
		}

		/// <summary>
		/// Runs in phases that each stop at the first phase with an error. First come token errors,
		/// then missing required values, then per-option checks, then the required bare parameter.
		/// Example with toLower true: args {"/O", "Name"} lowercases "/O" to "o" and matches option
		/// "o". That option takes a value, so "Name" is consumed as its value rather than read as a
		/// bare parameter.
		/// </summary>
		public void Parse( string[] args )
		{
			for( int i = 0; i < args.Length; ++i )
			{
				// An empty string is never a switch and falls through to the bare-parameter
				// branch.
				if( args[ i ].Length > 0 && switches.Contains( args[ i ][ 0 ] ) )
				{
					// With parser-level toLower the whole token is lowercased before the leading
					// switch character is cut off. Each option may lowercase again in
					// OptionMatches, but it compares against its option text as registered.
					var arg = (toLower ? args[ i ].ToLower() : args[ i ]).Substring( 1 );
					bool foundMatch = false;

					foreach( var opt in options )
					{
						if( opt.OptionMatches( arg ) )
						{
							foundMatch = true;

							if( opt.AcceptsValue )
							{
								// The next token is taken as the value even if it begins with '-'
								// or '/'; only running out of args is reported.
								if( i < args.Length - 1 )
									opt.SetValue( data, args[ ++i ] );
								else
									WriteError( "Error at " + args[ i ] + ": " + opt.Name + " expected" );
							}
							else
								opt.SetValue( data, null );
							// Only the first matching option handles a token, so duplicate
							// registrations never both fire.
							break;
						}
					}

					if( !foundMatch )
						WriteError( "Error at " + args[ i ] + ": unrecognized option" );
				}
				else
				{
					// Bare tokens are lowercased too when toLower is set.
					if( allowParameters == ParametersAllowed.Any )
					{
						parameters.Add( toLower ? args[ i ].ToLower() : args[ i ] );
					}
					else if( allowParameters == ParametersAllowed.One )
					{
						// only one parameter accpeted
						parameterValue = toLower ? args[ i ].ToLower() : args[ i ];
						// The property is resolved from the lambda on every bare token; the lambda
						// must be a plain property access.
						var pi = parameter.GetPropertyInfo();
						pi.SetValue( data, parameterValue, null );
					}
					else
					{
						WriteError( "Error: unknown option " + args[ i ] );
					}
				}
			}

			if( hasError ) return;	// don't check for missing values to not confuse the user

			// A required uint option given non-numeric text also lands here as missing, because
			// its Value stays null. The "not a valid integer" message comes later in PerformChecks
			// and is never reached in that case.
			foreach( var opt in options )
			{
				if( opt.RequiredValueMissing() )
					WriteError( "Error: " + opt.Name + " missing" );
			}

			if( hasError ) return;

			// Only the first failing check across all options is reported.
			foreach( var opt in options )
			{
				var message = opt.PerformChecks();
				if( message != null )
				{
					WriteError( "Error: " + message );
					return;
				}
			}

			if( hasError ) return;

			switch( allowParameters )
			{
				case ParametersAllowed.None:
					break;
				case ParametersAllowed.One:
					// Whitespace counts as absent here, so a required single parameter given as "
					// " is an error.
					if( allowedParametersRequired && Tools.IsNullOrWhiteSpace( parameterValue ) )
						WriteError( "Error: required parameter missing" );
					break;
				case ParametersAllowed.Any:
					break;
			}
		}

		/// <summary>
		/// determine whether to show help.
		/// </summary>
		/// <param name="args">command line args</param>
		/// <param name="helpIfEmpty">false to return false if no args are given</param>
		/// <returns>true if one arg is -?</returns>
		public bool IsHelp( string[] args, bool helpIfEmpty )
		{
			// argument is ?
			if( args.Length == 0 )
				return helpIfEmpty;

			// Only args[0] is examined, so "-?" after another argument is not treated as help. The
			// comparison is case-sensitive, which means "-H" does not count.
			if( args[ 0 ] == "?" )
				return true;

			// Accepts "-?", "/?", "-h" and "/h".
			foreach( var cSwitch in switches )
				if( args[ 0 ] == cSwitch + "?" || args[ 0 ] == cSwitch + "h" )
					return true;

			return false;
		}

		/// <summary>
		/// write error and set error flag
		/// </summary>
		/// <param name="s"></param>
		private void WriteError( string s )
		{
			Console.Error.WriteLine( s );
			hasError = true;
		}

		internal void DisplayHelp()
		{
			// options
			foreach( var opt in options )
				Console.WriteLine( opt.DisplayHelp( switches[ 0 ] ) );

			Console.WriteLine();

			// Expects the executing assembly to carry AssemblyTitle, AssemblyProduct and
			// AssemblyFileVersion attributes; each array is indexed at [0].
			var assembly = Assembly.GetExecutingAssembly();
			object[] attributes = assembly.GetCustomAttributes( typeof( AssemblyTitleAttribute ), false );
			Console.WriteLine( ( attributes[ 0 ] as AssemblyTitleAttribute ).Title + " " + assembly.GetName().Version.ToString() );

			attributes = assembly.GetCustomAttributes( typeof( AssemblyProductAttribute ), false );
			object[] fileVersions = assembly.GetCustomAttributes( typeof( AssemblyFileVersionAttribute ), false );
			Console.WriteLine( ( attributes[ 0 ] as AssemblyProductAttribute ).Product + " " + ( fileVersions[ 0 ] as AssemblyFileVersionAttribute ).Version + " (c) by solreto.at 2011" );
		}

		/// <summary>
		/// Reports the exception message on stderr and sets the error flag, just like a parse
		/// error.
		/// </summary>
		internal void DisplayException( Exception ex )
		{
			WriteError( ex.Message );
		}
	}

	/// <summary>
	/// Base for the four option kinds. Parse calls OptionMatches, AcceptsValue and SetValue per
	/// token, then RequiredValueMissing and PerformChecks once after the loop, and DisplayHelp
	/// builds one help line.
	/// </summary>
	abstract class CommandLineOption<T>
	{
		/// <summary>
		/// checks if the current option matches this one
		/// </summary>
		/// <param name="s">string to be compared</param>
		/// <returns>true if match</returns>
		internal abstract bool OptionMatches( string s );

		/// <summary>
		/// sets reflected property of T to s. depending on generic type of expression property will be bool, int, or string
		/// </summary>
		/// <param name="s">string token</param>
		internal abstract void SetValue( T data, string s );

		/// <summary>
		/// gets AcceptsValue
		/// </summary>
		internal virtual bool AcceptsValue { get { return false; } }

		/// <summary>
		/// Options that cannot be required return false.
		/// </summary>
		internal abstract bool RequiredValueMissing();
		internal virtual string Name { get { return ""; } }
		internal virtual string PerformChecks() { return null; }

		internal abstract string DisplayHelp( char switchChar );
	}

	/// <summary>
	/// Option that takes the next token as a string. It can lowercase that value, mark it required,
	/// and validate it with format-string checks.
	/// </summary>
	class CommandLineStringOption<T> : CommandLineOption<T>
	{
		private string option;
		private string name;
		private string description;
		private System.Linq.Expressions.Expression<Func<T, string>> parameter;
		private bool toLower;
		private bool valueToLower;
		private bool required;

		internal CommandLineStringOption( string option, string name, string description, System.Linq.Expressions.Expression<Func<T, string>> parameter, bool toLower )
		{
			this.option = option;
			this.name = name;
			this.description = description;
			this.parameter = parameter;
			this.toLower = toLower;
		}

		/// <summary>
		/// Lowercases the incoming text only; option itself is not lowercased, so it must be
		/// registered in lowercase to match when toLower is set.
		/// </summary>
		internal override bool OptionMatches( string s )
		{
			if( toLower )
				return option == s.ToLower();
			else
				return option == s;
		}

		internal override bool AcceptsValue { get { return true; } }

		internal override void SetValue( T data, string s )
		{
			// Value keeps the possibly lowercased text so the required test and the checks see
			// exactly what was stored in the property.
			Value = valueToLower ? s.ToLower() : s;
			var pi = parameter.GetPropertyInfo();
			pi.SetValue( data, Value, null );
		}

		internal override bool RequiredValueMissing()
		{
			// An empty-string value counts as missing.
			return required && String.IsNullOrEmpty(Value);
		}

		private string Value;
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

		/// <summary>
		/// One predicate and its error text. The error is used as a String.Format pattern with the
		/// value as {0}.
		/// </summary>
		private class Check
		{
			public Func<string, bool> check { get; set; }
			public string error { get; set; }
		}

		private List<Check> checks = null;
		internal CommandLineStringOption<T> AddCheck( Func<string, bool> check, string error )
		{
			if( checks == null )
				checks = new List<Check>();

			checks.Add( new Check() { check = check, error = error } );
			return this;
		}

		/// <summary>
		/// Checks are skipped for an absent or empty value, and the first failing predicate ends
		/// the run. Example: "-t x" under Main's check fails and returns "type must be N, S, W, U,
		/// or R".
		/// </summary>
		internal override string PerformChecks()
		{
			if( String.IsNullOrEmpty( Value ) ) return null;
			if( checks == null ) return null;

			foreach( var c in checks )
				if( !c.check( Value ) )
					return String.Format( c.error, Value );
			return null;
		}

		internal override string Name { get { return name; } }

		internal override string DisplayHelp( char switchChar )
		{
			var s = switchChar + option;
			// Pads to the next multiple of 8 columns; an already aligned length gets a full 8
			// spaces. Example: "-o" (2) gets 6 spaces to reach 8, and "[order] " brings it to 16.
			// Since 16 % 8 is 0, the next step adds 8 spaces and the description starts at column
			// 24.
			s += new String( ' ', 8 - s.Length % 8 ) + "[" + name + "] ";
			s += new String( ' ', 8 - s.Length % 8 ) + description;
			return s;
		}
	}

	/// <summary>
	/// Option whose value is parsed as an unsigned 32-bit integer and written to a uint? property.
	/// </summary>
	class CommandLineUIntOption<T> : CommandLineOption<T>
	{
		private string option;
		private string name;
		private string description;
		private System.Linq.Expressions.Expression<Func<T, uint?>> parameter;
		private bool toLower;
		private bool required;

		internal CommandLineUIntOption( string option, string name, string description, System.Linq.Expressions.Expression<Func<T, uint?>> parameter, bool toLower )
		{
			this.option = option;
			this.name = name;
			this.description = description;
			this.parameter = parameter;
			this.toLower = toLower;
		}

		internal override bool OptionMatches( string s )
		{
			if( toLower )
				return option == s.ToLower();
			else
				return option == s;
		}

		internal override bool AcceptsValue { get { return true; } }

		/// <summary>
		/// Raw text is kept apart from the parsed Value so PerformChecks can tell "absent" from
		/// "present but not a number".
		/// </summary>
		private string stringValue;
		private List<Check> checks = null;
		private uint? Value;
		internal override void SetValue( T data, string s )
		{
			stringValue = s;
			uint ui;
			// On a failed parse, such as "-5" or "abc", neither Value nor the property is written.
			if( UInt32.TryParse( s, out ui ) )
			{
				Value = ui;
				var pi = parameter.GetPropertyInfo();
				pi.SetValue( data, ui, null );
			}
		}

		internal override bool RequiredValueMissing()
		{
			return required && !Value.HasValue;
		}

		internal CommandLineUIntOption<T> SetRequired()
		{
			required = true;
			return this;
		}

		private class Check
		{
			public Func<uint, bool> check { get; set; }
			public string error { get; set; }
		}

		internal CommandLineUIntOption<T> AddCheck( Func<uint, bool> check, string error )
		{
			if( checks == null )
				checks = new List<Check>();

			checks.Add( new Check() { check = check, error = error } );
			return this;
		}

		internal override string PerformChecks()
		{
			if( String.IsNullOrEmpty( stringValue ) ) return null;
			// Example: "-n abc" leaves Value null and returns "'abc' is not a valid integer for
			// option 'n'" (with name standing in for the second slot).
			if( !Value.HasValue ) return string.Format( "'{0}' is not a valid integer for option '{1}'", stringValue, name );
			if( checks == null ) return null;

			foreach( var c in checks )
				if( !c.check( Value.Value ) )
					return String.Format( c.error, Value.Value );
			return null;
		}

		internal override string Name { get { return name; } }

		internal override string DisplayHelp( char switchChar )
		{
			var s = switchChar + option;
			s += new String( ' ', 8 - s.Length % 8 ) + "[" + name + "] ";
			s += new String( ' ', 8 - s.Length % 8 ) + description;
			return s;
		}
	}

	/// <summary>
	/// Flag option: takes no value, and finding its switch sets the bound bool property to true.
	/// </summary>
	class CommandLineBoolOption<T> : CommandLineOption<T>
	{
		private string option;
		private string description;
		private System.Linq.Expressions.Expression<Func<T, bool>> parameter;
		private bool toLower;

		internal CommandLineBoolOption( string option, string description, System.Linq.Expressions.Expression<Func<T, bool>> parameter, bool toLower )
		{
			this.option = option;
			this.description = description;
			this.parameter = parameter;
			this.toLower = toLower;
		}

		internal override bool OptionMatches( string s )
		{
			if( toLower )
				return option == s.ToLower();
			else
				return option == s;
		}

		internal override bool RequiredValueMissing()
		{
			return false;
		}

		/// <summary>
		/// Parse passes null for s because AcceptsValue is false; the property only ever becomes
		/// true.
		/// </summary>
		internal override void SetValue( T data, string s )
		{
			var pi = parameter.GetPropertyInfo();
			pi.SetValue( data, true, null );
		}

		internal override string DisplayHelp( char switchChar )
		{
			var s = switchChar + option;
			s += new String( ' ', 8 - s.Length % 8 ) + description;
			return s;
		}
	}

	/// <summary>
	/// Switch that runs a callback on the data object instead of setting a property.
	/// </summary>
	class CommandLineActionOption<T> : CommandLineOption<T>
	{
		public delegate void Action( T data );

		private string option;
		private string description;
		private bool toLower;
		private Action action;

		internal CommandLineActionOption( string option, string description, Action action, bool toLower )
		{
			this.option = option;
			this.description = description;
			this.action = action;
			this.toLower = toLower;
		}

		internal override bool OptionMatches( string s )
		{
			if( toLower )
				return option == s.ToLower();
			else
				return option == s;
		}

		/// <summary>
		/// Runs right away while Parse is still walking the args, so it sees only the values set by
		/// earlier tokens.
		/// </summary>
		internal override void SetValue( T data, string s )
		{
			action.Invoke( data );
		}

		internal override bool RequiredValueMissing()
		{
			return false;
		}

		internal override string DisplayHelp( char switchChar )
		{
			var s = switchChar + option;
			s += new String( ' ', 8 - s.Length % 8 ) + description;
			return s;
		}
	}

	internal static class Reflection
	{
		/// <summary>
		/// The lambda body must be a direct member access such as p =&gt; p.OrderBy; any other
		/// shape fails the cast. A field access gives null from the "as" conversion.
		/// </summary>
		internal static PropertyInfo GetPropertyInfo<T, P>( this System.Linq.Expressions.Expression<Func<T, P>> expression )
		{
			var mex = (System.Linq.Expressions.MemberExpression)expression.Body;
			return mex.Member as PropertyInfo;
		}
	}

	/// <summary>
	/// Target of the option lambdas. Both properties stay null when their switch is absent.
	/// </summary>
	class ListCIParameters
	{
		internal string OrderBy { get; set; }
		internal string Type { get; set; }
	}

	/// <summary>
	/// Entry point: handles help, parses the options, then prints the filtered and sorted culture
	/// table.
	/// </summary>
	class ListCI
	{
		static void Main( string[] args )
		{
			var data = new ListCIParameters();
			// Parser-level lowercasing makes "/O" and "-o" the same switch.
			var opt = new CommandLineParser<ListCIParameters>( data, true );	// lower
			// ValueToLower runs before the check, so "-o LCID" is stored as "lcid" and passes. The
			// error text has no {0}, so the rejected value is not echoed.
			opt.Add( "o", "order", "order by lcid, name, display", p => p.OrderBy ).ValueToLower().AddCheck( s => s == "lcid" || s == "name" || s == "display", "order by must be 'lcid', 'name', or 'display'" );
			opt.Add( "t", "type", "restrict to type N,S,W,U,R", p => p.Type ).ValueToLower().AddCheck( s => s == "n" || s == "s" || s == "w" || s == "u" || s == "r", "type must be N, S, W, U, or R" );

			// With helpIfEmpty false, running with no arguments prints the full list instead of
			// help.
			if( opt.IsHelp( args, false ) )
			{
				Console.WriteLine( @"listci

displays list of culture infos

types: Neutral Specific Win32 User Replacement
" );
				opt.DisplayHelp();
			}
			else
			{
				opt.Parse( args );
				// Every parse error has already been written to stderr.
				if( opt.HasErrors ) return;

				Console.WriteLine( ".Net Culture Infos" );
				try
				{
					var cultureInfos = CultureInfo.GetCultures( CultureTypes.AllCultures );
					// The width comes from all cultures before filtering, so the Name column has
					// the same width whatever -t selects.
					var maxNameLength = cultureInfos.Max( c => c.Name.Length );
					Console.WriteLine( "LCID".PadLeft( 5 ) + " " + "Name".PadRight( maxNameLength ) + " Type  Display Name" );

					var l = cultureInfos.AsEnumerable();

					// A null Type matches no case, which leaves the list unfiltered. Each filter
					// keeps cultures whose CultureTypes has that bit set.
					switch( data.Type )
					{
						case "n":
							l = l.Where( i => ( i.CultureTypes & CultureTypes.NeutralCultures ) == CultureTypes.NeutralCultures );
							break;
						case "s":
							l = l.Where( i => ( i.CultureTypes & CultureTypes.SpecificCultures ) == CultureTypes.SpecificCultures );
							break;
						case "w":
							l = l.Where( i => ( i.CultureTypes & CultureTypes.InstalledWin32Cultures ) == CultureTypes.InstalledWin32Cultures );
							break;
						case "u":
							l = l.Where( i => ( i.CultureTypes & CultureTypes.UserCustomCulture ) == CultureTypes.UserCustomCulture );
							break;
						case "r":
							l = l.Where( i => ( i.CultureTypes & CultureTypes.ReplacementCultures ) == CultureTypes.ReplacementCultures );
							break;
					}

					// Without -o the cultures stay in the order GetCultures returned them.
					switch( data.OrderBy )
					{
						case "lcid":
							l = l.OrderBy( i => i.LCID );
							break;
						case "name":
							l = l.OrderBy( i => i.Name );
							break;
						case "display":
							l = l.OrderBy( i => i.DisplayName );
							break;
					}

					foreach( var ci in l )
					{
						// A fixed five-character column, one position per flag in N, S, W, U, R
						// order, with a space where the flag is absent. Example: a culture flagged
						// Specific and InstalledWin32 prints " SW  ".
						var type =
							( ( ci.CultureTypes & CultureTypes.NeutralCultures ) == CultureTypes.NeutralCultures ? "N" : " " ) +
							( ( ci.CultureTypes & CultureTypes.SpecificCultures ) == CultureTypes.SpecificCultures ? "S" : " " ) +
							( ( ci.CultureTypes & CultureTypes.InstalledWin32Cultures ) == CultureTypes.InstalledWin32Cultures ? "W" : " " ) +
							( ( ci.CultureTypes & CultureTypes.UserCustomCulture ) == CultureTypes.UserCustomCulture ? "U" : " " ) +
							( ( ci.CultureTypes & CultureTypes.ReplacementCultures ) == CultureTypes.ReplacementCultures ? "R" : " " );
						Console.WriteLine( ci.LCID.ToString().PadLeft( 5 ) + " " + ci.Name.PadRight( maxNameLength ) + " " + type + " " + ci.DisplayName );
					}
				}
				catch( Exception ex )
				{
					opt.DisplayException( ex );
				}
			}
		}
	}
}
