/*
 * Implements the ALIAS, CURRENT, ECHO, EVAL, REGK, REGN and REGS functions and the LangFunction
 * base they share. ExpressionEvaluator registers each under its upper-cased GetName, calls Execute
 * with the call's arguments after GetInfo has split them on commas and deleted every space, and
 * puts the returned string in place of the call. ALIAS resolves location aliases, CURRENT reads
 * the open navigation state, ECHO returns its first argument, EVAL computes an NCalc expression,
 * and the REG functions read registers through RegisterManager.
 */
using System;
using System.Linq;

public class AliasLangFunction : LangFunction
{
    /// <summary>
    /// Name of the function
    /// </summary>
    private readonly string name = "ALIAS";

    public override string GetName()
    {
        return name;
    }

    public override string Execute(string[] args)
    {
        if (args.Length < 1)
        {
            UnifyDebugger.LogError("ALIAS LangFunction called with not enough arguments");
            return null;
        }

        // false lets a user alias saved in PlayerPrefs win over the app's alias map; the map is
        // used only when no user value is stored.
        string result = RegisterManager.GetAlias(args.First(), false);

        // A missing alias returns null, which removes the call from the evaluated text.
        if (string.IsNullOrEmpty(result))
        {
            UnifyDebugger.LogError("Alias not defined: " + args.First());
            return null;
        }

        return result;
    }
}

public class CurrentContentLangFunction : LangFunction
{
    private readonly string name = "CURRENT";

    public override string GetName()
    {
        return name;
    }

    public override string Execute(string[] args)
    {
        if (args.Length < 1)
        {
            UnifyDebugger.LogError("CURRENT LangFunction called with not enough arguments");
            return null;
        }

        // Same argument choices as LAST, NEXT and PREV, read from the currently open content.
        string arg = args[0].ToLower();

        switch (arg)
        {
            case "notebook":
                return AppController.CurrentPackage.data.prefix;

            case "subject":
                return AppController.CurrentSubject.Prefix;

            case "front":
                int i = AppController.CurrentFront;
                return i.ToString();

            case "chapter":
                int t = AppController.CurrentChapter.data.chapter.Id;
                return t.ToString();

            case "lesson":
                return AppController.CurrentLesson.Unit;
        }

        UnifyDebugger.LogError("CURRENT LangFunction received unsupported argument: " + arg);

        return "<ERROR>";
    }
}

class EchoLangFunction : LangFunction
{
    private readonly string name = "ECHO";

    public override string GetName()
    {
        return name;
    }

    public override string Execute(string[] args)
    {
        if (args.Length <= 0)
        {
            return string.Empty;
        }

        // Spaces are already gone, so ECHO[hello world] gives "helloworld", and ECHO[a,b] gives
        // "a".
        return args.First();
    }
}

class EvalLangFunction : LangFunction
{
    public static readonly string name = "EVAL";

    public override string GetName()
    {
        return name;
    }

    public override string Execute(string[] args)
    {
        if (args.Length <= 0)
        {
            UnifyDebugger.LogError("Called " + name + " function without parameters");

            return string.Empty;
        }

        // Since arguments are split on commas, a formula such as Max(1,2) arrives as "Max(1";
        // NCalc then throws, the error is logged and the call becomes an empty string.
        string expressionString = args[0].Trim();

        if (string.IsNullOrEmpty(expressionString))
        {
            UnifyDebugger.LogError("Called " + name + " function with empty parameter");

            return string.Empty;
        }

        // IgnoreCaseAtBuiltInFunctions lets built-in function names such as abs match in any case.
        var expression = new NCalc.Expression(expressionString, NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions);

        object result = string.Empty;

        try
        {
            result = expression.Evaluate();
        }
        catch (Exception err)
        {
            UnityEngine.Debug.LogError("Error while evaluating expression \"" + expressionString + "\"\n" +
                                       err.Message + "\n" + err.StackTrace);
        }

        return result.ToString();
    }
}

