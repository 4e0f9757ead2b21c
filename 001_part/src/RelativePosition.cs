/// <summary>
/// Value type pairing a distance and a relative angle with error terms, which the constructor sets
/// to zero when omitted.
/// </summary>
public struct RelativePosition {
	public float distance;
	public float distanceError;
	public float relativeAngle;
	public float relativeAngleError;

	public RelativePosition(float _distance, float _relativeAngle, float _distanceError = 0f, float _relativeAngleError = 0f) {
		distance = _distance;
		distanceError = _distanceError;
		relativeAngle = _relativeAngle;
		relativeAngleError = _relativeAngleError;
	}
}
