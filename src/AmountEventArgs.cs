/*
 * Event data that carries a single float amount, set through the constructor or the property.
 */
using System;

public class AmountEventArgs : EventArgs {
    public float Amount { get; set; }

    public AmountEventArgs() {

    }

    public AmountEventArgs(float amount) {
        this.Amount = amount;
    }
}
