/*
 * Defines an exception type for in-app purchase errors.
 */
using System;

public class IAPException : Exception {
	public IAPException() {
	}
	
	public IAPException(string message) : base(message) {
	}
	
	public IAPException(string message, Exception inner) : base(message, inner) {
	}
}
