using System;
using UnityEngine;

/// <summary>
/// Encapsulates the argument data emitted by a Goop collision.
/// </summary>
public class GoopedEventArgs: EventArgs {

	/// <summary>
	/// Handlers share one instance with public setters, so a change made by one handler is seen by
	/// the handlers after it.
	/// </summary>
	public GoopedEventArgs(Avatar gooper, Avatar goopedAvatar, MobilitySuit goopedSuit) {
		Gooper = gooper;
		GoopedAvatar = goopedAvatar;
		GoopedSuit = goopedSuit;
	}

	/// <summary>
	/// Gets or sets the avatar doing the goop.
	/// </summary>
	/// <value>The gooper.</value>
	public Avatar Gooper { get; set; }

	/// <summary>
	/// Gets or sets the avatar being goop'd.
	/// </summary>
	/// <value>The avatar that was goop'd.</value>
	public Avatar GoopedAvatar { get; set; }

	/// <summary>
	/// Gets or sets the mobility suit that was goop'd.
	/// </summary>
	/// <value>The mobility suit.</value>
	public MobilitySuit GoopedSuit { get; set; }

}
