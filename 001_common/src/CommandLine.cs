using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;

namespace common
{
  /// <summary>
  /// command line parser static factory
  /// </summary>
  static class CommandLineParser
  {
    /// <summary>
    /// create instance with type inference
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="data"></param>
    /// <param name="toLower"></param>
    /// <returns></returns>
    public static CommandLineParser<T> Create<T>(T data, bool toLower)
    {
      return new CommandLineParser<T>(data, toLower);
    }
  }


  /// <summary>
  /// analyses command line arguments
  /// </summary>
  /// <typeparam name="T"></typeparam>
  class CommandLineParser<T>
  {
    enum ParametersAllowed { None, One, Any }

    List<CommandLineOption<T>> options=new List<CommandLineOption<T>>();

    List<string> parameters=new List<string>();


    // parsing rules

    bool toLower;
    char[] switches;
    ParametersAllowed allowParameters;
    bool allowedParametersRequired;
    Expression<Func<T, string>> parameter;


    // parsing result

    bool hasError;
    T data;
    string parameterValue;


    /// <summary>
    /// creates a parser using the some default rules
    /// </summary>
    /// <param name="data"></param>
    /// <param name="toLower"></param>
    public CommandLineParser(T data, bool toLower)
    {
      this.toLower=toLower;
      this.data=data;
      // The first entry, '-', is the one used when help text is printed.
      switches=new char[] {'-', '/' };
    }


    /// <summary>
    /// config any parameters allowed
    /// </summary>
    /// <returns></returns>
    public CommandLineParser<T> AllowParameters()
    {
      allowParameters=ParametersAllowed.Any;
      return this;
    }


    /// <summary>
    /// config exactly one parameter allowed
    /// </summary>
    /// <param name="parameter">target value to store this parameter to</param>
    /// <param name="required">is mandatory to have the parameter? False for an optional parameter</param>
    /// <returns></returns>
    public CommandLineParser<T> AllowParameter(Expression<Func<T, string>> parameter, bool required)
    {
      allowParameters=ParametersAllowed.One;
      allowedParametersRequired=required;
      this.parameter=parameter;
      return this;
    }


    /// <summary>
    /// signals an error e.g. if an unknown option appears in the command line
    /// </summary>
    public bool HasErrors { get { return hasError; } }


    /// <summary>
    /// add string option with "name" and then a string value
    /// </summary>
    /// <param name="option"></param>
    /// <param name="name"></param>
    /// <param name="description"></param>
    /// <param name="parameter"></param>
    /// <returns></returns>
    public CommandLineStringOption<T> Add(string option, string name, string description, Expression<Func<T, string>> parameter)
    {
      var o=new CommandLineStringOption<T>(option, name, description, parameter, false);
      options.Add(o);
      return o;
    }
    
    
    /// <summary>
    /// add string option with "name" and then a string value
    /// </summary>
    /// <param name="option"></param>
    /// <param name="name"></param>
    /// <param name="description"></param>
    /// <param name="parameter"></param>
    /// <param name="toLower"></param>
    /// <returns></returns>
    public CommandLineStringOption<T> Add(string option, string name, string description, Expression<Func<T, string>> parameter, bool toLower)
    {
      var o=new CommandLineStringOption<T>(option, name, description, parameter, toLower);
      options.Add(o);
      return o;
    }


    /// <summary>
    /// add numeric option with "name" and then a nullable integer value
    /// </summary>
    /// <param name="option"></param>
    /// <param name="name"></param>
    /// <param name="description"></param>
    /// <param name="parameter"></param>
    /// <returns></returns>
    public CommandLineUIntOption<T> Add(string option, string name, string description, Expression<Func<T, uint?>> parameter)
    {
      var o=new CommandLineUIntOption<T>(option, name, description, parameter, false);
      options.Add(o);
      return o;
    }


    /// <summary>
    /// add numeric option with "name" and then a nullable integer value
    /// </summary>
    /// <param name="option"></param>
    /// <param name="name"></param>
    /// <param name="description"></param>
    /// <param name="parameter"></param>
    /// <param name="toLower"></param>
    /// <returns></returns>
    public CommandLineUIntOption<T> Add(string option, string name, string description, Expression<Func<T, uint?>> parameter, bool toLower)
    {
      var o=new CommandLineUIntOption<T>(option, name, description, parameter, toLower);
      options.Add(o);
      return o;
    }


    /// <summary>
    /// add boolean option that just can be present
    /// </summary>
    /// <param name="option"></param>
    /// <param name="description"></param>
    /// <param name="parameter"></param>
    /// <returns></returns>
    public CommandLineBoolOption<T> Add(string option, string description, Expression<Func<T, bool>> parameter)
    {
      var o=new CommandLineBoolOption<T>(option, description, parameter, false);
      options.Add(o);
      return o;
    }


