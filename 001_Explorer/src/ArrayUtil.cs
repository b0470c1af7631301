using System;

/// <summary>
/// Grows and shrinks plain arrays in place of a list. Every change makes a new array and stores it
/// through the ref parameter.
/// </summary>
public static class ArrayUtil<T>
{
	public static T[] Create(int length)
	{
		return new T[length];
	}

	public static void Add(ref T[] array, T item)
	{
		Array.Resize(ref array, array.Length + 1);
		array[array.Length - 1] = item;
	}

	/// <summary>
	/// Removes the first element equal to item; an absent item leaves the array as it is.
	/// </summary>
	public static void Remove(ref T[] array, T item)
	{
		int index = Array.IndexOf(array, item);
		if (index >= 0)
		{
			RemoveAt(ref array, index);
		}
	}

	public static void RemoveAt(ref T[] array, int index)
	{
		T[] result = new T[array.Length - 1];
		Array.Copy(array, 0, result, 0, index);
		Array.Copy(array, index + 1, result, index, array.Length - index - 1);
		array = result;
	}

	public static bool Contains(T[] array, T item)
	{
		return Array.IndexOf(array, item) >= 0;
	}

	/// <summary>
	/// Inserts item into an array kept sorted by the default comparer, the one
	/// Array.BinarySearch uses, so a later binary search finds it.
	/// </summary>
	public static void SortedAdd(ref T[] array, T item)
	{
		int index = Array.BinarySearch<T>(array, item);
		if (index < 0)
		{
			index = ~index;
		}
		T[] result = new T[array.Length + 1];
		Array.Copy(array, 0, result, 0, index);
		result[index] = item;
		Array.Copy(array, index, result, index + 1, array.Length - index);
		array = result;
	}
}
