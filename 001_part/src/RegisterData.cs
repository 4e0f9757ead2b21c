/*
 * Holds one register's key, name, scope and type, plus a location and a flat string array of
 * values with line and column counts.
 */
using System;

/// <summary>
/// INVALID is -1, so the counted scopes start at APP = 0.
/// </summary>
public enum RegisterScope
{
	INVALID = -1,
	APP,
	PACKAGE,
	CHAPTER,
	CONTENT,
	PAGE,
}

public enum RegisterType
{
	INVALID = -1,
	SIMPLE,
	LIST,
	MATRIX,
}

[Serializable]
public class RegisterData
{
	public string key;
	public string name;
	public RegisterScope scope;
	public RegisterType type;
	public string location;
	public string[] values;
	public int valuesLineCount;
	public int valuesColumnCount;

	/// <summary>
	/// New registers start with one empty value and a 1 by 1 size.
	/// </summary>
	public RegisterData(string key, string name, RegisterScope scope, RegisterType type)
	{
		this.key = key;
		this.name = name;
		this.scope = scope;
		this.type = type;

		// Initializing the variable values
		location = string.Empty;
		values = new string[] { string.Empty };
		valuesLineCount = 1;
		valuesColumnCount = 1;
	}

	/// <summary>
	/// Defaults to empty key and name, APP scope and SIMPLE type.
	/// </summary>
	public RegisterData()
		: this(string.Empty, string.Empty, RegisterScope.APP, RegisterType.SIMPLE)
	{
	}
	/// <summary>
	/// If the source has null values, the copy's values stay null.
	/// </summary>
	public RegisterData(RegisterData other)
	{
		this.key = other.key;
		this.name = other.name;
		this.scope = other.scope;
		this.type = other.type;
		this.location = other.location;
		// The values array is cloned, so writing into the copy's values leaves the other's alone.
		this.values = other.values != null ? (string[])other.values.Clone() : null;
		this.valuesLineCount = other.valuesLineCount;
		this.valuesColumnCount = other.valuesColumnCount;
	}
}
