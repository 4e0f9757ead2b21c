/// <summary>
/// A two-int value type with two naming schemes over the same storage: x and row both read and
/// write a, and y and col both read and write b.
/// </summary>
public struct Point {
  public Point(int _a, int _b) {
    a = _a;
    b = _b;
  }
  public Point(int _a) {
    a = _a;
    b = 0;
  }

  public static Point One = new Point(1, 1);
  public static Point Zero = new Point(0, 0);

  public int x { get { return a; } set { a = value; } }
  public int y { get { return b; } set { b = value; } }
  public int row { get { return a; } set { a = value; } }
  public int col { get { return b; } set { b = value; } }
  public int a;
  public int b;

  public override string ToString() {
    return "Point(" + a + "," + b + ")";
  }

  /// <summary>
  /// Both components are multiplied, so Point(2,3) * 4 gives Point(8,12).
  /// </summary>
  public static Point operator *(Point p, int i) {
    return new Point(p.a * i, p.b * i);
  }

  public static bool operator ==(Point p, Point p2) {
    return p.a == p2.a && p.b == p2.b;
  }

  public static bool operator !=(Point p, Point p2) {
    return p.a != p2.a || p.b != p2.b;
  }

}