    /// <summary>
    /// add boolean option that just can be present
    /// </summary>
    /// <param name="option"></param>
    /// <param name="description"></param>
    /// <param name="parameter"></param>
    /// <param name="toLower"></param>
    /// <returns></returns>
    public CommandLineBoolOption<T> Add(string option, string description, Expression<Func<T, bool>> parameter, bool toLower)
    {
      var o=new CommandLineBoolOption<T>(option, description, parameter, toLower);
      options.Add(o);
      return o;
    }


    /// <summary>
    /// add action option that executes an action when present
    /// </summary>
    /// <param name="option"></param>
    /// <param name="description"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    public CommandLineActionOption<T> Add(string option, string description, CommandLineActionOption<T>.Action action)
    {
      var o=new CommandLineActionOption<T>(option, description, action, false);
      options.Add(o);
      return o;
    }


    /// <summary>
    /// add action option that executes an action when present
    /// </summary>
    /// <param name="option"></param>
    /// <param name="description"></param>
    /// <param name="action"></param>
    /// <param name="toLower"></param>
    /// <returns></returns>
    public CommandLineActionOption<T> Add(string option, string description, CommandLineActionOption<T>.Action action, bool toLower)
    {
      var o=new CommandLineActionOption<T>(option, description, action, toLower);
      options.Add(o);
      return o;
    }


    /// <summary>
    /// parses the given command line
    /// </summary>
    /// <param name="args"></param>
    public void Parse(string[] args)
    {
      for (int i=0; i<args.Length; i++)
      {
        // An empty argument is no switch, so it is reported like any other bare argument.
        if (args[i].Length>0 && switches.Contains(args[i][0]))
        {
          // When toLower is set, the whole argument is lowercased before the switch character is
          // stripped, so "/CI" and "-ci" both become "ci".
          var s=(toLower ? args[i].ToLower() : args[i]).Substring(1);

          bool found=false;
          foreach (var option in options)
          {
            // The first registered option that matches wins; later options with the same name are
            // never reached.
            if (option.OptionMatches(s))
            {
              found=true;

              if (option.AcceptsValue)
              {
                // The following argument is consumed as the value even when it starts with a
                // switch character, so "-ci -out" sets the culture to "-out".
                if (i<args.Length-1) option.SetValue(data, args[++i]);
                else WriteError("Error at "+args[i]+": "+option.Name+" expected");
              }
              else option.SetValue(data, null);

              break;
            }
          }

          // Parsing continues after an error so every bad argument is reported, while hasError
          // stops all later checks.
          if (!found) WriteError("Error at "+args[i]+": unrecognized option");
        }
        else if (allowParameters==ParametersAllowed.Any)
        {
          parameters.Add(toLower ? args[i].ToLower() : args[i]);
        }
        else if (allowParameters==ParametersAllowed.One)
        {
          // With a single parameter allowed, a second bare argument silently overwrites the first
          // instead of raising an error.
          parameterValue=toLower ? args[i].ToLower() : args[i];
          var p=parameter.GetPropertyInfo();
          p.SetValue(data, parameterValue, null);
        }
        else
        {
          WriteError("Error: unknown option "+args[i]);
        }
      }

      // The phases run in order: unknown options, then missing required values, then value checks,
      // each skipped once an earlier one failed.
      if (hasError) return;

      // check for missing options (e.g. when required) or problems with entered options

      foreach (var option in options)
      {
        if (option.RequiredValueMissing()) WriteError("Error: "+option.Name+" missing");
      }


      if (hasError) return;

      foreach (var option in options)
      {
        var s=option.PerformChecks();
        // Only the first failing check across all options is reported before returning.
        if (s!=null) { WriteError("Error: "+s); return; }
      }


      // check for missing parameters (e.g. when required)

      if (hasError) return;

      switch (allowParameters)
      {
      case ParametersAllowed.None:
        break;

      case ParametersAllowed.One:
        // Whitespace-only counts as missing here, while options use IsNullOrEmpty.
        if (allowedParametersRequired && Tools.IsNullOrWhiteSpace(parameterValue)) 
          WriteError("Error: required parameter missing");
        break;

      case ParametersAllowed.Any:
        break;
      }
    }


    /// <summary>
    /// filters command line argument if they beginn with a question mark or h
    /// as per convention these are considered to ask for help
    /// </summary>
    /// <param name="args">an array of command line arguments</param>
    /// <param name="helpIfEmpty">if true then having no argument at all (args.length==0) will also be considered a request for help</param>
    /// <returns>boolean true if the first command line argument starts with a '/' or '-' followed by a '?' or 'h'</returns>
    public bool IsHelp(string[] args, bool helpIfEmpty)
    {
      // Only the first argument is examined, and the comparison is case-sensitive, so "-H" is not
      // treated as help.
      if (args.Length==0) return helpIfEmpty;
      else if (args[0]=="?") return true;

      foreach (var s in switches)
        if (args[0]==s+"?" || args[0]==s+"h") return true;

      return false;
    }


