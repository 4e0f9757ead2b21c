/*
 * Scopes a register may belong to: app, package, chapter, content or page.
 */
using System;
 
[Serializable]
public enum RegisterScope
{
	APP,
	PACKAGE,
	CHAPTER,
	CONTENT,
	PAGE
}
