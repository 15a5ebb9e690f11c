/*
 * Event data holding an UngoopReason plus the Avatar and MobilitySuit it concerns; each is
 * settable after construction.
 */
using System;

public class UngoopedEventArgs : EventArgs {

	public UngoopedEventArgs(UngoopReason reason, Avatar avatar, MobilitySuit suit) {
		Reason = reason;
		Avatar = avatar;
		Suit = suit;
	}

	public UngoopReason Reason { get; set; }
	public Avatar Avatar { get; set; }
	public MobilitySuit Suit { get; set; }

}