    void WriteError(string s)
    {
      Console.Error.WriteLine(s);
      hasError=true;
    }


    internal void DisplayHelp()
    {
      foreach (var option in options)
        Console.WriteLine(option.DisplayHelp(switches[0]));

      Console.WriteLine();
      var assembly=Assembly.GetExecutingAssembly();
      var titleAttributes=assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
      // Each attribute is indexed at [0] with no length check, so the assembly must carry title,
      // product and file version attributes or this throws.
      Console.WriteLine((titleAttributes[0] as AssemblyTitleAttribute).Title+
        " "+assembly.GetName().Version.ToString());

      var productAttributes=assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
      var fileVersionAttributes=assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
      Console.WriteLine((productAttributes[0] as AssemblyProductAttribute).Product+
        " "+(fileVersionAttributes[0] as AssemblyFileVersionAttribute).Version+
        " (c) by solreto.at 2011"
        );
    }


    internal void DisplayException(Exception ex)
    {
      WriteError(ex.Message);
    }
  }


  /// <summary>
  /// Each option decides for itself how it matches, whether it consumes a value and how it
  /// validates; the parser only sequences these calls.
  /// </summary>
  abstract class CommandLineOption<T>
  {
    internal abstract bool OptionMatches(string s);
    internal abstract void SetValue(T data, string s);
    internal abstract bool RequiredValueMissing();
    internal abstract string DisplayHelp(char switchChar);

    internal virtual bool AcceptsValue { get { return false; } }
    internal virtual string Name { get { return ""; } }
    internal virtual string PerformChecks() { return null; }
  }


  class CommandLineStringOption<T>: CommandLineOption<T>
  {
    private class Check
    {
      public Func<string, bool> check { get; set; }
      public string error { get; set; }
    }


    string option;
    string name;
    string description;
    Expression<Func<T, string>> parameter;

    bool toLower;
    bool valueToLower;
    bool required;

    List<Check> checks=null;
    string Value;


    internal CommandLineStringOption(string option, string name, string description, Expression<Func<T, string>> parameter, bool toLower)
    {
      this.option=option;
      this.name=name;
      this.description=description;
      this.parameter=parameter;
      this.toLower=toLower;
    }


    internal override bool OptionMatches(string s)
    {
      if (toLower) return option==s.ToLower();
      else return option==s;
    }


    internal override bool AcceptsValue { get { return true; } }


    internal override void SetValue(T data, string s)
    {
      // The lowercased value is both checked and stored in the target property.
      Value=valueToLower ? s.ToLower() : s;
      var p=parameter.GetPropertyInfo();
      p.SetValue(data, Value, null);
    }


    internal override bool RequiredValueMissing()
    {
      // A value set to an empty string counts as missing, the same as a value never given.
      return required && String.IsNullOrEmpty(Value);
    }


    /// <summary>
    /// option to config this as a required option
    /// </summary>
    /// <returns></returns>
    internal CommandLineStringOption<T> SetRequired()
    {
      required=true;
      return this;
    }
  

    /// <summary>
    /// option to config this to convert to lowercase
    /// </summary>
    /// <returns></returns>
    internal CommandLineStringOption<T> ValueToLower()
    {
      valueToLower=true;
      return this;
    }


    /// <summary>
    /// add a check function called when running with options
    /// </summary>
    /// <param name="check"></param>
    /// <param name="error"></param>
    /// <returns></returns>
    internal CommandLineStringOption<T> AddCheck(Func<string, bool> check, string error)
    {
      if (checks==null) checks=new List<Check>();
      checks.Add(new Check() { check=check, error=error });
      return this;
    }


    /// <summary>
    /// perform the (additional) checks on this option
    /// </summary>
    /// <returns></returns>
    internal override string PerformChecks()
    {
      // Checks are skipped when the option was not given, so an optional option with checks still
      // passes when absent.
      if (String.IsNullOrEmpty(Value)) return null;
      if (checks==null) return null;

      foreach (var a in checks)
        if (!a.check(Value)) return String.Format(a.error, Value);

      return null;
    }


    internal override string Name { get { return name; } }


    internal override string DisplayHelp(char switchChar)
    {
      string s=switchChar+option;
      // Pads to the next 8-column stop, always by at least one space: "-ci" (3 characters) gains 5
      // spaces, and an 8-character switch gains a full 8.
      s+=new String(' ', 8-s.Length%8)+"["+name+"] ";
      s+=new String(' ', 8-s.Length%8)+description;
      return s;
    }
  }

  
  class CommandLineUIntOption<T>: CommandLineOption<T>
  {
    private class Check
    {
      public Func<uint, bool> check { get; set; }
      public string error { get; set; }
    }


