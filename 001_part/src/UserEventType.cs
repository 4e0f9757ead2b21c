using UnityEngine;

public enum UserEventType{
	Begin,
	Ended,
	Moved,
	Touched,
	EndTouched,
	Completed,
	Canceled,
	Restoring,
	Changed
}
