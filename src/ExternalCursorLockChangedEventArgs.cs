/*
 * Event data carrying a cursor lock state flag, which is false when built with the parameterless
 * constructor.
 */
using UnityEngine;
using System;

public class ExternalCursorLockChangedEventArgs : EventArgs {
	public bool CursorLockState { get; set; }

	public ExternalCursorLockChangedEventArgs() {

	}

	public ExternalCursorLockChangedEventArgs(bool cursorLockState) {
		this.CursorLockState = cursorLockState;
	}
}