    string option;
    string name;
    string description;
    Expression<Func<T, uint?>> parameter;

    bool toLower;
    bool required;

    List<Check> checks=null;
    string stringValue;
    uint? Value;


    internal CommandLineUIntOption(string option, string name, string description, Expression<Func<T, uint?>> parameter, bool toLower)
    {
      this.option=option;
      this.name=name;
      this.description=description;
      this.parameter=parameter;
      this.toLower=toLower;
    }


    internal override bool OptionMatches(string s)
    {
      if (toLower) return option==s.ToLower();
      else return option==s;
    }


    internal override bool AcceptsValue { get { return true; } }


    internal override void SetValue(T data, string s)
    {
      stringValue=s;
      uint value;

      // An unparsable or negative number leaves Value null while stringValue keeps the raw text,
      // so PerformChecks can report it.
      if (UInt32.TryParse(s, out value))
      {
        Value=value;
        var p=parameter.GetPropertyInfo();
        p.SetValue(data, value, null);
      }
    }


    internal override bool RequiredValueMissing()
    {
      // An unparsable value also counts as missing, so a required option reports "missing" rather
      // than "not a valid integer".
      return required && !Value.HasValue;
    }


    /// <summary>
    /// call this method to configure this option as required
    /// </summary>
    /// <returns></returns>
    internal CommandLineUIntOption<T> SetRequired()
    {
      required=true;
      return this;
    }


    /// <summary>
    /// add a check function called when running with options
    /// </summary>
    /// <param name="check"></param>
    /// <param name="error"></param>
    /// <returns></returns>
    internal CommandLineUIntOption<T> AddCheck(Func<uint, bool> check, string error)
    {
      if (checks==null) checks=new List<Check>();
      checks.Add(new Check() { check=check, error=error });
      return this;
    }


    /// <summary>
    /// perform the (additional) checks on this option
    /// </summary>
    /// <returns></returns>
    internal override string PerformChecks()
    {
      if (String.IsNullOrEmpty(stringValue)) return null;
      else if (!Value.HasValue) return String.Format("'{0}' is not a valid integer for option '{1}'", stringValue, name);
      if (checks==null) return null;

      foreach (var a in checks)
        if (!a.check(Value.Value)) return String.Format(a.error, Value.Value);

      return null;
    }


    internal override string Name { get { return name; } }


    internal override string DisplayHelp(char switchChar)
    {
      string s=switchChar+option;
      s+=new String(' ', 8-s.Length%8)+"["+name+"] ";
      s+=new String(' ', 8-s.Length%8)+description;
      return s;
    }
  }


  class CommandLineBoolOption<T>: CommandLineOption<T>
  {
    string option;
    string description;
    Expression<Func<T, bool>> parameter;

    bool toLower;


    internal CommandLineBoolOption(string option, string description, Expression<Func<T, bool>> parameter, bool toLower)
    {
      this.option=option;
      this.description=description;
      this.parameter=parameter;
      this.toLower=toLower;
    }


    internal override bool OptionMatches(string s)
    {
      if (toLower) return option==s.ToLower();
      else return option==s;
    }


    internal override bool RequiredValueMissing()
    {
      return false;
    }


    internal override void SetValue(T data, string s)
    {
      var p=parameter.GetPropertyInfo();
      // Presence alone sets the property to true; the option never clears it.
      p.SetValue(data, true, null);
    }


    internal override string DisplayHelp(char switchChar)
    {
      string s=switchChar+option;
      s+=new String(' ', 8-s.Length%8)+description;
      return s;
    }
  }


  class CommandLineActionOption<T>: CommandLineOption<T>
  {
    public delegate void Action(T data);


    string option;
    string description;

    bool toLower;

    Action action;


    internal CommandLineActionOption(string option, string description, Action action, bool toLower)
    {
      this.option=option;
      this.description=description;
      this.action=action;
      this.toLower=toLower;
    }


    internal override bool OptionMatches(string s)
    {
      if (toLower) return option==s.ToLower();
      else return option==s;
    }


    internal override void SetValue(T data, string s)
    {
      // The action runs immediately during parsing, in command-line order, before any value checks
      // have taken place.
      action(data);
    }


    internal override bool RequiredValueMissing()
    {
      return false;
    }


    internal override string DisplayHelp(char switchChar)
    {
      string s=switchChar+option;
      s+=new String(' ', 8-s.Length%8)+description;
      return s;
    }
  }


  static class Reflection
  {
    internal static PropertyInfo GetPropertyInfo<T, P>(this Expression<Func<T, P>> expression)
    {
      // The expression body must be a direct member access such as p => p.CI, or the cast throws;
      // a field instead of a property yields null.
      var memberExpression=(MemberExpression)expression.Body;
      return memberExpression.Member as PropertyInfo;
    }
  }
}
