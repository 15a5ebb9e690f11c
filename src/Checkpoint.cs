/*
 * Declares two checkpoint values, Entry and Exit, and nothing else.
 */
using UnityEngine;

public enum Checkpoint {
	Entry,
	Exit
}
