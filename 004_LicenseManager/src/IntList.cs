using System;

/// <summary>
/// A growable list of integers.
/// </summary>
internal class IntList {
    private int[] items;
    private int count;
    /// <summary>
    /// Return the number of stored values.
    /// </summary>
    public int Count {
        get {
            return count;
        }
    }
    /// <summary>
    /// indexer property.  returns the specified value.
    /// </summary>
    public int this[int index] {
        get {
            return items[index];
        }
    }
    /// <summary>
    /// Construct instance with capacity 16
    /// </summary>
    public IntList() {
        items = new int[16];
    }
    /// <summary>Write an integer.</summary>
    public int Add(int value) {
        int[] larger;
        if (count == items.Length) {
            larger = new int[count * 2];
            System.Array.Copy(items, 0, larger, 0, count);
            items = larger;
        }
        items[count] = value;
        int index;
        count = (index = count) + 1;
        return index;
    }
    /// <summary>
    /// Gets a copy of the stored values.
    /// </summary>
    public int[] ToArray() {
        int[] result = new int[count];
        System.Array.Copy(items, 0, result, 0, count);
        return result;
    }
}
