/*
 * A named group whose ToString returns the name it was built with.
 */
using UnityEngine;

public class IDEGroup {

	public string m_Name;

	public IDEGroup( string name ) {
		m_Name = name;
	}   

	public override string ToString() {
		return m_Name;
	}
}