class GetRegValueByKeyFunction : LangFunction
{
    private readonly string name = "REGK";

    public override string GetName()
    {
        return name;
    }

    public override string Execute(string[] args)
    {
        if (args.Length <= 0)
        {
            UnifyDebugger.LogError("Called " + name + " function without parameters");

            return string.Empty;
        }

        // One argument reads the plain register, two a list entry and three or more a matrix cell;
        // extra arguments are ignored.
        string getKey = args[0].Trim();

        if (args.Length == 1)
        {
            return RegisterManager.LoadRegister(getKey);
        }

        if (args.Length == 2)
        {
            // Indices are parsed as floats and truncated, so "2.9" becomes 2, and are 1-based:
            // RegisterManager subtracts one, so REGK[score,2] reads column 1. A non-numeric index
            // makes float.Parse throw a FormatException that Execute does not catch.
            int getIndex = (int)float.Parse(args[1]);
            return RegisterManager.LoadRegisterList(getKey, getIndex);
        }

        if (args.Length >= 3)
        {
            int getRowIndex = (int)float.Parse(args[1]);
            int getColIndex = (int)float.Parse(args[2]);

            return RegisterManager.LoadRegisterMatrix(getKey, getRowIndex, getColIndex);
        }

        return string.Empty;
    }
}

class GetRegValueByNameFunction : LangFunction
{
    private readonly string name = "REGN";

    public override string GetName()
    {
        return name;
    }

    public override string Execute(string[] args)
    {
        if (args.Length <= 0)
        {
            UnifyDebugger.LogError("Called " + name + " function without parameters");

            return string.Empty;
        }

        // Same as REGK, but the first argument is a register's name, which RegisterManager maps to
        // its key before loading.
        string getKeyName = args[0].Trim();

        if (args.Length == 1)
        {
            return RegisterManager.LoadRegisterByName(getKeyName);
        }

        if (args.Length == 2)
        {
            int getIndex = (int)float.Parse(args[1]);
            return RegisterManager.LoadRegisterListByName(getKeyName, getIndex);
        }

        if (args.Length >= 3)
        {
            int getRowIndex = (int)float.Parse(args[1]);
            int getColIndex = (int)float.Parse(args[2]);

            return RegisterManager.LoadRegisterMatrixByName(getKeyName, getRowIndex, getColIndex);
        }

        return string.Empty;
    }
}

class GetSystemRegValueByKeyLangFunction : LangFunction
{
    private readonly string name = "REGS";

    public override string GetName()
    {
        return name;
    }

    public override string Execute(string[] args)
    {
        if (args.Length <= 0)
        {
            UnifyDebugger.LogError("Called " + name + " function without parameters");

            return string.Empty;
        }

        string keyLoad = args.First().Trim();

        if (string.IsNullOrEmpty(keyLoad))
        {
            UnifyDebugger.LogError("Called " + name + " function with empty parameter");

            return string.Empty;
        }

        // Known names such as PageIndex are matched case-insensitively by LoadSystemRegister; any
        // other key is read from PlayerPrefs under the system prefix, empty if unset.
        return RegisterManager.LoadSystemRegister(keyLoad);
    }
}

/// <summary>
/// GetName must be unique once upper-cased: RegisterFunction logs and skips a second function with
/// the same name.
/// </summary>
public abstract class LangFunction
{
    /// <summary>
    /// Returns the name of this LangFunction. Will be used by the language processor to decide which function to evaluate
    /// </summary>
    public abstract string GetName();

    /// <summary>
    /// Called by the language processor when it evaluates an expression that calls this LangFunction
    /// </summary>
    /// <param name="args">The list of arguments being used in this call</param>
    /// <returns>This must return a string, representing the result of executing this LangFunction. If the return is null the language processor is not guarranteed to function correctly.</returns>
    public abstract string Execute(string[] args);
}
