/*
 * Register shapes: a single value, a list, or a matrix.
 */
using System;

[Serializable]
public enum RegisterType
{
	SIMPLE,
	LIST,
	MATRIX
}
