/// <summary>
/// A bag of optional analytics fields. Each field owns one bit in status, set while it holds a
/// non-empty value (or a positive page number).
/// </summary>
public class AnalyticsParameter {
	private string _location = string.Empty;
	private string _packageName = string.Empty;
	private int _pageNumber = 0;
	private string _eventDescriptor = string.Empty;
	private string _userToken = string.Empty;
	private string _editorKey = string.Empty;

	private string _timeValue = string.Empty;
	private string _intValue = string.Empty;
	private string _currencyValue = string.Empty;
	private string _stringValue = string.Empty;

	private int _status = 0;

	/**
	 * Sets a variable location of the event being logged.
	 */
	public string location {
		get {
			return _location;
		}
		set {
			_location = value;
			// Bit 1 marks location. An empty or null value clears the bit.
			if (string.IsNullOrEmpty (value)) _status &= ~1;
			else _status |= 1; 
		}
	}

	/**
     * Sets a variable to store the package name where the event is being logged.
     */
	public string packageName {
		get {
			return _packageName;
		}
		set {
			_packageName = value;
			if (string.IsNullOrEmpty (value)) _status &= ~2;
			else _status |= 2; 
		}
	}

	/**
     * Sets a variable to store the page number where the event is being logged.
     */
	public int pageNumber {
		get {
			return _pageNumber;
		}
		set {
			_pageNumber = value;
			// Page number uses bit 4 and counts as set only when it is above zero, so 0 and
			// negative numbers clear the bit.
			if (value <= 0) _status &= ~4;
			else _status |= 4; 
		}
	}

	/**
     * Sets a variable to store a custom descriptor for a given event.
     */
	public string eventDescriptor {
		get {
			return _eventDescriptor;
		}
		set {
			_eventDescriptor = value;
			if (string.IsNullOrEmpty (value)) _status &= ~8;
			else _status |= 8; 
		}
	}

	/**
     * Sets a variable to store the userToken of the user logging the event.
     */
	public string userToken {
		get {
			return _userToken;
		}
		set {
			_userToken = value;
			if (string.IsNullOrEmpty (value)) _status &= ~16;
			else _status |= 16; 
		}
	}

	/**
     * Sets a variable to store the editorKey.
     */
	public string editorKey {
		get {
			return _editorKey;
		}
		set {
			_editorKey = value;
			if (string.IsNullOrEmpty (value)) _status &= ~32;
			else _status |= 32; 
		}
	}

	/**
     * Set a variable to store another parameter value.
     */
	public string timeValue {
		get {
			return _timeValue;
		}
		set {
			_timeValue = value;
			if (string.IsNullOrEmpty (value)) _status &= ~64;
			else _status |= 64; 
		}
	}

	/**
     * Set a variable to store another parameter value.
     */
	public string intValue {
		get {
			return _intValue;
		}
		set {
			_intValue = value;
			if (string.IsNullOrEmpty (value)) _status &= ~128;
			else _status |= 128; 
		}
	}

	/**
     * Set a variable to store another parameter value.
     */
	public string currencyValue {
		get {
			return _currencyValue;
		}
		set {
			_currencyValue = value;
			// Bit 256 is never used: currencyValue takes 512 and stringValue takes 1024.
			if (string.IsNullOrEmpty (value)) _status &= ~512;
			else _status |= 512; 
		}
	}

	/**
     * Set a variable to store another parameter value.
     */
	public string stringValue {
		get {
			return _stringValue;
		}
		set {
			_stringValue = value;
			if (string.IsNullOrEmpty (value)) _status &= ~1024;
			else _status |= 1024; 
		}
	}

	/**
     * Get a integer value which describes each of the properties which are currently set.
     */
	public int status {
		// Example: a location plus a page number gives 1 | 4 = 5.
		get {
			return _status;
		}
	}

	public bool HasLocation() {
		return !string.IsNullOrEmpty (_location);
	}

	public bool HasPackageName() {
		return !string.IsNullOrEmpty (_packageName);
	}

	public bool HasPageNumber() {
		return _pageNumber > 0;
	}

	public bool HasEventDescriptor() {
		return !string.IsNullOrEmpty (_eventDescriptor);
	}

	public bool HasUserToken() {
		return !string.IsNullOrEmpty (_userToken);
	}

	public bool HasEditorKey() {
		return !string.IsNullOrEmpty (_editorKey);
	}

	public bool HasTimeValue() {
		return !string.IsNullOrEmpty (_timeValue);
	}

	public bool HasIntValue() {
		return !string.IsNullOrEmpty (_intValue);
	}

	public bool HasCurrencyValue() {
		return !string.IsNullOrEmpty (_currencyValue);
	}

	public bool HasStringValue() {
		return !string.IsNullOrEmpty (_stringValue);
	}
}
