// Stand-in for the Google Analytics v4 plug-in's Field and Fields (plain; see README).

/// <summary>A tracker field, named by its Measurement Protocol parameter (e.g. "uid").</summary>
public class Field
{
    public Field(string parameter)
    {
        Parameter = parameter;
    }

    public string Parameter { get; private set; }

    public override string ToString()
    {
        return Parameter;
    }
}

/// <summary>The tracker fields the project sets.</summary>
public static class Fields
{
    public static readonly Field USER_ID = new Field("uid");
}
