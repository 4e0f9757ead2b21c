using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public class ExpressionEvaluator
{
    #region Init

    private Dictionary<string, LangFunction> functionMap;

    /// <summary>
    /// How many times Evaluate goes over calls that evaluated output brought in.
    /// </summary>
    private const int MaxNestedPasses = 32;

    #region StaticStuff

    /// <summary>
    /// Retrieve a list of query expressions from a string. With this list you can evaluate each expression individually
    /// </summary>
    private readonly Regex expressionBlockRegex;

    /// <summary>
    /// Clean expression string from unused characters.
    /// </summary>
    private readonly Regex expressionRegex;

    #endregion //StaticStuff

    public ExpressionEvaluator()
    {
        functionMap = new Dictionary<string, LangFunction>();

        // Function names must start with an uppercase letter; RegisterFunction uppercases names so
        // map keys match what this pattern can capture.
        string _functionName = @"(?<funcName> [A-Z]+ [0-9A-Z]*)";
        // The argument list stops at the first '{' or ']', so an argument cannot itself hold a
        // nested bracketed call.
        string _argumentList = @"(?<argList> [^\{\]]*)";

        // The rest of the expression doesn't need the elements to be separated
        string _expression =
            @"\{\{ \s* " + _functionName + @" \s* \[ \s* " + _argumentList + @" \s* \] \s* \}\}";

        //The Query Query
        string _varExpression = @"\s* (?<before> .*) \s* " +
                                _expression +
                                @" \s* (?<after> .*) \s*";

        /* Options of the StringRegex */
        var options = RegexOptions.IgnorePatternWhitespace | RegexOptions.ExplicitCapture;

        expressionBlockRegex = new Regex(_expression, options);
        // Same call pattern with any text before and after it, so IsValidExpression accepts a
        // string with at least one call anywhere in it.
        expressionRegex = new Regex(_varExpression, options);

        // Runs after the regexes are built, because InitFunctions calls RegisterFunction, which
        // reads functionMap.
        InitFunctions();
    }

    /// <summary>
    /// Singleton instance of the ExpressionEvaluator. You can use this singleton to interact with the language processor
    /// </summary>
    public static ExpressionEvaluator instance = new ExpressionEvaluator();

    /// <summary>Initializes all the functions that this evaluator might encounter. Please, make this match between two language processor instances. </summary>
    public void InitFunctions()
    {
        // Names must be unique once uppercased; a duplicate is logged and ignored, so the first
        // registration wins.
        RegisterFunction(new AliasLangFunction());
        RegisterFunction(new CurrentContentLangFunction());
        RegisterFunction(new NextContentLangFunction());
        RegisterFunction(new PrevContentLangFunction());
        RegisterFunction(new GetRegValueByNameFunction());
        RegisterFunction(new GetRegValueByKeyFunction());
        RegisterFunction(new GetSystemRegValueByKeyLangFunction());
        RegisterFunction(new EchoLangFunction());
        RegisterFunction(new OpenFileLangFunction());
        RegisterFunction(new EvalLangFunction());
    }

    #endregion

    #region Public API

    /// <summary>
    /// Evaluates a raw string expression and outputs the expression evaluated as a string.
    /// </summary>
    /// <param name="expr">The expression string to be evaluated.</param>
    /// <param name="result">The output of the evaluated string. Will be null if something went wrong regarding the input</param>
    /// <param name="nestedPass">How many passes over new calls in the output led to this one; 0 for a caller.</param>
    /// <returns>true if the expression was evaluated, otherwise false.</returns>
    public bool Evaluate(string expr, out string result, int nestedPass = 0)
    {
        // Left null on every failure path, so callers can rely on result being null whenever false
        // is returned.
        result = null;

        if (string.IsNullOrEmpty(expr))
        {
            return false;
        }

        if (!IsValidExpression(expr))
        {
            UnifyDebugger.LogError("Expression is not valid: " + expr);
            return false;
        }

        ExpressionInfo[] infos = GetInfo(expr);

        if (infos == null)
        {
            UnifyDebugger.LogError("Failed to evaluate expression");
            return false;
        }

        LangFunction fuction = null;
        // Each call is replaced in place, leaving the text around it untouched, e.g. "Hi
        // {{ECHO[x]}}!" becomes "Hi x!".
        result = expr;

        foreach (ExpressionInfo info in infos)
        {
            if (functionMap.TryGetValue(info.functionName, out fuction))
            {
                // A function may return null; string.Replace then removes the matched text instead
                // of inserting anything.
                string _result = fuction.Execute(info.argumentList);

                // Replace swaps every copy of the same call text, so identical calls are evaluated
                // once but all get that value.
                result = result.Replace(info.expression, _result);
            }
            else
            {
                UnifyDebugger.LogError("Expression used undefined function: '" + info.functionName + "'");

                // One unknown function aborts the whole string and leaves result as a partial
                // substitution, not null.
                return false;
            }
        }

        if (IsValidExpression(result))
        {
            // If substitution produced new calls, evaluate again, at most MaxNestedPasses times, so
            // output that keeps producing calls stops with its last calls left in the text.
            if (nestedPass < MaxNestedPasses)
            {
                Evaluate(result, out result, nestedPass + 1);
            }
            else
            {
                UnifyDebugger.LogError("Expression keeps producing calls: " + expr);
            }
        }

        return true;
    }

    /// <summary>
    /// Parse an expression into the info data structure
    /// </summary>
    /// <param name="expr">The string expression to be parsed. It needs to follow the language specification!</param>
    /// <returns>An enumerable of ExpressionInfo with the infomartion contained in this expression. Null if failed</returns>
    public ExpressionInfo[] GetInfo(string expr)
    {
        // Checked here as well as in Evaluate so GetInfo can be called on its own.
        if (string.IsNullOrEmpty(expr) || !IsValidExpression(expr))
        {
            UnifyDebugger.LogError("Expression does not follow language specification: '" + expr + "'");
            return null;
        }

        Match expressionMatchResult = expressionBlockRegex.Match(expr);

        //Pre-allocate space for efficiency in the list 
        List<ExpressionInfo> resultList = new List<ExpressionInfo>(expressionMatchResult.Length);

        // A do-while works because IsValidExpression already guaranteed that the first Match
        // succeeds.
        do
        {
            ExpressionInfo info = new ExpressionInfo();

            info.functionName = expressionMatchResult.Groups["funcName"].Value;

            //I preferred to remove whitespaces from the argument list so every argument will be sendend truly clear. This may cause a problem if you want to send strings and preserve the space in the arguments.
            string cleanArgumentList = expressionMatchResult.Groups["argList"].Value.Replace(" ", string.Empty);
            // Empty pieces are dropped, so "[a,,b]" gives two arguments and "[]" gives an empty
            // array, which functions must handle.
            info.argumentList =
                cleanArgumentList.Split(',')
                    .Where(a => !string.IsNullOrEmpty(a))
                    .ToArray(); //Transform the comma-separated string into an Array

            // The full matched text, braces included; Evaluate uses it as the substring to
            // replace.
            info.expression = expressionMatchResult.Value;

            resultList.Add(info); //Add the result to a list

            expressionMatchResult = expressionMatchResult.NextMatch();
        } while (expressionMatchResult != null &&
                 expressionMatchResult.Success); //Search for any other matches for the regex

        return resultList.ToArray(); //Return
    }

    /// <summary>
    /// Imports a custom LangFunction to be used in the language
    /// </summary>
    /// <param name="func">The instance of the LangFunction to be imported</param>
    public void RegisterFunction(LangFunction func)
    {
        // Uppercased so a lowercase GetName still matches the uppercase-only name pattern in
        // expressions.
        string functionName = func.GetName().ToUpper();

        if (functionMap.ContainsKey(functionName))
        {
            UnifyDebugger.LogError("Trying to register a LangFunction already registered: " + functionName);
            return;
        }

        functionMap.Add(functionName, func);
    }

    /// <summary>Verifies if this string follows the language specification</summary>
    /// <param name="expr">The string expression to be verified</param>
    /// <returns>true if the string follows the language specification, otherwise false</returns>
    public bool IsValidExpression(string expr)
    {
        if (string.IsNullOrEmpty(expr))
        {
            return false;
        }

        return expressionRegex.IsMatch(expr);
    }

    #endregion
}

/// <summary>
/// The data structure holding the expression information
/// </summary>
public class ExpressionInfo
{
    /// <summary>
    /// The name of the function being requrested
    /// </summary>
    public string functionName;

    /// <summary>
    /// The comma-separated list of arguments being sent to the function
    /// </summary>
    public string[] argumentList;

    /// <summary>
    /// The string value of this expression
    /// </summary>
    public string expression;
}
