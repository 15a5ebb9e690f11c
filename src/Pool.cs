using System;
using System.Collections.Generic;

/// <summary>
/// Represents a pool of pooled objects.
/// </summary>
/// <typeparam name="T">The type of objects to pool.</typeparam>
public class Pool<T>
{
    // The pooled objects that are currently not in use.
    private Stack<T> objects;

    /// <summary>
    /// This field is an object that represents a specific function used for creating a new instance when the pool is empty.
    /// </summary>
    private Func<T> acquirer;

    /// <summary>
    /// This field is an object that represents specific functionality for resetting certain settings on the pooled object when we're done with it.
    /// </summary>
    private Action<T> resetter;

    /// <summary>
    /// This field is an object that represents specific functionality for configuring certain settings on the pooled object when we acquire it from the pool.
    /// </summary>
    private Action<T> preparer;

    /// <summary>
    /// Creates a new instance of the Pool class.
    /// </summary>
    /// <param name="acquirer">The function to call if we need to create a new object of the type we're working with.</param>
    /// <param name="resetter">The function to call when we return an object to the pool.</param>
    /// <param name="preparer">The function to call when we obtain an object from the pool.</param>
    /// <param name="capacity">The capacity of this pool.</param>
    public Pool(Func<T> acquirer, Action<T> resetter, Action<T> preparer, int capacity = 64)
    {
        // capacity only sizes the initial stack. The stack grows past it, and idle objects are
        // never discarded.
        this.objects = new Stack<T>(capacity);
        this.acquirer = acquirer;
        this.resetter = resetter;
        this.preparer = preparer;
    }

    /// <summary>
    /// Gets the number of objects currently in the pool.
    /// </summary>
    public int Count { get { return objects.Count; } }

    /// <summary>
    /// Retrieves an object from the pool, creating a new one if the pool is empty.
    /// </summary>
    /// <returns>The prepared object.</returns>
    public T Fetch()
    {
        // Both newly created and reused objects pass through the preparer, so it must fully set up
        // either kind.
        T item = (objects.Count > 0) ? objects.Pop() : acquirer();

        preparer(item);

        return item;
    }

    /// <summary>
    /// Puts the specified object into the pool.
    /// </summary>
    /// <param name="item">The object to pool.</param>
    public void Release(T item)
    {
        // Nothing checks whether the item is already pooled. Releasing it twice pushes it twice,
        // and two later Fetch calls return the same object.
        resetter(item);
        objects.Push(item);
    }
}
