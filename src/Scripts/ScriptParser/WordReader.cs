/*
 * Reads a word array front to back with a moving index, and HasWords lets callers check that
 * enough words remain before reading.
 */
using System;
using System.Linq;

public class WordReader
{
    protected int index;
    protected readonly string[] array;

    public WordReader(string[] words)
    {
        // Copies the array, so later changes by the caller don't change what is read.
        this.array = words.ToArray();
    }

    public virtual bool HasMoreWords { get { return index < array.Length; } }

    public string ReadString()
    {
        if (HasMoreWords)
            return array[index++];
        throw new IndexOutOfRangeException();
    }

    public bool HasWords(int count)
    {
        return (array.Length - index >= count);
    }

    public int ReadInt()
    {
        return int.Parse(ReadString());
    }
}
