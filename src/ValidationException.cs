/**
 * ValidationException.cs
 *
 * Description: Custom exception for QA validation
 */

using System;
using UnityEngine;

// Relevant exceptions
public class ValidationException : Exception
{
	/// <summary>
	/// Only a ValidationException can be chained as the inner exception, and the offending Unity
	/// object is optional.
	/// </summary>
	public ValidationException(string pMessage, UnityEngine.Object pSourceObject = null, ValidationException pInnerException = null) : base(pMessage, pInnerException) {
		this.sourceObject = pSourceObject;
	}

	public UnityEngine.Object sourceObject { get; private set; }

	public ValidationException innerValidationException {
		get {
			// The as cast yields null when no inner exception was given.
			return InnerException as ValidationException;
		}
	}
}
