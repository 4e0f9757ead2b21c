/*
 * Holds one lock rule as three strings: an active flag, a device model and a device ID, each
 * either plain or, when encrypted is set, the MD5 of the value plus salt. Its checks hash the
 * expected plain value, so callers must set encrypted and salt before using them.
 */
using UnityEngine;

public struct SingleLock {
	public string active;
	public string model;
	public string deviceUniqueID;
	public bool encrypted;
	public string salt;

	public SingleLock (string active, string model, string deviceUniqueID) : this() {
		this.active = active;
		this.model = model;
		this.deviceUniqueID = deviceUniqueID;
		this.encrypted = false;
		this.salt = string.Empty;
	}
	public SingleLock (string active) : this (active, string.Empty, string.Empty) {
	}
	public SingleLock (SingleLock otherLock) : this (otherLock.active, otherLock.model, otherLock.deviceUniqueID) {
	}
	public SingleLock (string[] lockArray) : this (lockArray[0], lockArray[1], lockArray[2]) {
		bool.Parse(lockArray[0]); // throws FormatException on an invalid active flag
	}
	public bool isActive {
		get {
		    // An encrypted entry counts as active only if its stored hash equals that of exactly
		    // "True" plus salt; a flag hashed from "true" reads as inactive.
		    return encrypted ? (this.active == Encryption.MD5Sum(bool.TrueString + salt)) : bool.Parse(this.active);
		}
		set {
		    this.active = encrypted ? Encryption.MD5Sum(value.ToString() + salt) : value.ToString();
		}
	}
	public bool IsNullOrEmpty () {
	    return encrypted ? (this.model == Encryption.MD5Sum(string.Empty + salt) && this.deviceUniqueID == Encryption.MD5Sum(string.Empty + salt)) : (string.IsNullOrEmpty(this.model) && string.IsNullOrEmpty(this.deviceUniqueID));
	}
	public bool IsNullOrEmpty (string field) {
	    return encrypted ? (field == Encryption.MD5Sum(string.Empty + salt)) : (string.IsNullOrEmpty(field));
	}
	public string[] ToArray () {
		return new[] { this.active, this.model, this.deviceUniqueID };
	}
	public override string ToString () {
		return string.Format ("SingleLock: active = {0}, model = {1}, uniqueID = {2}.", this.active, string.IsNullOrEmpty(this.model) ? "<empty>" : this.model, string.IsNullOrEmpty(this.deviceUniqueID) ? "<empty>" : this.deviceUniqueID);
	}
}
