using System;

namespace SkyViper2015Utils
{
	public static class ByteArrayUtils
	{
		/// <summary>
		/// Finds needle in array, searching count bytes from startIndex.
		/// </summary>
		/// <returns>The index where needle starts, or -1.</returns>
		public static int Find(byte[] array, byte[] needle, int startIndex, int count)
		{
			int end = Math.Min(startIndex + count, array.Length) - needle.Length;

			for (int i = startIndex; i <= end; i++)
			{
				int j = 0;
				while (j < needle.Length && array[i + j] == needle[j])
					j++;
				if (j == needle.Length)
					return i;
			}
			return -1;
		}
	}
}
