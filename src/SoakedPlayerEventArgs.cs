using System;
using UnityEngine;

/// <summary>
/// Encapsulates the argument data emitted when a goop soaker's stream hits another player.
/// </summary>
public class SoakedPlayerEventArgs: EventArgs {

	public SoakedPlayerEventArgs(Avatar soaker, Avatar soaked, MobilitySuit suit) {
		Soaker = soaker;
		SoakedAvatar = soaked;
		SoakedSuit = suit;
	}

	/// <summary>
	/// Gets or sets the avatar whose soaker spewed the goop.
	/// </summary>
	/// <value>The soaker.</value>
	public Avatar Soaker { get; set; }

	/// <summary>
	/// Gets or sets the avatar being soaked.
	/// </summary>
	/// <value>The avatar that was soaked.</value>
	public Avatar SoakedAvatar { get; set; }

	/// <summary>
	/// Gets or sets the mobility suit that was soaked.
	/// </summary>
	/// <value>The mobility suit.</value>
	public MobilitySuit SoakedSuit { get; set; }

}
