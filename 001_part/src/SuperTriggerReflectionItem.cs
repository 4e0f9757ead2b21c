using System.Reflection;
using System;

/// <summary>
/// Class that represents a item returned by system reflection.
/// </summary>
public class SuperTriggerReflectionItem {

	/// <summary>
	/// Defines the type of the member object.
	/// </summary>
	public SuperTriggerReflectionType reflectionType {
		// Set only through the constructor.
		get; private set;
	}

	/// <summary>
	/// MemberInfo object returned by Reflection (can be a method, a property, etc).
	/// </summary>
	public MemberInfo memberInfo {
		get; private set;
	}

	/// <summary>
	/// Attribute object that was added as extra meta-information to the Reflection item.
	/// </summary>
	public Attribute attribute {
		get; private set;
	}

    /// <summary>
    /// Constructor of <see cref="SuperTriggerReflectionItem"/> class.
    /// </summary>
	public SuperTriggerReflectionItem(MemberInfo memberInfo, Attribute attribute, SuperTriggerReflectionType reflectionType) {

		// Stores the member, its attribute and its kind together as one lookup result.
		this.memberInfo = memberInfo;
		this.attribute = attribute;
        this.reflectionType = reflectionType;
	}
}
