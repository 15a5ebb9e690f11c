/*
 * Plays back timestamped samples with interpolation. Add queues values in arrival order. GetValue
 * drops queued samples whose time has passed, then blends the last passed sample with the next
 * queued one through the caller's interpolater, weighted by where the time falls between their
 * timestamps. Only the head of the queue is checked, so timestamps are expected in increasing
 * order.
 */
using System.Collections.Generic;
using System;

public class TimestampedBuffer<T>
{
    private Func<T, T, float, T> interpolater;
    private Queue<TimestampedValue<T>> buffer;
    private TimestampedValue<T> pastTimestampedValue;

    public TimestampedBuffer(Func<T, T, float, T> interpolation)
    {
        this.interpolater = interpolation;
        this.buffer = new Queue<TimestampedValue<T>>();
        this.pastTimestampedValue = null;
    }

    public void Add(float timestamp, T value)
    {
        TimestampedValue<T> timestampedValue = new TimestampedValue<T>(timestamp, value);

        // The first sample ever added becomes the starting past value.
        if (this.pastTimestampedValue == null)
        {
            this.pastTimestampedValue = timestampedValue;
        }

        this.buffer.Enqueue(timestampedValue);
    }

    public T GetValue(float time)
    {
        // Keeps at least one sample queued as the next value; for samples at 1, 2 and 3 and time
        // 2.5, samples 1 and 2 are dequeued and 2 is blended with 3.
        while (this.buffer.Count > 1 && time > this.buffer.Peek().Timestamp)
        {
            this.pastTimestampedValue = this.buffer.Dequeue();
        }

        if (this.buffer.Count > 0)
        {
            // With a single sample queued, past and next can be the same entry.
            return this.interpolater(
                this.pastTimestampedValue.Value,
                this.buffer.Peek().Value,
                FloatExtensions.InverseLerp(time, this.pastTimestampedValue.Timestamp, this.buffer.Peek().Timestamp));
        }
        else
        {
            return this.pastTimestampedValue.Value;
        }
    }

    /// <summary>
    /// Immutable pairing of a sample with its timestamp.
    /// </summary>
    protected sealed class TimestampedValue<TValue>
    {
        public TimestampedValue(float timestamp, TValue value)
        {
            this.Timestamp = timestamp;
            this.Value = value;
        }

        public float Timestamp { get; private set; }
        public TValue Value { get; private set; }
    }
}
