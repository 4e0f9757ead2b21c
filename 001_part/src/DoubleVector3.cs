/*
 * Stores a three-component vector in double precision, with component-wise addition, subtraction
 * and exact equality. As a class it is shared by reference, so Set changes the value for every
 * holder. The operators and zero always return new instances.
 */
using UnityEngine;

public class DoubleVector3 {

	public double x;
	public double y;
	public double z;
	
	public DoubleVector3() {
		x = 0;
		y = 0;
		z = 0;
	}
	
	public DoubleVector3(double _x, double _y, double _z) {
		x = _x;
		y = _y;
		z = _z;
	}
	
	public static DoubleVector3 zero
	{
		get {return new DoubleVector3(0, 0, 0);}
	}
	
	public void Set(double _x, double _y, double _z) {
		x = _x;
		y = _y;
		z = _z;
	}

	public static DoubleVector3 operator +(DoubleVector3 c1, DoubleVector3 c2) {
		DoubleVector3 retVal = new DoubleVector3();
		retVal.Set(c1.x + c2.x, c1.y + c2.y, c1.z + c2.z);
		return retVal;
	}
	
	public static DoubleVector3 operator -(DoubleVector3 c1, DoubleVector3 c2) {
		DoubleVector3 retVal = new DoubleVector3();
		retVal.Set(c1.x - c2.x, c1.y - c2.y, c1.z - c2.z);
		return retVal;
	}
	
	public static bool operator ==(DoubleVector3 c1, DoubleVector3 c2) { 
		return ((c1.x == c2.x) && (c1.y == c2.y) && (c1.z == c2.z)); 
	}
	
	public static bool operator !=(DoubleVector3 c1, DoubleVector3 c2) { 
		// True when any component differs, the inverse of ==.
		return ((c1.x != c2.x) || (c1.y != c2.y) || ((c1.z == c2.z) == false)); 
	}
}
